/*
 * Drives the start menu: it makes sure the core scene is loaded, picks the buttons, logo and
 * portrait to show from the local save, and runs the new-game, resume, practice, debug and quit
 * flows. Each dialog flow shows a panel and waits in a coroutine until a button handler sets
 * dialogueDisplayFinished and dialogueAccepted. The work that changes scenes is then started as a
 * coroutine on GAPSession, so it is not stopped when the menu object goes away. Those coroutines
 * write or read a GAPSave, tell GAPSession and GAPEventLogger who is playing, load scenes through
 * GAPScene, and set the session to in_game last. Update polls the run check and the engine's
 * pending data on fixed intervals.
 */
using UnityEngine;
using TMPro;
using System;
using System.Collections;

public class GAPMainMenu : MonoBehaviour
{
	public string firstScene = "day1_00_begin";
	public string lastScene = "p30_00_end";

	public GameObject NewOrResumeGame;

	public GameObject NewPlayerIdDisplay;
	public TextMeshProUGUI NewPlayerIdText;

	public GameObject EnterPlayerIdDisplay;
	public TMP_InputField PlayerEnteredIdText;

	public GameObject SaveNotFoundWarning;
	public TextMeshProUGUI EnteredPlayerIdText;

	public GameObject TrialPeriodExpired;


	/// <summary>
	/// Handshake between the dialog coroutines and the button handlers: the coroutine clears both
	/// flags, and the handler sets finished and records whether the player agreed.
	/// </summary>
	bool dialogueDisplayFinished;
	bool dialogueAccepted;

	public GameObject LogoLarge;
	public GameObject LogoSmall;

	public GameObject MariaImage;
	public GameObject AdamImage;

	public GameObject PlayButton;
	public GameObject QuitButton;
	public GameObject ResumeButton;
	public GameObject PracticeButton;

	public TextMeshProUGUI PlayerIdText;

	/// <summary>
	/// Number of visible menu buttons; three or more switches from the large logo to the small one.
	/// </summary>
	private int buttonCount;

	public GAPDicewareList DicewareList;

	public float CanvasFadeDuration = 1.0f;
	public CanvasGroup ButtonCanvasGroup;
	public CanvasGroup LogoSmallCanvasGroup;
	public CanvasGroup PortraitCanvasGroup;

	public AudioSource MenuButtonSound;

	void Awake ()
	{
		// When the menu opens without the core scene, the core scene is loaded first and the setup
		// is treated as a boot load, which takes the Play-only branch even if a save exists.
		if (!GAPScene.CheckCoreSceneLoaded())
		{
			StartCoroutine(BootstrapCoreScene());
			
		}
		else
		{
			PostCoreSceneLoaded(false);
		}

		// Panels start invisible and FadeInCanvasGroups raises them; when the core scene was
		// already loaded, that coroutine has already run its first step, which also sets alpha to
		// 0.
		ButtonCanvasGroup.alpha = 0.0f;
		PortraitCanvasGroup.alpha = 0.0f;
		LogoSmallCanvasGroup.alpha = 0.0f;
	}

	IEnumerator BootstrapCoreScene()
	{
		bool progress = true;

		yield return GAPScene.LoadCoreScene(()=> {
			progress = false;
		});
		// The callback runs only on failure, so a cleared flag means the core scene did not load
		// and the menu setup is skipped.
		if (!progress) { yield break; }

		GAPScene.ForceMenuScene(); // The Core scene must be active while the Menu is active for it's OnEnable setup of the MenuScene object to run

		PostCoreSceneLoaded(true);
	}

