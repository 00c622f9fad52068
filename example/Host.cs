using System;
using System.Collections.Generic;
using FishNet;
using SeagullDigestion;
using UnityEngine;

namespace Example
{
    /// The host's part: loads the plug-in, beside the Fish Effects mod, as the mod loader does
    /// (settings from BepInEx/config/example.seagulldigestion.cfg under the working folder), then sets up the
    /// game: a server, one player at the origin and one seagull 20 m away.
    public sealed class Host : IDisposable
    {
        readonly List<GameObject> _roots = new List<GameObject>();
        public readonly GameObject Loader;
        public readonly Player Player;
        public readonly Bird Seagull;

        public Host()
        {
            Loader = Root("BepInEx");
            Loader.AddComponent<FishEffects.Plugin>();
            Loader.AddComponent<Plugin>();
            Root("Server").AddComponent<Server>();
            Server.Instance.gameObject.AddComponent<MoneyManager>();
            _roots.Add(Server.Instance.DynamicObjectsHolder.gameObject);
            Player = AddPlayer(Vector3.zero);
            Seagull = AddSeagull(new Vector3(20, 0, 0));
        }

        public Player AddPlayer(Vector3 at) => Spawned<Player>("Player", at);

        public Bird AddSeagull(Vector3 at) => Spawned<Bird>("Seagull", at);

        /// The catalogue's item of that name, spaces and case ignored, spawned at the given spot
        /// with the player as its last holder; null when the catalogue lacks it.
        public Item Spawn(string name, Vector3 at)
        {
            Item prefab = GameInfo.GetSpawnable(name.Replace(" ", "").ToLowerInvariant());
            if (prefab == null) return null;
            Item item = UnityEngine.Object.Instantiate(prefab, at, Quaternion.identity, Server.Instance.DynamicObjectsHolder);
            item.LastHolder = Player;
            InstanceFinder.ServerManager.Spawn(item.gameObject);
            return item;
        }

        public void Dispose() => _roots.ForEach(UnityEngine.Object.Destroy);

        T Spawned<T>(string name, Vector3 at) where T : Component
        {
            GameObject go = Root(name);
            go.transform.position = at;
            T c = go.AddComponent<T>();
            InstanceFinder.ServerManager.Spawn(go);
            return c;
        }

        GameObject Root(string name)
        {
            var go = new GameObject(name);
            _roots.Add(go);
            return go;
        }
    }
}
