/*
 * Singleton MonoBehaviour that records gameplay events to a local SQLite store, scores a player's
 * choices against a rubric, and uploads events and saved game states over HTTP. The current
 * playerId and checkpointId are shared state. GameStart, CheckpointReached and
 * GameResumeFromCheckpoint set them, the Event constructor stamps them onto each new event, and
 * Sync and RequiresSync use them to select events. Network work runs in WWW coroutines that report
 * through callbacks, and game-state uploads and fetches retry up to numberOfAttempts times. Awake
 * must run first: it sets the instance, prepares the store, restores URLs from PlayerPrefs and
 * loads the rubric.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Adapt.Events;
using Adapt.DataTypes;
using Adapt.Utils;

namespace Adapt
{
    public class AssessmentEngine : MonoBehaviour
    {
		/// <summary>
		/// Set in the inspector; Awake uses it to show or hide the child Canvas.
		/// </summary>
		[SerializeField]
		bool debugMode = false;
		/// <summary>
		/// Set by the first instance to run Awake. Any later copy is destroyed.
		/// </summary>
		public static AssessmentEngine instance = null;

		/// <summary>
		/// These defaults stay in use unless Awake finds non-empty saved values. Request URLs are
		/// built by plain concatenation, for example apiAddress + saveUrl + playerId, so each part
		/// needs its own trailing slash.
		/// </summary>
		private string apiAddress = "https://assessment.example/";
		private string syncUrl = "sync/";
		private string saveUrl = "api/gameState/";

		private string playerId = string.Empty;
		public string PlayerId
		{
			get
			{
				return playerId;
			}
		}
		private string checkpointId = string.Empty;
		public string CheckpointId
		{
			get
			{
				return checkpointId;
			}
		}

		/// <summary>
		/// Each setter also saves the new value to PlayerPrefs under a matching key, which Awake
		/// reads back on the next run.
		/// </summary>
		public string ApiAddress
		{
			get
			{
				return apiAddress;
			}
			set
			{
				apiAddress = value;
				PlayerPrefs.SetString("apiAddress", apiAddress);
			}
		}

		public string SyncUrl
		{
			get
			{
				return syncUrl;
			}
			set
			{
				syncUrl = value;
				PlayerPrefs.SetString("syncUrl", syncUrl);
			}
		}

		public string SaveUrl
		{
			get
			{
				return saveUrl;
			}
			set
			{
				saveUrl = value;
				PlayerPrefs.SetString("saveUrl", saveUrl);
			}
		}

		/// <summary>
		/// Maximum number of request tries for uploading and fetching game states. Event sync makes
		/// only one try.
		/// </summary>
		int numberOfAttempts = 3;

		void Awake()
		{
			// Destroy(this) removes only this component; the duplicate's GameObject stays.
			if (instance != null)
			{
				Destroy(this);
				return;
			}
			else
			{
				instance = this;
				DontDestroyOnLoad(this);
			}

			SQLiteReadWrite.Setup();
			

			// Passing true lets GetComponentInChildren find a Canvas even if it is inactive, so
			// the toggle works whichever state it was saved in. A child Canvas is required here.
			if(debugMode)
				GetComponentInChildren<Canvas>(true).gameObject.SetActive(true);
			else
				GetComponentInChildren<Canvas>(true).gameObject.SetActive(false);
			
			// GetString returns an empty string for a missing key, and an empty value keeps the
			// compiled default.
			string apiAdd = PlayerPrefs.GetString("apiAddress");
			if(apiAdd != string.Empty)
				apiAddress = apiAdd;

			string syncU = PlayerPrefs.GetString("syncUrl");
			if(syncU != string.Empty)
				syncUrl = syncU;

			string saveU = PlayerPrefs.GetString("saveUrl");
			if(saveU != string.Empty)
				saveUrl = saveU;

			Utils.Rubric.Load();
		}

		public void GameStart(string playerId)
		{
			this.playerId = playerId;
			// Events logged before any CheckpointReached call carry the checkpoint START.
			checkpointId = "START";
			LogEvent(new SessionChange(SessionType.Start));
		}

		public void CheckpointReached(string checkpointId)
		{
			this.checkpointId = checkpointId;
		}

		public void GameResumeFromCheckpoint(string playerId, string checkpointId)
		{
			// The local store is rolled back first. Events logged afterwards carry the restored
			// player and checkpoint ids.
			SQLiteReadWrite.RollbackCheckpoint(playerId, checkpointId);
			this.playerId = playerId;
			this.checkpointId = checkpointId;
		}

		public void GameEnd()
		{
			// Order matters here. The End event is logged while the real player id is still set.
			// The ids are then set to none and END, and the sync coroutine reads those values when
			// it starts.
			LogEvent(new SessionChange(SessionType.End));
			CheckpointReached("END");
			playerId = "none";
			checkpointId = "END";

			Sync(onSyncComplete);
		}

		void onSyncComplete(bool syncSuccess, string lastSynced)
		{
			if(syncSuccess)
			{
				print("Sync.. success");
			} else
			{
				print("Sync.. failed (last synced: " + lastSynced + ")");
			}
		}

		/// <summary>
		/// An empty choice list is reported as an error and not written.
		/// </summary>
		public void LogEvent(ChoicesDisplayed e)
		{
			if(e.Choices.Length < 1)
			{
				Debug.LogError("Trying to log ChoicesDisplayed event when the event has no choices");
				return;
			}
			SQLiteReadWrite.WriteEvent(e);
		}

		/// <summary>
		/// This overload and the ones after it write their event straight to the store, with no
		/// checks.
		/// </summary>
		public void LogEvent(ExploreModePanTo e)
		{
			SQLiteReadWrite.WriteEvent(e);
		}

		public void LogEvent(ModeChange e)
		{
			SQLiteReadWrite.WriteEvent(e);
		}

		public void LogEvent(ChoiceMade e)
		{
			SQLiteReadWrite.WriteEvent(e);
		}

		public void LogEvent(SessionChange e)
		{
			SQLiteReadWrite.WriteEvent(e);
		}

		public void LogEvent(TextDisplayed e)
		{
			SQLiteReadWrite.WriteEvent(e);
		}

		/// <summary>
		/// Thresholds on the averaged score: below 3 is Poor, from 3 up to (but not including) 6 is
		/// Satisfactory, and 6 or more is Excellent. For example, 4.5 gives Satisfactory. An
		/// average of 0, which includes the case of no scored choices, gives Poor.
		/// </summary>
		PlayerCompetency.Grade ScoreToCompetency(float score)
		{
			if (score < 3)
			{
				return PlayerCompetency.Grade.Poor;
			} else if(score < 6)
			{
				return PlayerCompetency.Grade.Satisfactory;
			} else
			{
				return PlayerCompetency.Grade.Excellent;
			}
		}

		/// <summary>
		/// Scores every stored choice of the player. Each choice id is looked up in the rubric
		/// table. For each competency the rule marks as scored, the rule's effect is added and that
		/// competency's count goes up by one. Each total is then divided by its own count to give a
		/// mean. Example: communication effects of 2 and 8 average to 5, which is Satisfactory.
		/// </summary>
		public PlayerCompetency Query(string playerId)
		{
			PlayerCompetency playerCompetency = new PlayerCompetency();

			string[] playerChoices = SQLiteReadWrite.GetPlayerChoices(playerId);

			float communicationScore = 0;
			float cultureAwarenessScore = 0;
			float genderAwarenessScore = 0;

            int communicationIsScoredCount = 0;
			int cultureAwarenessIsScoredCount = 0;
			int genderAwarenessIsScoredCount = 0;
			
			foreach(string s in playerChoices)
			{
				Rubric.Rule rule;
				if(Rubric.ruleTable.TryGetValue(s, out rule))
				{
					print(rule.choice_text + ", " + rule.communication_is_scored + ", " + rule.culture_awareness_is_scored + ", " + rule.gender_awareness_is_scored);

					if(rule.communication_is_scored)
					{
						communicationScore += rule.communication_score_effect;
						communicationIsScoredCount++;
					}
					if(rule.culture_awareness_is_scored)
					{
						cultureAwarenessScore += rule.culture_awareness_score_effect;
						cultureAwarenessIsScoredCount++;
					}
					if(rule.gender_awareness_is_scored)
					{
						genderAwarenessScore += rule.gender_awareness_score_effect;
						genderAwarenessIsScoredCount++;
					}
				} else
				{
					// A choice id with no matching rule adds to no total and no count.
					Debug.LogWarning("Failed to find rule for choice id '" + s + "'");
				}		
			}

			// These guards prevent division by zero. A competency with no scored choices keeps a
			// score of 0.
			if(communicationIsScoredCount > 0)
				communicationScore /= communicationIsScoredCount;
			if(cultureAwarenessIsScoredCount > 0)
				cultureAwarenessScore /= cultureAwarenessIsScoredCount;
			if(genderAwarenessIsScoredCount > 0)
				genderAwarenessScore /= genderAwarenessIsScoredCount;

            print("communicationScore: " + communicationScore);
			print("cultureAwarenessScore: " + cultureAwarenessScore);
			print("genderAwarenessScore: " + genderAwarenessScore);

			playerCompetency.communication = ScoreToCompetency(communicationScore);
			playerCompetency.cultureAwareness = ScoreToCompetency(cultureAwarenessScore);
			playerCompetency.genderAwareness = ScoreToCompetency(genderAwarenessScore);

			return playerCompetency;
		}

		/// <summary>
		/// Scores the same way as Query, except that each competency stops taking effects once
		/// recency choices have counted toward it. Example: with recency 5 and seven
		/// communication-scored choices, only the first five, in the order the store returns them,
		/// are averaged.
		/// </summary>
		public PlayerCompetency QueryRecent(string playerId, int recency = 5)
		{
			PlayerCompetency playerCompetency = new PlayerCompetency();

			string[] playerChoices = SQLiteReadWrite.GetPlayerChoices(playerId);

			float communicationScore = 0;
			float cultureAwarenessScore = 0;
			float genderAwarenessScore = 0;

            int communicationIsScoredCount = 0;
			int cultureAwarenessIsScoredCount = 0;
			int genderAwarenessIsScoredCount = 0;
			
			foreach(string s in playerChoices)
			{
				Rubric.Rule rule;
				if(Rubric.ruleTable.TryGetValue(s, out rule))
				{
					print(rule.choice_text + ", " + rule.communication_is_scored + ", " + rule.culture_awareness_is_scored + ", " + rule.gender_awareness_is_scored);

					if(rule.communication_is_scored && communicationIsScoredCount < recency)
					{
						communicationScore += rule.communication_score_effect;
						communicationIsScoredCount++;
					}
					if(rule.culture_awareness_is_scored && cultureAwarenessIsScoredCount < recency)
					{
						cultureAwarenessScore += rule.culture_awareness_score_effect;
						cultureAwarenessIsScoredCount++;
					}
					if(rule.gender_awareness_is_scored && genderAwarenessIsScoredCount < recency)
					{
						genderAwarenessScore += rule.gender_awareness_score_effect;
						genderAwarenessIsScoredCount++;
					}
				} else
				{
					Debug.LogWarning("Failed to find rule for choice id '" + s + "'");
				}		
			}

			if(communicationIsScoredCount > 0)
				communicationScore /= communicationIsScoredCount;
			if(cultureAwarenessIsScoredCount > 0)
				cultureAwarenessScore /= cultureAwarenessIsScoredCount;
			if(genderAwarenessIsScoredCount > 0)
				genderAwarenessScore /= genderAwarenessIsScoredCount;

            print("communicationScore: " + communicationScore);
			print("cultureAwarenessScore: " + cultureAwarenessScore);
			print("genderAwarenessScore: " + genderAwarenessScore);

			playerCompetency.communication = ScoreToCompetency(communicationScore);
			playerCompetency.cultureAwareness = ScoreToCompetency(cultureAwarenessScore);
			playerCompetency.genderAwareness = ScoreToCompetency(genderAwarenessScore);

			return playerCompetency;
		}
		
		/// <summary>
		/// Returns at once. The callback fires later, either with true and the current local time,
		/// or with false and the store's last-synced value.
		/// </summary>
		public void Sync(System.Action<bool, string> callback)
		{
			StartCoroutine(_Sync(callback));
		}

		IEnumerator _Sync(System.Action<bool, string> callback)
		{
			System.Text.UTF8Encoding encoding = new System.Text.UTF8Encoding();
			Dictionary<string, string> postHeaders = new Dictionary<string, string>();
			postHeaders.Add("Content-Type", "application/json");


			// This line runs synchronously inside StartCoroutine, so it uses the ids as they are
			// at the moment Sync is called.
			string jsonString = SQLiteReadWrite.DumpUnsyncedEventsIntoJSON(playerId, checkpointId);
			print(jsonString);

			// Giving WWW a body makes it send a POST with the JSON content type.
			WWW www = new WWW(apiAddress + syncUrl, encoding.GetBytes(jsonString), postHeaders);

			yield return www;
			if (www.error == null)
			{
				SyncServerResponse sResponse = JsonUtility.FromJson<SyncServerResponse>(www.text);

				if (sResponse != null)
				{
					// Only a parsed response flags the returned event ids as synced and updates
					// the last-synced time.
					SQLiteReadWrite.FlagEventsAsSynced(sResponse.synced_event_ids);
					SQLiteReadWrite.UpdateLastSynced();

					callback(true, System.DateTime.Now.ToString());
					yield break;
				}
				else
				{
					Debug.LogError("there was a problem when parsing server response!");
				}
			}
			else
			{
				Debug.Log("WWWRequest ERROR: " + www.error);
			}

			// Reached after a request error or an unparsed response. No retry is made.
			callback(false, SQLiteReadWrite.LastSynced());
		}

		public bool RequiresSync()
		{
			// Counts only the events that match the current player and checkpoint.
			int n_unsynced_events = SQLiteReadWrite.UnsyncedEventsCount(playerId, checkpointId);
			if(n_unsynced_events > 0)
			{
				return true;
			} else
			{
				return false;
			}
		}

		public void SaveGameState(string playerId, string gameState, System.Action<bool> callback)
		{
			// The state is written locally first, so it survives a failed upload. The upload then
			// sends every unsynced state, not just this one.
			SQLiteReadWrite.WriteGameState(playerId, gameState);
			StartCoroutine(_SyncGameStates(callback));
		}

		public void SyncGameStates(System.Action<bool> callback)
		{
			StartCoroutine(_SyncGameStates(callback));
		}

		IEnumerator _SyncGameStates(System.Action<bool> callback)
		{
			// The batch is read once, before the loop. Every attempt resends the same snapshot,
			// and only the players in it are marked as synced.
			GameStates gameStates = new GameStates(SQLiteReadWrite.ReadUnsyncedGameState());
			string json = JsonUtility.ToJson(gameStates);

			System.Text.UTF8Encoding encoding = new System.Text.UTF8Encoding();
			Dictionary<string, string> postHeaders = new Dictionary<string, string>();
			postHeaders.Add("Content-Type", "application/json");

			// Tries up to numberOfAttempts times. A request error or unparsed response moves
			// straight to the next try, with no delay. A parsed response ends the loop even when
			// success is false, so a refusal from the server is not retried.
			for(int i = 0; i < numberOfAttempts; i++)
			{
				WWW www = new WWW(apiAddress + saveUrl, encoding.GetBytes(json), postHeaders);

				yield return www;
				if (www.error == null)
				{
					SaveGameStateServerResponse sResponse = JsonUtility.FromJson<SaveGameStateServerResponse>(www.text);

					if (sResponse != null)
					{
						if (sResponse.success)
							UpdateGameStateAsSynced(gameStates);
						callback(sResponse.success);
						yield break;
					}
					else
					{
						continue;
					}
				}
				else
				{
					continue;
				}
			}

			// Reached only after every attempt has failed.
			callback(false);
		}

		void UpdateGameStateAsSynced(GameStates gameStates)
		{
			for(int i = 0; i < gameStates.gameStates.Count; i++)
			{
				// Each uploaded state is marked by its player id.
				SQLiteReadWrite.UpdateGameState(gameStates.gameStates[i].playerId);
			}
		}

		public void GetGameState(string playerId, System.Action<bool, string> callback)
		{
			StartCoroutine(_GetGameState(playerId, callback));
		}

		IEnumerator _GetGameState(string playerId, System.Action<bool, string> callback)
		{
			for(int i = 0; i < numberOfAttempts; i++)
			{
				print ("GET: " + apiAddress + saveUrl + playerId);
				// A WWW built from only a URL sends a GET. The player id is appended to the save
				// path as is.
				WWW www = new WWW(apiAddress + saveUrl + playerId);

				yield return www;
				if (www.error == null)
				{
					GetGameStateServerResponse sResponse = JsonUtility.FromJson<GetGameStateServerResponse>(www.text);

					if (sResponse != null)
					{
						callback(true, sResponse.game_state);
						yield break;
					}
					else
					{
						continue;
					}
				}
				else
				{
					continue;
				}
			}

			// On failure, the data passed to the callback is an empty string.
			callback(false, string.Empty);
            
		}

		public bool RequiresSave(string playerId, string gameState)
		{
			// True when the stored state is unsynced or when its text differs from gameState. The
			// comparison is exact and case-sensitive.
			GameState state = SQLiteReadWrite.ReadGameState(playerId);
			return (!state.synced) || (gameState != state.gameState);
		}

		public bool RequiresSave(string playerId)
		{
			// Checks only the stored synced flag; the content is not compared.
			return (!SQLiteReadWrite.ReadGameState(playerId).synced);
		}

		public bool RequiresSave()
		{
			List<GameState> unsyncedGameStates = SQLiteReadWrite.ReadUnsyncedGameState();

			// True if at least one stored state, for any player, is unsynced.
			return unsyncedGameStates.Count > 0;
		}
    }

}