	void PostCoreSceneLoaded(bool bootLoad)
	{
		bool bool_Maria = true;
		buttonCount = 1;

		// With no save, or on a boot load, only Play is offered; with a save, Resume replaces Play
		// and the save decides the id label, the portrait and the Practice button.
		if (bootLoad | !GAPSave.CurrentSaveExists())
		{
			if(!PlayButton.activeInHierarchy){ PlayButton.SetActive(true); }
		}
		else
		{
			if(!ResumeButton.activeInHierarchy){ ResumeButton.SetActive(true); buttonCount++; }
        
			GAPSave save = GAPSave.ReadSave(GAPSave.CurrentSaveLocation);
			if (save != null) 
			{ 
				PlayerIdText.text = "\"" + save.playerId + "\"";
			}

			// A save that can't be read leaves the portrait and the Practice button as they are.
			if(save != null && save.bool_names.Contains("Adam")){ bool_Maria = false; }
			if(save != null && save.scene.Equals(lastScene) && !PracticeButton.activeInHierarchy) { PracticeButton.SetActive(true); buttonCount++; }
			if(PlayButton.activeInHierarchy) { PlayButton.SetActive(false); buttonCount--; }
		}

		// Every dialog panel is closed, so rebuilding the menu after a resume to the last scene
		// starts with no dialog open.
		if(NewOrResumeGame.activeInHierarchy) { NewOrResumeGame.SetActive(false); }
		if(NewPlayerIdDisplay.activeInHierarchy) { NewPlayerIdDisplay.SetActive(false); }
		if(EnterPlayerIdDisplay.activeInHierarchy) { EnterPlayerIdDisplay.SetActive(false); }
		if(SaveNotFoundWarning.activeInHierarchy) { SaveNotFoundWarning.SetActive(false); }
		if(TrialPeriodExpired.activeInHierarchy) { TrialPeriodExpired.SetActive(false); }

		if(QuitButton == null) { Debug.LogError("Please setup the Quit button reference."); return; }
        // Quit is always counted. With no save, the count is 1+1=2 and the large logo shows. With
        // a save at lastScene and Play active: 1, +1 Resume, +1 Practice, -1 Play, +1 Quit gives 3
        // and the small logo. Increments happen only for buttons that were inactive, so the
        // buttons' starting states in the scene affect the count.
        buttonCount++;   

		if(buttonCount < 3)
		{
			LogoSmall.SetActive(false);
			LogoLarge.SetActive(true);
		}
		else
		{
			LogoSmall.SetActive(true);
			LogoLarge.SetActive(false);
		}

		if (bool_Maria)
		{
			AdamImage.gameObject.SetActive(false);
			MariaImage.gameObject.SetActive(true);
		}
		else
		{
			AdamImage.gameObject.SetActive(true);
			MariaImage.gameObject.SetActive(false);
		}

		if (GAPEventLogger.Instance.AssessmentEngineHasData()) { SyncButton.gameObject.SetActive(true); }
		else { SyncButton.gameObject.SetActive(false); }
		SyncButton.gameObject.SetActive(false);

		// Starts both polls that Update then services.
		SyncAssessmentEngine();

		StartCoroutine(FadeInCanvasGroups());
	}

	public GameObject SyncButton;
	private float syncInterval = 2.0f;
	private bool syncPoll = false;
	/// <summary>
	/// Countdown timers for Update's two polls; each is reset to its interval after every check.
	/// </summary>
	private float syncTime;
	private float checkCanRunInterval = 2.0f; //Time between run checks
	private bool checkCanRunPoll = false;
	private float checkCanRunTime;

	public void SyncAssessmentEngine()
	{
		GAPCyreLia.Instance.CheckCanRun();
		// The first poll waits a full interval, giving the request started just above time to
		// return.
		checkCanRunTime = checkCanRunInterval;
		checkCanRunPoll = true;

		// false asks the engine to sync its stored game states instead of sending the local save.
		GAPEventLogger.Instance.Sync(false);
		syncTime = syncInterval; //Time to wait before SyncButton removed if API successful
		syncPoll = true;
	}

	void Update() {
		if (checkCanRunPoll) 
		{
			if (checkCanRunTime > 0.0f) 
			{
				checkCanRunTime -= Time.deltaTime;
			}
			else
			{
				// CheckCanRun also restarts the request after a failure; until an answer is fresh
				// it returns the local cutoff result, so the expired panel can appear before the
				// server replies.
				if (!GAPCyreLia.Instance.CheckCanRun())
				{
					TrialPeriodExpired.SetActive(true);
				}

				// Polling stops once an answer from the server is cached.
				if (GAPCyreLia.Instance.Fresh())
				{
					checkCanRunPoll = false;
				}
				checkCanRunTime = checkCanRunInterval;
			}
		}

		if (syncPoll) 
		{
			if(syncTime > 0.0f)
			{
				syncTime -= Time.deltaTime;
			}
			else
			{
				// The sync button stays while the engine still has unsent data; the poll ends the
				// first time nothing is pending.
				if (GAPEventLogger.Instance.AssessmentEngineHasData()) { SyncButton.gameObject.SetActive(true); }
				else { SyncButton.gameObject.SetActive(false); syncPoll = false; }
				syncTime = syncInterval;
			} 
		}
	}


