// Stand-in for the game's own types, not the game: items and creatures, seagulls, players, the
// server, money, sound and a small catalogue of prefabs.
using System.Collections.Generic;
using System.Linq;
using FishNet.Object;
using FishNet.Object.Synchronizing;
using UnityEngine;

public enum BossType { None, Leviathan }

public enum AudioDistance { Medium }

public class Item : NetworkBehaviour
{
    public byte ID;
    public bool IsQuestItem;
    public string DisplayName;
    public int BaseWorth;
    public SyncVar<float> _bettingMultiplier = new SyncVar<float>(1f);
    public Player LastHolder;
    internal Bird HeldBy;
    Gun _weapon;
    Melee _melee;

    public virtual string GetName() => DisplayName;
    public int TotalWorth => (int)(BaseWorth * _bettingMultiplier.Value);
    public void AddBetMultiplier(float amount) => _bettingMultiplier.Value += amount;
    public Fish Fish => GetComponent<Fish>();
    public Creature Creature => GetComponent<Creature>();
    public RigidbodySync RigidbodySync => GetComponent<RigidbodySync>();
    public virtual Mesh Mesh => ModelMesh();
    internal Gun Weapon => _weapon;
    internal Melee MeleePart => _melee;

    protected Mesh ModelMesh() => GetComponentsInChildren<MeshFilter>(true).FirstOrDefault()?.sharedMesh;

    internal void Arm(Gun weapon, Melee melee)
    {
        _weapon = weapon;
        _melee = melee;
    }

    public override void OnStartServer() => ItemManager._itemsForBirds.Add(this);
    public override void OnStartClient() { }

    /// The seagull holding it lets go.
    public void ReleasedByBird()
    {
        if (HeldBy != null && HeldBy.CaughtItem == this) HeldBy.RemoveFood();
    }

    public void DestroyItem(int reason, int by)
    {
        ItemManager._itemsForBirds.Remove(this);
        Destroy(gameObject);
    }
}

public class Creature : Item
{
    public BossType BossType;
    public int FoodValue = 20;
    public bool IsDead;
    bool _killOnSpawn;

    public override Mesh Mesh => ModelMesh();
    public Mesh DripMesh => ModelMesh();
    public void ServerKillOnSpawn() => _killOnSpawn = true;

    public override void OnStartServer()
    {
        base.OnStartServer();
        if (_killOnSpawn) IsDead = true;
    }
}

public class Fish : Creature { }
public class Tool : MonoBehaviour { }
public class Melee : MonoBehaviour { }
public class Gun : MonoBehaviour { }

public class RigidbodySync : MonoBehaviour
{
    public bool SimulatingLocally;

    public void StartSimulateLocal(Vector3 velocity, Quaternion angularVelocity) => SimulatingLocally = true;

    public void TeleportToPosRot(Vector3 position, Quaternion rotation)
    {
        transform.position = position;
        transform.rotation = rotation;
    }
}

public class Bird : NetworkBehaviour
{
    public Item CaughtItem;
    public bool IsDead;
    Item _target;

    public void SetAttackingFood(Item item) => _target = item;

    /// Holds the item at the bird's position.
    public void SetCaughtFood(Item item)
    {
        CaughtItem = item;
        item.HeldBy = this;
        item.transform.position = transform.position;
    }

    public void RemoveFood()
    {
        if (CaughtItem != null) CaughtItem.HeldBy = null;
        CaughtItem = null;
    }

    /// Holding nothing and with no target, it targets the nearest free item of the birds' pool;
    /// with a target, it catches it.
    void Update()
    {
        if (IsDead || CaughtItem != null) return;
        if (_target != null)
        {
            SetCaughtFood(_target);
            _target = null;
            return;
        }
        Item nearest = ItemManager._itemsForBirds.Where(i => i != null && i.HeldBy == null)
            .OrderBy(i => Vector3.Distance(i.transform.position, transform.position)).FirstOrDefault();
        if (nearest != null) SetAttackingFood(nearest);
    }
}

public static class ItemManager
{
    public static readonly HashSet<Item> _itemsForBirds = new HashSet<Item>();
}

public static class PlayerManager
{
    public static readonly List<Player> AlivePlayers = new List<Player>();
}

public class Player : NetworkBehaviour
{
    public string SteamName = "Player";
    public PlayerVitals Vitals => GetComponent<PlayerVitals>();
    public Transform Transform => transform;

    void Awake()
    {
        gameObject.AddComponent<PlayerVitals>();
        gameObject.AddComponent<PlayerHolding>();
        PlayerManager.AlivePlayers.Add(this);
    }

    void OnDestroy() => PlayerManager.AlivePlayers.Remove(this);
}

public class PlayerVitals : MonoBehaviour
{
    public int Fullness = 50;
    public int Health = 100;
    public bool Poisoned;

    public void RestoreFullness(int amount) => Fullness = Mathf.Clamp(Fullness + amount, 0, 100);

