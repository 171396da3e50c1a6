using UnityEngine;

/// <summary>
/// Volumes from 0 to 1. Setting one keeps it and sets the mixer's exposed parameter of the same
/// name in decibels (20·log10 v, -80 at 0) on the music manager's mixer.
/// </summary>
public static class LANLANEX_AudioMixer
{
    static float s_Master = 1, s_Sound = 1, s_Music = 1;

    public static float MasterVolume { get { return s_Master; } set { s_Master = value; Apply("MasterVolume", value); } }
    public static float SoundVolume { get { return s_Sound; } set { s_Sound = value; Apply("SoundVolume", value); } }
    public static float MusicVolume { get { return s_Music; } set { s_Music = value; Apply("MusicVolume", value); } }

    static void Apply(string parameter, float volume)
    {
        var group = LANLANEX_GlobalReferencer.musicManager.mixerGroup;
        if (group != null)
            group.audioMixer.SetFloat(parameter, volume > 0 ? 20f * (float)System.Math.Log10(volume) : -80f);
    }
}