	IEnumerator FadeInCanvasGroups()
	{
		// Alpha rises linearly with elapsed time; e.g. with a 1 s duration and 0.25 s elapsed, all
		// three groups are at 0.25. The assignments after the loop set the full value that the
		// loop never reaches.
		for (float t = 0f; t < CanvasFadeDuration; t += Time.deltaTime)
		{
			float normalizedTime = t / CanvasFadeDuration;
 
			ButtonCanvasGroup.alpha = normalizedTime;
            LogoSmallCanvasGroup.alpha = normalizedTime;
            PortraitCanvasGroup.alpha = normalizedTime;

			yield return null;
		}
		ButtonCanvasGroup.alpha = 1.0f;
		LogoSmallCanvasGroup.alpha = 1.0f;
		PortraitCanvasGroup.alpha = 1.0f;
	}

	/// <summary>
	/// These four handlers end the dialog wait in DoStartGameSequence or DoResumeGameSequence;
	/// Accept and Enter mark it agreed, and the Dont variants mark it declined.
	/// </summary>
	public void AcceptPlayerId()
	{
		MenuButtonSound.Play();
		NewPlayerIdDisplay.SetActive(false);
		dialogueDisplayFinished = true;
		dialogueAccepted = true;
	}

	public void DontAcceptPlayerId()
	{
		MenuButtonSound.Play();
		NewPlayerIdDisplay.SetActive(false);
		dialogueDisplayFinished = true;
		dialogueAccepted = false;
	}

	public void EnterPlayerId()
	{
		MenuButtonSound.Play();
        EnterPlayerIdDisplay.SetActive(false);
        dialogueDisplayFinished = true;
		dialogueAccepted = true;
	}

	public void DontEnterPlayerId()
	{
		MenuButtonSound.Play();
        EnterPlayerIdDisplay.SetActive(false);
        dialogueDisplayFinished = true;
		dialogueAccepted = false;
	}

	public void AcceptSaveNotFound(){
		MenuButtonSound.Play();
        SaveNotFoundWarning.SetActive(false);
	}

	public void Play() { 
		MenuButtonSound.Play();
		NewOrResumeGame.SetActive(true); }

	public void StartNewGame()
	{
		NewOrResumeGame.SetActive(false);

        MenuButtonSound.Play();
		StartCoroutine(DoStartGameSequence());
	}

	IEnumerator DoStartGameSequence()
	{
		// The new player id is five diceware words joined by single spaces, and it is also what
		// the player types later to resume.
		string new_player_id = DicewareList.GetWord();
		for(int i = 0; i < 4; i++) //4 lots of " " + DicewareList.GetWord() so 5 words in total
		{
			new_player_id += " ";
			new_player_id += DicewareList.GetWord();
		}
		NewPlayerIdText.text = "\"" + new_player_id + "\"";

		NewPlayerIdDisplay.SetActive(true);
		dialogueDisplayFinished = false;
		dialogueAccepted = false;

		// Polls each frame until one of the player-id buttons fires.
		while(!dialogueDisplayFinished)
		{
			yield return null;
		}

		if(!dialogueAccepted)
		{
			Debug.Log("User doesn't want given playerId.");
			yield break;
		}

        GAPSession session = GAPSession.Instance;

        if(session == null) { Debug.LogError("No GapSession found."); yield break; }

        Debug.Log("First scene: " + firstScene);
        
        GAPSave save = new GAPSave();
        save.scene = firstScene;
        save.playerId = new_player_id;

        // Started on the session rather than on this menu, because MenuToLevel unloads the menu
        // scene that owns this component.
        session.StartCoroutine(DoStartGame(new_player_id, save, session, MenuButtonSound));
    }

    static IEnumerator DoStartGame(string new_player_id, GAPSave save, GAPSession session, AudioSource menuButtonSound)
    {
        // Waits until the click sound stops before writing the save and changing scenes.
        while(menuButtonSound.isPlaying)
        {
            yield return null;
        }

        // The save is written before any scene loads, so a failed load still leaves the new
        // player's save on disk.
        GAPSave.WriteSave(GAPSave.CurrentSaveLocation, save);

        session.SetPlayerId(save.playerId);
        GAPEventLogger.Instance.GameStart(save.playerId);

        bool progress = true;
        // On failure the session is cleared and InGameState stays not_active, so a later GameStart
        // is still accepted.
        yield return MenuToLevel(save, ()=> {
            progress = false;
            session.OnClearSession();
        });
        if (!progress) { yield break; }

        session.InGameState = GAPSession.GameState.in_game;
    }

