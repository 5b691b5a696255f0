/*
 * Checks the rules that the job tests depend on, using the same Play helper: when baskets are
 * worth 2 or 3 points, the ticket minimum and ties for the high score, refused starts and the end
 * card's lifetime, how stray balls are returned, and how bundled resources are opened.
 */
using System.IO;
using System.Linq;
using Il2CppScheduleOne.DevUtilities;
using Il2CppScheduleOne.PlayerScripts;
using UnityEngine;
using Xunit;

namespace Hoops.Tests;

/// <summary>The rules the jobs rest on: points, tickets, the high score, the round's life and the balls.</summary>
public class RuleTests
{
    [Fact]
    public void Basket_IsTwoPointsUntil50SecondsThenThree()
    {
        using var play = new Play();
        var machine = play.StartRound();
        play.Basket();
        Assert.Equal("2", Play.Board(machine, "Score"));
        // Basket leaves the clock 1.5 s into play. Another 49.5 s brings it to 51 s, past 50, so
        // the next basket adds 3 and 2 + 3 gives 5.
        play.For(49.5f);
        play.Basket();
        Assert.Equal("5", Play.Board(machine, "Score"));
        Assert.Contains("+3  HEAT!", play.Hud);
    }

    [Fact]
    public void End_TieKeepsHighScoreAndGivesAtLeastOneTicket()
    {
        using var play = new Play("HoopHeat.HighScore = 0");
        play.StartRound();
        // X during the countdown ends the round with no shots taken.
        play.Frame(KeyCode.X);
        // A score of 0 equal to the high score of 0 still earns one ticket, and the high score is
        // not reported as new.
        Assert.Contains("0 of 0 shots    1 tickets | High score 0    Total tickets 1", play.Hud);
        Assert.DoesNotContain("NEW HIGH SCORE!", play.Hud);
        Assert.Contains("HoopHeat.HighScore = 0", File.ReadAllText(play.Prefs));
    }

    [Fact]
    public void Start_IsRefusedWhileRoundLivesAndStopComesAfterEndCard()
    {
        using var play = new Play();
        var machine = play.StartRound();
        play.Basket();
        // E during a live round must not restart it.
        play.Frame(KeyCode.E);
        play.Frame(KeyCode.X);
        HoopGame.Start(machine.transform, "AGAIN", (_, _) => { });
        // After X, a direct Start call is refused too, and the finished round keeps its score of
        // 2.
        Assert.StartsWith("st=Over score=2", HoopGame.State());
        // At 3.8 s after X the end card is still shown and the player is held in place; by 4.2 s
        // the round is gone and movement is back.
        play.For(3.8f);
        Assert.Contains("FINAL SCORE", play.Hud);
        Assert.False(PlayerSingleton<PlayerMovement>.Instance!.CanMove);
        play.For(0.4f);
        Assert.False(HoopGame.Playing);
        Assert.DoesNotContain("FINAL SCORE", play.Hud);
        Assert.True(PlayerSingleton<PlayerMovement>.Instance!.CanMove);
        Assert.DoesNotContain(Rigidbody.All, b => !b.gameObject.Destroyed && b.name == "hp_Ball");
    }

    [Fact]
    public void Ball_OutOfBoundsReturnsAtOnceAndWedgedAfterAMoment()
    {
        using var play = new Play();
        var m = play.StartRound().transform;
        // Only non-kinematic balls are in play, so only those are moved out of place.
        var loose = Rigidbody.All.Where(b => !b.gameObject.Destroyed && b.name == "hp_Ball" && !b.isKinematic).ToArray();
        // z 3.5 in machine space is out of bounds, and one frame is enough to bring the ball back
        // in front of z 0.75.
        loose[0].transform.position = m.TransformPoint(new Vector3(0, 1.5f, 3.5f));
        var wedged = loose[1];
        // A kinematic ball with no velocity counts as wedged: it stays at z 2 for 1 s, and by 1.3
        // s it has been returned to z 0.36 and within 0.3 of the centre line.
        wedged.isKinematic = true;
        wedged.velocity = Vector3.zero;
        wedged.transform.position = m.TransformPoint(new Vector3(0, 1.5f, 2f));
        play.Frame();
        Assert.True(m.InverseTransformPoint(loose[0].transform.position).z < 0.75f);
        play.For(1f);
        Assert.Equal(2f, m.InverseTransformPoint(wedged.transform.position).z, 3);
        play.For(0.3f);
        var back = m.InverseTransformPoint(wedged.transform.position);
        Assert.Equal(0.36f, back.z, 3);
        Assert.InRange(back.x, -0.3f, 0.3f);
    }

    [Theory]
    [InlineData("hoop.txt")]
    [InlineData("hoop.txt.gz")]
    public void ResOpen_UnpacksGzipAndPassesPlainThrough(string name)
    {
        // The plain file and its .gz form must both read back as the same text, and a missing name
        // gives null.
        using var stream = Schedule2.Res.Open(name)!;
        Assert.Equal("hoop", new StreamReader(stream).ReadToEnd());
        Assert.Null(Schedule2.Res.Open("missing.glb"));
    }
}
