/*
 * Funnels gameplay events into the Adapt assessment engine, gating each one on the session state
 * and on whether logging is possible. Most public methods write a console line, reject calls made
 * in the wrong GAPSession.GameState or with null arguments, and then forward a typed event only if
 * CanLogToAssessmentEngine passes. Sync chains two asynchronous engine calls: the data sync first,
 * then in onSyncComplete either a save of the local game state or a sync of stored states.
 * _waitingSyncSave stays true until onSaveSyncComplete, so overlapping syncs are refused.
 */
using UnityEngine;
using Adapt;
using System;
using Adapt.Events;

public class GAPEventLogger : MonoBehaviour
{
    public AssessmentEngine AssessmentEngine;
    public bool UseAssessmentEngine  = false;

    public GAPSession Session;
    /// <summary>
    /// Set by Sync and cleared only in onSaveSyncComplete, so it spans both asynchronous steps of
    /// one sync.
    /// </summary>
    private bool _waitingSyncSave = false;
    /// <summary>
    /// Holds the Sync argument until onSyncComplete chooses between sending the local save and
    /// syncing stored states.
    /// </summary>
    private bool _syncCurrentSave = false;
    public static GAPEventLogger Instance { get; set; }


    /// <summary>
    /// Registers this object as the shared Instance and makes the engine's GameObject follow
    /// UseAssessmentEngine; a missing engine reference is reported, and the flag is left as it is.
    /// </summary>
    private void Awake()
    {
        GAPEventLogger.Instance = this;

        if (AssessmentEngine == null) { Debug.LogError("Please reference the Assessment Engine in _core scene.");}
        if (AssessmentEngine != null)
        {
            if (UseAssessmentEngine)
            {
                if (!AssessmentEngine.gameObject.activeInHierarchy) { AssessmentEngine.gameObject.SetActive(true); }
            }
            else
            {
                AssessmentEngine.gameObject.SetActive(false);
                Debug.LogWarning("Assessment engine has been disabled.");
            }
        }

        GAPEventLogger.Log("GAPEventLogger initialised");
    }

    private void OnDestroy()
    {
        GAPEventLogger.Instance = null;
    }




	public static void Log(string s)
	{
        UnityEngine.Debug.Log("[GAP]" + s);
	}

    /// <summary>
    /// Logging needs the switch on, an engine reference, and at least one of a player id or a
    /// practice id on the session, so a practice run with only a practice id can still log.
    /// </summary>
    public bool CanLogToAssessmentEngine()
    {
        if (!UseAssessmentEngine || AssessmentEngine == null) 
        { 
            return false;
        }

        if (Session.SessionPlayerId == null && Session.SessionPracticeId == null)
        {
            UnityEngine.Debug.LogWarning("SessionPlayerId was null - won't log this event.");
            return false;
        }

        return true;
    }

    public void GameStart(string playerId)
    {
        GAPEventLogger.Log("Game start with playerId: " + playerId);
        // A game may only start from not_active; the menu flows call this before they set in_game,
        // so the check passes for them.
        if (Session.InGameState != GAPSession.GameState.not_active)
        {
            Debug.LogError("Game still in progress");
            return;
        }

        if (CanLogToAssessmentEngine())
        {
            AssessmentEngine.GameStart(playerId);
        }
    }

    public void GameResumeFromCheckpoint(string playerId, string checkpointId)
    {
        GAPEventLogger.Log("Game resume from checkpoint: '" + checkpointId + "' with player Id: '" + playerId + "'");
        if (Session.InGameState != GAPSession.GameState.not_active)
        {
            Debug.LogError("Game still in progress");
            return;
        }

        if (CanLogToAssessmentEngine())
        {
            AssessmentEngine.GameResumeFromCheckpoint(playerId, checkpointId);
        }
    }

    public void CheckpointReached(string checkpointId)
    {
        GAPEventLogger.Log("Checkpoint reached: " + checkpointId);

        // Checkpoints are accepted only while the state is exactly in_game.
        if (Session.InGameState != GAPSession.GameState.in_game)
        {
            Debug.LogError("We should still be in state in_game.");
            return;
        }

        if (CanLogToAssessmentEngine())
        {
            AssessmentEngine.CheckpointReached(checkpointId);
        }
    }

    public void Sync(bool syncCurrentSave)
    {
        GAPEventLogger.Log("Request sync");
        if (!UseAssessmentEngine || AssessmentEngine == null) 
        { 
            Debug.LogWarning("Not using assessment engine or it is null.");
            return; 
        }
        // A sync requested while another is in flight is dropped rather than queued, and its
        // syncCurrentSave value is lost.
        if (_waitingSyncSave) 
        { 
            Debug.LogWarning("Busy waiting on previous sync to finish.");
            return;
        }
        _syncCurrentSave = syncCurrentSave;
        _waitingSyncSave = true;
        AssessmentEngine.Sync(onSyncComplete);
    }

    private void onSyncComplete(bool syncSuccess, string lastSynced)
    {
        // The save step runs whether or not the data sync succeeded.
        if (!syncSuccess) { Debug.LogError("Unable to sync assessment engine data. Last synced: " + lastSynced); }
        else{ GAPEventLogger.Log("Synced data with assessment engine"); }

        GAPEventLogger.Log("Request save");

        GAPSave save = null;
        // With syncCurrentSave true and a local save on disk, that save is serialised and sent
        // under its own playerId; otherwise the engine syncs the game states it already holds.
        if (GAPSave.CurrentSaveExists() && _syncCurrentSave)
        {
            save = GAPSave.ReadSave(GAPSave.CurrentSaveLocation);
            AssessmentEngine.SaveGameState(save.playerId, GAPSave.GetJSONString(save), onSaveSyncComplete);
        }
        else
        {
            AssessmentEngine.SyncGameStates(onSaveSyncComplete);
        }
    }

