/*
 * Shows a panel of timed messages and clickable option buttons whose contents come from Lua, and
 * fades the whole panel in and out through a small state machine. Msg and Option each copy a
 * template under the container and start a coroutine that waits, then fades the copy in. Msg adds
 * DelayBetweenMessages to a shared running delay so that messages appear one after another, while
 * options use the current delay without advancing it. Options called in a row share one group
 * object, with dashes between them, until StartNewOptionGroup or Clear. A dialog next-line event
 * can make every pending wait and fade finish at once, and Clear stops all of this, destroys what
 * was spawned and resets the delay and the flag.
 */
using System.Collections;
using System.Collections.Generic;
using MoonSharp.Interpreter;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class GAPInterlude : MonoBehaviour, Fungus.IDialogInputListener
{
	/// <summary>
	/// The panel moves Off, FadeIn, Visible, FadeOut and back to Off. DoShow acts only from Off and
	/// DoHide only from Visible, so a call made during a fade is ignored, and DoHide also logs a
	/// warning.
	/// </summary>
	private enum InterludeState
	{
		Off=0,
		FadeIn=1,
		Visible=2,
		FadeOut=3
	}

    public Fungus.LuaEnvironment LuaEnv;
    public GameObject MsgTemplate;
    public GameObject OptionTemplate;
	public GameObject OptionGroupTemplate;
	public GameObject DashTemplate;
    public GameObject TwineContainer;
	/// <summary>
	/// Seconds added to the running delay by each Msg call; with 2.0, three Msg calls in a row
	/// start fading at 0, 2 and 4 seconds.
	/// </summary>
	public float DelayBetweenMessages = 2.0f;

    /// <summary>
    /// Set by OnNextLineEvent. While it is true, every delay and fade loop exits at once and snaps
    /// its object to full alpha. Only Clear resets it.
    /// </summary>
    bool finishImmediately;

	/// <summary>
	/// Buttons made by Option, kept so that Clear can remove their click listeners.
	/// </summary>
	List<Button> cachedButtons = new List<Button>();
    /// <summary>
    /// Message texts made by Msg, kept so that Clear can destroy their objects.
    /// </summary>
    List<TextMeshProUGUI> cachedTexts = new List<TextMeshProUGUI>();
    /// <summary>
    /// Start delay for the next message or option. Only Msg increases it, and Clear sets it back to
    /// 0.
    /// </summary>
    float delaySoFar;

	/// <summary>
	/// Every option group created, so that Clear can destroy each one together with its buttons and
	/// dashes.
	/// </summary>
	List<GameObject> optionGroups = new List<GameObject>();

	private InterludeState state;
	public CanvasGroup TwineCanvasGroup;

	private float fadeDuration = 0.25f;

	/// <summary>
	/// Group that new options are placed in; while it is null, the next Option creates a fresh
	/// group.
	/// </summary>
	GameObject currentOptionGroup;
	/// <summary>
	/// Starts at -1 so that the first option in a group counts up to 0 and gets no dash.
	/// </summary>
	int currentOptionIndex = -1;

    void Awake()
    {
        if (LuaEnv == null)
        {
            Debug.LogError("Lua environment not setup.");
        }
    }

    void Start()
    {
		// The panel starts fully transparent in Off, so the first Show fades in from zero.
		TwineCanvasGroup.alpha=0;
		state=InterludeState.Off;
        finishImmediately = false;
    }

	public void Show()
	{
		if (!gameObject.activeSelf)
			gameObject.SetActive(true);
		// StartCoroutine needs an active object, which is why the panel is activated first.
		StartCoroutine(DoShow(fadeDuration));
	}

	public IEnumerator DoShow(float duration)
	{
		if(state==InterludeState.Off)
		{
			if(!gameObject.activeInHierarchy)
				gameObject.SetActive(true);

			float delta=0;
			state=InterludeState.FadeIn;
			// Alpha is elapsed time over duration, clamped to 1. With a duration of 0.25 and
			// frames of 0.1 s, alpha goes 0.4, 0.8, 1.0.
			while(delta<duration)
			{
				delta+=Time.deltaTime;
				float progress=Mathf.Clamp01(delta/duration);
				TwineCanvasGroup.alpha=progress;
				yield return null;
			}
			// The last frame may overshoot the duration, so alpha is set exactly to 1 before the
			// state becomes Visible.
			TwineCanvasGroup.alpha=1.0f;
			state=InterludeState.Visible;
		}
	}

	public void Hide()
	{
		StartCoroutine(DoHide(fadeDuration));
	}

	public IEnumerator DoHide(float duration)
	{
		if(state==InterludeState.Visible)
		{
			float delta=0;
			state=InterludeState.FadeOut;
			while(delta<duration)
			{
				delta+=Time.deltaTime;
				// Mirrors the fade in: with 0.25 and frames of 0.1 s, alpha goes 0.6, 0.2, 0.
				float progress=Mathf.Clamp01((duration-delta)/duration);
				TwineCanvasGroup.alpha=progress;
				yield return null;
			}
			TwineCanvasGroup.alpha=0;
			state=InterludeState.Off;
			// The panel ends inactive, so Show, Msg and Option reactivate it before they use it.
			gameObject.SetActive(false);
		}
		else
		{
			Debug.LogWarning("GAPTwine not in visible state");
		}
	}

	public void Clear()
    {
		// This also stops any Show or Hide fade that is still running, along with the message and
		// option fades; a stopped Show or Hide jumps to its end.
		StopAllCoroutines();
		if(state==InterludeState.FadeIn) { TwineCanvasGroup.alpha=1.0f; state=InterludeState.Visible; }
		if(state==InterludeState.FadeOut) { TwineCanvasGroup.alpha=0; state=InterludeState.Off; gameObject.SetActive(false); }
		// The next Option after Clear starts a new group instead of adding to one that is about to
		// be destroyed.
		StartNewOptionGroup();

        foreach (var c in cachedButtons)
        {
            // The buttons sit under the option groups destroyed below, so only their listeners are
            // cleared here.
            c.onClick.RemoveAllListeners();
        }
        cachedButtons.Clear();

		//Destroy the Option GameObjects Here (instead of option Button to avoid disabling the parent gameobject. It's easier this way.)
		foreach (var group in optionGroups)
		{
			Destroy(group);
		}
		optionGroups.Clear();

        foreach (var c in cachedTexts)
        {
			Destroy(c.gameObject);
		}
		
		cachedTexts.Clear();

        // Reset so that the next batch of messages waits and fades normally again, counting from
        // no delay.
        finishImmediately = false;
        delaySoFar = 0;
    }

	public void StartNewOptionGroup()
	{
		currentOptionGroup=null;
		currentOptionIndex=-1;
	}

    public void Msg(string text, float fadeTime)
    {
        if (!gameObject.activeSelf)
            gameObject.SetActive(true);
        // The delay is passed first and advanced afterwards, so messages called in the same frame
        // are spaced DelayBetweenMessages apart.
        StartCoroutine(DoMsg(text, delaySoFar, fadeTime));
        delaySoFar += DelayBetweenMessages;
    }

    public IEnumerator DoMsg(string text, float delay, float fadeTime)
    {
        // The message is created transparent and added to cachedTexts before any waiting, so Clear
        // can destroy it even while it is still pending.
        GameObject GO = Instantiate(MsgTemplate, Vector3.zero, Quaternion.identity, TwineContainer.transform);
        TextMeshProUGUI msg = GO.GetComponent<TextMeshProUGUI>();


        msg.text = text;
        CanvasGroup canvasGroup = GO.GetComponent<CanvasGroup>();
        canvasGroup.alpha = 0.0f;
        GO.SetActive(true);
        cachedTexts.Add(msg);

        float t = delay;
        // Counts the delay down frame by frame; a delay of 0 or less skips the wait.
        while (t > 0.0f && !finishImmediately)
        {
            t -= Time.deltaTime;
            yield return null;
        }

        t = 0.0f;
        // A fadeTime of 0 skips this loop. Alpha is set to 1 after the loop, so a skipped or
        // cut-short fade still ends fully visible.
        while (t < fadeTime && !finishImmediately)
        {
            t += Time.deltaTime;
            float progress = Mathf.Clamp01(t / fadeTime);
            canvasGroup.alpha = progress;
            yield return null;
        }
        canvasGroup.alpha = 1.0f;
    }

    public void Option(string text, float fadeTime, Closure callBack)
    {
        if (!gameObject.activeSelf)
            gameObject.SetActive(true);

        // Options do not advance the delay. After two Msg calls, whose fades start at 0 and 2 s,
        // the delay stands at 4, and every option called next starts fading at 4 s together.
        StartCoroutine(DoOption(text, delaySoFar, fadeTime, callBack));
    }


    public IEnumerator DoOption(string text, float delay, float fadeTime, Closure callBack)
    {
        Closure call = callBack;
        // A click runs the Lua callback through GAPLuaUtils.CallLuaClosure, which waits until the
        // end of the frame before running it.
        UnityEngine.Events.UnityAction action =
        () =>
        {
            StartCoroutine(GAPLuaUtils.CallLuaClosure(LuaEnv, call));
        };

		//Create a new Option Group if needed
		if(currentOptionGroup==null)
		{
			// The group is a child of the container, and the dashes and buttons become children of
			// the group.
			currentOptionGroup=Instantiate(OptionGroupTemplate, Vector3.zero, Quaternion.identity, TwineContainer.transform);
			optionGroups.Add(currentOptionGroup);
			currentOptionGroup.SetActive(true);
		}

		// Counts options in the current group. The first has no dash and each later one gets a
		// dash before it. Only StartNewOptionGroup (also called by Clear) resets the count.
		currentOptionIndex++;

		//Create a dash if it's not the first option in the group
		CanvasGroup dashCanvasGroup=null;
		if(currentOptionIndex>0)
		{
			// The dash starts transparent and fades in with its option, using the same progress.
			GameObject DashGO = Instantiate(DashTemplate, Vector3.zero, Quaternion.identity, currentOptionGroup.transform);
			dashCanvasGroup = DashGO.GetComponent<CanvasGroup>();
			dashCanvasGroup.alpha = 0.0f;
			DashGO.SetActive(true);
		}

		//Now create the Option
        GameObject GO = Instantiate(OptionTemplate, Vector3.zero, Quaternion.identity, currentOptionGroup.transform);
        Button button = GO.GetComponent<Button>();
        cachedButtons.Add(button);

        CanvasGroup canvasGroup = GO.GetComponent<CanvasGroup>();
        canvasGroup.alpha = 0.0f;
        // The button stays unclickable until the fade passes halfway; with a fadeTime of 1 it
        // becomes clickable after about 0.5 s.
        button.interactable = false;
        button.onClick.AddListener(action);
        button.gameObject.SetActive(true);

        TextMeshProUGUI textComponent = button.GetComponentInChildren<TextMeshProUGUI>();
        if (textComponent != null)
        {
            textComponent.text = text;
        }

        GAPUnderliner underliner = button.GetComponentInChildren<GAPUnderliner>();
        if (underliner != null)
        {
            underliner.text = text;
        }

        float t = delay;
        while (t > 0.0f && !finishImmediately)
        {
            t -= Time.deltaTime;
            yield return null;
        }

        t = 0.0f;
        while (t < fadeTime && !finishImmediately)
        {
            t += Time.deltaTime;
            float progress = Mathf.Clamp01(t / fadeTime);
            if (progress > 0.5f)
            {
                button.interactable = true;
            }
            canvasGroup.alpha = progress;
			if(dashCanvasGroup!=null)
				dashCanvasGroup.alpha = progress;

			yield return null;
        }

        // Makes the button clickable and fully visible even when the fade was skipped or cut short
        // by finishImmediately.
        button.interactable = true;
        canvasGroup.alpha = 1.0f;

		if(dashCanvasGroup!=null)
			dashCanvasGroup.alpha = 1.0f;
	}

    /// <summary>
    /// Called through Fungus.IDialogInputListener when the dialog input moves to the next line.
    /// </summary>
    public void OnNextLineEvent()
    {
        // Skips the waits only when the game allows fast clicking; the flag then stays set until
        // Clear.
        if (GAPGame.Instance.AllowFastClick)
        {
            finishImmediately = true;
        }
    }
}
