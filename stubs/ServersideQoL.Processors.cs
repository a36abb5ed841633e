// Stand-in for ServersideQoL processors and their loop.
using ServersideQoL.Utilities;
using UnityEngine;

namespace ServersideQoL.Processors;

public class ProcessorAttribute(string guid) : Attribute;
public class DependsOnAttribute<T> : Attribute where T : Processor;
public class RunAfterAttribute<T> : Attribute where T : Processor;

public interface IProcessorCollection
{
    void Add<T>() where T : Processor, new();
}

public class ProcessResult(double seconds)
{
    public static readonly ProcessResult Skip = new(double.PositiveInfinity);
    public double Seconds => seconds;
}

public class ProcessorPrefabInfo<T>(T component)
{
    public T Component => component;
    public float GetFloat(Func<Func<T, float>> field) => field()(component);
}

public abstract class Processor
{
    internal static readonly List<Processor> s_processors = new();
    private static int s_initialized;
    private readonly Dictionary<ServersideQoLZDO, double> dueTicks = new();

    protected Logger Logger { get; } = new();
    protected virtual void Initialize() { }
    protected T Instance<T>() where T : Processor => s_processors.OfType<T>().First();
    protected ProcessResult ScheduleReprocessing(float seconds) => new(seconds);
    internal abstract ProcessResult Process(ServersideQoLZDO zdo, MonoBehaviour prefab);

    public static void ProcessAll(IReadOnlyList<ServersideQoLZDO> world)
    {
        foreach (var processor in s_processors.Skip(s_initialized)) processor.Initialize();
        s_initialized = s_processors.Count;
        var now = ZNet.instance.GetTime().Ticks;
        foreach (var processor in s_processors)
            foreach (var zdo in world)
                if (processor.dueTicks.GetValueOrDefault(zdo) <= now && processor.Process(zdo, ZNetScene.s_prefabs[zdo.ZDO.GetPrefab()]) is { } result)
                    processor.dueTicks[zdo] = now + result.Seconds * TimeSpan.TicksPerSecond;
    }
}

public abstract class Processor<TInfo> : Processor
{
    protected abstract ProcessResult Process(ServersideQoLZDO zdo, IReadOnlyList<Peer> peers, TInfo info);

    internal override ProcessResult Process(ServersideQoLZDO zdo, MonoBehaviour prefab) =>
        typeof(TInfo).GetGenericArguments()[0].IsInstanceOfType(prefab) ? Process(zdo, [], (TInfo)Activator.CreateInstance(typeof(TInfo), prefab)) : null;
}

public class ContainerRegistryProcessor : Processor<ProcessorPrefabInfo<Container>>
{
    private readonly Dictionary<ServersideQoLZDO, ContainerState> states = new();
    private SectorDictionary<HashSet<ServersideQoLZDO>> containers;

    public SectorDictionary<HashSet<ServersideQoLZDO>> GetContainers(float range) => containers = new(range);

    public ContainerState GetState(ServersideQoLZDO zdo) => states.GetValueOrDefault(zdo);
    public void RequestOwnership(ServersideQoLZDO zdo) => zdo.ZDO.Owner = ZNet.SessionID;

    protected override ProcessResult Process(ServersideQoLZDO zdo, IReadOnlyList<Peer> peers, ProcessorPrefabInfo<Container> info)
    {
        states[zdo] = new(info.Component);
        containers?[zdo.ZDO.GetPosition()].Add(zdo);
        return ScheduleReprocessing(0);
    }

    public class ContainerState(Container container)
    {
        public Container Container => container;
        public ContainerInventory GetInventory() => new(new(container.name, null, 5, 2));
    }

    public class ContainerInventory(Inventory inventory)
    {
        public Inventory Inventory => inventory;
    }
}