    private void onSaveSyncComplete(bool saveSuccess)
    {
        _waitingSyncSave = false;
        if (!saveSuccess) { Debug.LogError("Unable to save state to assessment engine."); }
        else{ GAPEventLogger.Log("Saved state to assessment engine"); }
    }

    public void SessionPaused()
    {
        GAPEventLogger.Log("Session paused");
        // Any state other than not_active is accepted, so a repeated pause, or a resume without a
        // pause, is still logged.
        if (Session.InGameState == GAPSession.GameState.not_active)
        {
            Debug.LogError("Session must be in_game or paused.");
            return;
        }

        if (CanLogToAssessmentEngine())
        {
            AssessmentEngine.LogEvent(new SessionChange(SessionType.Paused));
        }
    }

    public void SessionResumed()
    {
        GAPEventLogger.Log("Session resumed");
        if (Session.InGameState == GAPSession.GameState.not_active)
        {
            Debug.LogError("Session must be in_game or paused.");
            return;
        }

        if (CanLogToAssessmentEngine())
        {
            AssessmentEngine.LogEvent(new SessionChange(SessionType.Resumed));
        }
    }


    /// <summary>
    /// Anything other than black_screen and dialogue, including not_set, maps to Explore; this is
    /// why ModeChanged rejects not_set before converting.
    /// </summary>
    Adapt.ModeType ConvertMode(GAPGame.GameMode mode)
    {
        if (mode == GAPGame.GameMode.black_screen)
        {
            return Adapt.ModeType.Blackscreen;
        }
        else if (mode == GAPGame.GameMode.dialogue)
        {
            return Adapt.ModeType.Dialogue;
        }
        else
        {
            return Adapt.ModeType.Explore;
        }
    }

    public void ModeChanged(GAPGame.GameMode mode)
    {
        GAPEventLogger.Log("Mode changed: " + mode);

        if (mode == GAPGame.GameMode.not_set)
        {
            Debug.LogError("Unable to log ModeChange with unset mode");
            return;
        }

        if (CanLogToAssessmentEngine())
        {
            Adapt.ModeType convertedMode = ConvertMode(mode);
            AssessmentEngine.LogEvent(new ModeChange(convertedMode));
        }

    }

    public void TextDisplayed(string textLocKey, string saidByLocKey)
    {
        GAPEventLogger.Log("Text Displayed: [" + saidByLocKey + "] key: \"" + textLocKey + "\"");

        if (saidByLocKey == null) { Debug.LogWarning("saidBy was null - won't log this event."); return; }
        if (textLocKey == null) { Debug.LogWarning("textLocKey was null - won't log this event."); return; }

        if (CanLogToAssessmentEngine())
        {
            AssessmentEngine.LogEvent(new TextDisplayed(textLocKey, saidByLocKey));
        }
    }

    public void ChoicesDisplayed(string[] choicesLocKeys)
    {
        // The console line is built before validation, so rejected calls still show their input;
        // each key is quoted and followed by a tab, e.g. keys a and b give ["a"]\t["b"]\t.
        string str = "Displaying choices: ";
        if (choicesLocKeys != null)
        {
            foreach(string key in choicesLocKeys)
            {
                str += ("[\"" + key + "\"]\t");
            }
        }

        GAPEventLogger.Log(str);

        if (choicesLocKeys == null || choicesLocKeys.Length == 0) { Debug.LogWarning("choicesLocKeys was null or empty - won't log this event."); return; }

        if (CanLogToAssessmentEngine())
        {
            AssessmentEngine.LogEvent(new ChoicesDisplayed(choicesLocKeys));
        }
    }

    public void PlayerMadeChoice(string choiceLocKey)
    {
        GAPEventLogger.Log("Player chose: \"" + choiceLocKey + "\"");

        if (choiceLocKey == null) { Debug.LogWarning("choiceLocKey was null - won't log this event."); return; }

        if (CanLogToAssessmentEngine())
        {
            AssessmentEngine.LogEvent(new ChoiceMade(choiceLocKey));
        }
    }

    public void ExploreModePanTo(string sceneId, int x)
    {
        GAPEventLogger.Log("In scene: " + sceneId + " Player panned to x coordinate: " + x);        

        if (CanLogToAssessmentEngine()) 
        {
            AssessmentEngine.LogEvent(new ExploreModePanTo(sceneId, x));
        }
    }

    /// <summary>
    /// These query methods forward straight to the engine without checking UseAssessmentEngine, so
    /// they need a referenced engine.
    /// </summary>
    public void GetGameState(string playerId, Action<bool, string> callback)
    {
        AssessmentEngine.GetGameState(playerId, callback);
    }

    /// <summary>
    /// True when either events or saved states still need sending; the menu uses it to decide
    /// whether to show its sync button.
    /// </summary>
    public bool AssessmentEngineHasData()
    {
        return AssessmentEngine.RequiresSync() || AssessmentEngine.RequiresSave();
    }

    public bool RequiresSync()
    {
        return AssessmentEngine.RequiresSync();
    }

    public bool RequiresSave()
    {
        return AssessmentEngine.RequiresSave();
    }
}
