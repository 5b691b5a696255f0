// Stand-in for MelonLoader: MelonMod with its logger and callbacks, MelonPreferences kept in a
// plain "name = value" file, and Frames, which plays the part of Unity's player loop that
// MelonLoader hooks (fixed steps, then the frame, then the GUI).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;

namespace MelonLoader;

public sealed class MelonLogger
{
    readonly string _name;
    internal MelonLogger(string name) { _name = name; }
    public void Msg(string text) => Console.WriteLine($"[{_name}] {text}");
    public void Warning(string text) => Console.WriteLine($"[{_name}] WARNING: {text}");
    public void Error(string text) => Console.WriteLine($"[{_name}] ERROR: {text}");
}

public abstract class MelonMod
{
    protected MelonMod() { LoggerInstance = new MelonLogger(GetType().Name); }
    public MelonLogger LoggerInstance { get; }
    public virtual void OnInitializeMelon() { }
    public virtual void OnUpdate() { }
    public virtual void OnFixedUpdate() { }
    public virtual void OnGUI() { }
}

public static class MelonPreferences
{
    /// <summary>The preferences file; each line is "Category.Entry = value".</summary>
    public static string FilePath { get; set; } = Path.Combine("UserData", "MelonPreferences.cfg");
    static readonly Dictionary<string, MelonPreferences_Category> Categories = new();
    internal static Dictionary<string, string> Stored = new();

    /// <summary>Forgets every category and reads the file again, as a fresh start of the game does.</summary>
    public static void Load()
    {
        Categories.Clear();
        Stored = File.Exists(FilePath)
            ? File.ReadAllLines(FilePath).Select(l => l.Split('=', 2)).Where(p => p.Length == 2)
                .ToDictionary(p => p[0].Trim(), p => p[1].Trim())
            : new();
    }

    public static MelonPreferences_Category? GetCategory(string id) => Categories.GetValueOrDefault(id);

    public static MelonPreferences_Category CreateCategory(string id, string displayName) =>
        Categories[id] = new MelonPreferences_Category(id);

    internal static void Save()
    {
        foreach (var c in Categories.Values)
            foreach (var (name, entry) in c.Entries) Stored[c.Id + "." + name] = entry.Text;
        var dir = Path.GetDirectoryName(FilePath);
        if (!string.IsNullOrEmpty(dir)) Directory.CreateDirectory(dir);
        File.WriteAllLines(FilePath, Stored.Select(p => $"{p.Key} = {p.Value}"));
    }
}

public sealed class MelonPreferences_Category
{
    internal readonly string Id;
    internal readonly Dictionary<string, MelonPreferences_Entry> Entries = new();
    internal MelonPreferences_Category(string id) { Id = id; }

    /// <summary>An entry takes its saved value from the file when there is one, else the default.</summary>
    public MelonPreferences_Entry<T> CreateEntry<T>(string identifier, T defaultValue, string displayName,
        string description, bool isHidden = false)
    {
        if (Entries.TryGetValue(identifier, out var known)) return (MelonPreferences_Entry<T>)known;
        var value = defaultValue;
        if (MelonPreferences.Stored.TryGetValue(Id + "." + identifier, out var text))
            try { value = (T)Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture); } catch (FormatException) { }
        var entry = new MelonPreferences_Entry<T> { Value = value };
        Entries[identifier] = entry;
        return entry;
    }

    public void SaveToFile(bool printMessage = true) => MelonPreferences.Save();
}

public abstract class MelonPreferences_Entry { internal abstract string Text { get; } }

public sealed class MelonPreferences_Entry<T> : MelonPreferences_Entry
{
    public T Value { get; set; } = default!;
    internal override string Text => Convert.ToString(Value, CultureInfo.InvariantCulture) ?? "";
}

/// <summary>Runs frames the way Unity's player loop does, with Time advancing.</summary>
public static class Frames
{
    static float _fixedDue;

    /// <summary>One frame: due fixed steps (physics, then OnFixedUpdate), OnUpdate, then OnGUI.
    /// Keys and clicks set before the call count as going down on this frame only.</summary>
    public static void Run(MelonMod mod)
    {
        Time.time += Time.deltaTime;
        Time.unscaledTime += Time.deltaTime;
        while (_fixedDue <= Time.time)
        {
            _fixedDue += Time.fixedDeltaTime;
            Physics.Simulate(Time.fixedDeltaTime);
            mod.OnFixedUpdate();
        }
        mod.OnUpdate();
        GUI.Labels.Clear();
        GUI.Fills = 0;
        mod.OnGUI();
        Input.KeysDown.Clear();
        Input.ButtonsDown.Clear();
    }

    /// <summary>Runs frames for the given number of seconds of game time.</summary>
    public static void For(MelonMod mod, float seconds)
    {
        for (var end = Time.time + seconds; Time.time < end;) Run(mod);
    }
}
