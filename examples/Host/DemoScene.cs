// The AssessmentEngineDemo scene: the engine in debug mode with its debug panels, the demo story and
// its option prefab, WWWRequest and a ToggleButton.
using Adapt;
using Adapt.Utils;
using UnityEngine;
using UnityEngine.UI;
using static Host.Build;

namespace Host
{
    public static partial class Scenes
    {
        /// <summary>
        /// Creates a legacy InputField on a new RectTransform object, with no text child or
        /// placeholder, so only its text value is usable; the host's "type" command writes to that
        /// value.
        /// </summary>
        static InputField Field(string name, Transform parent) { return Ui(name, parent).AddComponent<InputField>(); }

        static Dropdown Choices(string name, Transform parent, params string[] labels)
        {
            Dropdown d = Ui(name, parent).AddComponent<Dropdown>();
            // Options are added in label order, so the dropdown index follows it: Choices(...,
            // "Session", "Paused", "Resumed") gives 0, 1 and 2, which the host's "choose" command
            // selects by number.
            foreach (string l in labels) d.options.Add(new Dropdown.OptionData(l));
            return d;
        }

        /// <summary>
        /// Builds every object of the demo and assigns each serialized reference directly. The
        /// result is an engine object whose debug canvas holds three panels, a separate story
        /// canvas run by DemoController, an inactive prefab holder and a WWWRequest object.
        /// </summary>
        static void EngineDemo()
        {
            GameObject engineObject = Obj("AssessmentEngine");
            // debugMode is written by reflection through Set, which reaches non-public instance
            // fields, right after the component is added and before any frame runs.
            Set(Add<AssessmentEngine>(engineObject), "debugMode", true);
            // The debug canvas starts inactive under the engine object, so every panel built
            // beneath it stays hidden until the canvas itself is activated.
            GameObject canvas = Ui("DebugCanvas", engineObject.transform, false);
            canvas.AddComponent<Canvas>();

            GameObject panel = Ui("DebugPanel", canvas.transform);
            // TextBtn attaches no listener, so none of these submit buttons does anything unless
            // AEDemoInterface wires them itself.
            AEDemoInterface ae = Add<AEDemoInterface>(panel);
            ae.sessionSelect = Choices("SessionSelect", panel.transform, "Session", "Paused", "Resumed");
            ae.modeSelect = Choices("ModeSelect", panel.transform, "Mode", "Blackscreen", "Dialogue", "Phone", "Explore");
            ae.xPos = Field("XPos", panel.transform);
            ae.xPosSubmit = TextBtn("XPosSubmit", panel.transform, "Pan to x");
            ae.checkpointReached = Field("CheckpointReached", panel.transform);
            ae.checkpointReachedSubmit = TextBtn("CheckpointReachedSubmit", panel.transform, "Checkpoint reached");
            ae.checkpointRollback = Field("CheckpointRollback", panel.transform);
            ae.checkpointRollbackSubmit = TextBtn("CheckpointRollbackSubmit", panel.transform, "Rollback");
            ae.endSubmit = TextBtn("EndSubmit", panel.transform, "End");
            ae.requiresSyncSubmit = TextBtn("RequiresSyncSubmit", panel.transform, "Requires sync");
            ae.requireSyncText = Label("RequireSyncText", panel.transform, "Output:");
            ae.saveGameStatePlayerId = Field("SaveGameStatePlayerId", panel.transform);
            ae.saveGameStateGameState = Field("SaveGameStateGameState", panel.transform);
            ae.saveGameStateSubmit = TextBtn("SaveGameStateSubmit", panel.transform, "Save game state");
            ae.getGameStatePlayerId = Field("GetGameStatePlayerId", panel.transform);
            ae.getGameStateSubmit = TextBtn("GetGameStateSubmit", panel.transform, "Get game state");
            ae.getGameStateText = Label("GetGameStateText", panel.transform, "Output:");
            ae.requiresSavePlayerId = Field("RequiresSavePlayerId", panel.transform);
            ae.requiresSaveGameState = Field("RequiresSaveGameState", panel.transform);
            ae.requiresSaveSubmit = TextBtn("RequiresSaveSubmit", panel.transform, "Requires save");
            ae.requiresSaveText = Label("RequiresSaveText", panel.transform, "Output:");

            // The table panel is the object the toggle button below switches, so it must stay its
            // own child of the canvas.
            GameObject tables = Ui("TablePanel", canvas.transform);
            SQLTable table = Add<SQLTable>(tables);
            table.tableText = Label("TableText", tables.transform);
            table.refreshEventsButton = TextBtn("EventsButton", tables.transform, "events");
            table.textDisplayedButton = TextBtn("TextDisplayedButton", tables.transform, "textdisplayed");
            table.choicesDisplayedButton = TextBtn("ChoicesDisplayedButton", tables.transform, "choicedisplayed");
            table.choicesMadeButton = TextBtn("ChoicesMadeButton", tables.transform, "choicemade");
            table.sessionChangeButton = TextBtn("SessionChangeButton", tables.transform, "sessionchange");
            table.modeChangeButton = TextBtn("ModeChangeButton", tables.transform, "modechange");
            table.panToButton = TextBtn("PanToButton", tables.transform, "exploremodepanto");

            GameObject console = Ui("QueryConsolePanel", canvas.transform);
            QueryConsole query = Add<QueryConsole>(console);
            query.queryButton = TextBtn("QueryButton", console.transform, "Query");
            query.syncButton = TextBtn("SyncButton", console.transform, "Sync");
            query.consoleText = Label("ConsoleText", console.transform);

            Button toggle = TextBtn("ToggleTables", canvas.transform, "Tables");
            // The toggle sits directly on the canvas, not inside the table panel, so it stays
            // reachable whatever state the panel is in.
            Add<ToggleButton>(toggle.gameObject).toggleable = tables;

            // The story canvas is a root object outside the inactive debug canvas, so it shows
            // whether or not the debug panels do.
            GameObject story = Ui("DemoCanvas");
            story.AddComponent<Canvas>();
            DemoController demo = Add<DemoController>(story);
            demo.promtText = Label("PromptText", story.transform);
            demo.dialogueOptionsList = Ui("DialogueOptionsList", story.transform);
            demo.nextButton = TextBtn("NextButton", story.transform, "Next");

            // The holder is inactive, so the template button is neither drawn nor found by the
            // host's search of active objects. Its own activeSelf stays true, so a copy placed
            // under an active parent shows.
            GameObject assets = Obj("Prefabs", null, false);
            Button option = TextBtn("DialogueOption", assets.transform, "");
            option.gameObject.AddComponent<DialogueOption>();
            demo.dialogueOptionPrefab = option.gameObject;

            // WWWRequest gets a root object of its own, with nothing else on it.
            Add<WWWRequest>(Obj("WWWRequest"));
        }
    }
}
