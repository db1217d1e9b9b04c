/*
 * Drives a small branching dialogue demo. It loads story nodes and choice texts from JSON in
 * Resources, shows each node's prompt, and logs engine events as it goes. Start begins an engine
 * session with a random player id, then moves to the Begin node. Text nodes advance to nextNode
 * through the Next button. Choice nodes spawn one DialogueOption per option key, and each option
 * calls MoveToStoryNode on the shared instance when clicked.
 */
using UnityEngine;
using UnityEngine.UI;
using Adapt;
using Adapt.Events;

public class DemoController : MonoBehaviour
{
    /// <summary>
    /// Set by the first Awake. DialogueOption and AEDemoInterface reach the controller through it.
    /// </summary>
    public static DemoController instance;

    [System.Serializable]
    public struct GameChoice
    {
        public string localisation_key;
        public string text;
        public string nextNode;

    }

    [System.Serializable]
    public struct StoryNode
    {
        public string id;
        /// <summary>
        /// Controls how the node is shown: text shows the Next button, and choice hides it and
        /// shows options. Any other value clears the options and leaves the Next button as it was.
        /// </summary>
        public string type;
        public string promt;
        /// <summary>
        /// Keys that are matched against localisation_key in the choices data.
        /// </summary>
        public string[] options;
        public string nextNode;


    }

    public Text promtText;
    public GameObject dialogueOptionsList;
    public GameObject dialogueOptionPrefab;

    public Button nextButton;

    [System.NonSerialized]
    public StoryNode currentStoryNode;

    /// <summary>
    /// Used only in error messages. Loading goes through Resources.Load names without the
    /// extension.
    /// </summary>
    const string storyDataFileName = "StoryData.json";
    const string choicesDataFileName = "ChoicesData.json";

    StoryNode[] storyNodes;
    GameChoice[] gameChoicesData;

    [System.NonSerialized]
    public string playerId;



    private void Awake()
    {

        if (instance == null)
        {
            instance = this;
        }
        else
        {
            // Destroys only the duplicate component.
            Destroy(this);
        }
    }

    private void Start()
    {

        nextButton.onClick.AddListener(NextNode);

        LoadNodeData();


        // Random.Range with int arguments excludes the maximum, so the suffix runs from 0 to
        // int.MaxValue - 1.
        playerId = "testuser_" + Random.Range(0, int.MaxValue);
        // GameStart must come before the logging calls, so that these events carry this player id
        // and the START checkpoint.
        AssessmentEngine.instance.GameStart(playerId);

        AssessmentEngine.instance.LogEvent(new ModeChange(ModeType.Dialogue));
        AssessmentEngine.instance.LogEvent(new ExploreModePanTo("START", 0));

        MoveToStoryNode("Begin");

    }

    StoryNode FindNode(string id)
    {

        for (int i = 0; i < storyNodes.Length; i++)
        {
            if (storyNodes[i].id == id)
            {
                return storyNodes[i];
            }
        }

        Debug.LogError("Failed to find story node for id: '" + id + "'");

        // An unknown id returns a default node with null fields. Its null type then matches
        // neither branch in MoveToStoryNode.
        return new StoryNode();
    }

    GameChoice FindChoice(string key)
    {

        for (int i = 0; i < gameChoicesData.Length; i++)
        {
            if (gameChoicesData[i].localisation_key == key)
            {
                return gameChoicesData[i];
            }
        }

        Debug.LogError("Failed to find choice for key: '" + key + "'");

        // An unknown key returns a default choice whose key, text and nextNode are all null.
        return new GameChoice();
    }

    public void MoveToStoryNode(string node_id)
    {

        currentStoryNode = FindNode(node_id);

        promtText.text = currentStoryNode.promt;

        // Logged with the node id and an empty second value.
        TextDisplayed textDisplayed = new TextDisplayed(currentStoryNode.id, string.Empty);
        AssessmentEngine.instance.LogEvent(textDisplayed);

        //clear option gameObjects
        for (int i = 0; i < dialogueOptionsList.transform.childCount; i++)
        {
            // Destroy takes effect at the end of the frame, so childCount stays the same during
            // the loop and the index still reaches every old option.
            Destroy(dialogueOptionsList.transform.GetChild(i).gameObject);
        }

        if (currentStoryNode.type == "text")
        {
            nextButton.gameObject.SetActive(true);
        }
        else if (currentStoryNode.type == "choice")
        {
            nextButton.gameObject.SetActive(false);

            for (int i = 0; i < currentStoryNode.options.Length; i++)
            {
                GameObject optionObject = Instantiate(dialogueOptionPrefab, dialogueOptionsList.transform);
                // Each option key is resolved to its text and target node. An unknown key gives a
                // blank option.
                optionObject.GetComponentInChildren<DialogueOption>().Setup(FindChoice(currentStoryNode.options[i]));
            }


            
            // Skipping empty lists avoids the engine's error for a ChoicesDisplayed event with no
            // choices.
            if(currentStoryNode.options.Length >= 1){
                ChoicesDisplayed choicesDisplayed = new ChoicesDisplayed(currentStoryNode.options);
                AssessmentEngine.instance.LogEvent(choicesDisplayed);
            }
        }

    }

    void LoadNodeData()
    {

        //load story data
        TextAsset textAsset = Resources.Load("StoryData") as TextAsset;
        if (textAsset)
        {
            string content = textAsset.text;
            // A failed parse is reported and leaves storyNodes null.
            storyNodes = JsonHelper.FromJson<StoryNode>(content);
            if (storyNodes == null) Debug.LogError("there was a problem when reading storynode data json!");
        }
        else
        {
            Debug.LogError(storyDataFileName + " doesn't exist!");
        }

        //load choice options data
        textAsset = Resources.Load("ChoicesData") as TextAsset;
        if (textAsset)
        {
            string content = textAsset.text;
            gameChoicesData = JsonHelper.FromJson<GameChoice>(content);
            if (gameChoicesData == null) Debug.LogError("there was a problem when reading choicesdata data json!");
        }
        else
        {
            Debug.LogError(choicesDataFileName + " doesn't exist!");
        }

    }

    void NextNode()
    {
        // Follows the current node's nextNode. For choice nodes this button is hidden.
        instance.MoveToStoryNode(currentStoryNode.nextNode);
    }

}
