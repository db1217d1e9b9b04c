/*
 * Shows or hides a target object on click and marks the button label with " >" when the target is
 * active and " <" when it is hidden.
 */
using UnityEngine;
using UnityEngine.UI;

public class ToggleButton : MonoBehaviour {

    public GameObject toggleable;

    private Button button;
    private Text text;
    private string _name;

    private void Awake() {
        button = GetComponent<Button>();
        text = GetComponentInChildren<Text>();
    }

    private void Start() {
        button.onClick.AddListener(OnClick);
        // The label is saved once, before any suffix is added, so later updates replace the marker
        // instead of stacking it.
        _name = text.text;
        UpdateText();
    }

    private void UpdateText() {
        if (toggleable.activeSelf)
            text.text = _name + " >";
        else
            text.text = _name + " <";
    }

    private void OnClick() {
        toggleable.SetActive(!toggleable.activeSelf);
        UpdateText();
    }
}
