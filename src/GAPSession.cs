/*
 * Holds the player ID, the practice ID and the game state for one session on a MonoBehaviour
 * reached through the static Instance, which Awake sets and OnDestroy clears. In-game pause and
 * resume change Time.timeScale and report to GAPEventLogger. OS pause and quit report only when
 * the state is in_game.
 */
using UnityEngine;

public class GAPSession: MonoBehaviour
{
    private string _sessionPlayerId;
    private string _sessionPracticeId;
    public string SessionPlayerId => _sessionPlayerId;
    public string SessionPracticeId  => _sessionPracticeId;

    public enum GameState {
        not_active,
        in_game,
        paused_game,
    };

    /// <summary>
    /// The most recently awoken instance wins. OnDestroy clears the property even if another
    /// instance has since replaced it.
    /// </summary>
    public static GAPSession Instance { get; set; }
    public GameState InGameState;

    private bool _osPaused;

    private void Awake() {
        Instance = this;
        InGameState = GameState.not_active;
        _osPaused = false;
        _sessionPlayerId = null;
        _sessionPracticeId = null;
    }

    private void OnDestroy() {
        Instance = null;
    }

    public void OnClearSession() {
        InGameState = GameState.not_active;
        _osPaused = false;
        _sessionPlayerId = null;
        _sessionPracticeId = null;
    }

    public void SetPlayerId(string playerId) {
        _sessionPlayerId = playerId;
    }
    
    public void SetPracticeId(string practiceId) {
        _sessionPracticeId = practiceId;
    }
    
    public void OnPauseInGame() {
        InGameState = GameState.paused_game;
        Time.timeScale = 0f;
        
        GAPEventLogger.Instance.SessionPaused();
    }

    public void OnResumeInGame() {
        Time.timeScale = 1f;
        InGameState = GameState.in_game;
        
        GAPEventLogger.Instance.SessionResumed();
    }
    
    void OnApplicationPause(bool paused)
    {
        // Only in_game reports, so an OS pause during an in-game pause does not log a second
        // pause.
        if (InGameState == GameState.in_game) {
            if (paused) {
                GAPEventLogger.Instance.SessionPaused();    
            } else {
                GAPEventLogger.Instance.SessionResumed();
            }
        }

        _osPaused = paused;
    }

    void OnApplicationQuit() {
        // Skips the event when the OS pause already logged one, so quitting from the background
        // does not record two pauses.
        if (InGameState == GameState.in_game && !_osPaused) {
            GAPEventLogger.Instance.SessionPaused();
        }
    }
}
