/*
 * Plays audio clips loaded from Resources on one GameObject, giving each clip its own added
 * AudioSource. Every AudioSource is tracked in a list. Each public operation first calls
 * StopAllCoroutines, so any fade already running on the track halts at its current volume.
 * Fade-outs stop their source, then remove it from the list and destroy the component. Passing
 * several clips at once plays them layered.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class GAPAudioTrack : MonoBehaviour
{
    private List<AudioSource> _audioSources = new List<AudioSource>();

    /// <summary>
    /// Sources not owned by this track are ignored.
    /// </summary>
    public void RemoveSource(AudioSource a)
    {
        if (_audioSources.Contains(a))
        {
            _audioSources.Remove(a);
            Destroy(a);
        }
    }

    public void CrossFadeOnTrack(string[] newClips, float volume, float duration, bool loop)
    {
        StopAllCoroutines();

        // A copy is iterated because a zero-duration fade-out runs its callback synchronously
        // inside StartCoroutine, and RemoveSource then edits _audioSources during the loop.
        foreach (AudioSource a in new List<AudioSource>(_audioSources))
        {
            StartCoroutine(
                DoFadeOut(a, 
                duration, 
                () =>
                {
                    // Each iteration captures its own source, so every callback removes the source
                    // it faded.
                    RemoveSource(a);
                }
                )
            );
        }

        // A null clip array only fades out the current sources, leaving silence.
        if (newClips != null)
        {
            foreach (string clip in newClips)
            {
                FadeIn(
                    clip,
                    volume,
                    duration,
                    loop
                    );
            }
        }
    }

    /// <summary>
    /// Adds new sources alongside the ones already playing, without fading those out.
    /// </summary>
    public void FadeInOnTrack(string[] newClips, float volume, float duration, bool loop)
    {
        StopAllCoroutines();

        if (newClips != null)
        {
            foreach (string clip in newClips)
            {
                FadeIn(
                    clip,
                    volume,
                    duration,
                    loop
                    );
            }
        }
    }

    public void FadeOutAllOnTrack(float duration)
    {
        StopAllCoroutines();

        foreach (AudioSource a in new List<AudioSource>(_audioSources))
        {
            StartCoroutine(
                DoFadeOut(a, 
                duration, 
                () =>
                {
                    RemoveSource(a);
                }
                )
            );
        }
    }

    public void CleanupTrack()
    {
        // Walks backwards so removing an entry does not shift the entries still to be visited.
        for (int i = _audioSources.Count - 1; i >= 0; --i)
        {
            AudioSource src = _audioSources[i];
            if (src.isPlaying == false)
            {
                RemoveSource(src);
            }
        }
    }

    private void FadeIn(string audioClipPath, float volume, float duration, bool loop)
    {
        // A null path is skipped without a log.
        if (audioClipPath != null)
        {
            AudioClip a = (Resources.Load(audioClipPath, typeof(AudioClip)) as AudioClip);
            if (a != null)
            {
                AudioSource newSrc = gameObject.AddComponent<AudioSource>();
                newSrc.playOnAwake = false;
                newSrc.clip = a;
                newSrc.loop = loop;

                _audioSources.Add(newSrc);

                // A zero or negative duration starts the clip at full target volume immediately.
                if (duration > 0)
                {
                    StartCoroutine(
                        DoFadeIn(
                            newSrc,
                            volume,
                            duration
                            )
                        );
                }
                else
                {
                    newSrc.volume = volume;
                    newSrc.Play();
                }
            }
            else
            {
                Debug.LogError($"Audio clip not found: {audioClipPath}");
            }
        }
    }

    public static IEnumerator DoFadeOut(AudioSource source, float duration, System.Action onDone)
    {
        // Volume falls linearly from its current level; a start of 0.8 over 2 seconds gives 0.6 at
        // 0.5 seconds.
        float startV = source.volume;
        for (float t = 0f; t < duration; t += Time.deltaTime)
        {
            float tScaled = 1f - (t / duration);
            source.volume = tScaled * startV;
            yield return null;
        }
        source.volume = 0;
        source.Stop();

        if (onDone != null)
        {
            onDone();
        }
    }

    /// <summary>
    /// Restarts the source from volume 0 and ramps linearly to targetVolume, snapping to it when
    /// time runs out.
    /// </summary>
    public static IEnumerator DoFadeIn(AudioSource source, float targetVolume, float duration)
    {
        source.volume = 0;
        source.Play();
        for (float t = 0f; t < duration; t += Time.deltaTime)
        {
            float tScaled = (t / duration);
            source.volume = targetVolume * tScaled;
            yield return null;
        }
        source.volume = targetVolume;
    }
}
