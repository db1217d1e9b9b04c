/*
 * Runs the object's Lua script when it is clicked in explore mode, unless the pointer moved too
 * far between press and release. The press position is stored on pointer down and compared on
 * click, and OnlyOneClick limits the object to a single run.
 */
using MoonSharp.Interpreter;
using System;
using UnityEngine;
using UnityEngine.EventSystems;

[Serializable]
public class LuaClickCompletedEvent : UnityEngine.Events.UnityEvent<string>
{
}

[RequireComponent(typeof(GAPLuaScript))]
public class GAPLuaClick : MonoBehaviour, IPointerDownHandler, IPointerClickHandler
{
    GAPLuaScript _script;
    Vector2 _downPos;

    public bool OnlyOneClick;
    public float PointerMoveAllowanceVP = 0.015f; //If the mouse moves this far away in viewport space, then don't count it as a click.
    public bool CanClick = true;

    int _numClicks;

    void Awake()
    {
        _script = GetComponent<GAPLuaScript>();
    }

    #region IPointerDownHandler

    void IPointerDownHandler.OnPointerDown(PointerEventData eventData)
    {
        _downPos = eventData.position;
    }

    #endregion

    #region IPointerClickHandler

    void IPointerClickHandler.OnPointerClick(PointerEventData eventData)
    {
		if (!CanClick)
			return;

        if (GAPGame.Instance == null || GAPGame.Instance.CurrentGameMode != GAPGame.GameMode.explore)
        {
            return;
        }

        Camera cam = eventData.pressEventCamera;
        // Press-to-release movement in pixels, converted to viewport units; on a 1000 pixel wide
        // view, a 10 pixel drag gives about 0.01, under the 0.015 default.
        Vector2 spos = eventData.position - _downPos;

        Vector3 vpos = cam.ScreenToViewportPoint(spos);
        float mag = vpos.magnitude;

        if (mag > PointerMoveAllowanceVP)
        {
            //Pointer has moved too much.
            return;
        }

        if (OnlyOneClick && _numClicks > 0)
        {
            return;
        }

        // _numClicks goes up in onStart, which runs only when OnExecute actually starts the
        // script, so a refused run does not use up the single click.
        _script.OnExecute(
            () =>
            {
                _numClicks++;
            },
            null
        );
    }

    #endregion
}
