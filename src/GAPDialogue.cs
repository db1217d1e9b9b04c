using System.Collections;
using Fungus;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Generic dialogue view that can display a scrolling text window, typically at the bottom of the screen.
/// </summary>
/// <remarks>exp of BaseDialogue, latest w/ next character feature</remarks>
public class GAPDialogue : MonoBehaviour
{
    #region Serialized fields
    // Text transform
    [Tooltip("Name text.")]
    public TextMeshProUGUI NameText;

    [Tooltip("Image behind name text")]
    public Image NamePanel;

    private RectTransform _canvasT; // used to get canvasT.sizeDelta with knowing ref to RectTransform; only filled by Awake()
    private RectTransform _namePanelT; // to repositoin name panel

    // Button that's visible when waiting for user input from the Say command
    [Tooltip("Continue indicator, may be null")]
    public Button ContinueButton;

    // Link to the text writing engine and parameters
    [Tooltip("Component with all the sound effect and voice over settings.")]
    public WriterAudio WriterAudio;

    public Writer Writer; // text writing engine

    // Displays the character / speakers outline
    public Image OutlineDialogue;

    // Parent canvas group alpha to direct display
    public CanvasGroup CanvasGroup;

    // Screen overlay that catches input in order to cancel writing or advance
    // to the next block of text to display
    public DialogInput DialogInput;

    // Punch scaling effect to apply when text is displayed
    public GameObject PunchObject;

    // Time for text to fade to transparent when [Say] with clear = true
    // Time for text to fade to opaque when [Say] with clear = false
    // Setting this to zero will cause the text to fadein immediately
    public float FadeDuration = 0.25f;

    public float SafeNamePanelBoundary = 0.15f; // how close name panel can move to the edge in viewport space

    public static GAPDialogue Instance;
    #endregion

    #region Types

    #endregion

    #region Columns
    // State 
    private bool _fadeWhenDone = true;
    private float _targetAlpha; // the target value of the fader
    private float _fadeCoolDownTimer; // time left before fading out
    private Character _speakingCharacter; // the current speaking character

    public Vector3 _originalAnchorPos;

    private void Awake()
    {
        Instance = this;

        if (DialogInput == null ||
            Writer == null ||
            CanvasGroup == null ||
            OutlineDialogue == null ||
            NamePanel == null ||
            NameText == null ||
            PunchObject == null)
        {
            Debug.LogError("GAPDialogue has not been setup correctly. Missing component reference, check scene.");
            return;
        }

        // Skipped when a reference is missing, so _canvasT stays null and UpdateNameLabelPosition
        // will then throw.
        _canvasT = GetComponent<RectTransform>();
        _namePanelT = NamePanel.rectTransform;
    }

    private void OnDestroy()
    {
        Instance = null;
    }

    protected virtual void Start()
    {
        // Starts fully transparent; UpdateAlpha fades in once the writer begins.
        CanvasGroup.alpha = 0;

        _originalAnchorPos = PunchObject.transform.localPosition; // used to prevent camshake inheritance

        GraphicRaycaster raycaster = GetComponent<GraphicRaycaster>();
        if (raycaster == null)
        {
            // Without a raycaster on this canvas, the continue button and the input overlay would
            // receive no UI clicks.
            gameObject.AddComponent<GraphicRaycaster>();
        }
    }

