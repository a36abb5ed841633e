// The game's part: loads the plugin, reads the world, runs the processor loop and prints each object.
using ServersideQoL;
using ServersideQoL.FinallyTorchRefill;
using ServersideQoL.Processors;
using System.Text;

// Awake must run before the loop, as it fills the processor list that ProcessAll walks.
new TorchRefillPlugin().Awake();
List<ServersideQoLZDO> world = new();
// Fields per line: prefab name, x, z, creator, owner, in-use flag ("1"), seconds since last use,
// then fuel or item text.
foreach (var f in File.ReadLines(args[0]).Select(line => line.Split(' ')))
{
    ZDO zdo = new(world.Count + 1, f[0].GetStableHashCode(), new(float.Parse(f[1]), 0, float.Parse(f[2]))) { Owner = long.Parse(f[4]) };
    zdo.Set(ZDOVars.s_creator, long.Parse(f[3]));
    zdo.Set(ZDOVars.s_inUse, f[5] == "1");
    zdo.Set(ZDOVars.s_lastTime, ZNet.instance.GetTime().AddSeconds(-int.Parse(f[6])).Ticks);
    if (ZNetScene.s_prefabs[zdo.GetPrefab()] is Fireplace) zdo.Set(ZDOVars.s_fuel, float.Parse(f[7]));
    else zdo.Set(ZDOVars.s_items, Encoding.UTF8.GetBytes(f[7]));
    world.Add(new(zdo));
}
// args[1] sets how many one-second passes run, one if it is absent.
for (var second = 0; second < (args.Length > 1 ? int.Parse(args[1]) : 1); second++)
{
    Processor.ProcessAll(world);
    ZNet.instance.Time = ZNet.instance.Time.AddSeconds(1);
}
// Item text is printed when present, else fuel, which defaults to 0.
foreach (var zdo in world.Select(o => o.ZDO))
    Console.WriteLine($"{zdo.m_uid} {(zdo.GetByteArray(ZDOVars.s_items) is { } items ? Encoding.UTF8.GetString(items) : zdo.GetFloat(ZDOVars.s_fuel, 0))}");
