/*
 * Drives a clickable prop's sprite and outline colours from two flags, PropVisible and PropActive.
 * Awake ties the click component's CanClick to PropActive and applies the colours instantly. Show,
 * Hide and ChangePropActive each update a flag and then call UpdatePropColors, which restarts the
 * colour animations from the new state. When the prop is visible and active, the outline fades in
 * and then keeps pulsing, with its strength tied to the current game mode. ChangePropActive also
 * switches the collider, so an inactive prop stops receiving clicks.
 */
using System.Collections;
using UnityEngine;
using System.Collections.Generic;

[RequireComponent(typeof(GAPLuaScript))]
[RequireComponent(typeof(GAPLuaClick))]
public class GAPProp : MonoBehaviour
{
    public SpriteRenderer PropSprite;
    public SpriteRenderer PropSpriteOutline;
    public Color ActiveColor = Color.white;
    public Color InactiveColor = Color.grey;
    public Color OutlineColor = new Color(0.5f, 0.5f, 0.6f, 0.5f);
    public float GlowFreq  = 7.0f;
    public float GlowRange = 0.6f;
    public bool PropActive = true;
    public bool PropVisible = true;
    private GAPLuaClick _luaClick;
    private Collider2D _collider;

    void Awake()
    {
        if (PropSprite == null || PropSpriteOutline == null)
        {
            Debug.LogError("Need to setup sprites on prop.");
            return;
        }
        _collider = GetComponent<Collider2D>();
        if (_collider == null)
        {
            Debug.LogError("No collider found on prop object.");
        }

        _luaClick = GetComponent<GAPLuaClick>();     
        // Clickability starts out matching the inspector value of PropActive.
        _luaClick.CanClick = PropActive;

        UpdatePropColors(0.0f);
    }

    public IEnumerator ActivateAndPulseOutline(float duration)
    {
        // The outline first fades to OutlineColor over duration. The loop below then never exits,
        // so it runs until UpdatePropColors stops all coroutines.
        yield return GAPSprite.DoChangeSpriteColour(PropSpriteOutline, OutlineColor, duration);

        float t = 0;
        // Starts at 0, so the pulse is invisible at first. It ramps up by 1 per second while in
        // explore mode and back down otherwise. With no GAPGame instance it keeps its last value.
        float mode_adjustment = 0.0f;
        while (true)
        {
            if (GAPGame.Instance != null) {
                if (GAPGame.Instance.CurrentGameMode == GAPGame.GameMode.explore) {
                    mode_adjustment = Mathf.Min(1.0f, mode_adjustment + Time.deltaTime);
                } else {
                    mode_adjustment = Mathf.Max(0.0f, mode_adjustment - Time.deltaTime);
                }
            }
            // h swings between 1 - GlowRange and 1. For example, with GlowRange 0.6 it ranges from
            // 0.4 to 1.0, and GlowFreq 7 gives a cycle of about 0.9 seconds.
            float h = 1 - GlowRange + GlowRange * (Mathf.Cos(t * GlowFreq) * 0.5f + 0.5f);
      
            PropSpriteOutline.color = new Color(  OutlineColor.r, OutlineColor.g, 
                                                  OutlineColor.b, OutlineColor.a * h * mode_adjustment);
            yield return null;
            t += Time.deltaTime;
        }
    }

    void UpdatePropColors(float duration)
    {
        // Stops the running fades and the endless pulse so they don't keep overwriting the colours
        // set below.
        StopAllCoroutines();
        if (PropVisible)
        {
            if (PropActive)
            {
                StartCoroutine(GAPSprite.DoChangeSpriteColour(PropSprite, ActiveColor, duration));
                StartCoroutine(ActivateAndPulseOutline(duration));
            }
            else
            {
                StartCoroutine(GAPSprite.DoChangeSpriteColour(PropSprite, InactiveColor, duration));
                Color outlineInvisible = new Color(OutlineColor.r, OutlineColor.g, OutlineColor.b, 0);
                StartCoroutine(GAPSprite.DoChangeSpriteColour(PropSpriteOutline, outlineInvisible, duration));
            }
        }
        else
        {
            // The RGB matches the current active state, so hiding fades only the alpha and doesn't
            // shift the hue.
            Color propInvisible = new Color(ActiveColor.r, ActiveColor.g, ActiveColor.b, 0);
            if (!PropActive) {
                propInvisible = new Color(InactiveColor.r, InactiveColor.g, InactiveColor.b, 0);
            }
            StartCoroutine(GAPSprite.DoChangeSpriteColour(PropSprite, propInvisible, duration));
            Color outlineInvisible = new Color(OutlineColor.r, OutlineColor.g, OutlineColor.b, 0);
            StartCoroutine(GAPSprite.DoChangeSpriteColour(PropSpriteOutline, outlineInvisible, duration));
        }
    }

    public void Show(float duration)
    {
        PropVisible = true;
        UpdatePropColors(duration);
    }

    public void Hide(float duration)
    {
        PropVisible = false;
        UpdatePropColors(duration);
    }

    public void ChangePropActive(bool state)
    {
        PropActive = state;
        _luaClick.CanClick = state;
        if (_collider) _collider.enabled = state;
        if (state && !PropVisible)
        {
            Debug.LogWarning("We probably didn't want to do this, the prop is clickable, but invisible. Alter the order of the lua commands.");
        }
        UpdatePropColors(0.5f);
    }

    public void SetPropLuaScript(string luaString)
    {
        GetComponent<GAPLuaScript>().SetPropLuaScript(luaString);
    }
}
