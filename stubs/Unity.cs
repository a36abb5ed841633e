// Stand-in for Unity engine types.
namespace UnityEngine;

public struct Vector3(float x, float y, float z)
{
    public float x = x, y = y, z = z;
    public float sqrMagnitude => x * x + y * y + z * z;
    public static Vector3 operator -(Vector3 a, Vector3 b) => new(a.x - b.x, a.y - b.y, a.z - b.z);
}

public static class Mathf
{
    public static int FloorToInt(float f) => (int)Math.Floor(f);
}

public class GameObject(string name)
{
    public string name = name;
}

public class MonoBehaviour
{
    /// <summary>
    /// Settable here; Unity's gameObject property is read-only.
    /// </summary>
    public GameObject gameObject;
    public string name => gameObject.name;
}
