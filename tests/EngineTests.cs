using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Adapt;
using Adapt.Events;
using Adapt.Utils;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Tests
{
    /// <summary>One engine for the process, as the game's _core scene makes it, pointed at a server stand-in.</summary>
    public sealed class EngineFixture : IDisposable
    {
        /// <summary>
        /// Its Address is handed to the engine through PlayerPrefs, and tests that swap ApiAddress
        /// put it back afterwards.
        /// </summary>
        public readonly Server Server = new Server();
        /// <summary>
        /// Holds every Debug message as "level: text"; the handler and every reader lock on the
        /// list itself.
        /// </summary>
        public readonly List<string> Log = new List<string>();

        public EngineFixture()
        {
            // Set before _core loads, so the database and save files land in a fresh folder for
            // this process.
            Application.persistentDataPath = Built.TempDir();
            // Must come before loading _core, since the engine reads apiAddress from PlayerPrefs
            // when it starts, as MenuTests checks with a prefs file.
            PlayerPrefs.SetString("apiAddress", Server.Address);
            Debug.Logged += (level, text) => { lock (Log) Log.Add(level + ": " + text); };
            global::Host.Scenes.Register();
            SceneManager.LoadNow("_core");
        }

        public AssessmentEngine Engine => AssessmentEngine.instance;

        /// <summary>
        /// Runs at most 1000 frames with a 10 ms sleep after each, so a condition gets roughly ten
        /// seconds plus frame time. If done is already true no frame runs; a condition still false
        /// at the end fails the test.
        /// </summary>
        public static void Pump(Func<bool> done)
        {
            for (int i = 0; i < 1000 && !done(); i++)
            {
                EngineLoop.Frame();
                Thread.Sleep(10);
            }
            Assert.True(done(), "timed out waiting on the engine");
        }

        /// <summary>Rows of a whole table; values are picked out in C#, so no value goes into SQL.</summary>
        public static List<DataRow> Rows(string table)
        {
            return SQLiteReadWrite.SqlDB.ExecuteQuery("SELECT * FROM " + table + ";").Rows;
        }

        /// <summary>
        /// Row values come back as objects, so player is cast to string before the comparison.
        /// </summary>
        public static List<DataRow> Events(string player)
        {
            return Rows("events").Where(r => (string)r["player"] == player).ToList();
        }

        public void Dispose() { Server.Dispose(); }
    }

    /// <summary>
    /// xUnit creates one EngineFixture for all classes tagged "engine" and runs them one after
    /// another, so no test may assume an empty database.
    /// </summary>
    [CollectionDefinition("engine")]
    public class EngineCollection : ICollectionFixture<EngineFixture> { }

    [Collection("engine")]
    public class EngineTests
    {
        readonly EngineFixture fx;
        public EngineTests(EngineFixture fx) { this.fx = fx; }

        /// <summary>
        /// Maps event_id to the column's text. ToDictionary throws on a repeated event_id, so this
        /// only suits detail tables with one row per event.
        /// </summary>
        static Dictionary<string, string> Details(string table, string column)
        {
            return EngineFixture.Rows(table).ToDictionary(r => r["event_id"].ToString(), r => r[column].ToString());
        }

        [Fact]
        public void EveryEventTypeIsLoggedWithPlayerAndCheckpoint()
        {
            // GameStart logs the SessionChange at the START checkpoint. CheckpointReached adds no
            // row of its own; it only changes the checkpoint that later rows carry.
            fx.Engine.GameStart("p20");
            fx.Engine.CheckpointReached("day1");
            fx.Engine.LogEvent(new ModeChange(ModeType.Explore));
            fx.Engine.LogEvent(new TextDisplayed("line_1", "Maria"));
            fx.Engine.LogEvent(new ChoicesDisplayed(new[] { "a", "b" }));
            fx.Engine.LogEvent(new ChoiceMade("b"));
            fx.Engine.LogEvent(new ExploreModePanTo("day1_00_begin", 12));
            // A ChoicesDisplayed with no choices logs nothing, which is why six types are expected
            // for seven LogEvent calls.
            fx.Engine.LogEvent(new ChoicesDisplayed(new string[0]));

            List<DataRow> events = EngineFixture.Events("p20");
            Assert.Equal(new[] { "SessionChange", "ModeChanged", "TextDisplayed", "ChoicesDisplayed", "ChoiceMade", "ExploreModePanTo" },
                events.Select(e => (string)e["type"]));
            Assert.Equal(new[] { "START", "day1", "day1", "day1", "day1", "day1" }, events.Select(e => (string)e["checkpoint"]));
            // ids follow logging order, so ids[0] is the SessionChange and ids[5] the pan.
            string[] ids = events.Select(e => e["id"].ToString()).ToArray();
            Assert.Equal("Start", Details("sessionchange", "session")[ids[0]]);
            Assert.Equal("Explore", Details("modechange", "mode")[ids[1]]);
            Assert.Equal("line_1", Details("textdisplayed", "textdisplayed")[ids[2]]);
            // choicedisplayed has one row per shown choice, so its rows are collected here instead
            // of going through Details.
            Assert.Equal(new[] { "a", "b" }, EngineFixture.Rows("choicedisplayed").Where(r => r["event_id"].ToString() == ids[3]).Select(r => (string)r["choice"]));
            Assert.Equal("b", Details("choicemade", "choice")[ids[4]]);
            Assert.Equal("12", Details("exploremodepanto", "x")[ids[5]]);
        }

        [Fact]
        public void QueryAndQueryRecentGradeTheChoicesFromTheRubric()
        {
            fx.Engine.GameStart("p21");
            // The middle key has no rubric rule, so it is skipped with a warning and leaves the
            // grades unchanged.
            fx.Engine.LogEvent(new ChoiceMade("demo_greet_ignore"));
            fx.Engine.LogEvent(new ChoiceMade("no_such_choice"));
            fx.Engine.LogEvent(new ChoiceMade("demo_ask_open"));

            PlayerCompetency all = fx.Engine.Query("p21");
            Assert.Equal(PlayerCompetency.Grade.Satisfactory, all.communication);
            Assert.Equal(PlayerCompetency.Grade.Satisfactory, all.cultureAwareness);
            Assert.Equal(PlayerCompetency.Grade.Excellent, all.genderAwareness);
            lock (fx.Log) Assert.Contains("Warning: Failed to find rule for choice id 'no_such_choice'", fx.Log);

            // With 1, only the last choice, demo_ask_open, is graded, which lifts communication
            // and culture awareness to Excellent. With 0, no choice counts and gender awareness
            // drops to Poor.
            PlayerCompetency recent = fx.Engine.QueryRecent("p21", 1);
            Assert.Equal(PlayerCompetency.Grade.Excellent, recent.communication);
            Assert.Equal(PlayerCompetency.Grade.Excellent, recent.cultureAwareness);
            Assert.Equal(PlayerCompetency.Grade.Poor, fx.Engine.QueryRecent("p21", 0).genderAwareness);
        }

        [Fact]
        public void ScoreBandsAreBelowThreeBelowSixAndFromSix()
        {
            // Row 0 is a header and is skipped; the columns are scene, choice key, text, then the
            // communication, gender and culture effects. band_choice scores 3, 6 and 2.9 and gets
            // Satisfactory, Excellent and Poor: under 3 is Poor, 3 up to under 6 Satisfactory, 6
            // and above Excellent.
            Rubric.BuildRuleTable(Rubric.SplitCsvGrid("h\nbands,band_choice,Bands,3,6,2.9\nbands,band_choice_2,Bands,5.9,null,null\n"));
            fx.Engine.GameStart("p_bands");
            fx.Engine.LogEvent(new ChoiceMade("band_choice"));
            PlayerCompetency one = fx.Engine.Query("p_bands");
            Assert.Equal(PlayerCompetency.Grade.Satisfactory, one.communication);
            Assert.Equal(PlayerCompetency.Grade.Excellent, one.genderAwareness);
            Assert.Equal(PlayerCompetency.Grade.Poor, one.cultureAwareness);

            // With 5.9 added, a sum of 8.9 would be Excellent, yet communication stays
            // Satisfactory, which the mean 4.45 fits. Gender stays Excellent because null counts
            // as unscored, not as 0, which would have pulled a mean down to 3.
            fx.Engine.LogEvent(new ChoiceMade("band_choice_2"));
            PlayerCompetency two = fx.Engine.Query("p_bands");
            Assert.Equal(PlayerCompetency.Grade.Satisfactory, two.communication);
            Assert.Equal(PlayerCompetency.Grade.Excellent, two.genderAwareness);
        }

        [Fact]
        public void RubricCsvKeepsQuotedCommasAndQuotesAndNullMeansUnscored()
        {
            // The grid is indexed column first, so grid[2, 1] is the text field of the first data
            // row. Doubled quotes inside a quoted field become one quote, and the field's comma is
            // kept.
            string[,] grid = Rubric.SplitCsvGrid("scene_id,choice_id,choice_text,c,g,cu\ns,csv_choice,\"Say \"\"hi\"\", then go\",4,null,2.5\n");
            Assert.Equal("Say \"hi\", then go", grid[2, 1]);
            Rubric.BuildRuleTable(grid);
            Rubric.Rule rule = Rubric.ruleTable["csv_choice"];
            // A number marks the effect as scored; null leaves it unscored with an effect of 0.
            Assert.True(rule.communication_is_scored);
            Assert.Equal(4f, rule.communication_score_effect);
            Assert.False(rule.gender_awareness_is_scored);
            Assert.Equal(0f, rule.gender_awareness_score_effect);
            Assert.Equal(2.5f, rule.culture_awareness_score_effect);

            var culture = System.Globalization.CultureInfo.CurrentCulture;
            // de-DE writes two and a half as 2,5, so reading 2.5 as 2.5 shows the parse ignores
            // the current culture. The finally restores the culture for the other tests.
            System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
            try { Rubric.BuildRuleTable(Rubric.SplitCsvGrid("h\ns,comma_culture,Text,null,null,2.5\n")); }
            finally { System.Globalization.CultureInfo.CurrentCulture = culture; }
            Assert.Equal(2.5f, Rubric.ruleTable["comma_culture"].culture_awareness_score_effect);
        }

        [Fact]
        public void SyncPostsUnsyncedEventsAndFlagsTheConfirmedOnes()
        {
            fx.Engine.GameStart("p22");
            fx.Engine.LogEvent(new TextDisplayed("line", "Adam"));
            // The backslash, tab and CRLF in this text must still reach the server for the sync to
            // report success.
            fx.Engine.LogEvent(new TextDisplayed("C:\\letters\tsaved\r\n", "Adam"));
            fx.Engine.CheckpointReached("day2");
            fx.Engine.LogEvent(new TextDisplayed("later", "Adam"));
            Assert.True(fx.Engine.RequiresSync());

            bool? ok = null;
            string when = null;
            fx.Engine.Sync((success, lastSynced) => { ok = success; when = lastSynced; });
            EngineFixture.Pump(() => ok != null);

            Assert.True(ok);
            List<DataRow> events = EngineFixture.Events("p22");
            // Events at START come back flagged 1 while those at the current day2 checkpoint stay
            // 0; after that RequiresSync is false.
            Assert.All(events.Where(e => (string)e["checkpoint"] == "START"), e => Assert.Equal(1, e["synced"]));
            Assert.All(events.Where(e => (string)e["checkpoint"] == "day2"), e => Assert.Equal(0, e["synced"]));
            Assert.NotEqual("unsynced", SQLiteReadWrite.LastSynced());
            Assert.False(fx.Engine.RequiresSync());
        }

        [Fact]
        public void SyncThatTheServerRefusesFlagsNothingAndReportsTheLastSync()
        {
            fx.Engine.GameStart("p_refused");
            fx.Engine.CheckpointReached("next");
            string last = SQLiteReadWrite.LastSynced();
            fx.Engine.SyncUrl = "no_such_path/";
            bool? ok = null;
            string when = null;
            try
            {
                fx.Engine.Sync((success, lastSynced) => { ok = success; when = lastSynced; });
                EngineFixture.Pump(() => ok != null);
            }
            finally { fx.Engine.SyncUrl = "sync/"; }

            Assert.False(ok);
            // On failure the callback reports the previous last-sync value, and no event gets
            // flagged.
            Assert.Equal(last, when);
            Assert.All(EngineFixture.Events("p_refused"), e => Assert.Equal(0, e["synced"]));
        }

        [Fact]
        public void GameStatesAreSavedSyncedAndFetchedByPlayer()
        {
            bool? saved = null;
            fx.Engine.SaveGameState("p23", "{\"scene\":\"day1_00_begin\"}", s => saved = s);
            EngineFixture.Pump(() => saved != null);
            Assert.True(saved);
            // After a successful save the player needs no save, an identical state still needs
            // none, and a different state does.
            Assert.False(fx.Engine.RequiresSave("p23"));
            Assert.False(fx.Engine.RequiresSave("p23", "{\"scene\":\"day1_00_begin\"}"));
            Assert.True(fx.Engine.RequiresSave("p23", "{\"scene\":\"p30_00_end\"}"));
            Assert.False(fx.Engine.RequiresSave());

            bool? found = null;
            string state = null;
            fx.Engine.GetGameState("p23", (f, s) => { found = f; state = s; });
            EngineFixture.Pump(() => found != null);
            Assert.True(found);
            Assert.Equal("{\"scene\":\"day1_00_begin\"}", state);

            found = null;
            fx.Engine.GetGameState("nobody", (f, s) => { found = f; state = s; });
            EngineFixture.Pump(() => found != null);
            Assert.False(found);
            // An unknown player gives false and an empty string, not null.
            Assert.Equal(string.Empty, state);
        }

        [Fact]
        public void UnsavedStateIsKeptLocallyAndSyncedLater()
        {
            // Writing a state straight to the local table marks both this player and the store as
            // a whole as needing a save.
            SQLiteReadWrite.WriteGameState("p_later", "local");
            Assert.True(fx.Engine.RequiresSave());
            Assert.True(fx.Engine.RequiresSave("p_later"));
            bool? synced = null;
            // Answering replies success false on a free port, so the post reaches a server yet is
            // refused. ApiAddress is switched to it and restored in the finally.
            string refusing = "http://127.0.0.1:" + Server.FreePort() + "/";
            using (new Answering(refusing, "{\"success\":false}"))
            {
                fx.Engine.ApiAddress = refusing;
                try
                {
                    fx.Engine.SyncGameStates(s => synced = s);
                    EngineFixture.Pump(() => synced != null);
                }
                finally { fx.Engine.ApiAddress = fx.Server.Address; }
            }
            Assert.False(synced);
            // A refused sync keeps the local state pending; the next sync against the fixture's
            // server clears it.
            Assert.True(fx.Engine.RequiresSave("p_later"));
            synced = null;
            fx.Engine.SyncGameStates(s => synced = s);
            EngineFixture.Pump(() => synced != null);
            Assert.True(synced);
            Assert.False(fx.Engine.RequiresSave("p_later"));
        }

        [Fact]
        public void ResumeRollsBackOnlyThatPlayersUnsyncedEventsAtTheCheckpoint()
        {
            fx.Engine.GameStart("p24");
            fx.Engine.CheckpointReached("day1");
            fx.Engine.LogEvent(new ChoiceMade("demo_assume"));
            // A second player at the same checkpoint shows that the rollback is limited to one
            // player.
            fx.Engine.GameStart("p24_other");
            fx.Engine.CheckpointReached("day1");
            fx.Engine.LogEvent(new ChoiceMade("demo_assume"));
            int syncedId = (int)EngineFixture.Events("p24").First(e => (string)e["type"] == "ChoiceMade")["id"];
            // Marking p24's first choice as synced shows that synced rows survive the rollback.
            SQLiteReadWrite.FlagEventsAsSynced(new[] { syncedId });
            // Starting p24 again logs another START SessionChange before the new day1 text.
            fx.Engine.GameStart("p24");
            fx.Engine.CheckpointReached("day1");
            fx.Engine.LogEvent(new TextDisplayed("again", "Maria"));
            int rolledBack = (int)EngineFixture.Events("p24").Last()["id"];

            // Deletes p24's unsynced rows at day1 together with their detail rows, and leaves the
            // engine on that player and checkpoint.
            fx.Engine.GameResumeFromCheckpoint("p24", "day1");

            List<DataRow> left = EngineFixture.Events("p24");
            Assert.DoesNotContain(left, e => (int)e["id"] == rolledBack);
            Assert.Contains(left, e => (int)e["id"] == syncedId);
            Assert.Contains(left, e => (string)e["checkpoint"] == "START");
            Assert.DoesNotContain(EngineFixture.Rows("textdisplayed"), r => (int)r["event_id"] == rolledBack);
            // The other player's day1 choice is untouched.
            Assert.Single(EngineFixture.Events("p24_other"), e => (string)e["checkpoint"] == "day1");
            Assert.Equal("p24", fx.Engine.PlayerId);
            Assert.Equal("day1", fx.Engine.CheckpointId);
        }

        [Fact]
        public void ResetEmptiesTheTablesAndAddressesAreKeptInPlayerPrefs()
        {
            fx.Engine.GameStart("p_reset");
            // Reset empties events and puts the last-sync value back to "unsynced".
            SQLiteReadWrite.Reset();
            Assert.Empty(EngineFixture.Rows("events"));
            Assert.Equal("unsynced", SQLiteReadWrite.LastSynced());

            // Setting SaveUrl writes it to PlayerPrefs under saveUrl, and ApiAddress still reads
            // the value the fixture stored there.
            fx.Engine.SaveUrl = "api/gameState/";
            Assert.Equal("api/gameState/", PlayerPrefs.GetString("saveUrl"));
            Assert.Equal(fx.Server.Address, PlayerPrefs.GetString("apiAddress"));
            Assert.Equal(fx.Server.Address, fx.Engine.ApiAddress);
        }

        [Fact]
        public void SubmitPlayerDecisionPostsAndReadsTheReply()
        {
            using (new Server(5000))
            {
                var go = new GameObject("WWWRequest");
                WWWRequest request = go.AddComponent<WWWRequest>();
                int before;
                lock (fx.Log) before = fx.Log.Count;
                request.SubmitPlayerDecision(new DemoController.StoryNode(), 2);
                EngineFixture.Pump(() => { lock (fx.Log) return fx.Log.Skip(before).Any(l => l.Contains("communicationScore")); });
                lock (fx.Log) Assert.DoesNotContain(fx.Log.Skip(before), l => l.StartsWith("Error"));
                UnityEngine.Object.Destroy(go);
            }

            // Answering records request bodies, which shows the node id goes into the posted JSON
            // as nodeId.
            using (var server = new Answering("http://127.0.0.1:5000/", "{\"communicationScore\":1}"))
            {
                WWWRequest request = new GameObject("WWWRequest").AddComponent<WWWRequest>();
                request.SubmitPlayerDecision(new DemoController.StoryNode { id = "Greeting" }, 1);
                EngineFixture.Pump(() => { lock (server.Bodies) return server.Bodies.Count > 0; });
                Assert.Contains("\"nodeId\":\"Greeting\"", server.Bodies[0]);
                UnityEngine.Object.Destroy(request.gameObject);
            }
        }
    }
}
