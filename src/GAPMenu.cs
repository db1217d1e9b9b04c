using System.Collections;
using System.Collections.Generic;
using MoonSharp.Interpreter;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Uses a fixed pool of child buttons collected in Awake. AddOption fills them in order, and
/// options beyond the pool are rejected.
/// </summary>
public class GAPMenu : MonoBehaviour
{
    protected Button[] cachedButtons = null;
    public Button[] CachedButtons
    {
        get { return cachedButtons; }
    }

    int nextOptionIndex;

    public static GAPMenu Instance;

    public Fungus.LuaEnvironment LuaEnv;
    public AudioSource MenuButtonSound;

    void Awake()
    {
        Instance = this;
        if (LuaEnv == null)
        {
            Debug.LogError("GAPMenu has not been setup correctly. Missing component reference, check scene.");
            return;
        }

        // GetComponentsInChildren skips inactive children, so buttons that are inactive at this
        // point never join the pool. Pool order follows the hierarchy.
        Button[] buttons = GetComponentsInChildren<Button>();
        cachedButtons = buttons;

        if (Application.isPlaying)
        {
            Clear();
        }

        CheckEventSystem();
    }

    /// <summary>
    /// If the scene has no EventSystem, one is created from Resources/Prefabs/EventSystem. A
    /// missing prefab is ignored.
    /// </summary>
    void CheckEventSystem()
    {
        UnityEngine.EventSystems.EventSystem evSys = FindObjectOfType<UnityEngine.EventSystems.EventSystem>();
        if (evSys == null)
        {
            GameObject evSysPrefab = Resources.Load<GameObject>("Prefabs/EventSystem");
            if (evSysPrefab != null)
            {
                GameObject instantiatedEvSys = GameObject.Instantiate(evSysPrefab);
                instantiatedEvSys.name = "EventSystem";
            }
        }
    }

    void OnEnable()
    {
        //Force update - without this, the transition between states (when gap menu is going off) is a bit jarring.
        //The top left corner of the confirm button for a frame etc, it flickers kind of.
        //Seems to be internal behaviour of the auto layout group component. There is no function to force it to do it's thing.
        Canvas.ForceUpdateCanvases();
    }

    protected IEnumerator CallLuaClosure(Fungus.LuaEnvironment luaEnv, Closure callback)
    {
        // Wait until the end of the frame, then execute the callback closure if one exists.
        // Usually we would want one frames delay before executing a callback closure so that the lua say/menu etc has actually visibly started.
        yield return new WaitForEndOfFrame();

        if (callback != null)
        {
            luaEnv.RunLuaFunction(callback, true, null);
        }
    }


    public void Clear()
    {
        StopAllCoroutines();
        nextOptionIndex = 0;

        Button[] buttons = this.CachedButtons;
        for (int i = 0; i < buttons.Length; ++i)
        {
            Button button = buttons[i];
            button.onClick.RemoveAllListeners();
        }

        for (int i = 0; i < buttons.Length; ++i)
        {
            Button button = buttons[i];
            if (button != null)
            {
                // Restores sibling order to the cached order, so slot i is always the i-th button
                // in the layout.
                button.transform.SetSiblingIndex(i);
                button.gameObject.SetActive(false);
            }
        }
    }

    public bool AddOption(string text, bool interactable, Closure callBack)
    {
        if (!gameObject.activeSelf)
            gameObject.SetActive(true);

        Closure call = callBack;
        UnityEngine.Events.UnityAction action =
        () =>
        {
            if (MenuButtonSound != null)
            {
                MenuButtonSound.Play();
            }

            // Coroutines must be stopped and the menu cleared before the callback coroutine
            // starts. Clear's StopAllCoroutines would otherwise cancel the callback.
            StopAllCoroutines();
            Clear();

            StartCoroutine(GAPLuaUtils.CallLuaClosure(LuaEnv, call));
        };

        return AddOption(text, interactable, false, action);
    }

    // Common shared code for adding an Option control.
    private bool AddOption(string text, bool interactable, bool hideOption, UnityEngine.Events.UnityAction action)
    {
        // Returns false once the pool is used up. With 4 buttons, the fifth call fails until
        // Clear.
        if (nextOptionIndex >= this.CachedButtons.Length)
        {
            return false;
        }
        Button button = cachedButtons[nextOptionIndex];
        ++nextOptionIndex;

        // A hidden option still uses up a slot.
        if (hideOption)
        {
            return true;
        }

        button.gameObject.SetActive(true);
        button.interactable = interactable;

        TMPro.TextMeshProUGUI textComponent = button.GetComponentInChildren<TMPro.TextMeshProUGUI>();
        if (textComponent != null)
        {
            textComponent.text = text;
        }

        button.onClick.AddListener(action);

        return true;
    }
}
