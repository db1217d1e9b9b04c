/*
 * Shows document content in a panel that fades through a CanvasGroup, with a private four-step
 * state guarding each fade. DoLoadDoc opens a doc scene, moves its GAPDoc object under Content and
 * unloads the scene. DoShow then fades in from Hidden, and DoHideClearAndDisable fades out,
 * destroys the loaded children, resets layout and zoom, and deactivates the object. Each fade
 * returns at once when the state does not match, so show and hide must alternate.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(CanvasGroup))]
public class GAPDocViewer: MonoBehaviour
{
    public float FadeDuration = 2f;

    public CanvasGroup CanvasGroup;
    public RectTransform Content;
    public GAPZoomScrollRect ZoomScroll;

    private void Awake()
    {
        if(CanvasGroup == null || Content == null || ZoomScroll == null)
        {
            Debug.LogError("CanvasGroup, Content, and/or ZoomScroll not setup.");
        }

        // Disable at first awake only
        if (gameObject.activeInHierarchy)
        {
            // Starting inactive keeps the panel hidden until DoShow or DoLoadDoc turns it back on.
            gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Hidden is the enum's first member, so this starts as Hidden and the first DoShow passes its
    /// check.
    /// </summary>
    DocState _state;
    public IEnumerator DoShow()
    { if(_state != DocState.Hidden)
        {
            Debug.LogError("Can't show, not in hidden or disabled state.");
            yield break;
        }

        // make sure this game object is active before trying to start a coroutine here
        if(!gameObject.activeInHierarchy)
        {
            gameObject.SetActive(true);
        }

        _state = DocState.FadeIn;

        float t = 0f;
        // With FadeDuration 2 at 60 fps, each frame adds about 0.017 to t, so alpha is about 0.5
        // after one second. A zero or negative duration skips the loop, and the line after it sets
        // alpha straight to 1.
        while (t < FadeDuration)
        {
            t += Time.deltaTime;
            var lerp = Mathf.Clamp01(t / FadeDuration);
            CanvasGroup.alpha = lerp;
            yield return null;
        }

        CanvasGroup.alpha = 1f;

        _state = DocState.Enabled;
    }

    public void HideClearAndDisable()
    {
        StartCoroutine(DoHideClearAndDisable());
    }

    public IEnumerator DoHideClearAndDisable()
    {
        if (_state != DocState.Enabled)
        {
            yield break;
        }

        yield return DoHide();

        ClearContent();

        gameObject.SetActive(false);
    }

    /// <summary>
    /// Fades out only, without clearing content or disabling.
    /// </summary>
    public IEnumerator DoHide()
    {
        if (_state != DocState.Enabled)
        {
            Debug.LogError("Can't hide, not in enabled state.");
            yield break;
        }

        _state = DocState.FadeOut;

        float t = 0f;
        while (t < FadeDuration)
        {
            t += Time.deltaTime;
            // This counts down: at t = 0.5 with a duration of 2, alpha is 0.75.
            var lerp = Mathf.Clamp01((FadeDuration - t) / FadeDuration);
            CanvasGroup.alpha = lerp;
            yield return null;
        }

        CanvasGroup.alpha = 0;

        _state = DocState.Hidden;
    }

    public IEnumerator DoWaitUntilHiddenAndDisabled()
    {
        // Ends as soon as either condition holds. After a plain DoHide the object is still active,
        // but the state is already Hidden.
        while (_state != DocState.Hidden && gameObject.activeInHierarchy)
            yield return null;
    }

    private void ResetContentTransform()
    {
        // A top-center pivot with a zero anchored position lines the content's top edge up with
        // its anchor.
        Content.pivot = new Vector2(0.5f, 1f);
        Content.localScale = Vector3.one;
        Content.anchoredPosition = Vector2.zero;
    }

    private void ClearContent()
    {
        // Unload
        int childCount = Content.transform.childCount;
        // destroy!
        for (int i = childCount - 1; i >= 0; --i)
        {
            Transform child = Content.transform.GetChild(i);
            Destroy(child.gameObject);
        }

        Resources.UnloadUnusedAssets();

        ResetContentTransform();

        // Reset zoom scroll
        ZoomScroll.ResetValues();
    }

    private enum DocState
    {
        Hidden, FadeIn, Enabled, FadeOut
    }

    public IEnumerator DoLoadDoc(string scene_name)
    {
        // Any child left from an earlier document blocks the load. DoHideClearAndDisable removes
        // those children.
        if(Content.transform.childCount > 0)
        {
            Debug.LogError("Please clear the doc viewer first.");
            yield break;
        }

        if (!gameObject.activeInHierarchy)
        {
            gameObject.SetActive(true);
        }

        // load selected scene async
        // wait for async, load time should be borderline imperceptible since it's async
        bool progress = true;
        // The callback runs only when the load fails; the yielded call returns once the load is done.
        yield return GAPScene.LoadDocScene(scene_name, () => { progress = false; });
        // The flag is cleared only by the failure callback, so the method stops here without
        // reparenting or unloading.
        if (!progress)
            yield break;

        // wrap!
        GAPDoc doc = FindObjectOfType<GAPDoc>();
        if (doc != null)
        {
            // Parenting under Content moves the object out of the doc scene, so it is not removed
            // when that scene is unloaded below.
            doc.transform.SetParent(Content);
            doc.transform.localScale = Vector3.one;
        }
        ResetContentTransform();

        // scene is loaded, now unload doc scene
        progress = true;
        yield return GAPScene.UnloadDocScene( () => { progress = false; } );
    }
}
