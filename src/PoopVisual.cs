using HarmonyLib;
using UnityEngine;

namespace SeagullDigestion
{
    // Runs where the item runs. Every client reacts when _bettingMultiplier replicates.
    class PoopVisual : MonoBehaviour
    {
        /// <summary>
        /// Added to items that may later be marked as poop; without an Item on the same object the
        /// component disables itself.
        /// </summary>
        Item _item;

        bool _applied, _subscribed;
        static readonly int[] ColorIds = { Shader.PropertyToID("_BaseColor"), Shader.PropertyToID("_Color") };
        static readonly int[] AlbedoMapIds = { Shader.PropertyToID("_BaseMap"), Shader.PropertyToID("_MainTex") };
        static readonly int CooknessId = Shader.PropertyToID("_Cookness");
        // Skin overlays the game can mix in over the base colour.
        static readonly int UseSkinId = Shader.PropertyToID("_Use_Skin");
        static readonly int RainbowSkinId = Shader.PropertyToID("_Rainbow_Skin");

        readonly System.Collections.Generic.List<Renderer> _hidden = new System.Collections.Generic.List<Renderer>();
        // Materials made for this item; the engine frees none of them with the object.
        readonly System.Collections.Generic.List<Material> _made = new System.Collections.Generic.List<Material>();

        // The mesh the poop model was built with.
        internal Mesh IconMesh { get; private set; }

        // Floors and ceilings of the new model's height. The upper one keeps it from
        // filling the screen when held.
        const float FallbackLongestSide = 0.5f;
        const float MinPoopHeight = 0.04f;
        const float MaxPoopHeight = 0.6f;

        void Awake()
        {
            _item = GetComponent<Item>();
            if (_item == null) { enabled = false; return; }
            try
            {
                if (_item._bettingMultiplier == null) return;
                _item._bettingMultiplier.OnChange += OnMultiplierChanged;
                _subscribed = true;
                // The mark may already be set, e.g. on join.
                if (PoopMarker.IsPoop(_item)) Apply();
            }
            catch (System.Exception e) { Plugin.Log.LogWarning("PoopVisual subscribe failed: " + e.Message); }
        }

        void OnDestroy()
        {
            foreach (Material m in _made) Destroy(m);
            if (!_subscribed || _item == null) return;
            try { _item._bettingMultiplier.OnChange -= OnMultiplierChanged; }
            catch { }
        }

        void OnMultiplierChanged(float prev, float next, bool asServer)
        {
            if (next < PoopMarker.Threshold) Apply();
        }

        internal void Apply()
        {
            // Both Awake and OnChange may call this; the flag makes it run once per item.
            if (_applied) return;
            _applied = true;
            // Pulled from the seagull pool before the visuals, so even a visual failure leaves the
            // poop uncatchable.
            BirdFood.Forget(_item);
            Disarm.Strip(_item);
            try
            {
                foreach (Renderer r in GetComponentsInChildren<Renderer>(true))
                {
                    // Only renderers showing right now are collected; disabled or inactive parts
                    // stay as they are.
                    if (r == null || !r.enabled || !r.gameObject.activeInHierarchy) continue;
                    // Particle systems are effects, not the item's body.
                    if (r is ParticleSystemRenderer) continue;
                    // UI under a canvas is left alone.
                    if (r.GetComponentInParent<Canvas>() != null) continue;
                    _hidden.Add(r);
                }

                if (!Plugin.CfgReplaceModel.Value)
                {
                    Recolour();
                    return;
                }

                // Measured before anything is hidden, so the poop is sized from the item it replaced.
                MeasureOriginal(out Vector3 localCentre, out float longestSide);

                // Hidden rather than destroyed, so the item's own objects and colliders keep
                // working.
                foreach (Renderer r in _hidden) r.enabled = false;

                IconMesh = PoopMesh.Get(FitScale(longestSide));
                GameObject holder = new GameObject("SeagullPoopModel");
                holder.transform.SetParent(transform, false);
                holder.transform.localPosition = localCentre;
                // Shares the item's layer so cameras and culling treat the model like the item.
                holder.layer = gameObject.layer;
                holder.AddComponent<MeshFilter>().sharedMesh = IconMesh;
                MeshRenderer mr = holder.AddComponent<MeshRenderer>();
                mr.sharedMaterial = MakeMaterial();
            }
            catch (System.Exception e)
            {
                Plugin.Log.LogError("Failed to apply poop visuals: " + e);
            }
        }

        internal static Color PoopColor()
        {
            // Tolerate surrounding whitespace and an optional leading '#'.
            string hex = (Plugin.CfgPoopColor.Value ?? "").Trim().TrimStart('#');
            if (ColorUtility.TryParseHtmlString("#" + hex, out Color c)) return c;
            // Fallback for an unparseable value; it is the default 4A2E17 expressed as floats.
            return new Color(0.29f, 0.18f, 0.09f);
        }

        static Texture2D _flat;
        static Color _flatColor;

