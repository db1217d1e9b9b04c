/*
 * Acts as the scene-level hub that Lua-driven story scripts call into: it hands out and arbitrates
 * a single Lua focus token, keeps a named-bool table that is saved at checkpoints, and runs
 * coroutines that fade the overlay, move the camera, props and sprites, and forward audio and
 * swipe-hint calls. ChangeScene ties these together: fade to solid, drop Lua focus and stop Lua
 * coroutines, hide text UI, swap the level scene, save and log the checkpoint, then fade back in.
 * Most timed methods come as a pair, a void starter that calls StartCoroutine on this component
 * and an IEnumerator that other coroutines can yield on directly.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class GAPGame : MonoBehaviour
{
	                                                     
    private const string gameSceneName = "_game";

	/// <summary>
	/// Token that currently holds Lua focus; 0 means no holder, which is why issued tokens start at
	/// 1.
	/// </summary>
	private int _currentLuaToken;                            
    /// <summary>
    /// Last token issued by MakeUniqueLuaToken; it only increases, so each call returns a value not
    /// handed out before.
    /// </summary>
    private int _luaTokenCounter;                            

    public CanvasGroup FadeOverlay;

    public GAPLuaUtils GAPLuaUtils;
    public CanvasGroup SavedMessage;
    public GAPInGameMenu GAPInGameMenu;
    public GAPSwipeHint GAPSwipeHint;
    public GAPAudio GAPAudio;

    /// <summary>
    /// Seconds over which the saved-message panel fades from fully visible to hidden.
    /// </summary>
    public float SavedMessageDuration = 10.0f;
    /// <summary>
    /// Used both for the fade to solid before a scene swap and for the fade back to clear
    /// afterwards, so a swap takes at least twice this long.
    /// </summary>
    public float SceneChangeFadeTime = 2.0f;
    /// <summary>
    /// True for the whole of DoChangeScene, from the start of the fade out to the end of the fade
    /// in.
    /// </summary>
    public bool CurrentlyChangingLevel = false;

    /// <summary>
    /// Story flags keyed by name; DoChangeScene passes this table to the save call at each
    /// checkpoint.
    /// </summary>
    private Dictionary<string, bool> _boolVariables = new Dictionary<string, bool>();
    private bool _allowFastClick;
    /// <summary>
    /// Placeholder returned by GetPlayerId when no session id exists; OpenPlayerURL compares
    /// against it so the text is never appended to the URL.
    /// </summary>
    private string _noPlayerId = "<i>Player session is not active. No save file loaded.</i>";
    private GameMode _currentGameMode;   
    /// <summary>
    /// Set in Awake and cleared in OnDestroy, so it is null whenever no GAPGame is alive.
    /// </summary>
    public static GAPGame Instance { get; set; }
    public bool AllowFastClick    { get { return _allowFastClick; }    }
    public GameMode CurrentGameMode { get { return _currentGameMode; } }

    public enum GameMode
    {
        not_set,
        black_screen,
        dialogue,
        explore
    }
    
    private void Awake()
    {
        // Starts as not_set, so a first SetGameMode call whose string matches no mode maps to
        // not_set as well and returns early without logging.
        _currentGameMode = GameMode.not_set;

        Instance = this;

        _currentLuaToken = 0;
        _luaTokenCounter = 0;

        Input.multiTouchEnabled = true;
    }

    private void OnDestroy()
    {
        Instance = null;
    }

    private void Update()
    {
	    // Escape opens the in-game menu; ShowPanel itself returns early when the settings panel is
	    // already visible, so repeated presses do nothing.
	    if (GAPInGameMenu != null && Input.GetKeyDown(KeyCode.Escape))
	    {
		    GAPInGameMenu.ShowPanel();
	    }
    }

	/// <summary>
	/// First call returns 1, then 2, and so on. After int.MaxValue calls the counter wraps to a
	/// negative value, which TryGetGameLuaFocus rejects.
	/// </summary>
	public int MakeUniqueLuaToken()
    {
        _luaTokenCounter++;
        return _luaTokenCounter;
    }

    /// <summary>
    /// Grants focus only when nobody holds it; a second caller gets false while the first token is
    /// held, and the same token asking again also gets false.
    /// </summary>
    public bool TryGetGameLuaFocus(int inToken)
    {
	    if (inToken <= 0)
	    {
		    Debug.LogError("Invalid token.");
		    return false;
	    }
		
        if (_currentLuaToken == 0)
        {
	        _currentLuaToken = inToken;
	        Debug.Log("Lua Focus [Start]: " + inToken);
	        return true;
        }
        return false;
    }

    /// <summary>
    /// Clears focus even when the token does not match the holder, logging only a warning, so a
    /// mismatched release still frees focus for the next caller.
    /// </summary>
    public void ReleaseLuaFocus(int token)
    {
        if(_currentLuaToken != token)
        {
            Debug.LogWarning("This is not the current token! Check your logic.");
        }

        Debug.Log("Lua Focus [End]: " + token);
        _currentLuaToken = 0;
    }

    /// <summary>
    /// Copies parallel lists pairwise into the table, e.g. names [a, b] with values [true, false]
    /// gives a=true, b=false. Dictionary.Add throws on a name that is already present, whether it
    /// came from an earlier load or from a duplicate in the list.
    /// </summary>
    public void LoadBoolVariables(List<string> bool_names, List<bool> bool_values)
    {
	    if(bool_names == null || bool_values == null)
	    {
		    Debug.LogError("Null parameter(s) to LoadBoolVariables fn");
		    return;
	    }

        if(bool_names.Count != bool_values.Count)
        {
	        Debug.LogError("Problem with boolean variables, mismatched count [n]: " + bool_names.Count
	                        + " [v]: " + bool_values.Count);
	        return;
        }

        for(int v = 0; v < bool_names.Count; v++)
        {
	        string name = bool_names[v];
	        bool val = bool_values[v];
	        _boolVariables.Add(name, val);
        }
    }

    public bool GetNamedBool(string var_name)
    {
	    bool val = false;
	    // A missing name leaves val at its default, so unknown flags read as false after a
	    // warning.
	    if(!_boolVariables.TryGetValue(var_name, out val))
	    {
	        Debug.LogWarning("Unable to find named bool: " + var_name + " shall return 'false'");
	    }

        return val;
    }

    public void SetNamedBool(string var_name, bool val)
    {
	    // The indexer adds a missing name or overwrites an existing one, unlike the Add used when
	    // loading.
	    _boolVariables[var_name] = val;
	    Debug.Log("Setting named bool: " + var_name + " with value: " + val);
    }

    /// <summary>
    /// Note the script string for dialogue mode is "dialog", not the enum name; any unmatched
    /// string selects not_set. Setting the current mode again returns before the event logger hears
    /// of it.
    /// </summary>
    public void SetGameMode(string modeStr)
    {
        // Checked before any change, so with no logger the mode stays unchanged.
        GAPEventLogger eventLogger = GAPEventLogger.Instance;
        if(eventLogger == null)
        {
            Debug.LogError("GAPEventLogger not instanced.");
            return;
        }

        GameMode newGameMode = GameMode.not_set;
        if (modeStr == "black_screen")
        {
            newGameMode = GameMode.black_screen;
        }
        else if (modeStr == "dialog")
        {
            newGameMode = GameMode.dialogue;
        }
        else if (modeStr == "explore")
        {
            newGameMode = GameMode.explore;
        }

        if (newGameMode == CurrentGameMode)
        {
            return;
        }
        _currentGameMode = newGameMode;
        GAPEventLogger.Instance.ModeChanged(CurrentGameMode);
        VerifyGameMode();
    }

    private void VerifyGameMode()
    {
	    // handling cases when flags or game state was changed via a LUA call.

	    // settings panel visible.
	    bool settings_visible = GAPUtils.IsSettingsPanelVisible();
	    // blackscreen is visible
	    bool blackscreen_visible = GAPUtils.IsBlackscreenVisible();
	    // stage is clear
	    bool stage_clear = GAPUtils.IsStageClear();
	    // stage region somewhere down the screen showing text
	    bool stage_region = GAPUtils.IsStageDialogRegionVisible();

	    if (_currentGameMode == GameMode.black_screen)
	    {
	    }
	    else if (_currentGameMode == GameMode.dialogue)
	    {
	    }
	    else if (_currentGameMode == GameMode.explore)
	    {
	    }
    }

	/// <summary>
	/// Starts the fade on this component and returns at once; callers that must wait should yield
	/// on DoFadeToSolid instead.
	/// </summary>
	public void FadeToSolid(float duration, int canvasSortOrder = 50)
    {
        StartCoroutine(DoFadeToSolid(duration, canvasSortOrder));
    }

    public IEnumerator DoFadeToSolid(float duration, int canvasSortOrder = 50)
    {
        if (FadeOverlay == null)
        {
            Debug.LogError("Fade overlay is null");
            yield break;
        }

        if(!FadeOverlay.gameObject.activeInHierarchy)
        {
            FadeOverlay.gameObject.SetActive(true);
        }

        // The sort order decides which other canvases the overlay covers; the default 50 is used
        // for scene changes.
        Canvas canvas = FadeOverlay.GetComponent<Canvas>();
        if(canvas != null)
        {
            canvas.sortingOrder = canvasSortOrder;
        }

        float t = 0.0f;
        while (t < duration)
        {
            // Alpha rises linearly with elapsed time, e.g. with duration 2 and t = 0.5 alpha is
            // 0.25; with duration 0 the loop is skipped and the line after it sets alpha to 1.
            FadeOverlay.alpha = Mathf.Clamp01(t / duration);
            t += Time.deltaTime;
            yield return null;
        }
        // Sets the exact end value, since the last frame of the loop stops short of t = duration.
        FadeOverlay.alpha = 1.0f;            
    }

    public IEnumerator FadeToClear(float duration)
    {
        if (FadeOverlay == null)
        {
            Debug.LogError("Fade overlay is null");
            yield break;
        }

        if (!FadeOverlay.gameObject.activeInHierarchy)
        {
            FadeOverlay.gameObject.SetActive(true);
        }

        float t = 0.0f;
        while (t < duration)
        {
            // Mirror of the fade to solid: with duration 2 and t = 1.5 alpha is 0.25.
            FadeOverlay.alpha = 1.0f - Mathf.Clamp01(t / duration);
            t += Time.deltaTime;
            yield return null;
        }
        FadeOverlay.alpha = 0.0f;
        // Deactivating the overlay once clear keeps it from covering the scene; both fade methods
        // reactivate it first.
        FadeOverlay.gameObject.SetActive(false);
    }

    public IEnumerator DoShowSavedMessage()
    {
        if(SavedMessage == null)
        {
            Debug.LogError("Saved Message is null");
            yield break;
        }

        if (!SavedMessage.gameObject.activeInHierarchy)
        {
	        SavedMessage.gameObject.SetActive(true);
        }

        float t = 0.0f;
        while (t <= SavedMessageDuration)
        {
	        // With the default 10 seconds, alpha is 0.5 at t = 5; the panel starts fully visible
	        // and fades out rather than in.
	        SavedMessage.alpha = 1.0f - Mathf.Clamp01(t / SavedMessageDuration);
            t += Time.deltaTime;
            yield return null;
        }
        SavedMessage.alpha = 0.0f;
        SavedMessage.gameObject.SetActive(false);
    }

    public void ChangeScene(string newScene)
    {
        StartCoroutine(DoChangeScene(newScene));
    }
    
    /// <summary>
    /// Order matters: the screen is covered before any Lua or UI teardown so the player sees none
    /// of it, and saving happens only after the new level has loaded.
    /// </summary>
    public IEnumerator DoChangeScene(string newScene)
    {
        CurrentlyChangingLevel = true;

        yield return DoFadeToSolid(SceneChangeFadeTime);

        // Focus left held by a script would make every later TryGetGameLuaFocus fail, so it is
        // cleared here with a warning.
        if(_currentLuaToken != 0)
        {
            Debug.LogWarning("Lua token is not 0. Some component needs to finish its scripts sooner.");
            _currentLuaToken = 0;
        }

        GAPLuaUtils.StopLuaCoroutineScripts();

        // Interlude, typewriter and blackscreen are each optional; a present one is cleared and
        // hidden with zero duration before the level is unloaded.
        GAPInterlude interlude = GameObject.FindObjectOfType<GAPInterlude>();
        if(interlude != null)
        {
            interlude.Clear();
            yield return interlude.DoHide(0.0f);
        }

        GAPTypewriter typewriter = GameObject.FindObjectOfType<GAPTypewriter>();
        if(typewriter != null)
        {
            typewriter.Clear();
            yield return typewriter.DoHide(0.0f);
        }

        GAPBlackscreen blackscreen = GameObject.FindObjectOfType<GAPBlackscreen>();
        if(blackscreen != null)
        {
            yield return blackscreen.DoHide(0.0f);
        }

	    // Each failure callback clears progress and the coroutine stops right after that step, so
	    // the remaining steps, including the fade back in and resetting CurrentlyChangingLevel, do
	    // not run.
	    bool progress = true;
	    yield return GAPScene.UnloadLevelScene(() =>
	    {
		    progress = false;
	    });
	    if(!progress)
	    {
		    yield break;
	    }

	    // Run between unload and load so assets only the old level used can be released before the
	    // new one loads.
	    Resources.UnloadUnusedAssets();

	    yield return GAPScene.LoadLevelScene(newScene,() =>
	    {
		    progress = false;
	    });
	    if(!progress)
	    {
		    yield break;
	    }

	    // Trial check runs after the new level is in place; the alert opens the in-game menu over
	    // it.
	    if (!GAPCyreLia.Instance.CheckCanRun() && GAPInGameMenu != null)
	    {
		    GAPInGameMenu.AlertTrialPeriodExpired();
	    }

	    GAPSession session = GameObject.FindObjectOfType<GAPSession>();
	    // A player session saves the scene name and named bools, shows the saved message, logs the
	    // checkpoint and syncs with true; a practice session below only logs and syncs with false,
	    // without saving.
	    if (session.SessionPlayerId != null)
	    {
		    if (session.InGameState == GAPSession.GameState.in_game)
		    {
			    GAPSave.SaveToCurrent(session.SessionPlayerId,
				                              newScene,
				                              _boolVariables);  
			    StartCoroutine(DoShowSavedMessage());

                GAPEventLogger.Instance.CheckpointReached(newScene);
                GAPEventLogger.Instance.Sync(true);
		    }
		    else
		    {
			    Debug.LogError("Can't save, session is not in game.");
		    }
	    }

		if(session.SessionPracticeId != null)
		{
			if(session.InGameState == GAPSession.GameState.in_game)
			{
                GAPEventLogger.Instance.CheckpointReached(newScene);
                GAPEventLogger.Instance.Sync(false);
			}
			else
			{
				Debug.LogError("Can't save, session is not in game.");
			}
		}

	    // Waits one frame after saving and logging before the fade back in starts.
	    yield return null;

        yield return FadeToClear(SceneChangeFadeTime);

        CurrentlyChangingLevel = false;
    }
	
	/// <summary>
	/// Logs the line under the current dialog actor, falling back to "Narrator" when the stage has
	/// none.
	/// </summary>
	public static void TextDisplayedSay(string textLocKey)
	{
		string speaker = "Narrator";
		if(GAPStage.Instance.CurrentDialogActor != null)
		{
			speaker = GAPStage.Instance.CurrentDialogActor;
		}
		GAPEventLogger.Instance.TextDisplayed(textLocKey, speaker);
	}
	
	public static void TextDisplayedSayNarrator(string textLocKey)
	{
		string speaker = "Narrator";
		GAPEventLogger.Instance.TextDisplayed(textLocKey, speaker);
	}

	public static void ChoicesDisplayed(string[] choicesLocKeys)
    {
	    GAPEventLogger.Instance.ChoicesDisplayed(choicesLocKeys);
    }

    public static void PlayerMadeChoice(string choiceLocKey)
    {
	    GAPEventLogger.Instance.PlayerMadeChoice(choiceLocKey);
    }
	
	public static void TextDisplayedInterlude(string textLocKey)
    {
        string speaker = "Narrator";
        GAPEventLogger.Instance.TextDisplayed(textLocKey, speaker);
    }

    /// <summary>
    /// Swipe panning is bounded by the world x positions of the parallax system's left and right
    /// limit objects; without both limits it logs an error and the camera is not touched.
    /// </summary>
    public static void StartSwipe()
    {
        GAPParallaxSystem parallaxSystem = GameObject.FindObjectOfType<GAPParallaxSystem>();
        if(parallaxSystem.LeftLimit == null || parallaxSystem.RightLimit == null)
        {
            Debug.LogError("Scene parallax system does not have swipe limits setup.");
            return;
        }
        GAPCameraController.Instance.StartSwipePan(parallaxSystem.LeftLimit.transform.position.x,
	        parallaxSystem.RightLimit.transform.position.x);
    }

    public static void StopSwipe()
    {
        GAPCameraController.Instance.StopSwipePan();
    }

    public void PanToPropXCamera(string propName, float y, float targetSize, float duration)
    {
        StartCoroutine(DoPanToPropXCamera(propName, y, targetSize, duration));
    }
    /// <summary>
    /// Only the prop's x is used; y comes from the caller and z is kept from the camera so the pan
    /// does not change its depth.
    /// </summary>
    public IEnumerator DoPanToPropXCamera(string propName, float y, float targetSize, float duration)
    {
        if(propName == null)
        {
            Debug.LogError("Prop name was null");
            yield break;
        }
        GAPProp prop;
        if(!GAPLevel.ActiveLevel.TryGetProp(propName, out prop))
        {
            Debug.LogError("Prop name not found in level: " + propName);
            yield break;
        }

        Vector3 prop_pos = prop.transform.position;
        float x = prop_pos.x;

        Vector3 cam_pos = GAPCameraController.Instance.GameCamera.transform.position;

        Vector3 target = new Vector3(x, y, cam_pos.z);
        yield return GAPCameraController.Instance.DoPanCamera(target, Quaternion.identity, targetSize, duration);
    }

    public void PanCamera(float x, float y, float targetSize, float duration)
    {
        StartCoroutine(DoPanCamera(x, y, targetSize, duration));
    }

    /// <summary>
    /// Keeps the camera's current z so only x, y and the target size change.
    /// </summary>
    public IEnumerator DoPanCamera(float x, float y, float targetSize, float duration)
    {
        Vector3 cam_pos = GAPCameraController.Instance.GameCamera.transform.position;

        Vector3 target = new Vector3(x, y, cam_pos.z);
        yield return GAPCameraController.Instance.DoPanCamera(target, Quaternion.identity, targetSize, duration);
    }

    public void ChangeLocation(string location, float targetSize, float duration)
    {
        StartCoroutine(DoChangeLocation(location, targetSize, duration));
    }
    public IEnumerator DoChangeLocation(string location, float targetSize, float duration)
    {
        Vector3 loc_pos = GetLocationPosition(location);
        Camera cam = GAPCameraController.Instance.GameCamera;
        Vector3 cam_pos = cam.transform.position;

        Vector3 target = new Vector3(loc_pos.x, loc_pos.y, cam_pos.z);
        yield return GAPCameraController.Instance.DoPanCamera(target, Quaternion.identity, targetSize, duration);
    }

    /// <summary>
    /// Matches on GameObject name and returns the first match in FindObjectsOfType order; an
    /// unknown name logs an error and returns Vector3.zero, so the camera then pans to x = 0, y =
    /// 0.
    /// </summary>
    private Vector3 GetLocationPosition(string location)
    {
        GAPLocation[] locations = GameObject.FindObjectsOfType<GAPLocation>();
        foreach(GAPLocation l in locations)
        {
            if(l.gameObject.name == location)
            {
                return l.transform.position;
            }
        }

        Debug.LogError("Location not found: " + location);
        return Vector3.zero;
    }

    /// <summary>
    /// dontModifyX defaults to true and is passed straight through to the camera controller.
    /// </summary>
    public void ResetCamera(float duration, bool dontModifyX = true)
    {
        StartCoroutine(DoResetCamera(duration, dontModifyX));
    }

    public IEnumerator DoResetCamera(float duration, bool dontModifyX = true)
    {
        yield return GAPCameraController.Instance.DoResetCamera(duration, dontModifyX);
    }

    /// <summary>
    /// Fades every narrator and every dialogue object in the loaded scenes, not only the active
    /// one.
    /// </summary>
    public static void FadeoutDialogueOrNarrator()
    {
        GAPNarrator[] narrators = GameObject.FindObjectsOfType<GAPNarrator>();
        foreach(GAPNarrator n in narrators)
        {
            n.Fadeout();
        }

        GAPDialogue[] dialogues = GameObject.FindObjectsOfType<GAPDialogue>();
        foreach (GAPDialogue d in dialogues)
        {
            d.Fadeout();
        }
    }

	/* Sprites */

	public void SpriteHide(string sprite, float duration)
    {
        GAPSprite s;
        if(!GAPLevel.ActiveLevel.TryGetSprite(sprite, out s))
        {
            Debug.LogError("Sprite not found: " + sprite);
            return;
        }

        s.Hide(duration);
    }

    public void SpriteShow(string sprite, float duration)
    {
        GAPSprite s;
        if(!GAPLevel.ActiveLevel.TryGetSprite(sprite, out s))
        {
            Debug.LogError("Sprite not found: " + sprite);
            return;
        }

        s.Show(duration);
    }

    public void SpriteFlip(string sprite)
    {
        GAPSprite s;
        if(!GAPLevel.ActiveLevel.TryGetSprite(sprite, out s))
        {
            Debug.LogError("Sprite not found: " + sprite);
            return;
        }

        s.Flip();
    }

    /* Props */

	public void PropHide(string prop, float duration)
	{
        GAPProp p;
        if(!GAPLevel.ActiveLevel.TryGetProp(prop, out p))
        {
	        Debug.LogError("Prop not found: " + prop);
	        return;
        }

	    p.Hide(duration);
	}
	
	public void PropShow(string prop, float duration)
    {
        GAPProp p;
        if (!GAPLevel.ActiveLevel.TryGetProp(prop, out p))
        {
            Debug.LogError("Prop not found: " + prop);
            return;
        }

        p.Show(duration);
    }
    
    public void PropActive(string prop, bool state)
    {
        GAPProp p;
        if (!GAPLevel.ActiveLevel.TryGetProp(prop, out p))
        {
            Debug.LogError("Prop not found: " + prop);
            return;
        }

        p.ChangePropActive(state);
    }
	
	public void SetPropLuaScript(string prop, string luaString)
	{
        GAPProp p;
        if (!GAPLevel.ActiveLevel.TryGetProp(prop, out p))
        {
            Debug.LogError("Prop not found: " + prop);
            return;
        }

        p.SetPropLuaScript(luaString);
	}

	public void PropPosition(string prop, float x, float y, float duration)
    {
        StartCoroutine(DoPropPosition(prop, x, y, duration));
    }

    public IEnumerator DoPropPosition(string prop, float x, float y, float duration)
    {
        GAPProp p;
        if (!GAPLevel.ActiveLevel.TryGetProp(prop, out p))
        {
            Debug.LogError("Prop not found: " + prop);
            yield break;
        }

        // Works in local space, so x and y are relative to the prop's parent; z is kept.
        Vector3 start = p.transform.localPosition;
        float z = p.transform.localPosition.z;
        Vector3 end = new Vector3(x, y, z);

        // Eases with SmoothStep rather than linearly: at frac 0.25 the prop has covered 0.15625 of
        // the way, at 0.5 exactly half. With duration 0 the loop is skipped and the prop jumps to
        // the end position.
        for (float t = 0.0f; t < duration; t += Time.deltaTime)
        {
            float frac = t / duration;
            p.transform.localPosition = Vector3.Lerp(start, end, Mathf.SmoothStep(0.0f, 1.0f, frac));
            yield return null;
        }

        p.transform.localPosition = end;
    }
    
    public void PropOffset(string prop, float x, float y, float duration)
    {
        StartCoroutine(DoPropOffset(prop, x, y, duration));
    }

    public IEnumerator DoPropOffset(string prop, float x, float y, float duration)
    {
        GAPProp p;
        if (!GAPLevel.ActiveLevel.TryGetProp(prop, out p))
        {
            Debug.LogError("Prop not found: " + prop);
            yield break;
        }

        Vector3 start = p.transform.localPosition;
        // The offset is added to the position when the coroutine starts, e.g. a prop at (2, 1)
        // with offset (3, -1) ends at (5, 0).
        Vector3 end = new Vector3(start.x + x, start.y + y, start.z);

        for (float t = 0.0f; t < duration; t += Time.deltaTime)
        {
            float frac = t / duration;
            p.transform.localPosition = Vector3.Lerp(start, end, Mathf.SmoothStep(0.0f, 1.0f, frac));
            yield return null;
        }

        p.transform.localPosition = end;
    }

    public void SpritePosition(string sprite, float x, float y, float duration)
    {
        StartCoroutine(DoSpritePosition(sprite, x, y, duration));
    }

    public IEnumerator DoSpritePosition(string sprite, float x, float y, float duration)
    {
        GAPSprite s;
        if (!GAPLevel.ActiveLevel.TryGetSprite(sprite, out s))
        {
            Debug.LogError("Sprite not found: " + sprite);
            yield break;
        }

        Vector3 start = s.transform.localPosition;
        float z = s.transform.localPosition.z;
        // Same eased move as DoPropPosition, in the sprite's local space with z kept.
        Vector3 end = new Vector3(x, y, z);

        for (float t = 0.0f; t < duration; t += Time.deltaTime)
        {
            float frac = t / duration;
            s.transform.localPosition = Vector3.Lerp(start, end, Mathf.SmoothStep(0.0f, 1.0f, frac));
            yield return null;
        }

        s.transform.localPosition = end;
    }

    public void SpriteOffset(string sprite, float x, float y, float duration)
    {
        StartCoroutine(DoSpriteOffset(sprite, x, y, duration));
    }

    public IEnumerator DoSpriteOffset(string sprite, float x, float y, float duration)
    {
        GAPSprite s;
        if (!GAPLevel.ActiveLevel.TryGetSprite(sprite, out s))
        {
            Debug.LogError("Sprite not found: " + sprite);
            yield break;
        }

        Vector3 start = s.transform.localPosition;
        // Relative to the sprite's position when the coroutine starts, as in DoPropOffset.
        Vector3 end = new Vector3(start.x + x, start.y + y, start.z);

	    for (float t = 0.0f; t < duration; t += Time.deltaTime)
        {
            float frac = t / duration;
            s.transform.localPosition = Vector3.Lerp(start, end, Mathf.SmoothStep(0.0f, 1.0f, frac));
            yield return null;
        }

        s.transform.localPosition = end;
    }
    
    /// <summary>
    /// Swipe-hint and audio methods below forward straight to the assigned components so scripts
    /// only need this object.
    /// </summary>
    public void SwipeHintNow(bool flip = false)
    {
        GAPSwipeHint.HintNow(flip);
    }

    public void SwipeHintReset()
    {
        GAPSwipeHint.HintReset();
    }

    public void SwipeHintStop()
    {
        GAPSwipeHint.HintStop();
    }
    
    public void AudioCrossFadeBackground(string[] audioNames, float volume, float duration, bool loop)
    {
        GAPAudio.CrossFadeBackground(audioNames, volume, duration, loop);
    }

    public void AudioPlayBackground(string[] audioNames, float volume, float duration, bool loop)
    {
        GAPAudio.PlayBackground(audioNames, volume, duration, loop);
    }

    public void AudioStopBackground(float duration)
    {
        GAPAudio.StopBackground(duration);
    }

    public void AudioCrossFadeForeground(string[] audioNames, float volume, float duration, bool loop)
    {
        GAPAudio.CrossFadeForeground(audioNames, volume, duration, loop);
    }

    public void AudioPlayForeground(string[] audioNames, float volume, float duration, bool loop)
    {
        GAPAudio.PlayForeground(audioNames, volume, duration, loop);
    }

    public void AudioCleanupForeground()
    {
        GAPAudio.CleanupForeground();
    }

    public void AudioStopForeground(float duration)
    {
        GAPAudio.StopForeground(duration);
    }

    /// <summary>
    /// Returns the player id first, then the practice id, and the placeholder text only when
    /// neither is set.
    /// </summary>
    public string GetPlayerId()
    {
        if (GAPSession.Instance.SessionPlayerId != null)
        {
            return GAPSession.Instance.SessionPlayerId;
        }

        if (GAPSession.Instance.SessionPracticeId != null)
        {
            return GAPSession.Instance.SessionPracticeId;
        }

        return _noPlayerId;
    }

    public void LevelToMainMenu()
    {
        // Unity stops a coroutine when its owner is destroyed, so running it on the session object
        // keeps it going while the level and game scenes are unloaded.
        GAPSession.Instance.StartCoroutine(DoLevelToMainMenu());
    }

    /// <summary>
    /// Unloads the level, then the game scene, clears the session, then loads the menu; either
    /// unload failing stops the chain before the session is cleared.
    /// </summary>
    public static IEnumerator DoLevelToMainMenu()
    {
	    bool progress = true;
	    yield return GAPScene.UnloadLevelScene(() =>
	    {
		    Debug.LogError("Unable to unload level.");
		    progress = false;
	    });
	    if(!progress)
	    {
		    yield break;
	    }

	    yield return GAPScene.UnloadGameScene(() =>
	    {
		    Debug.LogError("Unable to unload game.");
                progress = false;
        });
        if(!progress)
	    {
		    yield break;
	    }

	    Resources.UnloadUnusedAssets();
        GAPSession.Instance.OnClearSession();
	    // Failure here only logs; the session has already been cleared at this point.
	    yield return GAPScene.LoadMenuScene(() =>
	    {
		    Debug.LogError("Unable to load menu scene");
	    });
    }

    public void FastClickOn()
    {
        _allowFastClick = true;
    }

    public void FastClickOff()
    {
        _allowFastClick = false;
    }
    
    /// <summary>
    /// Unlike the checkpoint path in DoChangeScene, this syncs with true for both player and
    /// practice sessions.
    /// </summary>
    public void SyncEvents()
    {
        if (!GAPCyreLia.Instance.CheckCanRun() && GAPInGameMenu != null)
        {
	        GAPInGameMenu.AlertTrialPeriodExpired();
        }

        GAPSession session = GameObject.FindObjectOfType<GAPSession>();
        if (session.SessionPlayerId != null || session.SessionPracticeId != null)
        {
            if (session.InGameState == GAPSession.GameState.in_game)
            {
                GAPEventLogger.Instance.Sync(true);
                
            }
            else
            {
                Debug.LogError("Can't save, session is not in game.");
            }
        }
    }
    
    public void OpenPlayerURL(string player_id)
    {
        string player_url = "https://gap.example/#/player/";
        // The placeholder from GetPlayerId opens the bare base URL; any other id is appended with
        // spaces encoded as %20 and no other characters escaped.
        if(!string.Equals(_noPlayerId, player_id))
        {
	        string encoded = player_id.Replace(" ", "%20");
	        
            player_url += encoded;
        }

        Application.OpenURL(player_url);
    }
}