	public void ResumeExistingGame()
	{
		NewOrResumeGame.SetActive(false);

        MenuButtonSound.Play();
		StartCoroutine(DoResumeGameSequence());
	}

	IEnumerator DoResumeGameSequence()
	{
		PlayerEnteredIdText.text = string.Empty;
		EnterPlayerIdDisplay.SetActive(true);

		dialogueDisplayFinished = false;
		dialogueAccepted = false;

		while(!dialogueDisplayFinished)
		{
			yield return null;
		}

		if(!dialogueAccepted)
		{
			Debug.Log("User doesn't want to enter playerId.");
			yield break;
		}

		// The typed text is used as the player id for the remote lookup, and the result arrives in
		// onGetGameStateComplete.
		GAPEventLogger.Instance.GetGameState(PlayerEnteredIdText.text, onGetGameStateComplete);
	}

	private void onGetGameStateComplete(bool success, string jsonSave)
	{
		GAPSave save = GAPSave.LoadJSONString(jsonSave);
		// Success requires the engine call to succeed, the downloaded save to be written locally,
		// and the file to be found on disk; otherwise the not-found warning shows the typed id.
		if (success && GAPSave.WriteSave(GAPSave.CurrentSaveLocation, save) && GAPSave.CurrentSaveExists())
		{
			if (save.playerId == null) { Debug.LogWarning("save.playerId was null"); }

			// A save at lastScene is not resumed; the menu is rebuilt from the newly written save
			// instead, which can then offer Practice.
			if (save.scene.Equals(lastScene))
			{
                //Hack to 'cover' for the SaveNotFoundWarning being active in the game.
                PostCoreSceneLoaded(false);
			}
			else
			{
				GAPSession session = GAPSession.Instance;
				if(session == null) { Debug.LogError("No GapSession found."); return; }
				session.StartCoroutine(DoResumeExistingGame(session, save, MenuButtonSound));
			}
		}
		else
		{
			EnteredPlayerIdText.text = "\"" + PlayerEnteredIdText.text + "\"";
			SaveNotFoundWarning.SetActive(true);
		}
	}

    public void ResumeGame()
    {
        MenuButtonSound.Play();
		GAPSave save = null;
		// Reads the local save directly; PostCoreSceneLoaded shows the Resume button only when a
		// save exists.
		if (GAPSave.CurrentSaveExists())
		{
			save = GAPSave.ReadSave(GAPSave.CurrentSaveLocation);
		}
		else
		{
			Debug.LogError("No save file found. Check CurrentSaveExists() before calling this function");
			return;
		}

		if(save == null) { Debug.LogError("Unable to read the save file"); return; }
		if(save.playerId == null) { Debug.LogWarning("save.playerId was null"); }

		GAPSession session = GAPSession.Instance;
		if(session == null) { Debug.LogError("Unable to find GAPSession component"); return; }

		session.StartCoroutine(DoResumeExistingGame(session, save, MenuButtonSound));
    }

    static IEnumerator DoResumeExistingGame(GAPSession session, GAPSave save, AudioSource menuButtonSound)
    {
        while(menuButtonSound.isPlaying)
        {
            yield return null;
        }

		session.SetPlayerId(save.playerId);
        // The checkpoint id is the saved scene name, and the engine is told before the level
        // loads.
        GAPEventLogger.Instance.GameResumeFromCheckpoint(save.playerId, save.scene);

        bool progress = true;
        yield return MenuToLevel(save, ()=> {
            progress = false;
            session.OnClearSession();
        });
        if (!progress) { yield break; }

        session.InGameState = GAPSession.GameState.in_game;
	}

    public void StartPracticeMode()
	{
        MenuButtonSound.Play();
		GAPSave save = null;
		if (GAPSave.CurrentSaveExists())
		{
			save = GAPSave.ReadSave(GAPSave.CurrentSaveLocation);
		}
		else
		{
			Debug.LogError("No save file found. Check CurrentSaveExists() before calling this function");
			return;
		}

		if(save.playerId == null) { Debug.LogWarning("save.playerId was null"); }

		GAPSession session = GAPSession.Instance;
		if(session == null) { Debug.LogError("Unable to find GAPSession component"); return; }

		session.StartCoroutine(DoStartPracticeMode(session, save, MenuButtonSound));
    }

