using System;
using System.Collections.Generic;
using System.Linq;
using Example;
using SeagullDigestion;
using UnityEngine;

// Spawns each named item beside the player and runs frames of 0.1 s until the seagull has
// digested them all or 600 s of game time have passed.
var host = new Host();
var stolen = new List<(string Name, Item Item)>();
foreach (string name in args)
{
    Item item = host.Spawn(name, new Vector3(1 + stolen.Count, 0, 1));
    if (item == null) Console.WriteLine($"'{name}' is not in the catalogue; skipped.");
    else stolen.Add((item.GetName(), item));
}

var results = new Dictionary<Item, Item>();
while (results.Count < stolen.Count && Time.time < 600f)
{
    Engine.RunFrame(0.1f);
    foreach ((string _, Item item) in stolen.Where(s => !results.ContainsKey(s.Item)))
    {
        if (item != null && PoopMarker.IsPoop(item)) results[item] = item;
        if (item != null) continue;
        // Destroyed: a fresh item stands in its place.
        Item fresh = Server.Instance.DynamicObjectsHolder.GetComponentsInChildren<Item>(true)
            .FirstOrDefault(i => PoopMarker.IsPoop(i) && !results.ContainsValue(i) && !stolen.Any(s => s.Item == i));
        if (fresh != null) results[item] = fresh;
    }
}

Console.WriteLine($"After {Time.time:0.0} s:");
foreach ((string name, Item item) in stolen)
{
    if (!results.TryGetValue(item, out Item poop)) { Console.WriteLine($"  {name}: not digested"); continue; }
    string what = poop == item ? "the stolen item itself" : $"a fresh {poop.name} in its place";
    Console.WriteLine($"  {name} -> {poop.GetName()} worth {poop.TotalWorth} at {poop.transform.position}, {what}");
}