        // A 4x4 of flat colour, replacing whatever texture the shader would multiply in
        // and wash the colour out.
        static Texture2D FlatTexture(Color c)
        {
            // A single texture is cached; changing the colour replaces it and leaves older
            // materials on the old texture.
            if (_flat != null && _flatColor == c) return _flat;
            _flat = new Texture2D(4, 4, TextureFormat.RGBA32, false) { name = "SeagullPoopTex" };
            var px = new Color[16];
            for (int i = 0; i < px.Length; i++) px[i] = c;
            _flat.SetPixels(px);
            _flat.Apply();
            _flatColor = c;
            return _flat;
        }

        Material MakeMaterial()
        {
            Color c = PoopColor();

            Material src = null;
            // Line and trail renderers carry effect materials; borrow the first surface
            // from anything else.
            foreach (Renderer r in _hidden)
                if (r != null && !(r is LineRenderer) && !(r is TrailRenderer) && r.sharedMaterial != null)
                {
                    src = r.sharedMaterial;
                    break;
                }

            Material m;
            if (src != null)
            {
                // Clone the real surface so the shader's keywords and passes stay valid.
                // Only the colour inputs change.
                m = new Material(src);
                Plugin.Log.LogInfo("Poop material cloned from shader: " + src.shader.name);
            }
            else
            {
                // URP Lit first, then the built-in Standard shader; if neither is found,
                // Shader.Find returns null.
                Shader s = Shader.Find("Universal Render Pipeline/Lit") ?? Shader.Find("Standard");
                m = new Material(s);
                Plugin.Log.LogWarning("No source material on item; fell back to " + (s != null ? s.name : "none"));
            }
            m.name = "SeagullPoopMat";
            _made.Add(m);
            Paint(m, c);
            return m;
        }

        static void Paint(Material mat, Color color)
        {
            Texture2D flat = FlatTexture(color);
            foreach (int id in AlbedoMapIds)
                if (mat.HasProperty(id)) mat.SetTexture(id, flat);
            foreach (int id in ColorIds)
                if (mat.HasProperty(id)) mat.SetColor(id, color);
            // Skin overlays are switched off; cookness is the game's own darkening input.
            // All are optional in the shader, so guard them.
            if (mat.HasProperty(UseSkinId)) mat.SetFloat(UseSkinId, 0f);
            if (mat.HasProperty(RainbowSkinId)) mat.SetFloat(RainbowSkinId, 0f);
            if (mat.HasProperty(CooknessId)) mat.SetFloat(CooknessId, Plugin.CfgPoopCookness.Value);
        }

        // Combined renderer bounds, brought back into the item's own scale.
        void MeasureOriginal(out Vector3 localCentre, out float longestSide)
        {
            localCentre = Vector3.zero;
            longestSide = FallbackLongestSide;

            Bounds? all = null;
            foreach (Renderer r in _hidden)
            {
                if (r == null) continue;
                // Bounds is a struct, so it is copied out, grown, then stored back.
                if (all.HasValue) { Bounds b = all.Value; b.Encapsulate(r.bounds); all = b; }
                else all = r.bounds;
            }
            // With no renderers, the fallback size of 0.5 and centre at the origin are kept.
            if (!all.HasValue) return;

            Bounds w = all.Value;
            localCentre = transform.InverseTransformPoint(w.center);

            // World-space size, divided per axis by the item's lossy scale.
            Vector3 ls = transform.lossyScale;
            Vector3 local = new Vector3(
                w.size.x / Mathf.Max(1e-4f, Mathf.Abs(ls.x)),
                w.size.y / Mathf.Max(1e-4f, Mathf.Abs(ls.y)),
                w.size.z / Mathf.Max(1e-4f, Mathf.Abs(ls.z)));

            float m = Mathf.Max(local.x, Mathf.Max(local.y, local.z));
            // A degenerate or non-finite measurement keeps the fallback instead.
            if (m > 1e-4f && !float.IsNaN(m) && !float.IsInfinity(m)) longestSide = m;
        }

        // Sizes the new mesh to half the measured longest side times the configured scale,
        // within the height caps.
        static float FitScale(float longestSide)
        {
            float mult = Mathf.Max(0.01f, Plugin.CfgPoopScale.Value);
            // Example: a 0.8 m fish at scale 1 targets 0.4 m of height, giving mesh scale 0.4 /
            // 1.2 = 0.333.
            float target = Mathf.Clamp(longestSide * 0.5f * mult, MinPoopHeight, MaxPoopHeight);
            return target / PoopMesh.UnitHeight;
        }

        void Recolour()
        {
            Color c = PoopColor();
            foreach (Renderer r in _hidden)
            {
                if (r == null) continue;
                // Reading materials creates per-renderer copies, which are then written back.
                Material[] mats = r.materials; // instances, so the item's prefab is untouched
                for (int i = 0; i < mats.Length; i++)
                    if (mats[i] != null) Paint(mats[i], c);
                r.materials = mats;
                _made.AddRange(mats);
            }
        }
    }
}
