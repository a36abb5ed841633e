// Stand-in for BepInEx settings: Key = Value lines of a file.
using System.Globalization;

namespace BepInEx.Configuration;

public class ConfigFile(string path)
{
    /// <summary>
    /// Section is ignored here; BepInEx matches keys per section.
    /// </summary>
    public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, object description) =>
        new(File.Exists(path) && File.ReadLines(path).Select(line => line.Split('=')).FirstOrDefault(pair => pair[0].Trim() == key) is { } pair
            ? (T)Convert.ChangeType(pair[1].Trim(), typeof(T), CultureInfo.InvariantCulture)
            : defaultValue);
}

public class ConfigEntry<T>(T value)
{
    public T Value => value;
}

public class ConfigDescription(string description, object acceptableValues);
