/*
 * Refills the fuel of selected player-built torches and braziers on the server from nearby
 * player-built chests. The plugin class builds the config singleton and registers the processor.
 * The processor's Initialize turns the prefab list into hashes and takes sector-bucketed
 * containers from ContainerRegistryProcessor, which runs first. Process then handles one fireplace
 * ZDO at a time: it filters the light, checks that it is at most half full, and moves fuel items
 * from chests in range, nearest first, into the light's fuel value. Every path past the first
 * filter reschedules a check after CheckInterval seconds.
 */
using BepInEx;
using BepInEx.Configuration;
using ServersideQoL;
using ServersideQoL.Processors;
using ServersideQoL.Utilities;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace ServersideQoL.FinallyTorchRefill;

[BepInPlugin("local.finally.torchrefill", "Finally Torch Refill", "0.1.0")]
[BepInDependency(PluginInfo.PLUGIN_GUID, "2.5.1")]
public sealed class TorchRefillPlugin : ServersideQoLPluginBase<TorchRefillPlugin, TorchConfig>
{
    protected override TorchConfig CreateConfigSingleton(ConfigFile cfg, Logger logger) => new(cfg, logger);

    protected override void RegisterProcessors(IProcessorCollection processors) => processors.Add<TorchProcessor>();
}

public sealed class TorchConfig : ConfigBase<TorchConfig>
{
    public override ConfigEntry<bool> Enabled { get; }
    public ConfigEntry<float> Range { get; }
    public ConfigEntry<int> LeaveAtLeast { get; }
    public ConfigEntry<float> CheckInterval { get; }
    public ConfigEntry<string> Fireplaces { get; }
    public ConfigEntry<bool> LogRefills { get; }

    public TorchConfig(ConfigFile cfg, Logger logger) : base(cfg, logger)
    {
        Enabled = cfg.Bind("TorchRefill", "Enabled", true, "Refill selected player-built torches and braziers from nearby chests.");
        Range = cfg.Bind("TorchRefill", "Range", 10f, new ConfigDescription("Chest-to-light distance in metres.", new ConfigBase.AcceptableValueRange<float>(1, 50)));
        // The reserve applies to each chest on its own, not to the total across all chests in
        // range.
        LeaveAtLeast = cfg.Bind("TorchRefill", "LeaveAtLeast", 1, new ConfigDescription("Keep this many of the required fuel item in EACH source chest.", new ConfigBase.AcceptableValueRange<int>(0, 1000)));
        CheckInterval = cfg.Bind("TorchRefill", "CheckInterval", 5f, new ConfigDescription("Seconds between retries. Replicated changes may trigger an earlier check.", new ConfigBase.AcceptableValueRange<float>(1, 60)));
        Fireplaces = cfg.Bind("TorchRefill", "Fireplaces",
            "piece_groundtorch_wood,piece_groundtorch,piece_groundtorch_green,piece_groundtorch_blue,piece_walltorch,piece_brazierfloor01,piece_brazierfloor02,piece_brazierceiling01",
            "Comma-separated prefab names. Campfires, hearths, smelters and cooking stations are excluded by default.");
        LogRefills = cfg.Bind("TorchRefill", "LogRefills", false, "Record successful transfers in the server log.");
    }
}

[Processor("b9519a30-ad12-49be-bbf7-1452a5b60698")]
[DependsOn<ContainerRegistryProcessor>, RunAfter<ContainerRegistryProcessor>]
public sealed class TorchProcessor : Processor<ProcessorPrefabInfo<Fireplace>>
{
    private static readonly HashSet<string> ChestPrefabs = new(StringComparer.Ordinal)
        { "piece_chest_wood", "piece_chest", "piece_chest_blackmetal", "piece_chest_grausten", "piece_chest_barrel" };
    private HashSet<int> allowed = new();
    private SectorDictionary<HashSet<ServersideQoLZDO>> containers = null!;

    protected override void Initialize()
    {
        // Each name is trimmed and empty entries are dropped, then the names are hashed so Process
        // can compare them directly with ZDO.GetPrefab().
        allowed = ConfigBase<TorchConfig>.Instance.Fireplaces.Value.Split(',').Select(s => s.Trim()).Where(s => s.Length > 0).Select(s => s.GetStableHashCode()).ToHashSet();
        // Containers come bucketed by sector for the configured range, so Process scans only
        // adjacent sectors instead of every chest.
        containers = Instance<ContainerRegistryProcessor>().GetContainers(ConfigBase<TorchConfig>.Instance.Range.Value);
        Logger.LogInfo($"Torch refill ready: {ConfigBase<TorchConfig>.Instance.Range.Value}m, leave {ConfigBase<TorchConfig>.Instance.LeaveAtLeast.Value} fuel per chest; selected torches/braziers only.");
    }

