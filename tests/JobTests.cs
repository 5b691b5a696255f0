/*
 * Runs the mod end to end through the Play helper: each test writes a preferences text, loads a
 * save, places or starts a machine, advances frames and checks the HUD labels, the scoreboard
 * texts, shop listings, notifications and the saved preferences file. Play loads the save with
 * 5000 cash unless told otherwise, and on disposal it leaves the save and deletes its temp file.
 * The shops, notifications, played sounds and placements are static and shared between tests,
 * which is why Play.cs turns off parallel test runs.
 */
using System.IO;
using System.Linq;
using Il2CppScheduleOne.Money;
using Il2CppScheduleOne.UI;
using UnityEngine;
using WS_HP.WoodKit;
using Xunit;

namespace Hoops.Tests;

/// <summary>One test a job, through HoopCore as MelonLoader and the game join it.</summary>
public class JobTests
{
    /// <summary>
    /// A multiplier of 0.5 giving 750 means a base price of 1500; a multiplier of -2 must give 0
    /// rather than a negative price.
    /// </summary>
    [Theory]
    [InlineData("HoopHeat.PriceMultiplier = 0.5", 750f)]
    [InlineData("HoopHeat.PriceMultiplier = -2", 0f)]
    public void StartUp_ListsMachineAtHardwareStoresForPriceTimesMultiplier(string prefs, float price)
    {
        using var play = new Play(prefs);
        Assert.Equal(price, play.Listing("Dan's Hardware").Price);
        Assert.Equal(price, play.Listing("Handy Hank's Hardware").Price);
        // The machine is listed only at the two hardware stores, so Gas-Mart has to stay empty.
        Assert.Empty(ShopInterface.AllShops.Single(s => s.ShopName == "Gas-Mart").Listings);
    }

    [Fact]
    public void LoadingSave_ReadsSavedProgressAndShowsWhereToBuyOnce()
    {
        // Each preference is one "key = value" line.
        using var play = new Play("HoopHeat.HighScore = 30\nHoopHeat.Tickets = 7");
        var machine = play.Place();
        Assert.Contains("High score 30    Tickets 7", play.StandAt(machine, new Vector3(0, 0, -0.8f), new Vector3(0, 1f, 0.3f)));
        // The save is left and loaded again, and Assert.Single below checks that the where-to-buy
        // notice is shown once across both loads.
        Il2CppScheduleOne.Saves.Leave();
        play.Frame();
        Il2CppScheduleOne.Saves.Load(0f);
        play.Frame();
        Assert.Single(NotificationsManager.Shown, n => n.Contains("Dan's Hardware") && n.EndsWith("[hp_machine]"));
    }

    [Fact]
    public void Placing_TakesMoneyAndBuildsMachineWithCollidersAndBoards()
    {
        using var play = new Play();
        var machine = play.Place();
        // 5000 starting cash minus the 1500 price.
        Assert.Equal(3500f, MoneyManager.Instance!.cashBalance);
        // Comparing ToString output checks to two decimals, so small float errors from the
        // rotation math don't fail the test.
        Assert.Equal(new Vector3(0, 0, 2f).ToString(), machine.transform.position.ToString());
        Assert.NotNull(machine.transform.Find("Model"));
        Assert.Equal(0.906f, machine.GetComponentsInChildren<Renderer>(true).Single().sharedMaterials[0].color.r, 3);
        Assert.Equal(28, machine.GetComponentsInChildren<BoxCollider>(true).Length);
        Assert.Equal("0", Play.Board(machine, "High"));
    }

    [Fact]
    public void Using_FromBehindHintsFrontAndFromFrontOffersPlay()
    {
        using var play = new Play();
        var machine = play.Place();
        // Machine-space z 4.6 is behind the machine, while the front spot used elsewhere is z
        // -0.8.
        Assert.Equal("Hoop Heat - stand at the front to play", play.StandAt(machine, new Vector3(0, 0, 4.6f), new Vector3(0, 1.5f, 2.9f)));
        Assert.Equal("[E] Play Hoop Heat    High score 0    Tickets 0", play.StandAt(machine, new Vector3(0, 0, -0.8f), new Vector3(0, 1f, 0.3f)));
    }

    [Fact]
    public void Round_BeepsCountsDownAndScoresBaskets()
    {
        using var play = new Play();
        // Played is shared between tests, so it is cleared before counting this round's countdown
        // sounds.
        AudioSource.Played.Clear();
        var machine = play.StartRound();
        Assert.Contains("3", play.Hud);
        play.For(3.1f);
        var countdown = AudioSource.Played.Select(p => p.Clip).Where(c => c is "hp_beep" or "hp_go");
        // The Where filter drops every other clip, so this checks exactly four beeps and then the
        // go sound, in that order.
        Assert.Equal(new[] { "hp_beep", "hp_beep", "hp_beep", "hp_beep", "hp_go" }, countdown);
        Assert.Contains("SHORT", play.Hud);
        play.Basket();
        play.Basket();
        Assert.Equal("4", Play.Board(machine, "Score"));
        Assert.Contains("SCORE 4    TIME 5", play.Hud);
        Assert.Contains("HOOP HEAT", play.Hud);
    }

    [Fact]
    public void EndingByTime_ShowsEndCardAndSavesProgress()
    {
        using var play = new Play("HoopHeat.Tickets = 5");
        var machine = play.StartRound();
        play.Basket();
        // A shot released just before the buzzer drops through the rim under the end card.
        play.For(58.2f);
        Assert.StartsWith("shot", HoopGame.DevShot(0.5f));
        play.For(2f);
        Assert.Equal("0", Play.Board(machine, "Time"));
        // The late shot counts as a shot taken ("1 of 2 shots") but adds nothing, so the score
        // stays at 2.
        Assert.Equal("2", Play.Board(machine, "Score"));
        // The 5 saved tickets plus the 1 won give 6. Like the X test below, where a score of 6
        // gives 3 tickets, the numbers match one ticket per two points.
        Assert.Contains("FINAL SCORE | 2 | 1 of 2 shots    1 tickets | NEW HIGH SCORE!    Total tickets 6", play.Hud);
        var saved = File.ReadAllText(play.Prefs);
        Assert.Contains("HoopHeat.HighScore = 2", saved);
        Assert.Contains("HoopHeat.Tickets = 6", saved);
    }

    [Fact]
    public void EndingByX_GivesTicketsForScoreSoFarAndSaves()
    {
        using var play = new Play();
        play.StartRound();
        play.For(3.1f);
        for (var i = 0; i < 3; i++) play.Basket();
        // X ends the round early, after three baskets worth 2 each.
        play.Frame(KeyCode.X);
        Assert.Contains("3 of 3 shots    3 tickets", play.Hud);
        Assert.Contains("HoopHeat.Tickets = 3", File.ReadAllText(play.Prefs));
    }

    [Fact]
    public void LeavingSave_StopsLiveRound()
    {
        using var play = new Play();
        play.StartRound();
        Assert.True(HoopGame.Playing);
        Il2CppScheduleOne.Saves.Leave();
        play.Frame();
        Assert.False(HoopGame.Playing);
        // Leaving the save also removes the placed machine.
        Assert.Empty(Placement.All);
    }
}
