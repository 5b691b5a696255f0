/*
 * Thin wrappers around AudioClip.Create and SetData that take Il2Cpp interop arrays.
 */
using Il2CppInterop.Runtime.InteropTypes.Arrays;
using UnityEngine;

namespace Schedule2.Game;

/// <summary>Interop wrappers for AudioClip.Create and SetData.</summary>
internal static class Sfx
{
    public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) =>
        AudioClip.Create(name, lengthSamples, channels, frequency, stream);

    /// <summary>
    /// A null clip returns false without calling SetData.
    /// </summary>
    public static bool SetData(AudioClip clip, Il2CppStructArray<float> data, int offset) =>
        clip != null && clip.SetData(data, offset);
}