    IEnumerator DoStartPracticeMode(GAPSession session, GAPSave save, AudioSource menuButtonSound)
    {
        while(menuButtonSound.isPlaying)
        {
            yield return null;
        }
        // The session is cleared first and then given the practice id "practice " plus the saved
        // player id; no saved bools are loaded, and the fixed _practice level is used.
        session.OnClearSession();

		string practiceId = "practice " + save.playerId;
		session.SetPracticeId(practiceId);
        GAPEventLogger.Instance.GameStart(practiceId);
        bool progress = true;
        yield return GAPScene.UnloadMenuScene(()=> {         
            Debug.LogError("Unable to unload menu.");
            progress = false;
        });
        if (!progress) { yield break; }

        yield return GAPScene.LoadGameScene(()=> { 
            Debug.LogError("Unable to load _game scene.");
            progress = false;
        });
        if (!progress) { yield break; }
        
        GAPGame gapGame = FindObjectOfType<GAPGame>();
        if (gapGame == null) { Debug.LogError("Unable to find GAPGame object after loading _game scene."); yield break; }

        yield return GAPScene.LoadLevelScene("_practice", ()=> { 
            Debug.LogError("Unable to load level: _practice");
            progress = false;
        });
        if (!progress) { yield break; }

        session.InGameState = GAPSession.GameState.in_game;
    }


    /// <summary>
    /// Shared by the new-game and resume flows: unload the menu, load the game scene, restore the
    /// save's bool variables into GAPGame, then load the save's level. Each failure logs, calls
    /// onFail once and stops.
    /// </summary>
    static IEnumerator MenuToLevel(GAPSave save, Action onFail)
    {
		bool progress = true;

		yield return GAPScene.UnloadMenuScene(()=> { 
            Debug.LogError("Unable to unload menu."); 
            progress = false; 
            onFail();
        } );
        if (!progress) { yield break; }

		yield return GAPScene.LoadGameScene(()=> { 
            Debug.LogError("Unable to load _game scene."); 
            progress = false; 
            onFail();
        } );
        if (!progress) { yield break; }
        
        GAPGame gapGame = FindObjectOfType<GAPGame>();

		if (gapGame == null)
		{
			Debug.LogError("Unable to find GAPGame object after loading _game scene.");
			onFail();
			yield break;
		}
		else
		{
			// Bools are restored after the game scene provides GAPGame and before the level scene
			// loads.
			gapGame.LoadBoolVariables(save.bool_names, save.bool_values);
		}

        yield return GAPScene.LoadLevelScene(save.scene, ()=> { 
            Debug.LogError("Unable to load level: " + save.scene); 
            progress = false; 
            onFail();
        });
        if (!progress) { yield break; }
    }

    public void Quit()
    {
        MenuButtonSound.Play();
		StartCoroutine(DoQuit(MenuButtonSound));
	}

    /// <summary>
    /// Quits only after the click sound has stopped playing.
    /// </summary>
    static IEnumerator DoQuit(AudioSource menuButtonSound)
    {
        while(menuButtonSound.isPlaying)
        {
            yield return null;
        }

        Application.Quit();
    }

    public void StartDebugMode()
    {
        GAPSession session = GAPSession.Instance;        

        session.StartCoroutine(DoStartDebugMode());

    }

    /// <summary>
    /// Debug mode clears the session and loads the fixed _debug level without any save, player id
    /// or engine start event.
    /// </summary>
    IEnumerator DoStartDebugMode()
    {
        GAPSession session = GAPSession.Instance; 

        session.OnClearSession();

        bool progress = true;
        yield return GAPScene.UnloadMenuScene(()=> { 
            Debug.LogError("Unable to unload menu."); 
            progress = false; 
        } );
        if (!progress) { yield break; }

        yield return GAPScene.LoadGameScene(()=> { 
            Debug.LogError("Unable to load _game scene."); 
            progress = false; 
        } );
        if (!progress) { yield break; }
        
        GAPGame gapGame = FindObjectOfType<GAPGame>();
        if (gapGame == null) { Debug.LogError("Unable to find GAPGame object after loading _game scene."); yield break; }

        yield return GAPScene.LoadLevelScene("_debug", ()=> { 
            Debug.LogError("Unable to load level: _debug"); 
            progress = false; 
        });
        if (!progress) { yield break; }

        session.InGameState = GAPSession.GameState.in_game;
    }
}
