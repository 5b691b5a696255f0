using System;
using System.IO;
using System.Linq;
using Hoops;
using Il2CppScheduleOne;
using Il2CppScheduleOne.DevUtilities;
using Il2CppScheduleOne.PlayerScripts;
using Il2CppScheduleOne.UI;
using MelonLoader;
using UnityEngine;
using WS_HP.WoodKit;
using Xunit;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Hoops.Tests;

/// <summary>
/// Plays the host's part for one test: a fresh start of HoopCore on its own preferences file,
/// a loaded save, and the player's moves. Leaving the save at the end resets the kit.
/// </summary>
public sealed class Play : IDisposable
{
    public readonly HoopCore Mod = new();
    public readonly string Prefs = Path.Combine(Path.GetTempPath(), $"hoops-{Guid.NewGuid():N}.cfg");

    public Play(string prefs = "", float cash = 5000f)
    {
        File.WriteAllText(Prefs, prefs);
        MelonPreferences.FilePath = Prefs;
        MelonPreferences.Load();
        NotificationsManager.Shown.Clear();
        Mod.OnInitializeMelon();
        Saves.Load(cash);
        Frame();
    }

    public void Frame(KeyCode key = KeyCode.None, bool click = false)
    {
        if (key != KeyCode.None) Input.KeysDown.Add(key);
        if (click) Input.ButtonsDown.Add(0);
        Frames.Run(Mod);
    }

    public void For(float seconds) => Frames.For(Mod, seconds);

    public ShopListing Listing(string shop) => ShopInterface.AllShops.Single(s => s.ShopName == shop).Listings.Single();

    /// <summary>Buys at Dan's and puts the machine down two metres ahead of the player.</summary>
    public GameObject Place()
    {
        ShopInterface.AllShops[0].Buy(Listing("Dan's Hardware"));
        PlayerSingleton<PlayerCamera>.Instance!.LookAt(new Vector3(0, 0, 2f), 0f);
        Frame(click: true);
        return Placement.All.Single().Go;
    }

    /// <summary>Puts the player at a machine-space spot, looking at a machine-space point.</summary>
    public string StandAt(GameObject machine, Vector3 spot, Vector3 look)
    {
        Player.Local!.transform.position = machine.transform.TransformPoint(spot);
        PlayerSingleton<PlayerCamera>.Instance!.LookAt(machine.transform.TransformPoint(look), 0f);
        Frame();
        return Hud;
    }

    /// <summary>Places the machine, stands at its front and presses the use key.</summary>
    public GameObject StartRound()
    {
        var machine = Place();
        StandAt(machine, new Vector3(0, 0, -0.8f), new Vector3(0, 1f, 0.3f));
        Frame(KeyCode.E);
        return machine;
    }

    /// <summary>Runs past the countdown, then shoots at the meter's middle and waits for the ball.</summary>
    public void Basket()
    {
        if (HoopGame.State().StartsWith("st=Countdown")) For(3.1f);
        Assert.StartsWith("shot", HoopGame.DevShot(0.5f));
        For(1.5f);
    }

    public string Hud => string.Join(" | ", GUI.Labels);
    public static string Board(GameObject machine, string name) =>
        machine.transform.Find("hp_Score/" + name)!.gameObject.GetComponent<TextMesh>()!.text;

    public void Dispose()
    {
        Saves.Leave();
        Frame();
        File.Delete(Prefs);
    }
}
