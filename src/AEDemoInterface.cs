/*
 * Debug panel that connects Unity UI widgets to the AssessmentEngine singleton, so each engine
 * call can be triggered by hand. Start registers one listener per dropdown or button. Each handler
 * reads the current widget text, calls the engine, and for the query calls writes the result into
 * a Text field. Saving and fetching run asynchronously, so their results come back through the
 * Complete callbacks, not through the handler's return value. Every handler goes through
 * AssessmentEngine.instance, which the engine sets in its Awake.
 */
using UnityEngine;
using UnityEngine.UI;
using Adapt;
using Adapt.DataTypes;
using Adapt.Events;

public class AEDemoInterface : MonoBehaviour
{
	//Session Change
	public Dropdown sessionSelect;

	//Mode Change
	public Dropdown modeSelect;

	//ExploreModePanTo
	public InputField xPos;
	public Button xPosSubmit;

	//CheckpointReached
	public InputField checkpointReached;
	public Button checkpointReachedSubmit;

	//GameResumeFromCheckpoint
	public InputField checkpointRollback;
	public Button checkpointRollbackSubmit;
	
	//End
	public Button endSubmit;

	//RequiresSync
	public Button requiresSyncSubmit;
	public Text requireSyncText;

	//SaveGameState
	public InputField saveGameStatePlayerId;
	public InputField saveGameStateGameState;
	public Button saveGameStateSubmit;

	//GetGameState
	public InputField getGameStatePlayerId;
	public Button getGameStateSubmit;
	public Text getGameStateText;

	//RequiresSave
	public InputField requiresSavePlayerId;
	public InputField requiresSaveGameState;
	public Button requiresSaveSubmit;
	public Text requiresSaveText;

	// Use this for initialization
	void Start ()
	{
		// Each handler is wrapped in a parameterless delegate, so the dropdown's new index is
		// dropped and each handler reads the selected option again itself.
		sessionSelect.onValueChanged.AddListener(delegate { SessionValueChanged(); });
		modeSelect.onValueChanged.AddListener(delegate { ModeValueChanged(); });
		xPosSubmit.onClick.AddListener(delegate { XPosSubmit(); });
		checkpointReachedSubmit.onClick.AddListener(delegate { CheckpointReachedSubmit(); });
		checkpointRollbackSubmit.onClick.AddListener(delegate { CheckpointRollbackSubmit(); });
		endSubmit.onClick.AddListener(delegate { EndSubmit(); });
		requiresSyncSubmit.onClick.AddListener(delegate { RequiresSyncSubmit(); });
		saveGameStateSubmit.onClick.AddListener(delegate { SaveGameState(); });
		getGameStateSubmit.onClick.AddListener(delegate { GetGameState(); });
		requiresSaveSubmit.onClick.AddListener(delegate { RequiresSave(); });

		// Assigning through the ApiAddress setter also writes the value to PlayerPrefs, so it
		// replaces the address the engine restored in Awake and is kept for later runs.
		AssessmentEngine.instance.ApiAddress = "http://devlaptop.example:3000/";
	}

	void SessionValueChanged()
	{
		// The option's label text, not its index, picks the session type. Any label other than the
		// two matched here only logs a warning and no event.
		string val = sessionSelect.options[sessionSelect.value].text;
		if(val == "Paused")
		{
			AssessmentEngine.instance.LogEvent(new SessionChange(SessionType.Paused));
		} else if(val == "Resumed")
		{
			AssessmentEngine.instance.LogEvent(new SessionChange(SessionType.Resumed));
		} else
		{
			Debug.LogWarning("Couldn't make to " + val + " SessionType");
		}
	}

	void ModeValueChanged()
	{
		// Labels must match these strings exactly, including case. A mismatch logs a warning and
		// logs no event.
		string val = modeSelect.options[modeSelect.value].text;
		switch (val)
		{
			case "Blackscreen":
				AssessmentEngine.instance.LogEvent(new ModeChange(ModeType.Blackscreen));
				break;
			case "Dialogue":
				AssessmentEngine.instance.LogEvent(new ModeChange(ModeType.Dialogue));
				break;
			case "Phone":
				AssessmentEngine.instance.LogEvent(new ModeChange(ModeType.Phone));
				break;
			case "Explore":
				AssessmentEngine.instance.LogEvent(new ModeChange(ModeType.Explore));
				break;
			default:
				Debug.LogWarning("Couldn't match " + val + " to ModeType");
				break;
		}
	}

	void XPosSubmit()
	{
		// int.Parse throws on empty or non-numeric input, so in that case no event is logged. The
		// first argument is fixed.
		AssessmentEngine.instance.LogEvent(new ExploreModePanTo("TEST", int.Parse(xPos.text)));
	}

	void CheckpointReachedSubmit()
	{
		AssessmentEngine.instance.CheckpointReached(checkpointReached.text);
	}

	void CheckpointRollbackSubmit()
	{
		// The player id comes from DemoController's instance rather than from this panel, so that
		// controller must exist in the scene.
		AssessmentEngine.instance.GameResumeFromCheckpoint(DemoController.instance.playerId, checkpointRollback.text);
	}

	void EndSubmit()
	{
		AssessmentEngine.instance.GameEnd();
	}

	void RequiresSyncSubmit()
	{
		bool requiresSync = AssessmentEngine.instance.RequiresSync();
		requireSyncText.text = "Output: " + requiresSync;
		Debug.Log("Require Sync: " + requiresSync);
	}

	void SaveGameState()
	{
		// The engine stores the state locally before uploading. SaveGameStateComplete runs later
		// with the server's success flag, or with false once the retries run out.
		AssessmentEngine.instance.SaveGameState(saveGameStatePlayerId.text, saveGameStateGameState.text, SaveGameStateComplete);
	}

	void SaveGameStateComplete(bool complete)
	{
		print("Save Game State Complete");
		print("Save Game State:" + complete);
	}

	void GetGameState()
	{
		string id = getGameStatePlayerId.text;
		print ("Get Game State called: " + id);
		AssessmentEngine.instance.GetGameState(id, GetGameStateComplete);
	}

	/// <summary>
	/// data is an empty string whenever complete is false.
	/// </summary>
	void GetGameStateComplete(bool complete, string data)
	{
		print ("Get Game State Completed: " + complete);
		Debug.Log ("Get Game State: " + data);

		getGameStateText.text = "Output: " + data;
	}

	void RequiresSave()
	{
		bool requires;
		// Which RequiresSave overload runs depends on which fields are filled. With both filled,
		// the given state is compared with the stored one. With the id alone, only the stored
		// synced flag is checked. With neither, the check is whether any stored state is unsynced.
		// A game state entered with an empty id falls to the last case.
		if(requiresSavePlayerId.text != string.Empty && requiresSaveGameState.text != string.Empty)
		{
			requires = AssessmentEngine.instance.RequiresSave(requiresSavePlayerId.text, requiresSaveGameState.text);
		} else if(requiresSavePlayerId.text != string.Empty)
		{
			requires = AssessmentEngine.instance.RequiresSave(requiresSavePlayerId.text);
		} else
		{
			requires = AssessmentEngine.instance.RequiresSave();
		}

		Debug.Log("Requires Save: " + requires);

		requiresSaveText.text = "Output: " + requires;
		
	}
}
