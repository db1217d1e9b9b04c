/*
 * Routes music and sound requests to two GAPAudioTrack components. Index 0 is the background track
 * and index 1 the foreground. Each method forwards its arguments unchanged to the matching track.
 */
using System.Collections.Generic;
using UnityEngine;

public class GAPAudio : MonoBehaviour
{
    public List<GAPAudioTrack> Tracks;

    private void Start()
    {
        // Only logs the mismatch; later calls still index Tracks[0] and Tracks[1].
        if (Tracks.Count != 2)
        {
            Debug.LogError("Expecting two tracks. Not found.");
        }
    }

    public void CrossFadeBackground(string[] newClips, float volume, float duration, bool loop)
    {
        Tracks[0].CrossFadeOnTrack(newClips, volume, duration, loop);
    }

    public void PlayBackground(string[] newClips, float volume, float duration, bool loop)
    {
        Tracks[0].FadeInOnTrack(newClips, volume, duration, loop);
    }

    public void StopBackground(float duration)
    {
        Tracks[0].FadeOutAllOnTrack(duration);
    }

    public void PlayForeground(string[] newClips, float volume, float duration, bool loop)
    {
        Tracks[1].FadeInOnTrack(newClips, volume, duration, loop);
    }

    public void CrossFadeForeground(string[] newClips, float volume, float duration, bool loop)
    {
        Tracks[1].CrossFadeOnTrack(newClips, volume, duration, loop);
    }

    public void StopForeground(float duration)
    {
        Tracks[1].FadeOutAllOnTrack(duration);
    }

    /// <summary>
    /// Only the foreground track exposes cleanup of sources that have stopped playing.
    /// </summary>
    public void CleanupForeground()
    {
        Tracks[1].CleanupTrack();
    }

    public void StopAll(float duration)
    {
        Tracks[0].FadeOutAllOnTrack(duration);
        Tracks[1].FadeOutAllOnTrack(duration);
    }
}
