using System.Collections.Generic;
using UnityEngine;

namespace WS_HP.WoodKit;

/// <summary>
/// Bought items the player carries, and putting them down: the carried item goes on the ground
/// where the camera points, turned to face away from the player in the item's rotate steps.
/// </summary>
public static class Placement
{
    /// <summary>An item standing in the world.</summary>
    public sealed class Placed
    {
        public ItemSpec Spec = null!;
        public GameObject Go = null!;
    }

    /// <summary>How far ahead the player can put an item down.</summary>
    private const float Reach = 6f;
    internal static readonly List<Placed> All = new();
    private static readonly List<ItemSpec> Carried = new();

    /// <summary>A bought item goes into the player's hands, up to its stack limit.</summary>
    internal static void Carry(ItemSpec spec)
    {
        if (Carried.FindAll(s => s.Id == spec.Id).Count < spec.StackLimit) Carried.Add(spec);
    }

    /// <summary>While carrying, hints where the item goes and puts it there on a click.</summary>
    internal static bool Update(Transform cam, Vector3 feet, out string hint)
    {
        hint = "";
        if (Carried.Count == 0) return false;
        var spec = Carried[0];
        var dir = cam.forward;
        var distance = (feet.y - cam.position.y) / dir.y;
        if (dir.y >= -0.01f || distance > Reach) { hint = $"Look at the ground to place {spec.Name}"; return true; }
        hint = $"[Click] Place {spec.Name}";
        if (!FybCommon.Keys.MouseDown(0)) return true;
        var yaw = Mathf.RoundToInt(Angle(dir) / spec.RotateStep) * spec.RotateStep;
        Put(spec, cam.position + dir * distance, Quaternion.Euler(0f, yaw, 0f));
        Carried.RemoveAt(0);
        return true;
    }

    private static float Angle(Vector3 dir) => System.MathF.Atan2(dir.x, dir.z) / Mathf.Deg2Rad;

    private static void Put(ItemSpec spec, Vector3 at, Quaternion rotation)
    {
        var go = spec.BuildModel();
        go.name = Host.Prefix + "placed_" + spec.Id;
        go.transform.position = at;
        go.transform.rotation = rotation;
        All.Add(new Placed { Spec = spec, Go = go });
    }

    /// <summary>The save's objects are gone with it.</summary>
    internal static void Clear()
    {
        foreach (var p in All) Object.Destroy(p.Go);
        All.Clear();
        Carried.Clear();
    }
}
