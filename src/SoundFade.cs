/*
 * Plays and stops the AudioSource on a music object and keeps one track per channel number.
 * setMusic stores a track under its channel and starts it. resetMusic stops that channel's track
 * and forgets it, and does nothing when the channel is empty.
 */
using System.Collections.Generic;
using UnityEngine;

// A music track.
public class SoundFade : MonoBehaviour
{
    public void play()
    {
        GetComponent<AudioSource>().Play();
    }

    public void stop()
    {
        GetComponent<AudioSource>().Stop();
    }
}

// The music playing on each channel.
public static class ScreenState
{
    private static Dictionary<int, SoundFade> music = new Dictionary<int, SoundFade>();

    public static void setMusic(SoundFade fade, int channel)
    {
        music[channel] = fade;
        fade.play();
    }

    public static void resetMusic(int channel)
    {
        if (music.TryGetValue(channel, out SoundFade fade))
        {
            fade.stop();
            music.Remove(channel);
        }
    }
}
