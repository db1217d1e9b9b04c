/*
 * Drives the in-game pause menu: opening it pauses the session, and its buttons resume, quit, or
 * leave for the main menu after a lose-progress warning, each playing a button sound and, where
 * the scene changes or closes, waiting for that sound to finish first. Leaving for the menu is a
 * coroutine run on the session object that polls two flags set by the warning panel's confirm and
 * cancel buttons.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class GAPInGameMenu : MonoBehaviour
{
    public GameObject TrialPeriodExpired;
    public GameObject WarningLoseProgress;

    public static GAPInGameMenu Instance { get; set; }
	
    /// <summary>
    /// Set by the warning panel's buttons and polled by SettingsToMainMenu; both are reset at its
    /// start so an earlier answer is not reused.
    /// </summary>
    private bool _confirmGotoMainMenu = false;
    private bool _warningMessageFinished = false;

    public AudioSource SettingsButtonSound;

    private void Awake()
    {
        Instance = this;            
    }
    
    private void OnDestroy()
    {
        Instance = null;
    }

    private void Start()
    {
	    if(WarningLoseProgress == null)
	    {
		    Debug.LogError("WarningLoseProgress panel not setup.");
		    return;
	    }
        if(WarningLoseProgress.activeInHierarchy)
        {
            WarningLoseProgress.SetActive(false);
        }
    }

    public void ShowPanel()
    {
	    if (GAPUtils.IsSettingsPanelVisible())
	    {
		    return;
	    }

	    // The session is paused before the panel is shown; AlertTrialPeriodExpired relies on this
	    // call to open the menu.
	    GAPSession session = GameObject.FindObjectOfType<GAPSession>();
        session.OnPauseInGame();
        if(!gameObject.activeInHierarchy)
        {
	        gameObject.SetActive(true);
        }
        SettingsButtonSound.Play();
    }
    
    public void DontGotoMainMenu()
	{
		SettingsButtonSound.Play();
		WarningLoseProgress.SetActive(false);
		_warningMessageFinished = true;
		_confirmGotoMainMenu = false;
	}

    public void ConfirmGotoMainMenu()
    {
        SettingsButtonSound.Play();
        _warningMessageFinished = true;
        _confirmGotoMainMenu = true;
    }
    
    public void MainMenu()
    {
        SettingsButtonSound.Play();
        GAPSession session = GameObject.FindObjectOfType<GAPSession>();
        session.StartCoroutine(SettingsToMainMenu(session));
    }

    /// <summary>
    /// Waits frame by frame, which yield return null does regardless of time scale, until a warning
    /// button is pressed. Time scale is set back to 1 before unloading so later scenes run at
    /// normal speed.
    /// </summary>
    private IEnumerator SettingsToMainMenu(GAPSession session)
    {
	    _warningMessageFinished = false;
    	_confirmGotoMainMenu = false;
	    WarningLoseProgress.SetActive(true);
	    while(!_warningMessageFinished)
	    {
            yield return null;
	    }
	    if(!_confirmGotoMainMenu)
	    {
		    Debug.Log("User doesn't want us to lose progress. Won't go to main menu.");
		    yield break;
	    }
        while (SettingsButtonSound.isPlaying)
        {
            yield return null;
        }

        Time.timeScale = 1.0f;               
        yield return GAPGame.DoLevelToMainMenu();
    }

    public void Resume()
    {
	    // Ignored unless the settings panel is showing, so a stray resume call never resumes the
	    // session.
	    if (!GAPUtils.IsSettingsPanelVisible())
	    {
		    return;
	    }
        SettingsButtonSound.Play();
        StartCoroutine(DoResume());
    }

    /// <summary>
    /// The panel stays up until the click sound ends, then the session resumes and the menu hides.
    /// </summary>
    private IEnumerator DoResume()
    {
        while(SettingsButtonSound.isPlaying)
        {
            yield return null;
        }

        GAPSession session = GameObject.FindObjectOfType<GAPSession>();
        session.OnResumeInGame();
        if(gameObject.activeInHierarchy)
	        gameObject.SetActive(false);
    }

    public void AlertTrialPeriodExpired()
    {
	    ShowPanel();
	    TrialPeriodExpired.SetActive(true);
    }

    public void Quit()
    {
        SettingsButtonSound.Play();
        StartCoroutine(DoQuit(SettingsButtonSound));
    }

    /// <summary>
    /// Static and given the sound source so the wait needs no other state from the menu before
    /// quitting.
    /// </summary>
    private static IEnumerator DoQuit(AudioSource settingsButtonSound)
    {
        while (settingsButtonSound.isPlaying)
        {
            yield return null;
        }
        Application.Quit();
    }
}