    public void TakeDamage(int damage, Vector3 point, Vector3 direction, bool headshot)
    {
        Health -= damage;
        if (Health <= 0) PlayerManager.AlivePlayers.Remove(GetComponent<Player>());
    }

    public void ApplyNewPoison() => Poisoned = true;
}

public class PlayerHolding : MonoBehaviour
{
    Item _held;

    /// What each input did, in order.
    public readonly List<string> Trace = new List<string>();

    /// Holding makes the player the item's last holder.
    public Item HeldItem
    {
        get => _held;
        set
        {
            _held = value;
            if (value != null) value.LastHolder = GetComponent<Player>();
        }
    }

    public void PrimaryInput()
    {
        if (_held?.Weapon != null) Trace.Add("fire");
        else if (_held?.MeleePart != null) Trace.Add("swing");
    }

    public void SecondaryInput()
    {
        if (_held != null) Trace.Add("aim");
    }

    public void ReloadInput()
    {
        if (_held?.Weapon != null) Trace.Add("reload");
    }

    public void InspectInput()
    {
        if (_held != null) Trace.Add("inspect");
    }
}

public class Server : NetworkBehaviour
{
    public static Server Instance;
    public Transform DynamicObjectsHolder;

    void Awake()
    {
        Instance = this;
        DynamicObjectsHolder = new GameObject("DynamicObjects").transform;
    }

    public void RpcLogic___FinishEatingCreature___1039939981(Creature creature, Player player)
    {
        player.Vitals.RestoreFullness(creature.FoodValue);
        creature.DestroyItem(0, 0);
    }
}

public class MoneyManager : NetworkBehaviour
{
    public static MoneyManager Instance;
    public SyncVar<int> _money = new SyncVar<int>(0);

    void Awake() => Instance = this;

    /// Adds the item's worth unchecked, as the game does, and destroys the item.
    public void SellItem(Item item)
    {
        _money.Value += item.TotalWorth;
        item.DestroyItem(0, 0);
    }

    public void AddMoney(int amount) => _money.Value += amount;
}

public static class AudioManager
{
    /// Which clip played where.
    public static readonly List<(string Clip, Vector3 At)> Played = new List<(string, Vector3)>();

    public static void PlayRandomClipAt(string clip, int min, int max, Vector3 position, bool loop,
        AudioDistance distance, float volume, float pitch)
        => Played.Add((clip + Random.Range(min, max), position));
}

public static class GameInfo
{
    public static readonly Dictionary<byte, Item> _allItems = new Dictionary<byte, Item>();

    /// The prefab whose name, lowercased without spaces, is the given name.
    public static Item GetSpawnable(string name)
        => _allItems.Values.FirstOrDefault(i => i.name.Replace(" ", "").ToLowerInvariant() == name);

    static GameInfo()
    {
        Prefab<Fish>(1, "Kraken", "Kraken", 900, 3f).BossType = BossType.Leviathan;
        Prefab<Fish>(2, "Golden Trout", "Golden Trout", 300, 0.5f).IsQuestItem = true;
        Prefab<Fish>(3, "Cod", "Atlantic Cod", 40, 0.6f);
        Prefab<Fish>(4, "Blue Mackerel", "Blue Mackerel", 25, 0.4f);
        Item gun = Prefab<Item>(5, "Flare Gun", "Flare Gun", 120, 0.3f);
        gun.Arm(gun.gameObject.AddComponent<Gun>(), null);
        Item cutlass = Prefab<Item>(6, "Cutlass", "Cutlass", 80, 0.9f);
        cutlass.Arm(null, cutlass.gameObject.AddComponent<Melee>());
        Prefab<Item>(7, "Fishing Rod", "Fishing Rod", 60, 1.5f).gameObject.AddComponent<Tool>();
        Prefab<Item>(8, "Bread", "Bread", 5, 0.25f);
    }

    /// An item with a child model: a box mesh of the given length and a renderer in the game's
    /// item shader.
    static T Prefab<T>(byte id, string name, string displayName, int worth, float length) where T : Item
    {
        var go = new GameObject(name);
        T item = go.AddComponent<T>();
        item.ID = id;
        item.DisplayName = displayName;
        item.BaseWorth = worth;
        go.AddComponent<RigidbodySync>();

        var model = new GameObject("Model");
        model.transform.SetParent(go.transform, false);
        var corners = new List<Vector3>();
        for (int i = 0; i < 8; i++)
            corners.Add(new Vector3(((i & 1) - 0.5f) * length, ((i >> 1 & 1) - 0.5f) * length * 0.4f, ((i >> 2 & 1) - 0.5f) * length * 0.3f));
        var mesh = new Mesh { name = name };
        mesh.SetVertices(corners);
        mesh.RecalculateBounds();
        model.AddComponent<MeshFilter>().sharedMesh = mesh;
        model.AddComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Game/Item")) { name = name };
        _allItems[id] = item;
        return item;
    }
}
