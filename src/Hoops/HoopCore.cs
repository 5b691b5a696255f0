/*
 * Registers an arcade basketball machine as a placeable catalog item and wires it to the HoopGame
 * minigame. Initialization creates saved preferences for price, high score and tickets, then hands
 * the loader and the use and busy callbacks to the kit. Using the machine checks that the player
 * stands in a box in the machine's local space and starts a round. The round's end callback copies
 * HoopGame's totals back into the preferences and saves them. Frame, physics and GUI callbacks
 * forward to HoopGame only after the host reports it is ready.
 */
using HarmonyLib;
using MelonLoader;
using UnityEngine;
using WS_HP.WoodKit;
using FybCommon = WS_HP.FybCommon;

namespace Hoops;

/// <summary>
/// Hoop Heat - an arcade basketball machine for your place. 60 seconds, power shots,
/// tickets and a score board.
/// </summary>
public sealed class HoopCore : MelonLoader.MelonMod
{
    internal const string MachineId = "hp_machine";

    // tinted materials already handled this session
    private static readonly System.Collections.Generic.HashSet<int> Fixed = new System.Collections.Generic.HashSet<int>();


    /// <summary>
    /// These are created in OnInitializeMelon; Loaded and Use dereference the entries without null
    /// checks, so they depend on that setup having succeeded.
    /// </summary>
    private static MelonLoader.MelonPreferences_Category? _cat;
    private static MelonLoader.MelonPreferences_Entry<int>? _high, _tickets;
    private static MelonLoader.MelonPreferences_Entry<float>? _price;
    /// <summary>Loads a bundled model by its glb name, fixing materials.</summary>
    internal static GameObject Load(string file)
    {
        // The root is named after the file without its extension, e.g. "AB_Machine.glb" becomes
        // "AB_Machine", and the glTF model is parented under it as "Model".
        var root = new GameObject(file.Replace(".glb", ""));
        var model = GltfLoader.LoadEmbedded(file, root.transform);
        model.name = "Model";
        foreach (var r in root.GetComponentsInChildren<Renderer>(true))
            foreach (var mat in r.sharedMaterials)    // tint each shared material once
            {
                // Fixed.Add returns false for a material id already seen, so materials shared
                // between renderers or between repeated loads are converted only once rather than
                // shifted again on every load.
                if (mat == null || !Fixed.Add(mat.GetInstanceID())) continue;
                var fixedColor = mat.color.gamma;      // colors were read in linear - shift before lighting
                mat.color = fixedColor;
                // Materials with a _BaseColor property get the same color there too, so both color
                // slots match.
                if (mat.HasProperty("_BaseColor")) mat.SetColor("_BaseColor", fixedColor);
            }
        return root;
    }

    public override void OnInitializeMelon()
    {
        try
        {
            Host.Init(this, "HoopHeat", "Hoop Heat Arcade Basketball", "hp_",
                onLoaded: Loaded, onUnloading: Unloaded);
            _cat = MelonPreferences.GetCategory("HoopHeat") ?? MelonPreferences.CreateCategory("HoopHeat", "Hoop Heat Arcade Basketball");
            _price = _cat.CreateEntry("PriceMultiplier", 1f, "Price multiplier",
                "Multiplies the machine's price (1 = $1,500, 0 = free). Applies after a game restart.");
            _high = _cat.CreateEntry("HighScore", 0, "High score", "", true);
            _tickets = _cat.CreateEntry("Tickets", 0, "Tickets", "", true);

            // Negative multipliers are clamped to 0, and a missing entry falls back to 1.
            Kit.PriceMultiplier = () => Mathf.Max(0f, _price?.Value ?? 1f);
            HoopGame.Loader = Load;
            FybCommon.FortifyApi.SetNotifyIcon(MachineId);

            Catalog.Add(new ItemSpec
            {
                Id = MachineId, Name = "Hoop Heat Arcade Basketball", Price = 1500f,
                Kind = PlaceKind.Ground, StackLimit = 1, RotateStep = 15f,
                IconColor = new Color(0.05f, 0.12f, 0.35f),
                BuildModel = () => { var m = Load("AB_Machine.glb"); HoopGame.AddColliders(m); return m; },
                Description = "A full-size stand-up arcade basketball machine for your place. " +
                    "60 seconds, as many baskets as you can: click when the power meter hits the orange. " +
                    "2 points a basket, 3 in the last 10 seconds. Tickets and a high score on the board.",
            });
            Kit.Use[MachineId] = Use;
            // Reports the kit as busy while a round is running.
            Kit.Busy = () => HoopGame.Playing;
            Host.WhereToBuyNote = "Hoop Heat: the machine is at Dan's Hardware and Handy Hank's Hardware.";
            Host.Ok = true;
            LoggerInstance.Msg("Hoop Heat loaded. The machine is at the hardware stores.");
        }
        catch (System.Exception ex)
        {
            // This method never sets Host.Ok on failure, so OnFixedUpdate and OnGUI skip the game.
            LoggerInstance.Error("Hoop Heat couldn't start: " + ex.Message + ". It needs MelonLoader 0.7 and S1API (Bars fork) 3.2.3 or newer.");
        }
    }

