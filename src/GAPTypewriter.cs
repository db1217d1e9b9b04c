/*
 * Builds a scrolling text panel inside TypewriterContainer. DoText appends a block typed out by a
 * Fungus Writer, DoAwaitInput blocks until a continue button is clicked, and Option or DoOption
 * adds fading choice buttons whose clicks run Lua closures. Options fill the current row until
 * StartNewOptionGroup or Clear starts a new one. OnNextLineEvent sets finishImmediately, which
 * cuts short the fades and stalls of options still appearing until Clear resets it. DoShow and
 * DoHide fade the whole panel's CanvasGroup.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using MoonSharp.Interpreter;
using Fungus;

public class GAPTypewriter : MonoBehaviour
{
    /// <summary>
    /// Seconds after an option has faded in before its button accepts clicks.
    /// </summary>
    public float ClickStallTime = 0.5f;
    public LuaEnvironment LuaEnv;
    public GameObject TypewriterContainer;

    private bool finishImmediately;

    public GameObject TextTemplate;
    public GameObject OptionTemplate;
    public GameObject OptionGroupTemplate;
    public CanvasGroup TypewriterCanvasGroup;
    public GameObject DashTemplate;

    private GameObject currentOptionGroup;
    private List<GameObject> optionGroups = new List<GameObject>();
    /// <summary>
    /// -1 means the current row holds no option yet, so the next one gets index 0 and no leading
    /// dash.
    /// </summary>
    private int currentOptionIndex = -1;
    /// <summary>
    /// Buttons whose listeners Clear must strip before their objects are destroyed.
    /// </summary>
    private List<Button> cachedButtons = new List<Button>();

    void Awake()
    {
        if(LuaEnv == null)
        {
            Debug.LogError("Lua environment not setup.");
        }
    }

    // Use this for initialization
    void Start()
    {
        TypewriterCanvasGroup.alpha = 0f;
        finishImmediately = false;
    }

    /// <summary>
    /// Lerps from the current alpha, e.g. start 0.4 and duration 2 give 0.7 after one second; the
    /// final assignment also covers a duration of zero, where the loop never runs.
    /// </summary>
    public IEnumerator DoShow(float duration)
    {
        if(!gameObject.activeInHierarchy)
            gameObject.SetActive(true);

        var startAlpha = TypewriterCanvasGroup.alpha;

        float t = 0f;
        while(t < duration)
        {
            t += Time.deltaTime;
            float p = Mathf.Lerp(startAlpha, 1f, t / duration);
            TypewriterCanvasGroup.alpha = p;
            yield return null;
        }

        TypewriterCanvasGroup.alpha = 1f;
    }

    /// <summary>
    /// The panel is deactivated once faded, so a later DoShow has to reactivate it.
    /// </summary>
    public IEnumerator DoHide(float duration)
    {
        var startAlpha = TypewriterCanvasGroup.alpha;

        float t = 0f;
        while(t < duration)
        {
            t += Time.deltaTime;
            float p = Mathf.Lerp(startAlpha, 0f, t / duration);
            TypewriterCanvasGroup.alpha = p;
            yield return null;
        }

        TypewriterCanvasGroup.alpha = 0f;
        gameObject.SetActive(false);
    }

    public void Clear()
    {
        // Also stops any Lua closure coroutines that option clicks started on this component,
        // since they run here.
        StopAllCoroutines();

        foreach(var b in cachedButtons)
        {
            b.onClick.RemoveAllListeners();
        }

        cachedButtons.Clear();

        int l = TypewriterContainer.transform.childCount;
        for(int i = l - 1; i >= 0; i--)
        {
            var trans = TypewriterContainer.transform.GetChild(i);
            Destroy(trans.gameObject);
        }

        // The option groups went with the children, so the next option starts a new row.
        StartNewOptionGroup();
        finishImmediately = false;
    }

    public IEnumerator DoText(string text)
    {
        var GO = Instantiate(TextTemplate, Vector3.zero, Quaternion.identity, TypewriterContainer.transform);
        GO.SetActive(true);
        // The block is created and shown even when text is null, because the null check comes
        // after this one-frame wait.
        yield return null;

        if(text == null)
        {
            Debug.LogWarning("Null text passed to DoTalk()");
            yield break;
        }

        Writer writer = GO.GetComponent<Writer>();
        // The caller resumes only after the Writer has finished typing.
        yield return StartCoroutine(writer.Write(text, false, true, false, true, false));
    }

    /// <summary>
    /// The button is parented straight to the container, not to an option row, and is removed as
    /// soon as it is clicked.
    /// </summary>
    public IEnumerator DoAwaitInput(string text)
    {
        var GO = Instantiate(OptionTemplate, Vector3.zero, Quaternion.identity, TypewriterContainer.transform);
        var button = GO.GetComponent<Button>();
        var canvasGroup = GO.GetComponent<CanvasGroup>();

        var textComponent = button.GetComponentInChildren<TextMeshProUGUI>();
        if(textComponent != null)
        {
            textComponent.text = text;
        }

        var underliner = button.GetComponentInChildren<GAPUnderliner>();
        if(underliner != null)
        {
            underliner.text = text;
        }

        bool clicked = false;
        UnityAction action = () => { clicked = true; };
        button.onClick.AddListener(action);

        GO.SetActive(true);
        cachedButtons.Add(button);

        while(!clicked)
        {
            yield return null;
        }

        button.onClick.RemoveAllListeners();
        cachedButtons.Remove(button);
        canvasGroup.alpha = 0f;
        // Detaching immediately takes it out of the container's layout before the deferred Destroy
        // runs.
        GO.transform.SetParent(null);
        Destroy(GO);
    }

    public void StartNewOptionGroup()
    {
        currentOptionGroup = null;
        currentOptionIndex = -1;
    }

    /// <summary>
    /// Non-blocking wrapper so Lua can add an option without waiting for its fade.
    /// </summary>
    public void Option(string text, float fadeTime, Closure callBack)
    {
        StartCoroutine(DoOption(text, fadeTime, callBack));
    }

    public IEnumerator DoOption(string text, float fadeTime, Closure callBack)
    {
        Closure call = callBack;
        // Every click starts a fresh coroutine that runs the Lua closure through GAPLuaUtils.
        UnityAction action = () =>
        {
            StartCoroutine(GAPLuaUtils.CallLuaClosure(LuaEnv, call));
        };

        // A row is created lazily by the first option after StartNewOptionGroup or Clear.
        if(currentOptionGroup == null)
        {
            currentOptionGroup = Instantiate(OptionGroupTemplate, Vector3.zero, Quaternion.identity, TypewriterContainer.transform);
            optionGroups.Add(currentOptionGroup);
            currentOptionGroup.SetActive(true);
        }
            
        currentOptionIndex++;

        CanvasGroup dashCanvasGroup = null;
        // Every option after the first in a row gets a dash before it, e.g. the third option at
        // index 2.
        if(currentOptionIndex > 0)
        {
            var dashGO = Instantiate(DashTemplate, Vector3.zero, Quaternion.identity, currentOptionGroup.transform);
            dashCanvasGroup = dashGO.GetComponent<CanvasGroup>();
            dashCanvasGroup.alpha = 0;
            
            dashGO.SetActive(true);
        }

        var GO = Instantiate(OptionTemplate, Vector3.zero, Quaternion.identity, currentOptionGroup.transform);
        var button = GO.GetComponent<Button>();
        cachedButtons.Add(button);

        var canvasGroup = GO.GetComponent<CanvasGroup>();
        canvasGroup.alpha = 0;

        // Kept unclickable until the fade and the stall below have both ended.
        button.interactable = false;
        button.onClick.AddListener(action);

        button.gameObject.SetActive(true);

        var textComponent = button.GetComponentInChildren<TextMeshProUGUI>();
        if(textComponent != null)
        {
            textComponent.text = text;
        }

        var underliner = button.GetComponentInChildren<GAPUnderliner>();
        if(underliner != null)
        {
            underliner.text = text;
        }

        float t = 0f;
        // A fadeTime of zero skips the loop; Clamp01 caps the overshoot on the last frame.
        while(t < fadeTime && !finishImmediately)
        {
            t += Time.deltaTime;
            float p = Mathf.Clamp01(t / fadeTime);
            canvasGroup.alpha = p;
            if(dashCanvasGroup != null)
                dashCanvasGroup.alpha = p;
            yield return null;
        }

        // Forced to full so a fade cut short by finishImmediately still ends fully visible.
        canvasGroup.alpha = 1f;
        if(dashCanvasGroup != null)
            dashCanvasGroup.alpha = 1f;

        t = 0f;
        while(t < ClickStallTime && !finishImmediately)
        {
            t += Time.deltaTime;
            yield return null;
        }

        button.interactable = true;
    }

    /// <summary>
    /// The flag stays set, so every option that appears afterwards also skips its fade and stall
    /// until Clear.
    /// </summary>
    public void OnNextLineEvent()
    {
        if(GAPGame.Instance.AllowFastClick)
            finishImmediately = true;
    }
}
