/*
 * Fades a full-screen CanvasGroup in and out. The static ActiveBlackscreen points at the live
 * instance for other code to reach. The fades are coroutines for callers to run.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class GAPBlackscreen : MonoBehaviour
{
    public CanvasGroup BlackscreenCanvasGroup;

    public void Start()
    {
        BlackscreenCanvasGroup.alpha = 0f;
    }

    static public GAPBlackscreen ActiveBlackscreen { get; set; }

    private void Awake()
    {
        // Set in Awake so the reference exists before any Start runs.
        ActiveBlackscreen = this;
    }

    private void OnDestroy()
    {
        ActiveBlackscreen = null;
    }

    public IEnumerator DoShow(float duration)
    {
        // Activated first because an inactive object cannot show the overlay, and DoHide
        // deactivates it.
        if (gameObject.activeInHierarchy == false)
        {
            gameObject.SetActive(true);
        }
        float t = 0;
        while (t < duration)
        {
            t += Time.deltaTime;
            // Alpha rises linearly and is clamped, so a frame that overshoots the duration still
            // gives 1.
            float tScaled = Mathf.Clamp01(t / duration);

            BlackscreenCanvasGroup.alpha = tScaled;

            yield return null;
        }
        BlackscreenCanvasGroup.alpha = 1f;
    }

    public IEnumerator DoHide(float duration)
    {
        float t = 0;
        while (t < duration)
        {
            t += Time.deltaTime;
            // Ramps from near 1 down to 0 whatever the alpha was before, then deactivates the
            // object.
            float tScaled = Mathf.Clamp01((duration - t) / duration);

            BlackscreenCanvasGroup.alpha = tScaled;

            yield return null;
        }
        BlackscreenCanvasGroup.alpha = 0f;
        gameObject.SetActive(false);
    }
}