    private static void Loaded()
    {
        // Copies the saved high score and ticket total into HoopGame when the host reports a load.
        HoopGame.High = _high.Value;
        HoopGame.TotalTickets = _tickets.Value;
    }

    private static void Unloaded() => HoopGame.Stop();

    /// <summary>
    /// Returns false when there is no placed object, no local player or a round already running;
    /// otherwise returns true with a hint for the prompt.
    /// </summary>
    private static bool Use(Placement.Placed p, RaycastHit hit, out string hint)
    {
        hint = null;
        var player = Il2CppScheduleOne.PlayerScripts.Player.Local;
        if (p?.Go == null || player == null || HoopGame.Playing) return false;
        var local = p.Go.transform.InverseTransformPoint(player.transform.position);
        // The play zone is a box in the machine's local space: z from -2.2 to 0.4 and x within 1.2
        // either side. A player at local (0.5, 0, -1) can play; one at (0, 0, 1) only sees this
        // hint.
        if (local.z > 0.4f || local.z < -2.2f || Mathf.Abs(local.x) > 1.2f)
        {
            hint = "Hoop Heat - stand at the front to play";
            return true;
        }
        var key = FybCommon.FortifyApi.UseKey;
        hint = $"[{key}] Play Hoop Heat    High score {_high.Value}    Tickets {_tickets.Value}";
        if (FybCommon.FortifyApi.KeyDown(key))
        {
            // Clears the previous end note before a new round starts.
            HoopGame.EndNote = "";
            HoopGame.Start(p.Go.transform, "HOOP HEAT", (score, tickets) =>
            {
                // On round end this reads HoopGame.High and TotalTickets rather than the
                // callback's score and tickets arguments, then writes them to disk; a failed save
                // is ignored.
                _high.Value = HoopGame.High;
                _tickets.Value = HoopGame.TotalTickets;
                HoopGame.EndNote = $"Total tickets {HoopGame.TotalTickets}";
                try { _cat.SaveToFile(false); } catch { }
            });
        }
        return true;
    }

    public override void OnUpdate()
    {
        // When Host.Update returns false, the game update is skipped for this frame.
        if (!Host.Update()) return;
        // Exceptions are logged at most once per 30 seconds of unscaled time, so a repeating error
        // does not flood the log.
        try { HoopGame.Update(); }
        catch (System.Exception ex) { if (Time.unscaledTime - _warnedAt > 30f) { _warnedAt = Time.unscaledTime; LoggerInstance.Warning("Hoop Heat: " + ex.Message + " " + ex.StackTrace); } }
    }

    public override void OnFixedUpdate()
    {
        if (!Host.Ok) return;
        try { HoopGame.FixedUpdate(); } catch { }
    }

    /// <summary>
    /// Starts at -100 so the first exception is logged at once: any unscaledTime from 0 gives a gap
    /// above 30.
    /// </summary>
    private static float _warnedAt = -100f;

    public override void OnGUI()
    {
        Host.DrawHint();
        // The hint is drawn before this check, so it shows even when the game is not ready or not
        // in game.
        if (!Host.Ok || !FybCommon.FortifyApi.InGame) return;
        try { HoopGame.Draw(); }
        catch { }
    }
}
