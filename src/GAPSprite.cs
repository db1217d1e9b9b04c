/*
 * Fades one SpriteRenderer between VisibleColor and InvisibleColor, and provides the static colour
 * tween that GAPProp also uses. Show and Hide set Visible, then UpdatePropColors stops any running
 * tween and starts one toward the target. Awake applies the state instantly.
 */
using System.Collections;
using UnityEngine;
using System.Collections.Generic;

[RequireComponent(typeof(SpriteRenderer))]
public class GAPSprite : MonoBehaviour
{
    private SpriteRenderer _spriteRenderer;
    public Color VisibleColor = Color.white;
    public Color InvisibleColor = new Color(1,1,1,0);
    public bool Visible = true;

    void Awake()
    {
        _spriteRenderer = GetComponent<SpriteRenderer>();
        UpdatePropColors(0.0f);
    }

    /// <summary>
    /// Lerps linearly from the renderer's current colour. For example, with duration 0.5 the colour
    /// is halfway at t = 0.25. A duration of zero or less skips the loop and sets c at once. The
    /// final assignment lands exactly on c.
    /// </summary>
    public static IEnumerator DoChangeSpriteColour(SpriteRenderer s, Color c, float duration)
    {
        Color start_c = s.color;
        for (float t = 0; t < duration; t += Time.deltaTime)
        {
            s.color = Color.Lerp(start_c, c, t / duration);
            yield return null;
        }
        s.color = c;
    }

    void UpdatePropColors(float duration)
    {
        StopAllCoroutines();
        if (Visible)
        {
            StartCoroutine(DoChangeSpriteColour(_spriteRenderer, VisibleColor, duration));
        }
        else
        {          
            StartCoroutine(DoChangeSpriteColour(_spriteRenderer, InvisibleColor, duration));
        }
    }

    public void Show(float duration)
    {
        Visible = true;
        UpdatePropColors(duration);
    }

    public void Hide(float duration)
    {
        Visible = false;
        UpdatePropColors(duration);
    }

    public void Flip()
    {
        _spriteRenderer.flipX = !_spriteRenderer.flipX;
    }
}
