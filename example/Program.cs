// Plays MelonLoader's part: creates HoopCore, starts it, loads a save in the game's stand-in and
// runs frames while the player buys, places and plays the machine. Run it twice: the second run
// starts from the first run's high score and tickets.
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

MelonPreferences.Load();
var mod = new HoopCore();
mod.OnInitializeMelon();
Saves.Load(cash: 5000f);
Frames.Run(mod);

var shop = ShopInterface.AllShops.First(s => s.ShopName == "Dan's Hardware");
var listing = shop.Listings.Single();
Console.WriteLine($"{shop.ShopName} lists {listing.Name} at ${listing.Price:0}");
Console.WriteLine($"Bought: {shop.Buy(listing)}, cash left ${Il2CppScheduleOne.Money.MoneyManager.Instance!.cashBalance:0}");

// Look at the ground two metres ahead and click to place the machine there.
LookAt(new Vector3(0, 0, 2f));
Frames.Run(mod);
Hint("Carrying");
Input.ButtonsDown.Add(0);
Frames.Run(mod);
var machine = GameObject(HoopCore.MachineId);
Console.WriteLine($"Placed {machine.name} at {machine.transform.position}, " +
    $"{machine.GetComponentsInChildren<BoxCollider>(true).Length} colliders");

StandAt(new Vector3(0, 0, 4.6f), new Vector3(0, 1.5f, 2.9f));
Hint("Behind");
StandAt(new Vector3(0, 0, -0.8f), new Vector3(0, 1f, 0.3f));
Hint("Front");

// Round one: shoot whenever the meter is near the middle, until the time runs out.
Input.KeysDown.Add(KeyCode.E);
Frames.Run(mod);
Frames.For(mod, 3.2f);
Console.WriteLine("Countdown sounds: " + string.Join(" ", AudioSource.Played.Select(p => p.Clip).Where(c => c is "hp_beep" or "hp_go")));
Hud("Countdown over");
Shoot(60f);
Hud("Time up");
Boards();
Console.WriteLine(HoopGame.State());
Frames.For(mod, 4.2f);

// Round two: stop early with X after a few seconds.
StandAt(new Vector3(0, 0, -0.8f), new Vector3(0, 1f, 0.3f));
Input.KeysDown.Add(KeyCode.E);
Frames.Run(mod);
Frames.For(mod, 3.2f);
Shoot(4f);
Input.KeysDown.Add(KeyCode.X);
Frames.Run(mod);
Hud("Stopped with X");
Frames.For(mod, 4.2f);

Saves.Leave();
Frames.Run(mod);
Console.WriteLine("Left the save; round live: " + HoopGame.Playing);
Console.WriteLine($"--- {MelonPreferences.FilePath} ---\n" + File.ReadAllText(MelonPreferences.FilePath));

// Clicks whenever the HUD's meter is near the middle, until the round is over or time is spent.
void Shoot(float seconds)
{
    var end = Time.time + seconds;
    for (var shown = false; Time.time < end && !HoopGame.State().StartsWith("st=Over");)
    {
        if (Math.Abs(HoopGame.Meter - 0.5f) < 0.03f && HoopGame.State().Contains("held=True")) Input.ButtonsDown.Add(0);
        Frames.Run(mod);
        if (!shown && seconds > 20f && end - Time.time < 40f) { shown = true; Hud("Mid-round"); Boards(); }
    }
}

void LookAt(Vector3 point) => PlayerSingleton<PlayerCamera>.Instance!.LookAt(point, 0f);

// Places the player (a machine-space spot) and turns the eyes to a machine-space point.
void StandAt(Vector3 spot, Vector3 look)
{
    Player.Local!.transform.position = machine.transform.TransformPoint(spot);
    LookAt(machine.transform.TransformPoint(look));
    Frames.Run(mod);
}

void Hint(string where) => Console.WriteLine($"{where}: hint \"{string.Join(" | ", GUI.Labels)}\"");
void Hud(string when) => Console.WriteLine($"{when}: HUD " + string.Join(" | ", GUI.Labels.Distinct()));

void Boards()
{
    var box = machine.transform.Find("hp_Score")!;
    Console.WriteLine("Boards: " + string.Join("  ", new[] { "Score", "Time", "High" }
        .Select(n => $"{n} {box.Find(n)!.gameObject.GetComponent<TextMesh>()!.text}")));
}

static GameObject GameObject(string id) =>
    WS_HP.WoodKit.Placement.All.Single(p => p.Spec.Id == id).Go;