    /// <summary>
    /// Updates alpha to _targetAlpha. To be called when no external code needs to read it.
    /// </summary>
    private void UpdateAlpha()
    {
        // fading to 1
        if (Writer.IsWriting)
        {
            _targetAlpha = 1;
            // While writing, the cooldown is held at 0.1 seconds so the fade-out starts only after
            // writing has stopped for that long.
            _fadeCoolDownTimer = 0.1f;
        }
        // suspending before fading to 0
        else if (_fadeWhenDone && Mathf.Approximately(_fadeCoolDownTimer, 0))
            _targetAlpha = 0;
        // cooldown
        else
            _fadeCoolDownTimer = Mathf.Max(0, _fadeCoolDownTimer - Time.deltaTime);

        // finally set alpha
        if (FadeDuration <= 0)
        {
            CanvasGroup.alpha = _targetAlpha;
        }
        else
        {
            // Scaling by 1/FadeDuration makes a full 0-to-1 fade take FadeDuration seconds, e.g.
            // at 0.25 and 60 fps alpha moves about 0.067 per frame.
            float deltaTime = (1f / FadeDuration) * Time.deltaTime;
            float newAlpha = Mathf.MoveTowards(CanvasGroup.alpha, _targetAlpha, deltaTime);
            CanvasGroup.alpha = newAlpha;

            // Reaching zero deactivates the whole object, which stops LateUpdate; DoTalk
            // reactivates it before writing again.
            if (newAlpha <= 0)
            {
                // disable when finished fading
                iTween.Stop(PunchObject);
                gameObject.SetActive(false);
            }
        }

        // Input is ignored unless fully opaque, so clicks during a fade cannot skip or advance
        // text.
        DialogInput.ignoreAllInput = Mathf.Abs(CanvasGroup.alpha - 1) > Mathf.Epsilon;
    }

    protected virtual void LateUpdate()
    {
        UpdateAlpha();

        // refresh update
        if (ContinueButton != null)
            ContinueButton.gameObject.SetActive(Writer.IsWaitingForInput);
    }
    #endregion

    #region Set Character and Name
    private Character _nextCharacter; // character that will be displayed after the text finishes
    private string _nextCharacterName; // will be displayed after the text finishes
    private bool _changedCharacter;

    /// <summary>
    /// Set character to prepare to change at the right moment
    /// </summary>
    /// <param name="character">character of say dialog to display next</param>
    public void SetCharacter(Character character, string trackObjectName = null, string displayName = "")
    {
        // Nothing changes on screen until the next DoTalk applies these values.
        _nextCharacter = character;
        _nextCharacterName = displayName;
        _changedCharacter = true;
        _trackNameLabelObjectName = trackObjectName;
    }

    #region NameLabels
    private string _trackNameLabelObjectName;

    /// <summary>
    /// Give dialogue permission to update the name label if the passed character is talking.
    /// </summary>
    public void ActorWantsDialogToCheckLabelPosition(Character c)
    {
        // Only the current speaker's actor may move the label, so other actors moving do not pull
        // it.
        if (_speakingCharacter == c)
        {
            UpdateNameLabelPosition();
        }
    }

    public void RefreshNameLabel()
    {
        UpdateNameLabelPosition();
    }

    /// <summary>
    /// Update name label anchor X position
    /// </summary>
    private void UpdateNameLabelPosition()
    {
        var canvasWidth = _canvasT.sizeDelta.x; // hopefully gets cast to float

        // return, Set, Evaluate x value
        float evaluatedPositionX = 0;
        // A tracked object name takes priority over the speaking character's actor; if neither is
        // found x stays 0 and is clamped to the left boundary.
        if (_trackNameLabelObjectName != null)
        {
            GAPProp p;
            GAPSprite s;
            if (GAPLevel.ActiveLevel.TryGetProp(_trackNameLabelObjectName, out p))
            {
                Vector3 pos_in_viewport = Camera.main.WorldToViewportPoint(p.transform.position);
                evaluatedPositionX = pos_in_viewport.x;
            }
            else if (GAPLevel.ActiveLevel.TryGetSprite(_trackNameLabelObjectName, out s))
            {
                Vector3 pos_in_viewport = Camera.main.WorldToViewportPoint(s.transform.position);
                evaluatedPositionX = pos_in_viewport.x;
            }
        }
        else if (_speakingCharacter)
        {
            // The actor is looked up by the Character object's name, not by the display name.
            GAPActor a; GAPStage.Instance.TryGetActor(_speakingCharacter.name, out a, false);
            if (a)
            {
                Vector3 pos_in_viewport = Camera.main.WorldToViewportPoint(a.transform.position);
                evaluatedPositionX = pos_in_viewport.x;
            }
        }

        // Clamped to [SafeNamePanelBoundary, 1 - SafeNamePanelBoundary], e.g. 0.15 to 0.85 of the
        // width, so the panel never reaches the screen edge.
        evaluatedPositionX = Mathf.Max(evaluatedPositionX, SafeNamePanelBoundary);
        evaluatedPositionX = Mathf.Min(evaluatedPositionX, 1-SafeNamePanelBoundary);

        // Viewport x of 0.5 on a 1920-wide canvas gives 960; this is correct only if the panel
        // anchor sits at the canvas's left edge.
        evaluatedPositionX = evaluatedPositionX * canvasWidth;  // assuming x center is 0.5

        // set new xpos
        var y = _namePanelT.anchoredPosition.y;
        _namePanelT.anchoredPosition = new Vector2(evaluatedPositionX, y);
    }
    #endregion

