/*
 * Checks game components directly inside the test process, sharing the fixture of the "engine"
 * collection; each test searches that fixture's captured log for expected error lines. Components
 * are built on new GameObjects, often inside EngineLoop.Batch, and routines are advanced by hand
 * with EngineLoop.Frame between steps. Several tests touch state that the whole process shares,
 * such as Resources.root, GAPScene bookkeeping, the session and event logger singletons, and the
 * loaded _game scene. Most of them restore it in finally blocks so the next test starts from the
 * same point. The log only grows, so a Logged check also passes when an earlier test wrote the
 * same line.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Fungus;
using MoonSharp.Interpreter;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    /// <summary>Rules the game's jobs rest on, checked in-process beside the engine's _core scene.</summary>
    [Collection("engine")]
    public class RulesTests
    {
        readonly EngineFixture fx;
        public RulesTests(EngineFixture fx) { this.fx = fx; }

        /// <summary>
        /// The log is filled from other threads, so it is locked while searched. A line must match
        /// as a whole entry.
        /// </summary>
        bool Logged(string line) { lock (fx.Log) return fx.Log.Contains(line); }

        /// <summary>
        /// Advances a coroutine by hand, running one engine frame after each step. After 100 steps
        /// it throws, so a routine that never ends cannot hang the test run.
        /// </summary>
        static void Run(IEnumerator routine)
        {
            for (int i = 0; i < 100; i++)
            {
                if (!routine.MoveNext()) return;
                EngineLoop.Frame();
            }
            throw new TimeoutException();
        }

        [Fact]
        public void LuaFocusIsHeldByOneTokenUntilReleasedAndTokensAreNeverZero()
        {
            GAPGame game = new GameObject("Game").AddComponent<GAPGame>();
            try
            {
                // Tokens start above zero, so token 0 can never take the focus.
                Assert.False(game.TryGetGameLuaFocus(0));
                int first = game.MakeUniqueLuaToken(), second = game.MakeUniqueLuaToken();
                Assert.True(first > 0 && second > first);
                Assert.True(game.TryGetGameLuaFocus(first));
                Assert.False(game.TryGetGameLuaFocus(second));
                // The token already holding focus is refused as well, so focus cannot be taken
                // twice.
                Assert.False(game.TryGetGameLuaFocus(first));
                game.ReleaseLuaFocus(first);
                // Only after the first token releases focus can another token take it.
                Assert.True(game.TryGetGameLuaFocus(second));
            }
            finally { UnityEngine.Object.DestroyImmediate(game.gameObject); }
        }

        [Fact]
        public void ModulesLoadInOrderTheFirstKeepsAClashingGlobalAndOneWithoutATableStopsTheLoad()
        {
            string root = Built.TempDir();
            Directory.CreateDirectory(Path.Combine(root, "Lua"));
            // Modules are read from Lua/<name>.txt under the resources root, and the fields of the
            // table each one returns become globals.
            File.WriteAllText(Path.Combine(root, "Lua", "gap_names.txt"), "return { shared = 'names', maria = 'Maria' }");
            File.WriteAllText(Path.Combine(root, "Lua", "gap_strings.txt"), "return { shared = 'strings', hello = 'Hello' }");
            // This module returns no table, which is the case that stops the load.
            File.WriteAllText(Path.Combine(root, "Lua", "broken.txt"), "local nothing = 1");
            File.WriteAllText(Path.Combine(root, "Lua", "gap.txt"), "return { later = true }");
            // Resources.root is global, so the shipped value is saved here and put back in
            // finally.
            string shipped = Resources.root;
            Resources.root = root;
            LuaEnvironment env = null;
            try
            {
                EngineLoop.Batch(() =>
                {
                    env = new GameObject("Lua").AddComponent<LuaEnvironment>();
                    GAPLuaUtils utils = env.gameObject.AddComponent<GAPLuaUtils>();
                    utils.LuaEnvironment = env;
                    // The list order is the load order. The gap module after broken shows that
                    // loading halts at the broken module.
                    utils.CustomModuleNames = new List<string> { "gap_names", "gap_strings", "broken", "gap" };
                });
                Table globals = env.Interpreter.Globals;
                // shared is defined by the first two modules; the first one loaded keeps it, and
                // the clash is logged.
                Assert.Equal("names", globals.Get("shared").String);
                Assert.Equal("Maria", globals.Get("maria").String);
                Assert.Equal("Hello", globals.Get("hello").String);
                Assert.True(Logged("Error: Lua globals already contains a variable \"shared\""));
                Assert.True(Logged("Error: Failed to create custom module table"));
                // Neither the module after the broken one nor its fields reached the globals.
                Assert.True(globals.Get("gap").IsNil());
                Assert.True(globals.Get("later").IsNil());
            }
            finally
            {
                Resources.root = shipped;
                if (env != null) UnityEngine.Object.DestroyImmediate(env.gameObject);
            }
        }

        [Fact]
        public void MenuFillsItsPoolOfButtonsRefusesMoreAndRunsTheChosenCallback()
        {
            GAPMenu menu = null;
            LuaEnvironment env = null;
            EngineLoop.Batch(() =>
            {
                env = new GameObject("Lua").AddComponent<LuaEnvironment>();
                var go = new GameObject("Menu");
                // The buttons become children of the menu object before GAPMenu is added, and the
                // test expects exactly these two as CachedButtons.
                for (int i = 0; i < 2; i++)
                {
                    var b = new GameObject("Option" + i).AddComponent<Button>();
                    b.transform.SetParent(go.transform);
                }
                menu = go.AddComponent<GAPMenu>();
                menu.LuaEnv = env;
            });
            try
            {
                Closure pick = env.LoadLuaFunction("picked = true", "pick");
                Assert.True(menu.AddOption("first", true, pick));
                Assert.True(menu.AddOption("second", false, pick));
                // The pool holds two buttons, so a third option is refused.
                Assert.False(menu.AddOption("third", true, pick));
                // An option added with false is shown but cannot be clicked.
                Assert.False(menu.CachedButtons[1].interactable);

                menu.CachedButtons[0].OnPointerClick(null);
                // The Lua callback may not have run by the time the click returns, so frames are
                // pumped until the global it sets becomes true.
                EngineFixture.Pump(() => env.Interpreter.Globals.Get("picked").CastToBool());
                // After a choice, every pool button is hidden, which frees the pool; the next
                // AddOption succeeds again.
                Assert.All(menu.CachedButtons, b => Assert.False(b.gameObject.activeSelf));
                Assert.True(menu.AddOption("again", true, pick));
            }
            finally
            {
                UnityEngine.Object.DestroyImmediate(menu.gameObject);
                UnityEngine.Object.DestroyImmediate(env.gameObject);
            }
        }

        [Fact]
        public void PropClicksRunOnlyInExploreModeWithinTheMoveAllowanceAndOnceWhenAsked()
        {
            GAPGame game = null;
            LuaEnvironment env = null;
            GAPLuaClick click = null;
            EngineLoop.Batch(() =>
            {
                // A camera is needed because Camera.main serves as the press camera of the built
                // pointer events.
                new GameObject("Camera").AddComponent<Camera>();
                game = new GameObject("Game").AddComponent<GAPGame>();
                env = new GameObject("Lua").AddComponent<LuaEnvironment>();
                click = new GameObject("Prop").AddComponent<GAPLuaClick>();
                // Sets the script field by name. The script counts its runs in a Lua global.
                global::Host.Build.Set(click.GetComponent<GAPLuaScript>(), "luaScript", "clicks = (clicks or 0) + 1");
            });
            Camera cam = Camera.main;
            // clicks is nil before the first run, and GetValueOrDefault turns that into 0.
            int Clicks() => (int)env.Interpreter.Globals.Get("clicks").CastToNumber().GetValueOrDefault();
            // Sends a press at (100, 100) and a click moved sideways by the given distance, then
            // runs five frames so the Lua script can finish.
            void Click(float moved)
            {
                var down = new PointerEventData { position = new Vector2(100, 100), pressEventCamera = cam };
                var up = new PointerEventData { position = new Vector2(100 + moved, 100), pressEventCamera = cam };
                ((IPointerDownHandler)click).OnPointerDown(down);
                ((IPointerClickHandler)click).OnPointerClick(up);
                for (int i = 0; i < 5; i++) EngineLoop.Frame();
            }
            try
            {
                click.GetComponent<GAPLuaScript>().Initialise();
                Click(0);
                // The game is not in explore mode yet, so the click runs nothing.
                Assert.Equal(0, Clicks());
                game.SetGameMode("explore");
                // A 100 pixel move is outside the move allowance, so it does not count as a click.
                Click(100);
                Assert.Equal(0, Clicks());
                // A 10 pixel move is inside the allowance, so the script runs once.
                Click(10);
                Assert.Equal(1, Clicks());
                // With OnlyOneClick set after a run, further clicks run nothing.
                click.OnlyOneClick = true;
                Click(0);
                Assert.Equal(1, Clicks());
                click.OnlyOneClick = false;
                // With CanClick false, clicks run nothing even when OnlyOneClick is off.
                click.CanClick = false;
                Click(0);
                Assert.Equal(1, Clicks());
            }
            finally
            {
                foreach (var o in new Component[] { cam, game, env, click }) UnityEngine.Object.DestroyImmediate(o.gameObject);
            }
        }

        [Fact]
        public void SceneBookkeepingKeepsItsOrderAndBusyRulesAndSavesAreRefusedOutsideALevel()
        {
            bool failed = false;
            // No game scene is loaded yet, so the level load reports failure through its callback
            // and logs why.
            Run(GAPScene.LoadLevelScene("day1_00_begin", () => failed = true));
            Assert.True(failed);
            Assert.True(Logged("Error: Unable to find the game scene. It should be loaded before any level is loaded."));

            failed = false;
            Run(GAPScene.LoadScene("no_such_scene", () => failed = true));
            Assert.True(failed);
            // One MoveNext starts this load and leaves it in progress, so the next scene call is
            // refused as busy.
            IEnumerator loading = GAPScene.LoadScene("doc_letter", null);
            Assert.True(loading.MoveNext());
            failed = false;
            Run(GAPScene.LoadScene("_debug", () => failed = true));
            Assert.True(failed);
            Assert.True(Logged("Error: Please don't call load scene during existing scene operation (loading/unloading)"));
            // One frame runs before the pending load is driven to its end.
            EngineLoop.Frame();
            Run(loading);
            Assert.True(GAPScene.CheckSceneLoaded("doc_letter"));
            Run(GAPScene.UnloadScene("doc_letter", null));
            Assert.False(GAPScene.CheckSceneLoaded("doc_letter"));

            string save = Path.Combine(Application.persistentDataPath, "currentSave.json");
            // The save rules are checked in turn: null bools, then a level that GAPScene has not
            // marked as loaded, then a scene that is not a level. None of these writes the save
            // file.
            GAPSave.SaveToCurrent("p", "day1_00_begin", null);
            Assert.True(Logged("Error: boolVariables must not be null"));
            GAPSave.SaveToCurrent("p", "day1_00_begin", new Dictionary<string, bool>());
            Assert.True(Logged("Error: Suggested level is not marked as loaded in gap scenemanager: day1_00_begin"));
            // Forcing _core as the current level lets the save check reach its last rule. It also
            // leaves a level marked as present, so the level load below is refused.
            GAPScene.ForceCurrentLevel("_core");
            GAPSave.SaveToCurrent("p", "_core", new Dictionary<string, bool>());
            Assert.True(Logged("Error: Can't save, no GAP levels found"));
            Assert.False(File.Exists(save));
            failed = false;
            Run(GAPScene.LoadLevelScene("day1_00_begin", () => failed = true));
            Assert.True(failed);
            Assert.True(Logged("Error: Unload the previous level scene first please!"));

            // With the menu marked as loaded, a request to load the game scene is refused.
            GAPScene.ForceMenuScene();
            failed = false;
            Run(GAPScene.LoadGameScene(() => failed = true));
            Assert.True(failed);
            Assert.True(Logged("Error: Unload the menu scene first please!"));
        }

        /// <summary>Runs the body with the host's _game scene loaded and started, and unloads it after.</summary>
        static void InGameScene(Action body)
        {
            UnityEngine.SceneManagement.SceneManager.LoadNow("_game");
            try
            {
                // The frame after loading lets the scene's components start before the body uses
                // them.
                EngineLoop.Frame();
                body();
            }
            finally
            {
                UnityEngine.SceneManagement.SceneManager.UnloadSceneAsync("_game");
                // The unload is asynchronous, so frames are pumped until the scene is no longer
                // valid and the next test cannot see it.
                EngineFixture.Pump(() => !UnityEngine.SceneManagement.SceneManager.GetSceneByName("_game").IsValid());
            }
        }

        [Fact]
        public void InterludeShowsAgainAfterAHideAndClearEndsAFadeThatIsStillRunning()
        {
            InGameScene(() =>
            {
                GAPInterlude interlude = UnityEngine.Object.FindObjectOfType<GAPInterlude>();
                CanvasGroup group = interlude.TwineCanvasGroup;
                // A show counts as finished once the canvas group is fully opaque, plus one more
                // frame.
                Action shown = () => { EngineFixture.Pump(() => group.alpha == 1f); EngineLoop.Frame(); };
                interlude.Show();
                shown();
                interlude.Hide();
                // Hide fades out and then deactivates the object, and the pump waits for both.
                EngineFixture.Pump(() => !interlude.gameObject.activeSelf);
                interlude.Show();
                shown();

                // Clear during a running hide fade ends it at once, with the object already
                // inactive.
                interlude.Hide();
                interlude.Clear();
                Assert.False(interlude.gameObject.activeSelf);
                interlude.Show();
                // Clear right after Show leaves the group fully visible rather than partway
                // through a fade.
                interlude.Clear();
                Assert.Equal(1f, group.alpha);
                interlude.Hide();
                EngineFixture.Pump(() => !interlude.gameObject.activeSelf);
            });
        }

        [Fact]
        public void StageKeepsAnActorEnteredAgainDuringItsExitAndMakesOneWhosePortraitHasNoSprite()
        {
            InGameScene(() =>
            {
                GAPStage stage = GAPStage.Instance;
                stage.Init();
                GAPStageArea front = stage.GetComponentsInChildren<GAPStageArea>().First(a => a.name == "Front");
                stage.Target("Front", "Maria", "Left");
                stage.TargetOffset("Front", "Maria", 0);
                stage.Enter("Front", "Maria");
                GAPActor maria = front.Actors["Maria"];
                // An offset of 12 changes where the actor exits to, and MoveExit then moves it
                // there over 0.2 seconds.
                stage.TargetOffset("Front", "Maria", 12);
                stage.MoveExit("Front", "Maria", 0.2f);
                // Entering again while the exit move runs must keep the actor in the area after
                // the move ends.
                stage.Enter("Front", "Maria");
                EngineFixture.Pump(() => !maria.MoveActive);
                EngineLoop.Frame();
                Assert.True(front.Actors.ContainsKey("Maria"));

                // The character's first portrait is removed, so Enter has to create an actor that
                // has no sprite.
                UnityEngine.Object.FindObjectsOfType<Character>().First(c => c.name == "Adam").Portraits[0] = null;
                stage.Target("Front", "Adam", "Right");
                stage.TargetOffset("Front", "Adam", 0);
                stage.Enter("Front", "Adam");
                Assert.True(front.Actors.ContainsKey("Adam"));
            });
        }

        [Fact]
        public void ALevelThatIsDestroyedIsNoLongerTheActiveLevel()
        {
            GAPLevel level = new GameObject("Level").AddComponent<GAPLevel>();
            GAPLevel.ActiveLevel = level;
            // Destroying the level's object clears ActiveLevel with no explicit reset.
            UnityEngine.Object.DestroyImmediate(level.gameObject);
            Assert.Null(GAPLevel.ActiveLevel);
        }

        [Fact]
        public void EventLoggerGatesEventsByTheSessionState()
        {
            GAPEventLogger logger = GAPEventLogger.Instance;
            GAPSession session = GAPSession.Instance;
            try
            {
                // The session is already in_game, so a game start is refused and the engine's
                // player id stays unchanged.
                session.SetPlayerId("gated");
                session.InGameState = GAPSession.GameState.in_game;
                logger.GameStart("gated");
                Assert.True(Logged("Error: Game still in progress"));
                Assert.NotEqual("gated", fx.Engine.PlayerId);

                // The not_active state allows a start, which passes the id to the engine. The
                // checkpoint and the pause right after are refused because the state is still not
                // in_game.
                session.InGameState = GAPSession.GameState.not_active;
                logger.GameStart("gated");
                Assert.Equal("gated", fx.Engine.PlayerId);
                logger.CheckpointReached("gated_checkpoint");
                Assert.True(Logged("Error: We should still be in state in_game."));
                logger.SessionPaused();
                Assert.True(Logged("Error: Session must be in_game or paused."));

                // Once the state is in_game, the checkpoint goes through and the pause records a
                // SessionChange event that carries that checkpoint.
                session.InGameState = GAPSession.GameState.in_game;
                logger.CheckpointReached("gated_checkpoint");
                logger.SessionPaused();
                Assert.Equal("gated_checkpoint", fx.Engine.CheckpointId);
                Assert.Contains("SessionChange|gated|gated_checkpoint", EngineFixture.Events("gated").Select(e => e["type"] + "|" + e["player"] + "|" + e["checkpoint"]));

                // Clearing the session stops all logging to the engine. The finally clears it
                // again so a failed assertion leaves no session behind.
                session.OnClearSession();
                Assert.False(logger.CanLogToAssessmentEngine());
            }
            finally { session.OnClearSession(); }
        }
    }
}
