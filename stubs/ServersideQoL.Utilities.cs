// Stand-in for ServersideQoL utilities.
using UnityEngine;

namespace ServersideQoL.Utilities;

public class SectorDictionary<T>(float size) : Dictionary<(int, int), T> where T : new()
{
    public T this[Vector3 position] => TryGetValue(Sector(position), out var bucket) ? bucket : this[Sector(position)] = new();

    public IEnumerable<T> EnumerateAdjacent(Vector3 position)
    {
        var (x, z) = Sector(position);
        for (var i = x - 1; i <= x + 1; i++)
            for (var j = z - 1; j <= z + 1; j++)
                if (TryGetValue((i, j), out var bucket)) yield return bucket;
    }

    private (int, int) Sector(Vector3 position) => (Mathf.FloorToInt(position.x / size), Mathf.FloorToInt(position.z / size));
}
