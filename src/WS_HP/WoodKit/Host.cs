using System;
using Il2CppScheduleOne.PlayerScripts;
using UnityEngine;

namespace WS_HP.WoodKit;

/// <summary>
/// Ties a mod to the game's save: notices a save loading and going, lists and places the catalog,
/// and offers the Use handler of whatever placed item the player looks at.
/// </summary>
public static class Host
{
    /// <summary>How far a looked-at item can be used from.</summary>
    private const float Reach = 4f;
    public static bool Ok;
    public static string WhereToBuyNote = "";
    internal static string Prefix { get; private set; } = "";
    private static MelonLoader.MelonMod? _mod;
    private static string _id = "", _title = "", _hint = "";
    private static Action? _onLoaded, _onUnloading;
    private static bool _inSave, _noted;

    public static void Init(MelonLoader.MelonMod mod, string id, string title, string prefix,
        Action? onLoaded = null, Action? onUnloading = null)
    {
        _mod = mod;
        _id = id;
        _title = title;
        Prefix = prefix;
        _onLoaded = onLoaded;
        _onUnloading = onUnloading;
        _noted = false;
    }

    /// <summary>Call each frame; true when the mod should run this frame.</summary>
    public static bool Update()
    {
        _hint = "";
        var player = Player.Local;
        var inSave = Ok && player != null;
        if (inSave != _inSave)
        {
            _inSave = inSave;
            if (inSave) Loaded(); else Unloading();
        }
        if (!inSave) return false;
        var cam = Camera.main;
        if (cam == null) return true;
        if (!Placement.Update(cam.transform, player!.transform.position, out _hint) && !Kit.Busy()) Look(cam.transform);
        return true;
    }

    private static void Loaded()
    {
        _onLoaded?.Invoke();
        Catalog.List();
        if (_noted || WhereToBuyNote.Length == 0) return;
        _noted = true;
        Il2CppScheduleOne.UI.NotificationsManager.SendNotification(_title, WhereToBuyNote, FybCommon.FortifyApi.NotifyIcon);
    }

    private static void Unloading()
    {
        _onUnloading?.Invoke();
        Placement.Clear();
    }

    /// <summary>Finds the nearest placed item the camera ray hits within reach and asks its handler.</summary>
    private static void Look(Transform cam)
    {
        var ray = new Ray(cam.position, cam.forward);
        Placement.Placed? best = null;
        var bestHit = default(RaycastHit);
        foreach (var p in Placement.All)
        {
            if (p.Go == null || !Kit.Use.ContainsKey(p.Spec.Id)) continue;
            foreach (var c in p.Go.GetComponentsInChildren<Collider>(true))
                if (c.Raycast(ray, out var hit, Reach) && (best == null || hit.distance < bestHit.distance))
                    (best, bestHit) = (p, hit);
        }
        if (best == null) return;
        try
        {
            if (Kit.Use[best.Spec.Id](best, bestHit, out var hint)) _hint = hint ?? "";
        }
        catch (Exception ex) { _mod?.LoggerInstance.Warning($"{_id}: {ex.Message}"); }
    }

    /// <summary>Call from OnGUI: the current hint, centred below the crosshair.</summary>
    public static void DrawHint()
    {
        if (_hint.Length == 0) return;
        var k = Screen.height / 1080f;
        var r = new Rect(0, Screen.height * 0.58f, Screen.width, 36 * k);
        FybCommon.Ui.Text(r, _hint, Mathf.RoundToInt(20 * k), Color.white, TextAnchor.MiddleCenter, true);
    }
}
