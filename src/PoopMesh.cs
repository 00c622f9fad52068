/*
 * Builds a tapering coiled tube mesh for the poop model and caches one mesh per scale rounded to a
 * thousandth. Callers receive a shared Mesh, so it must not be edited per item.
 */
using System.Collections.Generic;
using UnityEngine;

namespace SeagullDigestion
{
    static class PoopMesh
    {
        // The shape below is authored to this height.
        internal const float UnitHeight = 1.2f;

        /// <summary>
        /// Entries are never evicted, so each distinct rounded scale keeps its mesh for as long as
        /// the class is loaded.
        /// </summary>
        static readonly Dictionary<int, Mesh> Cache = new Dictionary<int, Mesh>();

        // Cached per millimetre of scale.
        internal static Mesh Get(float scale)
        {
            scale = Mathf.Clamp(scale, 0.005f, 5f);
            // For example, scale 0.3333 becomes key 333 and is built at 0.333, so nearby scales
            // share one mesh.
            int key = Mathf.RoundToInt(scale * 1000f);
            // The m != null test also catches a cached mesh that Unity has destroyed, which is
            // then rebuilt.
            if (Cache.TryGetValue(key, out Mesh m) && m != null) return m;
            m = Build(key / 1000f);
            Cache[key] = m;
            return m;
        }

        static Mesh Build(float scale)
        {
            // A coil rising and tapering to a point. Sampled down a path and swept around
            // with parallel rings; the base is closed with a single triangle fan.
            Vector3 PathAt(float t)
            {
                float a = t * 3f * Mathf.PI * 2f;
                // Over three full turns, the coil radius shrinks from 0.38 at the base to 0.057 at
                // the top.
                float r = 0.38f * (1f - t * 0.85f);
                return new Vector3(Mathf.Cos(a) * r, UnitHeight * t, Mathf.Sin(a) * r);
            }

            const int Rings = 64;
            const int Sides = 14;
            var v = new List<Vector3>((Rings + 1) * (Sides + 1));
            var uv = new List<Vector2>((Rings + 1) * (Sides + 1));
            var tri = new List<int>(Rings * Sides * 6 + Sides * 3);

            for (int ring = 0; ring <= Rings; ring++)
            {
                float t = ring / (float)Rings;
                Vector3 c = PathAt(t);

                // The tangent comes from a central difference clamped at the ends. The fallback
                // applies only if both samples coincide.
                Vector3 tan = (PathAt(Mathf.Min(1f, t + 0.008f)) - PathAt(Mathf.Max(0f, t - 0.008f))).normalized;
                if (tan.sqrMagnitude < 1e-6f) tan = Vector3.up;
                // Crossing with up gives a horizontal ring axis; Vector3.right is used only when
                // the tangent is vertical.
                Vector3 n = Vector3.Cross(tan, Vector3.up);
                if (n.sqrMagnitude < 1e-6f) n = Vector3.right;
                n.Normalize();
                Vector3 b = Vector3.Cross(n, tan).normalized;

                // The tube radius falls from 0.2 at t = 0 to 0 at t = 1, so the top ring collapses
                // into the tip.
                float rr = 0.2f * Mathf.Pow(1f - t, 0.5f);
                // Sides + 1 vertices per ring duplicate the seam, so u runs from 0 to 1 without
                // wrapping.
                for (int s = 0; s <= Sides; s++)
                {
                    float ang = s / (float)Sides * Mathf.PI * 2f;
                    Vector3 o = n * Mathf.Cos(ang) + b * Mathf.Sin(ang);
                    v.Add((c + new Vector3(o.x * rr, o.y * rr * 0.85f, o.z * rr)) * scale);
                    uv.Add(new Vector2(s / (float)Sides, t));
                }
            }

            int width = Sides + 1;
            for (int ring = 0; ring < Rings; ring++)
                for (int s = 0; s < Sides; s++)
                {
                    // a and b sit on one ring and c and d on the next, forming one quad from two
                    // triangles.
                    int a = ring * width + s, b = a + 1, c = a + width, d = c + 1;
                    tri.Add(a); tri.Add(c); tri.Add(b);
                    tri.Add(b); tri.Add(c); tri.Add(d);
                }

            int apex = v.Count;
            // PathAt(0) is the centre of the bottom ring, so this fan closes that ring.
            v.Add(PathAt(0f) * scale);
            uv.Add(new Vector2(0.5f, 0f));
            for (int s = 0; s < Sides; s++)
            {
                tri.Add(apex); tri.Add(s); tri.Add(s + 1);
            }

            Mesh m = new Mesh();
            m.name = "SeagullPoop";
            m.SetVertices(v);
            m.SetUVs(0, uv);
            m.SetTriangles(tri, 0);
            m.RecalculateNormals();
            m.RecalculateBounds();
            return m;
        }
    }
}
