// Stand-in for BepInEx: plugin attributes and base class.
using BepInEx.Configuration;
using System.Reflection;
using UnityEngine;

namespace BepInEx;

public class BepInPlugin(string GUID, string Name, string Version) : Attribute
{
    public string GUID { get; } = GUID;
}

public class BepInDependency(string GUID, string MinimumVersion) : Attribute;

public abstract class BaseUnityPlugin : MonoBehaviour
{
    /// <summary>
    /// Builds anew each access; BepInEx keeps one.
    /// </summary>
    public ConfigFile Config => new($"BepInEx/config/{GetType().GetCustomAttribute<BepInPlugin>().GUID}.cfg");
}