    /// <summary>
    /// Update the dialogue and name-label to use the values of the next character. Call immediately after.
    /// </summary>
    private void SetCharacterNow(Character character, string displayName)
    {
        if (character == null)
        {
            Debug.LogError("Character was null");
            return;
        }

        _speakingCharacter = character;

        // set color
        if (OutlineDialogue)
        {
            OutlineDialogue.color = character.NameColor;
        }
        NamePanel.color = character.NameColor;

        // An empty name shows a visible placeholder instead of an empty panel.
        if (string.IsNullOrEmpty(displayName))
        {
            NameText.text = "Missing name."; // notify creators
        }
        else
        {
            NameText.text = displayName;
        }
    }
    #endregion

    /// <summary>
    /// Forces the text panel to begin fading out, regardless if the text has faded yet
    /// </summary>
    public void Fadeout()
    {
        _fadeWhenDone = true;
    }

    #region Main void, Thread
    public virtual IEnumerator DoTalk(string text, bool isArabic, bool clearPrevious, bool waitForInput, bool fadeWhenDone, bool stopVoiceover, bool waitForVO,
                                AudioClip voiceOverClip, System.Action onComplete)
    {
        if (text == null)
        {
            Debug.LogWarning("Null text passed to DoTalk()");
            yield break;
        }
        
        // Stop any text currently being written and wait for the writer to finish
        if (Writer.IsWriting || Writer.IsWaitingForInput)
        {
            Writer.Stop();

            // Stop may not take effect at once, so the loop waits frames until the writer reports
            // it is neither writing nor waiting.
            while (Writer.IsWriting || Writer.IsWaitingForInput)
            {
                yield return null;
            }
        }


        // Must come before starting the Writer coroutine, since UpdateAlpha may have deactivated
        // this object after a fade-out.
        gameObject.SetActive(true);
        _fadeWhenDone = fadeWhenDone; // cache fading variables for Update method
        // Restores the saved local position so offsets left by shake or punch tweens do not build
        // up between lines.
        PunchObject.transform.localPosition = _originalAnchorPos;


        // Set speaking character
        if (_changedCharacter)
        {
            // The character change is applied only here, after the previous line has stopped, so
            // the name and colour never switch mid-line.
            SetCharacterNow(_nextCharacter, _nextCharacterName);
            _changedCharacter = false;
        }

        // Runs after the character switch so the label follows the new speaker.
        UpdateNameLabelPosition();


        // If no Voice Over clip is set then check the sound effect from the SetSpeakerNow method
        AudioClip soundEffectClip = null;
        // A voice-over clip replaces the character's typing sound; soundEffectClip then stays
        // null.
        if (voiceOverClip != null)
        {
            // using FungusWrtier, voiceover are recognized as sound effects
            WriterAudio.OnVoiceover(voiceOverClip);
        }
        else if (_speakingCharacter != null)
        {
            soundEffectClip = _speakingCharacter.SoundEffect;
        }

        Writer.AttachedWriterAudio = WriterAudio;
        yield return StartCoroutine(
            Writer.Write(text, isArabic, clearPrevious, waitForInput, stopVoiceover, waitForVO, soundEffectClip, onComplete)
        );
    }
    #endregion
}