    protected override ProcessResult Process(ServersideQoLZDO fire, IReadOnlyList<Peer> peers, ProcessorPrefabInfo<Fireplace> info)
    {
        var config = ConfigBase<TorchConfig>.Instance;
        var fireplace = info.Component;
        // Skips lights not in the list, lights with no creator, lights with no fuel item, and
        // lights that cannot be refilled or burn forever. Skip is the only result here that does
        // not reschedule.
        if (!allowed.Contains(fire.ZDO.GetPrefab()) || fire.Vars.GetCreator().Value == 0 || fireplace.m_fuelItem is null || !fireplace.m_canRefill || fireplace.m_infiniteFuel) return ProcessResult.Skip;
        var last = fire.ZDO.GetLong(ZDOVars.s_lastTime);
        var now = ZNet.instance.GetTime().Ticks;
        // Acts only when the light's last-update timestamp is positive, not in the future, and at
        // most ten seconds old. Otherwise it retries later.
        if (last <= 0 || last > now || now - last > TimeSpan.TicksPerSecond * 10) return ScheduleReprocessing(config.CheckInterval.Value);
        var fuel = fire.ZDO.GetFloat(ZDOVars.s_fuel, -1);
        var max = fire.Fields<Fireplace>().GetFloat(() => x => x.m_maxFuel);
        // Invalid or negative fuel, a non-positive maximum, or a light more than half full all
        // wait for the next check.
        if (float.IsNaN(fuel) || float.IsInfinity(fuel) || fuel < 0 || max <= 0 || fuel > max / 2) return ScheduleReprocessing(config.CheckInterval.Value);
        // The gap is rounded down to whole items. For example, a maximum of 6 and fuel of 2.4 give
        // missing 3.
        var missing = Mathf.FloorToInt(max - fuel);
        if (missing <= 0) return ScheduleReprocessing(config.CheckInterval.Value);
        var registry = Instance<ContainerRegistryProcessor>();
        // The range is squared so the distance test avoids square roots. A range of 10 gives 100.
        var range = config.Range.Value * config.Range.Value;
        List<ServersideQoLZDO> nearby = new();
        // Adjacent sector buckets can hold chests beyond the range, so each one is filtered by its
        // exact distance.
        foreach (var bucket in containers.EnumerateAdjacent(fire.ZDO.GetPosition()))
            foreach (var item in bucket)
                if ((item.ZDO.GetPosition() - fire.ZDO.GetPosition()).sqrMagnitude <= range) nearby.Add(item);
        // Nearest chests are drained first, and ToArray fixes that order before the loop starts.
        foreach (var source in nearby.OrderBy(c => (c.ZDO.GetPosition() - fire.ZDO.GetPosition()).sqrMagnitude).ToArray())
        {
            var state = registry.GetState(source);
            // Uses only registered chests of the listed types that are player-built, not in use,
            // and not private.
            if (state is null || !ChestPrefabs.Contains(state.Container.gameObject.name) || source.Vars.GetCreator().Value == 0 || source.Vars.GetInUse(false) || state.Container.m_privacy == Container.PrivacySetting.Private) continue;
            var b = source.ZDO.GetByteArray(ZDOVars.s_items);
            if (b is null || b.Length == 0) continue;
            var inv = state.GetInventory().Inventory;
            // The chest's stored item bytes are loaded into a scratch inventory of the same size,
            // so counting and removal work on the replicated data.
            Inventory work = new("Torch refill", null, inv.GetWidth(), inv.GetHeight());
            work.Load(new ZPackage(b));
            var fuelName = fireplace.m_fuelItem.m_itemData.m_shared.m_name;
            // Fuel is matched by its shared item name, summing stacks across all slots.
            var have = work.GetAllItems().Where(i => i.m_shared.m_name == fuelName).Sum(i => i.m_stack);
            // For example, with missing 3 and LeaveAtLeast 1, a chest holding 5 gives 3, one
            // holding 2 gives 1, and one holding 1 gives nothing.
            var take = Math.Min(missing, Math.Max(0, have - config.LeaveAtLeast.Value));
            if (take == 0) continue;
            // Only the owner may write the chest's items or the light's fuel. Ownership is requested and
            // the chest or light skipped this round, to be tried again on a later check.
            if (!source.IsOwnerOrUnassigned()) { registry.RequestOwnership(source); continue; }
            // This breaks instead of continuing, because without ownership of the light no chest
            // can feed it this round.
            if (!fire.IsOwnerOrUnassigned()) { registry.RequestOwnership(fire); break; }
            work.RemoveItem(fuelName, take, -1, true);
            ZPackage p = new(); work.Save(p);
            fire.ReleaseOwnership();
            // The saved scratch inventory replaces the chest's item bytes, and the light's fuel
            // rises by the same count that was removed.
            source.ZDO.Set(ZDOVars.s_items, p.GetArray());
            fuel += take; fire.ZDO.Set(ZDOVars.s_fuel, fuel); missing -= take;
            if (config.LogRefills.Value) Logger.LogInfo($"Refilled {fireplace.gameObject.name} {fire.ZDO.m_uid}: {take} {fireplace.m_fuelItem.name} from {source.ZDO.m_uid}.");
            // Stops once the gap is closed. Otherwise the next chest covers the rest.
            if (missing <= 0) break;
        }
        return ScheduleReprocessing(config.CheckInterval.Value);
    }
}
