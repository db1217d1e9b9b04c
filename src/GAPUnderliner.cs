/*
 * Shows an option's label underlined with TextMeshPro's u tag while the pointer is over it or it
 * is selected, plain otherwise. The label is rebuilt from the text field each time, so that field
 * must hold the plain label, as GAPTypewriter sets it. Pointer exit restores plain text even while
 * the option stays selected.
 */
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;

public class GAPUnderliner : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, ISelectHandler, IDeselectHandler
{
    public string text;
    public TextMeshProUGUI textTarget;

    private void Underline()
    {
        if(textTarget != null)
        {
            textTarget.text = "<u>" + text + "</u>";
        }
    }

    private void Plain()
    {
        if(textTarget != null)
        {
            textTarget.text = text;
        }
    }

    public void OnSelect(BaseEventData eventData)
    {
        Underline();
    }

    public void OnDeselect(BaseEventData eventData)
    {
        Plain();
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        Underline();
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        Plain();
    }
}
