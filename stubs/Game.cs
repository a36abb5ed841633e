// Stand-in for the game: world objects, prefabs, clock, inventories.
using System.Text;
using UnityEngine;

public static class StringExtensions
{
    public static int GetStableHashCode(this string text) => text.Aggregate(17, (hash, c) => unchecked(hash * 31 + c));
}

/// <summary>
/// Small fixed keys here; the game derives each from a name's stable hash.
/// </summary>
public static class ZDOVars
{
    public const int
        s_creator = 1,
        s_inUse = 2,
        s_lastTime = 3,
        s_fuel = 4,
        s_items = 5;
}

public class ZDO(long uid, int prefab, Vector3 position) : Dictionary<int, object>
{
    public readonly long m_uid = uid;
    public long Owner;

    public int GetPrefab() => prefab;
    public Vector3 GetPosition() => position;
    public T Get<T>(int hash, T defaultValue) => TryGetValue(hash, out var value) ? (T)value : defaultValue;
    public long GetLong(int hash) => Get(hash, 0L);
    public float GetFloat(int hash, float defaultValue) => Get(hash, defaultValue);
    public byte[] GetByteArray(int hash) => Get<byte[]>(hash, null);
    public void Set(int hash, object value) => this[hash] = value;
}

public static class ZNetScene
{
    public static readonly Dictionary<int, MonoBehaviour> s_prefabs = new MonoBehaviour[]
    {
        Fireplace("piece_groundtorch_wood", "Resin", "$item_resin", 4),
        Fireplace("fire_pit", "Wood", "$item_wood", 10),
        new Container { gameObject = new("piece_chest_wood") },
        new Container { gameObject = new("piece_chest_private"), m_privacy = Container.PrivacySetting.Private },
    }.ToDictionary(prefab => prefab.name.GetStableHashCode());

    private static Fireplace Fireplace(string name, string fuelItem, string fuelName, float maxFuel) =>
        new() { gameObject = new(name), m_fuelItem = new() { gameObject = new(fuelItem), m_itemData = { m_shared = { m_name = fuelName } } }, m_maxFuel = maxFuel };
}

public class ZNet
{
    public static readonly ZNet instance = new();
    public const long SessionID = 1;
    public DateTime Time = DateTime.UnixEpoch;

    public DateTime GetTime() => Time;
}

public class ZPackage(byte[] data)
{
    public ZPackage() : this([]) { }

    public byte[] GetArray() => data;
    /// <summary>
    /// Replaces the whole buffer, unlike the game's ZPackage, which appends each write.
    /// </summary>
    public void Write(string text) => data = Encoding.UTF8.GetBytes(text);
    public string ReadString() => Encoding.UTF8.GetString(data);
}

public class ItemDrop : MonoBehaviour
{
    public ItemData m_itemData = new();

    public class ItemData
    {
        public SharedData m_shared = new();
        public int m_stack;
    }

    public class SharedData
    {
        public string m_name;
    }
}

public class Inventory(string name, object background, int width, int height) : List<ItemDrop.ItemData>
{
    public int GetWidth() => width;
    public int GetHeight() => height;
    public List<ItemDrop.ItemData> GetAllItems() => this;

    /// <summary>
    /// Reads comma-separated name:count text, unlike the game, which reads a binary inventory
    /// layout.
    /// </summary>
    public void Load(ZPackage package) => AddRange(package.ReadString().Split(',')
        .Select(stack => new ItemDrop.ItemData { m_shared = { m_name = stack.Split(':')[0] }, m_stack = int.Parse(stack.Split(':')[1]) }));

    public void Save(ZPackage package) => package.Write(string.Join(",", this.Select(item => $"{item.m_shared.m_name}:{item.m_stack}")));

    /// <summary>
    /// Quality and world-level arguments are ignored here; the game's version also matches item
    /// quality.
    /// </summary>
    public void RemoveItem(string name, int amount, int itemQuality, bool worldLevelBased)
    {
        foreach (var item in this.Where(item => item.m_shared.m_name == name))
        {
            var taken = Math.Min(amount, item.m_stack);
            item.m_stack -= taken;
            amount -= taken;
        }
        RemoveAll(item => item.m_stack == 0);
    }
}

public class Fireplace : MonoBehaviour
{
    public ItemDrop m_fuelItem;
    public float m_maxFuel;
    public bool m_canRefill = true;
    public bool m_infiniteFuel;
}

public class Container : MonoBehaviour
{
    public PrivacySetting m_privacy;

    public enum PrivacySetting { Public, Private }
}
