// Stand-in for ES3 (Easy Save 3, the game's save library): values kept per save file on disk, one "key<TAB>value" line each; only what the plug-in calls.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

public static partial class ES3
{
    /// <summary>Stand-in only: the folder that holds the save files (the game's persistent data folder).</summary>
    public static string SaveFolder = Path.Combine(Path.GetTempPath(), "LethalCompanySaves");

    private static string PathOf(string filePath) => Path.IsPathRooted(filePath) ? filePath : Path.Combine(SaveFolder, filePath);

    public static void Save<T>(string key, T value, string filePath)
    {
        var values = Read(filePath);
        values[key] = Format(value);
        Write(filePath, values);
    }

    private static void Write(string filePath, Dictionary<string, string> values)
    {
        string path = PathOf(filePath);
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        File.WriteAllLines(path, values.Select(kv => kv.Key + "\t" + kv.Value.Replace("\\", "\\\\").Replace("\n", "\\n")));
    }

    public static T Load<T>(string key, string filePath, T defaultValue)
        => Read(filePath).TryGetValue(key, out string text) ? (T)Parse(text, typeof(T)) : defaultValue;

    public static bool KeyExists(string key, string filePath) => Read(filePath).ContainsKey(key);

    private static Dictionary<string, string> Read(string filePath)
    {
        var values = new Dictionary<string, string>(StringComparer.Ordinal);
        string path = PathOf(filePath);
        if (!File.Exists(path)) return values;
        foreach (string line in File.ReadAllLines(path))
        {
            int tab = line.IndexOf('\t');
            if (tab > 0) values[line.Substring(0, tab)] = Unescape(line.Substring(tab + 1));
        }
        return values;
    }

    private static string Unescape(string text)
    {
        var sb = new System.Text.StringBuilder();
        for (int i = 0; i < text.Length; i++)
            if (text[i] == '\\' && i + 1 < text.Length) sb.Append(text[++i] == 'n' ? '\n' : text[i]);
            else sb.Append(text[i]);
        return sb.ToString();
    }

    /// <summary>
    /// Only values that Convert can turn to and from text, such as numbers, bools and strings,
    /// survive a save and load here; ES3 itself serializes arbitrary types.
    /// </summary>
    private static string Format(object value) => Convert.ToString(value, CultureInfo.InvariantCulture) ?? "";

    private static object Parse(string text, Type type) => Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
}
