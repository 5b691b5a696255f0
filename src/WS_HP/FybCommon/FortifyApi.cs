using Il2CppScheduleOne.PlayerScripts;
using UnityEngine;

namespace WS_HP.FybCommon;

/// <summary>
/// The game-facing basics a mod shares: which key interacts, whether a key went down, whether a
/// save is being played, and which item's icon heads the mod's notices.
/// </summary>
public static class FortifyApi
{
    /// <summary>The item id whose icon the mod's notices show; set once at start-up.</summary>
    public static string NotifyIcon { get; private set; } = "";

    public static void SetNotifyIcon(string itemId) => NotifyIcon = itemId;

    /// <summary>The game's interact key, so the mod's hints name the key the player already uses.</summary>
    public static KeyCode UseKey => KeyCode.E;

    /// <summary>True only on the frame the key goes down, so holding it doesn't repeat an action.</summary>
    public static bool KeyDown(KeyCode key) => Input.GetKeyDown(key);

    /// <summary>A save is loaded and the local player is in it.</summary>
    public static bool InGame => Player.Local != null;
}

/// <summary>Mouse buttons, edge-triggered like <see cref="FortifyApi.KeyDown"/>.</summary>
public static class Keys
{
    public static bool MouseDown(int button) => Input.GetMouseButtonDown(button);
}
