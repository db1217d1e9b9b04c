/*
 * Shows narration text through a Fungus Writer and fades its own panel every frame. DoNarrate
 * stops any write in progress and waits for it to end, resets the punch object's position, sets
 * whether to fade when done and starts the write. In LateUpdate the alpha moves toward 1 while
 * writing and, once writing stops and a short cooldown runs out, toward 0 if fading is enabled; at
 * zero the object deactivates. Dialog input is ignored unless the panel is fully opaque, and the
 * continue button shows only while the writer waits for input.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(GraphicRaycaster))]
public class GAPNarrator : MonoBehaviour
{
    public float FadeDuration = 0.25f;
    public Fungus.WriterAudio WriterAudio;
    public Fungus.Writer Writer;
    public Image OutlineDialogue;
    public CanvasGroup CanvasGroup;
    public Button ContinueButton;
    public Fungus.DialogInput DialogInput;

    //If true once all passages have finished we'll fade out the dialog, otherwise we 
    //just do nothing and another passage will fade it in.
    private bool _fadeWhenDone = true;

    public static GAPNarrator Instance;

    public GameObject PunchObject;

    float _targetAlpha;
    /// <summary>
    /// Set to 0.1 s while writing and counted down afterwards, so brief gaps between writes do not
    /// start a fade.
    /// </summary>
    float _fadeCoolDownTimer;
    public Vector3 _originalAnchorPos;

    int _count;

    void Awake()
    {
        Instance = this;
        if (DialogInput == null ||
            Writer == null ||
            CanvasGroup == null ||
            OutlineDialogue == null ||
            PunchObject == null)
        {
            Debug.LogError("GAPDialogue has not been setup correctly. Missing component reference, check scene.");
            return;
        }
    }

    void OnDestroy()
    {
        Instance = null;
    }

    protected virtual void Start()
    {
        CanvasGroup.alpha = 0f;
        _originalAnchorPos = PunchObject.transform.localPosition;
    }

    void UpdateAlpha()
    {
        if (Writer.IsWriting)
        {
            _targetAlpha = 1f;
            _fadeCoolDownTimer = 0.1f;
        }
        else
        {
            // The Max clamp brings the timer to exactly 0, so the fade begins on the frame after
            // the cooldown runs out.
            if (_fadeWhenDone && Mathf.Approximately(_fadeCoolDownTimer, 0))
            {
                _targetAlpha = 0f;
            }
            else
            {
                _fadeCoolDownTimer = Mathf.Max(0f, _fadeCoolDownTimer - Time.deltaTime);
            }
        }

        if (FadeDuration <= 0f)
        {
            CanvasGroup.alpha = _targetAlpha;
        }
        else
        {
            // Step per frame that moves alpha across the full 0 to 1 range in FadeDuration; with
            // 0.25 s at 60 fps, the step is about 0.067.
            var gain = 1f / FadeDuration * Time.deltaTime;
            var newAlpha = Mathf.MoveTowards(CanvasGroup.alpha, _targetAlpha, gain);
            CanvasGroup.alpha = newAlpha;

            // Only the timed path deactivates the object. Deactivation stops LateUpdate, so the
            // panel stays hidden until DoNarrate activates it again.
            if (newAlpha <= 0f)
            {
                Fungus.iTween.Stop(PunchObject);
                gameObject.SetActive(false);
            }
        }
        // Any alpha short of 1, such as 0.5 during a fade, blocks dialog input.
        DialogInput.ignoreAllInput = Mathf.Abs(CanvasGroup.alpha - 1) > Mathf.Epsilon;
    }

    protected virtual void LateUpdate()
    {
        UpdateAlpha();

        if (ContinueButton != null)
        {
            ContinueButton.gameObject.SetActive(Writer.IsWaitingForInput);
        }
    }

    //To call when showing a menu.
    public void Fadeout()
    {
        _fadeWhenDone = true;
    }

    //onComplete represents onComplete for the STAGE write, not for the individual passage.
    public virtual IEnumerator DoNarrate(string text, bool isArabic, bool clearPrevious, bool waitForInput, bool fadeWhenDone,
     bool stopVoiceover, bool waitForVO, AudioClip voiceOverClip, System.Action onComplete)
    {
        if (text == null)
        {
            Debug.LogWarning("Null text passed to DoNarrate()");
            yield break;
        }

        // Stops the writer, then waits frame by frame until it reports neither writing nor waiting
        // for input.
        if (Writer.IsWriting || Writer.IsWaitingForInput)
        {
            Writer.Stop();

            while (Writer.IsWriting || Writer.IsWaitingForInput)
            {
                //Wait until writer has stopped
                yield return null;
            }
        }

        _count++;
        gameObject.SetActive(true);

        // Moves the punch object back to its anchor so that an earlier offset does not carry over.
        PunchObject.transform.localPosition = _originalAnchorPos;

        _fadeWhenDone = fadeWhenDone;

        AudioClip soundEffectClip = null;
        if (voiceOverClip != null)
        {
            WriterAudio.OnVoiceover(voiceOverClip);
        }

        Writer.AttachedWriterAudio = WriterAudio;
        // Waits for the whole write; onComplete is handed to the writer.
        yield return StartCoroutine(Writer.Write(text,
            isArabic,
            clearPrevious,
            waitForInput,
            stopVoiceover,
            waitForVO,
            soundEffectClip,
            onComplete));
    }
}
