// Stand-in for ServersideQoL: plugin and settings bases, world objects.
using BepInEx;
using BepInEx.Configuration;
using ServersideQoL.Processors;
using UnityEngine;

namespace ServersideQoL;

public static class PluginInfo
{
    public const string PLUGIN_GUID = "serversideqol";
}

public class Logger
{
    public void LogInfo(object data) => Console.WriteLine(data);
}

public abstract class ConfigBase
{
    public class AcceptableValueRange<T>(T minValue, T maxValue);
}

public abstract class ConfigBase<T>(ConfigFile cfg, Logger logger) : ConfigBase
{
    public static T Instance { get; internal set; }
    public abstract ConfigEntry<bool> Enabled { get; }
}

public abstract class ServersideQoLPluginBase<TPlugin, TConfig> : BaseUnityPlugin, IProcessorCollection where TConfig : ConfigBase<TConfig>
{
    protected abstract TConfig CreateConfigSingleton(ConfigFile cfg, Logger logger);
    protected abstract void RegisterProcessors(IProcessorCollection processors);

    public void Awake()
    {
        ConfigBase<TConfig>.Instance = CreateConfigSingleton(Config, new());
        if (!ConfigBase<TConfig>.Instance.Enabled.Value) return;
        Processor.s_processors.Add(new ContainerRegistryProcessor());
        RegisterProcessors(this);
    }

    void IProcessorCollection.Add<T>() => Processor.s_processors.Add(new T());
}

public class Peer;

public class ServersideQoLZDO(ZDO zdo)
{
    public ZDO ZDO => zdo;
    public VarsAccessor Vars => new(zdo);

    public ProcessorPrefabInfo<T> Fields<T>() where T : MonoBehaviour => new((T)ZNetScene.s_prefabs[ZDO.GetPrefab()]);
    public bool IsOwnerOrUnassigned() => ZDO.Owner is 0 or ZNet.SessionID;
    public void ReleaseOwnership() => ZDO.Owner = 0;

    public class VarsAccessor(ZDO zdo)
    {
        public long? GetCreator() => zdo.GetLong(ZDOVars.s_creator);
        public bool GetInUse(bool defaultValue) => zdo.Get(ZDOVars.s_inUse, defaultValue);
    }
}
