using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace Tests
{
    public class GameFlowTests
    {
        /// <summary>
        /// The words a generated player id is drawn from; a new id has five of them joined by
        /// spaces.
        /// </summary>
        static readonly string[] Words = { "apple", "river", "stone", "cloud", "maple", "tiger", "lemon", "piano", "candle", "orbit", "willow", "harbor" };

        [Fact]
        public void NewGameAcceptWritesTheSaveLogsGameStartAndLoadsTheFirstLevel()
        {
            string data = Built.TempDir();
            string output = Player.Run("_menu", data, Player.NewGame);

            // The save is JSON in the data folder, and a regular expression reads the id out of
            // its playerId field.
            string save = File.ReadAllText(Path.Combine(data, "currentSave.json"));
            string id = Regex.Match(save, "\"playerId\":\"([^\"]*)\"").Groups[1].Value;
            Assert.Equal(5, id.Split(' ').Length);
            Assert.All(id.Split(' '), w => Assert.Contains(w, Words));
            Assert.Contains("\"scene\":\"day1_00_begin\"", save);
            Assert.Contains("[GAP]Game start with playerId: " + id, output);
            // The menu must be unloaded before _game is loaded.
            Assert.True(output.IndexOf("[Scene] unloaded _menu") < output.IndexOf("[Scene] loaded _game"));
            Assert.Contains("[Scene] loaded day1_00_begin", output);
            // Player.Events lines join the type, player and checkpoint with "|".
            Assert.Contains("SessionChange|" + id + "|START", Player.Events(data));
        }

        [Fact]
        public void DecliningTheIdReturnsToTheMenuWithoutASave()
        {
            string data = Built.TempDir();
            // The shown id is five words in quotes; declining writes no save and never loads
            // _game.
            string output = Player.Run("_menu", data, "wait 1.2", "click Play", "click New game", "show", "click Decline", "wait 0.5", "show");

            Assert.Matches("\\[text\\] NewPlayerIdText: \"\\w+ \\w+ \\w+ \\w+ \\w+\"", output);
            Assert.Contains("User doesn't want given playerId.", output);
            Assert.False(File.Exists(Path.Combine(data, "currentSave.json")));
            Assert.DoesNotContain("[Scene] loaded _game", output);
        }

        [Fact]
        public void ResumeByIdFetchesTheStateWritesTheSaveAndLoadsTheLevel()
        {
            using (var server = new Server())
            {
                server.PostState("fern moss", Player.Save("fern moss", "day1_00_begin", "Adam"));
                string data = server.DataDir();
                string output = Player.Run("_menu", data, "wait 1.2", "click Play", "click Resume with id",
                    "type PlayerEnteredIdText fern moss", "click Enter", "wait 3");

                Assert.Contains("\"playerId\":\"fern moss\"", File.ReadAllText(Path.Combine(data, "currentSave.json")));
                // The checkpoint named in the log is the scene stored in the fetched save.
                Assert.Contains("[GAP]Game resume from checkpoint: 'day1_00_begin' with player Id: 'fern moss'", output);
                Assert.Contains("[Scene] loaded day1_00_begin", output);
            }
        }

        [Fact]
        public void ResumeByIdWarnsOnAnUnknownIdAndRebuildsTheMenuAtTheLastScene()
        {
            using (var server = new Server())
            {
                server.PostState("fern moss", Player.Save("fern moss", "p30_00_end", "Adam"));
                // The unknown id ends in a prompt closed with OK, after which the menu is usable
                // again. The second, known id has a save at p30_00_end and leads back to the menu
                // with Practice, Resume and AdamImage, without that level being loaded.
                string output = Player.Run("_menu", server.DataDir(), "wait 1.2", "click Play", "click Resume with id",
                    "type PlayerEnteredIdText nobody", "click Enter", "wait 1", "show", "click OK",
                    "click Play", "click Resume with id", "type PlayerEnteredIdText fern moss", "click Enter", "wait 1", "show", "inspect AdamImage");

                Assert.Contains("[text] EnteredPlayerIdText: \"nobody\"", output);
                Assert.Contains("[button] PracticeButton: Practice", output);
                Assert.Contains("[button] ResumeButton: Resume", output);
                Assert.Contains("[inspect] AdamImage scene=_menu active=True", output);
                Assert.DoesNotContain("[Scene] loaded p30_00_end", output);
            }
        }

        [Fact]
        public void ResumeRestoresTheLocalSaveAndItsNamedBools()
        {
            // The save carries the named bool stayed_for_meal, which selects the narrator line
            // that mentions the meal.
            string data = Player.DataWithSave("fern moss", "p30_00_end", "stayed_for_meal");
            string output = Player.Run("_menu", data, Player.Steps(Player.BackToMenu, new[] { "show", "click Resume", "wait 3", "show" }));

            Assert.Contains("[text] PlayerIdText: \"fern moss\"", output);
            Assert.Contains("[GAP]Game resume from checkpoint: 'p30_00_end' with player Id: 'fern moss'", output);
            Assert.Contains("[Scene] loaded p30_00_end", output);
            Assert.Contains("[text] NarratorText: You still remember the evening meal with your neighbours.", output);
        }

        [Fact]
        public void DebugModeLogsNothingAndPracticeLogsUnderThePracticeId()
        {
            string data = Player.DataWithSave("fern moss", "p30_00_end");
            // Practice passes through _debug, where a null session player means no event is
            // logged, then starts a session under "practice " plus the saved id.
            string output = Player.Run("_menu", data, Player.Steps(Player.BackToMenu, new[] { "click Practice", "wait 3", "show" }));

            Assert.Contains("[Scene] loaded _debug", output);
            Assert.Contains("Warning: SessionPlayerId was null - won't log this event.", output);
            Assert.Contains("[GAP]Game start with playerId: practice fern moss", output);
            Assert.Contains("[Scene] loaded _practice", output);
            Assert.Contains("[text] NarratorText: Practice: try the choices again.", output);
            Assert.Contains("SessionChange|practice fern moss|START", Player.Events(data));
            // No START row may belong to any other player, so debug mode added none.
            Assert.DoesNotContain(Player.Events(data), e => e.Contains("|START") && !e.Contains("practice fern moss"));
        }

        [Fact]
        public void QuitWorksFromTheMenuAndFromTheInGameMenu()
        {
            // The step echo "> show" must be missing, because the run ends at the quit before the
            // later steps.
            string fromMenu = Player.Run("_menu", Built.TempDir(), "wait 1.2", "click Quit", "wait 1", "show");
            Assert.Contains("[Application] quit", fromMenu);
            Assert.DoesNotContain("> show", fromMenu);

            string inGame = Player.Run("_menu", Built.TempDir(), Player.Steps(Player.NewGame, new[] { "key Escape", "click Quit game", "wait 1", "show" }));
            // Quitting from the in-game menu follows the Escape pause.
            Assert.Contains("[GAP]Session paused", inGame);
            Assert.Contains("[Application] quit", inGame);
            Assert.DoesNotContain("> show", inGame);
        }

        [Fact]
        public void SceneChangeFadesSwapsTheLevelAndAlertsWhileTheRunCheckRefuses()
        {
            // Jumps to p30_00_end from the Debug menu, inspects the overlay one second in,
            // mid-fade, and again after Resume game.
            string output = Player.Run("_menu", Built.TempDir(), "wait 1.2", "click Debug", "wait 2", "click Narrator", "wait 0.5",
                "click p30_00_end", "wait 1", "inspect FadeOverlay", "wait 3", "show", "click Resume game", "wait 3", "inspect FadeOverlay");

            Assert.Contains("[Scene] unloaded _debug", output);
            Assert.Contains("[Scene] loaded p30_00_end", output);
            Assert.Contains("[text] InGameTrialPeriodExpiredText: The trial period has expired.", output);
            // Mid-fade, the overlay on _game is active with alpha between 0.4 and 0.6.
            Assert.Matches("FadeOverlay scene=_game active=True(.|\\n)*alpha = 0\\.[4-6]", output);
            Assert.Contains("[inspect] FadeOverlay scene=_game active=False", output);
        }

        [Fact]
        public void InGameMenuPausesResumesAndLeavesForTheMenuOnlyWhenConfirmed()
        {
            string data = Built.TempDir();
            string output = Player.Run("_menu", data, Player.Steps(Player.NewGame, new[] {
                "key Escape", "show", "click Resume game", "wait 0.5", "key Escape", "click Main menu", "show", "click Stay", "wait 0.5",
                "click Main menu", "click Leave", "wait 2", "show" }));

            Assert.Contains("[button] ResumeGameButton: Resume game", output);
            Assert.Contains("[GAP]Session resumed", output);
            Assert.Contains("[text] WarningLoseProgressText: Progress since the last scene will be lost.", output);
            Assert.Contains("User doesn't want us to lose progress. Won't go to main menu.", output);
            Assert.Contains("[Scene] unloaded _game", output);
            Assert.Contains("[button] ResumeButton: Resume", output);
            // Escape pauses, Resume game resumes and the second Escape pauses again; choosing Stay
            // or Leave adds no session row.
            Assert.Equal(new[] { "Start", "Paused", "Resumed", "Paused" }, Player.Sessions(data));
        }

        [Fact]
        public void OperatingSystemPauseAndQuitAreLoggedOnlyInGame()
        {
            string data = Built.TempDir();
            // The opening array replaces NewGame's first step. The menu pause pair before the new
            // game logs nothing, and the in-game pair gives the middle Paused and Resumed.
            Player.Run("_menu", data, Player.Steps(new[] { "wait 1.2", "pause on", "pause off" }, Player.NewGame.Skip(1).ToArray(),
                new[] { "pause on", "pause off" }));

            Assert.Equal(new[] { "Start", "Paused", "Resumed", "Paused" }, Player.Sessions(data));
        }
    }
}
