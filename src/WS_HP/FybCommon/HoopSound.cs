using System;
using Schedule2.Game;
using UnityEngine;

namespace WS_HP.FybCommon;

/// <summary>
/// The machine's sounds, synthesized in code so the mod ships no audio files. Each clip is made on
/// first use and kept.
/// </summary>
public static class HoopSound
{
    private const int Rate = 22050;
    private static AudioClip? _beep, _go, _toss, _swish, _buzzer, _tickets, _clank, _board, _bounce;

    public static AudioClip? Beep => _beep ??= Make("hp_beep", 0.12f, t => Tone(880f, t));
    public static AudioClip? Go => _go ??= Make("hp_go", 0.35f, t => Tone(1320f, t));
    public static AudioClip? Toss => _toss ??= Make("hp_toss", 0.15f, t => Noise() * 0.4f);
    public static AudioClip? Swish => _swish ??= Make("hp_swish", 0.3f, t => Noise() * 0.6f);
    public static AudioClip? Buzzer => _buzzer ??= Make("hp_buzzer", 0.8f, t => MathF.Sign(Tone(110f, t)) * 0.5f);
    // A rising run of three notes, like tickets feeding out.
    public static AudioClip? Tickets => _tickets ??= Make("hp_tickets", 0.45f, t => Tone(660f * (1 + (int)(t / 0.15f) * 0.25f), t));
    public static AudioClip? Clank => _clank ??= Make("hp_clank", 0.25f, t => (Tone(620f, t) + Tone(1470f, t)) * 0.5f);
    public static AudioClip? Board => _board ??= Make("hp_board", 0.15f, t => Tone(140f, t));
    public static AudioClip? Bounce => _bounce ??= Make("hp_bounce", 0.1f, t => Tone(90f, t));

    public static void Play(AudioClip? clip, Vector3 at, float volume)
    {
        if (clip != null) AudioSource.PlayClipAtPoint(clip, at, volume);
    }

    private static readonly System.Random Rng = new();
    private static float Noise() => (float)(Rng.NextDouble() * 2 - 1);
    private static float Tone(float hz, float t) => MathF.Sin(2f * MathF.PI * hz * t);

    /// <summary>One mono clip of <paramref name="seconds"/>, fading out so it ends without a click.</summary>
    private static AudioClip? Make(string name, float seconds, Func<float, float> wave)
    {
        var n = (int)(seconds * Rate);
        var data = new float[n];
        for (var i = 0; i < n; i++) data[i] = wave(i / (float)Rate) * (1f - i / (float)n);
        var clip = Sfx.Create(name, n, 1, Rate, false);
        return Sfx.SetData(clip, data, 0) ? clip : null;
    }
}
