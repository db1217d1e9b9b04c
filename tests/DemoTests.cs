/*
 * Drives the demo scene in two ways. DemoTests run it through Player with scripted click, type,
 * choose and show steps, then search the returned output. DemoControllerTests share the engine
 * fixture's process and call the controller directly. The scripted runs check the story text, the
 * option buttons, the logged event rows and the debug panels. The direct calls check the errors
 * logged for an unknown node or choice key.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    public class DemoTests
    {
        [Fact]
        public void DemoStoryShowsNodesAndOptionsAndLogsWhatThePlayerSees()
        {
            // The steps wait for start-up, advance with Next, pick an option by its label, then
            // open the events and choices tables so their rows reach the output.
            string output = Player.Run("AssessmentEngineDemo", Built.TempDir(),
                "wait 0.2", "show", "click Next", "wait 0.2", "show", "click Keep reading the notice board.", "wait 0.2",
                "click EventsButton", "show", "click ChoicesMadeButton", "show");

            Assert.Contains("[text] PromptText: You arrive at the community centre.", output);
            Assert.Contains("[button] DialogueOption(Clone): Good afternoon. Please take a seat.", output);
            Assert.Contains("[text] PromptText: She waits a while", output);
            // Event rows print as a number, a generated testuser_ player, the type, the START
            // checkpoint and a trailing 0. Both the shown options and the pick are logged before
            // any checkpoint is set.
            Assert.Matches(@"\d+, testuser_\d+, ChoicesDisplayed, START, 0", output);
            Assert.Matches(@"\d+, testuser_\d+, ChoiceMade, START, 0", output);
            // The choices-made table lists the pick by its key, not by the label text that was
            // clicked.
            Assert.Contains("demo_greet_ignore", output);
        }

        [Fact]
        public void DebugPanelsDriveTheEngine()
        {
            // The run is cut at this console line, the result the SyncButton step ends in; it
            // reports that no earlier sync happened.
            string failed = "[text] ConsoleText: Failed (last synced: unsynced)";
            string output = Player.RunUntil(failed, "AssessmentEngineDemo", Built.TempDir(),
                "wait 0.2", "choose SessionSelect 1", "choose ModeSelect 4", "type XPos 42", "click XPosSubmit",
                "type CheckpointReached day3", "click CheckpointReachedSubmit", "click RequiresSyncSubmit",
                "click QueryButton", "click SessionChangeButton", "show",
                "click ModeChangeButton", "show", "click PanToButton", "show", "click ToggleTables", "show", "click SyncButton");

            Assert.Contains("[text] RequireSyncText: Output: True", output);
            Assert.Contains("Paused", output);
            Assert.Contains("Explore", output);
            // The 42 typed into XPos appears in the logged pan row.
            Assert.Matches(@"\d+, TEST, 42", output);
            Assert.Contains("[text] ConsoleText: communication: Poor", output);
            // After one click the toggle label reads "Tables <".
            Assert.Contains("[button] ToggleTables: Tables <", output);
            Assert.Contains(failed, output);
        }

        [Fact]
        public void BadPanXAndPlaceholderLabelsLogNothing()
        {
            string output = Player.Run("AssessmentEngineDemo", Built.TempDir(),
                "wait 0.2", "type XPos left", "click XPosSubmit", "choose SessionSelect 1", "choose SessionSelect 0",
                "click PanToButton", "click SessionChangeButton", "show");

            // "left" can't be parsed as the pan x, so the exception is reported and no pan row is
            // written.
            Assert.Contains("FormatException", output);
            // Choosing index 0 after 1 leaves the placeholder label selected, so the session
            // change is refused with this warning.
            Assert.Contains("Warning: Couldn't make to Session SessionType", output);
            Assert.Contains("Paused", output);
            Assert.DoesNotContain("TEST,", output);
            // Exactly one number-then-Paused match is allowed; a second would mean the refused
            // placeholder change still logged a row.
            Assert.Single(System.Text.RegularExpressions.Regex.Matches(output, @"\d+, Paused"));
        }
    }

    /// <summary>
    /// Shares the "engine" collection, so it runs in the same process and fixture as EngineTests
    /// and never in parallel with them.
    /// </summary>
    [Collection("engine")]
    public class DemoControllerTests
    {
        readonly EngineFixture fx;
        public DemoControllerTests(EngineFixture fx) { this.fx = fx; }

        [Fact]
        public void UnknownNodeLogsAnErrorAndClearsTheOptions()
        {
            // An earlier test in this process may already have loaded the scene, so it is loaded
            // only when no controller exists. Pump then waits until the controller has a player
            // id.
            if (DemoController.instance == null) SceneManager.LoadNow("AssessmentEngineDemo");
            EngineFixture.Pump(() => DemoController.instance.playerId != null);

            DemoController.instance.MoveToStoryNode("Greeting");
            // Waiting for three options first means the later count of 0 proves the options were
            // cleared, not that none were ever built.
            EngineFixture.Pump(() => DemoController.instance.dialogueOptionsList.transform.childCount == 3);
            DemoController.instance.MoveToStoryNode("no_such_node");

            // fx.Log is filled from Debug.Logged under this same lock.
            lock (fx.Log) Assert.Contains("Error: Failed to find story node for id: 'no_such_node'", fx.Log);
            EngineFixture.Pump(() => DemoController.instance.dialogueOptionsList.transform.childCount == 0);
        }

        [Fact]
        public void UnknownChoiceKeyLogsAnErrorAndShowsAnEmptyOption()
        {
            if (DemoController.instance == null) SceneManager.LoadNow("AssessmentEngineDemo");
            EngineFixture.Pump(() => DemoController.instance.playerId != null);
            // The private storyNodes array is read and replaced by reflection to add a choice node
            // whose only option key has no matching choice; the node's field is named promt in the
            // type.
            var field = typeof(DemoController).GetField("storyNodes", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
            var nodes = ((DemoController.StoryNode[])field.GetValue(DemoController.instance)).ToList();
            nodes.Add(new DemoController.StoryNode { id = "odd", type = "choice", promt = "Odd", options = new[] { "no_such_choice" } });
            field.SetValue(DemoController.instance, nodes.ToArray());

            DemoController.instance.MoveToStoryNode("odd");

            lock (fx.Log) Assert.Contains("Error: Failed to find choice for key: 'no_such_choice'", fx.Log);
            // The unknown key still gets an option, built last, whose Text stays empty.
            Text label = DemoController.instance.dialogueOptionsList.GetComponentsInChildren<Text>().Last();
            Assert.True(string.IsNullOrEmpty(label.text));
        }
    }
}
