using System;
using System.IO;
using System.Linq;
using Example;
using SeagullDigestion;
using UnityEngine;
using Xunit;

// The plug-in's state is static: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// Loads the plug-in through the example's host, with the given settings file.
    public abstract class HostTest : IDisposable
    {
        /// Meals take one second, and a fed seagull hunts again at once.
        protected const string Quick = "[Timing]\nMinSeconds = 1\nMaxSeconds = 1\nCooldownAfterEating = 0\n";
        protected Host Host;

        protected void Load(string config)
        {
            Directory.CreateDirectory("BepInEx/config");
            File.WriteAllText("BepInEx/config/example.seagulldigestion.cfg", config);
            AudioManager.Played.Clear();
            Host = new Host();
        }

        protected static void Run(float seconds)
        {
            for (int i = 0; i < Math.Round(seconds * 10); i++) Engine.RunFrame(0.1f);
        }

        /// The item spawned beside the player, with the player as its last holder.
        protected Item Spawn(string name) => Host.Spawn(name, new Vector3(1, 0, 1));

        /// Lets the seagull catch and digest what it finds, and returns the newest poop.
        protected static Item Digest()
        {
            Run(1.5f);
            return Server.Instance.DynamicObjectsHolder.GetComponentsInChildren<Item>(true).Last(PoopMarker.IsPoop);
        }

        public void Dispose() => Host?.Dispose();
    }
}
