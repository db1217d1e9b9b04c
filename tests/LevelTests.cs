/*
 * Drives the host program through the first level with typed commands through Player.Run, then
 * checks the printed log and the local event database. Each test starts at the menu scene with a
 * new data directory, so no save or database rows carry over between tests. Step arrays from
 * Player are joined to reach the point under test, and extra show, click, wait and inspect
 * commands then probe what is on screen. Most assertions match exact log lines, so changing any
 * logged wording breaks them.
 */
using System.Linq;
using Xunit;

namespace Tests
{
    /// <summary>The first level's Lua script, played through from the host as a player clicks through it.</summary>
    public class LevelTests
    {
        [Fact]
        public void LevelScriptRunsUnderTheFocusTokenAndLogsModesBoolsTextAndChoices()
        {
            // The directory is kept in a variable because the event database the host writes there
            // is read back after the host has exited.
            string data = Built.TempDir();
            string output = Player.Run("_menu", data, Player.Steps(Player.NewGame, Player.Interlude));

            Assert.Contains("Lua Focus [Start]: 1", output);
            Assert.Contains("[GAP]Mode changed: black_screen", output);
            Assert.Contains("Setting named bool: day1_started with value: True", output);
            Assert.Contains("Setting named bool: stayed_for_meal with value: True", output);
            // The pattern fixes only the shape of the opened address: after the player path come
            // five word tokens joined by encoded spaces, so any generated value of that form
            // passes.
            Assert.Matches(@"\[OpenURL\] https://gap\.example/#/player/\w+%20\w+%20\w+%20\w+%20\w+", output);
            Assert.Contains("[GAP]Text Displayed: [Maria] key: \"day1_maria_hello\"", output);
            // Each row reads type|player|checkpoint, and only the type before the first bar is
            // compared.
            var events = Player.Events(data).Select(e => e.Split('|')[0]).ToList();
            Assert.Contains("ModeChanged", events);
            Assert.Contains("ChoicesDisplayed", events);
            Assert.Contains("ChoiceMade", events);
            Assert.Contains("TextDisplayed", events);
        }

        [Fact]
        public void InterludeShowsTimedMessagesAndOptionsThatAFastClickFinishes()
        {
            // The first show comes only 0.1 seconds after opening the interlude, while it is still
            // revealing its options, so the first option is still listed as not interactable. The
            // later click on the other option must still be accepted.
            string output = Player.Run("_menu", Built.TempDir(), Player.Steps(Player.NewGame,
                new[] { "show", "click Interlude", "wait 0.1", "show", "click Leave early", "wait 1.5", "inspect Interlude", "inspect Blackscreen" }));

            Assert.Contains("[text] InterludeMessage(Clone): Your first evening in the new town.", output);
            Assert.Contains("[button] Option(Clone) (not interactable): Stay for the evening meal", output);
            Assert.Contains("[text] Dash(Clone): -", output);
            Assert.Contains("[button] Option(Clone): Leave early", output);
            Assert.Contains("[GAP]Player chose: \"day1_il_leave\"", output);
            Assert.Contains("Setting named bool: stayed_for_meal with value: False", output);
            // After the choice and a 1.5 second wait, the interlude object must be inactive.
            Assert.Contains("[inspect] Interlude scene=_game active=False", output);
        }

        [Fact]
        public void BlackscreenShowsThenHidesAroundTheInterlude()
        {
            // Blackscreen is inspected once right after the new game and once after the interlude
            // steps, which gives one active block and one inactive block.
            string output = Player.Run("_menu", Built.TempDir(), Player.Steps(Player.NewGame, new[] { "inspect Blackscreen" }, Player.Interlude, new[] { "inspect Blackscreen" }));

            // The character class without an open bracket keeps the match inside one inspect
            // block, because the next log line starts with a bracketed tag. The line break after
            // the value makes the alpha exactly 1, not merely a value starting with 1.
            Assert.Matches(@"Blackscreen scene=_game active=True[^\[]*alpha = 1\r?\n", output);
            Assert.Matches(@"Blackscreen scene=_game active=False[^\[]*alpha = 0\r?\n", output);
        }

        [Fact]
        public void DialogueAndNarrationTypeTheLineWaitForAClickAndFadeOut()
        {
            string output = Player.Run("_menu", Built.TempDir(), Player.Steps(Player.NewGame, Player.Interlude,
                new[] { "show", "wait 1", "show", "click Dialogue", "wait 1.5", "show", "click DialogueContinue", "wait 2", "show", "click Narrator", "wait 1", "inspect Narrator", "inspect Dialogue" }));

            Assert.Contains("[text] NameText: Maria", output);
            Assert.Contains("[text] DialogueText: Hello! You must be the new neighbour.", output);
            Assert.Contains("[button] DialogueContinue: Continue", output);
            // Splitting on the full line and subtracting one counts how often it occurs. A count
            // of two means exactly two of the show commands printed it.
            Assert.Equal(2, output.Split("[text] DialogueText: Hello! You must be the new neighbour.").Length - 1);
            Assert.Contains("[text] NameText: Adam", output);
            Assert.Contains("[text] NarratorText: The street is busy with people carrying tables and chairs.", output);
            Assert.Contains("[inspect] Narrator scene=_game active=False", output);
            Assert.Contains("[inspect] Dialogue scene=_game active=False", output);
        }

        [Fact]
        public void MenuOffersTheOptionsAndRunsTheChosenCallback()
        {
            // The menu comes up only after the dialogue steps, and the show after the click checks
            // what is left of it.
            string output = Player.Run("_menu", Built.TempDir(), Player.Steps(Player.NewGame, Player.Interlude, Player.Dialogue,
                new[] { "show", "click Offer to help carry the boxes", "wait 0.5", "show" }));

            Assert.Contains("[button] MenuOption0: Offer to help carry the boxes", output);
            Assert.Contains("[button] MenuOption1: Walk past without a word", output);
            // Only two options exist, so no third pool button may be listed.
            Assert.DoesNotContain("[button] MenuOption2", output);
            Assert.Contains("[GAP]Player chose: \"day1_menu_help\"", output);
            // Exactly one output line starts with MenuOption0, so the show after the choice no
            // longer lists the option.
            Assert.Single(output.Split('\n'), l => l.StartsWith("[button] MenuOption0"));
        }

        [Fact]
        public void TypewriterTypesLinesAwaitsInputAndRunsTheChosenOption()
        {
            string output = Player.Run("_menu", Built.TempDir(), Player.Steps(Player.NewGame, Player.Interlude, Player.Dialogue, Player.Menu,
                new[] { "show", "click Continue", "wait 1", "show", "click Interrupt with \"your\" own advice", "wait 1", "inspect Typewriter" }));

            Assert.Contains("[text] TypewriterLine(Clone): Maria tells you how she came to the town ten years ago.", output);
            Assert.Contains("[button] Option(Clone): Continue", output);
            // The pattern pins the layout: the first option, then a dash separator clone, then the
            // interrupting option, on consecutive lines.
            Assert.Matches(@"Option\(Clone\): Listen to the whole story first\r?\n\[text\] Dash\(Clone\): -\r?\n\[button\] Option\(Clone\): Interrupt", output);
            Assert.Contains("[GAP]Player chose: \"day1_tw_interrupt\"", output);
            Assert.Contains("[inspect] Typewriter scene=_game active=False", output);
        }
    }
}
