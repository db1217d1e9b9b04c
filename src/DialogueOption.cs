/*
 * UI component for one dialogue choice. Setup copies the choice's text, target node and key and
 * connects the button. A click logs a ChoiceMade event with the key, then asks the controller to
 * move to the target node.
 */
using UnityEngine;
using UnityEngine.UI;
using Adapt;
using Adapt.Events;

public class DialogueOption : MonoBehaviour
{
    string text;
    string nextNode;

    string choice_localization_key;

    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {

    }

    public void Setup(DemoController.GameChoice option)
    {

        text = option.text;
        nextNode = option.nextNode;
        choice_localization_key = option.localisation_key;

        GetComponentInChildren<Text>().text = text;
        GetComponentInChildren<Button>().onClick.AddListener(OnClickOptionButton);
    }

    void OnClickOptionButton()
    {


        ChoiceMade e = new ChoiceMade(choice_localization_key);
        AssessmentEngine.instance.LogEvent(e);

        // MoveToStoryNode destroys this option's object together with its sibling options.
        DemoController.instance.MoveToStoryNode(nextNode);
    }

}
