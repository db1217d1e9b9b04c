/*
 * Drives an actor's main sprite and its outline sprite, whose two SpriteRenderers must be handed
 * in through SetRenderers before any other call. Fade, FadeOutline, Move, Scale and BaseColor
 * share one pattern. A duration below float.Epsilon applies the target at once. A longer duration
 * starts a coroutine that eases toward the target each frame, guarded by that animation's public
 * Active flag. Every colour change goes through UpdateColors, which Update also calls each frame.
 * Moves notify GAPDialogue so it can reposition the character's name label.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class GAPActor : MonoBehaviour
{
    private SpriteRenderer _spriteRenderer;
    private SpriteRenderer _outlineSpriteRenderer;

    public float PulseRange = 0.5f;
    public float PulseHz = 2.2f;
    /// <summary>
    /// Tint of the main sprite; its alpha is multiplied by _actorAlpha in UpdateColors, and
    /// BaseColor animates it.
    /// </summary>
    Color _spriteRGBBase;
    public Color OutlineRGBBase;
    /// <summary>
    /// Both alphas start at the float default of 0, so both sprites stay transparent until Fade
    /// raises _actorAlpha.
    /// </summary>
    float _outlineAlpha;
    float _actorAlpha;

    public Fungus.Character CharacterInfo;

    /// <summary>
    /// Each animation keeps a countdown that starts at the duration, the duration itself, and start
    /// and end values captured when the call is made.
    /// </summary>
    float _baseColorRemaining;
    float _baseColorDuration;
    Color _colorStart;
    Color _colorEnd;
    public bool ColorActive;

    float _scaleRemaining;
    float _scaleDuration;
    float _scaleStart;
    float _scaleEnd;
    public bool ScaleActive;

    float _fadeRemaining;
    float _fadeDuration;
    float _fadeStartAlpha;
    float _fadeEndAlpha;
    public bool FadeActive;

    float _fadeOutlineRemaining;
    float _fadeOutlineDuration;
    float _fadeOutlineStartAlpha;
    float _fadeOutlineEndAlpha;
    public bool FadeOutlineActive;

    float _moveRemaining;
    float _moveDuration;
    Vector3 _moveStart;
    Vector3 _moveEnd;
    int _moveEndSortingOrder;
    public bool MoveActive;

    public bool CancelExit;

    /// <summary>
    /// Multiplies the outline alpha in UpdateColors; Update resets it to 1 every frame.
    /// </summary>
    float _pulseOutline = 0.0f;
    float _pulseTOffset = 0.0f;

    /// <summary>
    /// Must run before any method that touches the renderers; sorting, sprite, flip and colour
    /// calls all dereference both.
    /// </summary>
    public void SetRenderers(SpriteRenderer sr, SpriteRenderer outline_sr)
    {
        _spriteRenderer = sr;
        _outlineSpriteRenderer = outline_sr;
    }

    /// <summary>
    /// Eases _actorAlpha, which scales both sprites' alpha, from its current value to alphaTarget.
    /// </summary>
    public void Fade(float alphaTarget, float duration)
    {
        _fadeRemaining = duration;
        _fadeDuration = _fadeRemaining;
        _fadeStartAlpha = _actorAlpha;
        _fadeEndAlpha = alphaTarget;

        // An instant fade clears FadeActive, so a DoFade still running leaves through its yield
        // break at the next check without overwriting this value.
        if (duration < float.Epsilon)
        {
            _actorAlpha = _fadeEndAlpha;
            UpdateColors();
            FadeActive = false;
        }
        else
        {
            // If a fade is already running, the fields above are simply replaced and the running
            // coroutine picks them up next frame, restarting the ease from the current alpha; no
            // second coroutine is started.
            if (FadeActive == false)
            {
                FadeActive = true;
                StartCoroutine(DoFade());
            }
        }
    }

    private IEnumerator DoFade()
    {
        while (_fadeRemaining >= 0 && FadeActive == true)
        {
            // Progress runs from 0 up to 1; for example a duration of 2 with 1.5 remaining gives
            // 0.25, which SmoothStep turns into 0.15625.
            float tScaled = 1f - (_fadeRemaining / _fadeDuration);
            _actorAlpha = Mathf.Lerp(_fadeStartAlpha, _fadeEndAlpha, Mathf.SmoothStep(0f, 1f, tScaled));
            UpdateColors();

            _fadeRemaining -= Time.deltaTime;
            yield return null;
        }

        // The flag was cleared by an instant call, whose value must stand, so no final snap is
        // made.
        if (FadeActive == false)
        {
            yield break;
        }

        // The last loop frame stops short of 1 once the countdown dips below zero, so the exact
        // target is set here.
        _actorAlpha = _fadeEndAlpha;
        UpdateColors();
        FadeActive = false;
    }

    /// <summary>
    /// Same pattern as Fade, for the outline-only multiplier; the outline alpha is also scaled by
    /// _actorAlpha, so a fully faded actor hides its outline too.
    /// </summary>
    public void FadeOutline(float alphaTarget, float duration)
    {
        _fadeOutlineRemaining = duration;
        _fadeOutlineDuration = _fadeOutlineRemaining;
        _fadeOutlineStartAlpha = _outlineAlpha;
        _fadeOutlineEndAlpha = alphaTarget;

        if (duration < float.Epsilon)
        {
            _outlineAlpha = _fadeOutlineEndAlpha;
            UpdateColors();
            FadeOutlineActive = false;
        }
        else
        {
            if (FadeOutlineActive == false)
            {
                FadeOutlineActive = true;
                StartCoroutine(DoFadeOutline());
            }
        }
    }

    private IEnumerator DoFadeOutline()
    {
        while (_fadeOutlineRemaining >= 0 && FadeOutlineActive == true)
        {
            float tScaled = 1f - (_fadeOutlineRemaining / _fadeOutlineDuration);
            _outlineAlpha = Mathf.Lerp(_fadeOutlineStartAlpha, _fadeOutlineEndAlpha, Mathf.SmoothStep(0f, 1f, tScaled));
            UpdateColors();

            _fadeOutlineRemaining -= Time.deltaTime;
            yield return null;
        }

        if (FadeOutlineActive == false)
        {
            yield break;
        }

        _outlineAlpha = _fadeOutlineEndAlpha;
        UpdateColors();
        FadeOutlineActive = false;
    }

    public void SetSortingOrder(int order)
    {
        _spriteRenderer.sortingOrder = order;
        // One below the sprite, so the outline draws behind it; an order of 10 puts the outline at
        // 9.
        _outlineSpriteRenderer.sortingOrder = order - 1;
    }

    public int GetSortingOrder()
    {
        return _spriteRenderer.sortingOrder;
    }

    public void SetSprite(Sprite s)
    {
        _spriteRenderer.sprite = s;
    }

    public void SetOutlineSprite(Sprite s)
    {
        _outlineSpriteRenderer.sprite = s;
    }

    /// <summary>
    /// Outline alpha is the product of four factors: base alpha 1, actor 0.5, outline 0.8 and pulse
    /// 1 give 0.4.
    /// </summary>
    public void UpdateColors()
    {
        _spriteRenderer.color = new Color(_spriteRGBBase.r, _spriteRGBBase.g, _spriteRGBBase.b, _spriteRGBBase.a * _actorAlpha);
        _outlineSpriteRenderer.color = new Color(OutlineRGBBase.r, OutlineRGBBase.g, OutlineRGBBase.b, OutlineRGBBase.a * _actorAlpha * _outlineAlpha * _pulseOutline);
    }

    /// <summary>
    /// Eases localPosition from where the actor stands now; the new sorting order is applied only
    /// when the move ends, not during it.
    /// </summary>
    public void Move(Vector3 target, int endSortingOrder, float duration)
    {
        _moveRemaining = duration;
        _moveDuration = _moveRemaining;
        _moveStart = transform.localPosition;
        _moveEnd = target;
        _moveEndSortingOrder = endSortingOrder;

        if (duration < float.Epsilon)
        {
            transform.localPosition = _moveEnd;
            SetSortingOrder(_moveEndSortingOrder);
            MoveActive = false;

            // The dialogue is told about the new position even for an instant move.
            GAPDialogue.Instance.ActorWantsDialogToCheckLabelPosition(CharacterInfo);
        }
        else
        {
            if (MoveActive == false)
            {
                MoveActive = true;
                StartCoroutine(DoMove());
            }
        }
    }

    private IEnumerator DoMove()
    {
        while (_moveRemaining >= 0 && MoveActive == true)
        {
            float tScaled = 1f - (_moveRemaining / _moveDuration);
            transform.localPosition = Vector3.Lerp(_moveStart, _moveEnd, Mathf.SmoothStep(0f, 1f, tScaled));

            _moveRemaining -= Time.deltaTime;

            // Called every frame so the name label follows the actor during the move.
            GAPDialogue.Instance.ActorWantsDialogToCheckLabelPosition(CharacterInfo);

            yield return null;
        }

        if (MoveActive == false)
        {
            yield break;
        }

        transform.localPosition = _moveEnd;
        SetSortingOrder(_moveEndSortingOrder);
        MoveActive = false;

        GAPDialogue.Instance.ActorWantsDialogToCheckLabelPosition(CharacterInfo);
    }

    /// <summary>
    /// The start value is taken from the x scale alone; x and y are always written together with z
    /// kept at 1.
    /// </summary>
    public void Scale(float target, float duration)
    {
        _scaleRemaining = duration;
        _scaleDuration = duration;
        _scaleStart = transform.localScale.x;
        _scaleEnd = target;

        if (duration < float.Epsilon)
        {
            transform.localScale = new Vector3(_scaleEnd, _scaleEnd, 1f);
            ScaleActive = false;
        }
        else
        {
            if (ScaleActive == false)
            {
                ScaleActive = true;
                StartCoroutine(DoScale());
            }
        }
    }

    private IEnumerator DoScale()
    {
        while (_scaleRemaining >= 0 && ScaleActive == true)
        {
            float tScaled = 1f - (_scaleRemaining / _scaleDuration);
            // SmoothStep here interpolates between the two scales directly, giving the same
            // ease-in and ease-out as the other animations.
            float s = Mathf.SmoothStep(_scaleStart, _scaleEnd, tScaled);
            transform.localScale = new Vector3(s, s, 1f);

            _scaleRemaining -= Time.deltaTime;
            yield return null;
        }

        if (ScaleActive == false)
        {
            yield break;
        }

        transform.localScale = new Vector3(_scaleEnd, _scaleEnd, 1f);
        ScaleActive = false;
    }

    /// <summary>
    /// With the default duration of 0 the colour is applied at once.
    /// </summary>
    public void BaseColor(Color target, float duration = 0)
    {
        _baseColorRemaining = duration;
        _baseColorDuration = duration;
        _colorStart = _spriteRGBBase;
        _colorEnd = target;

        if (duration < float.Epsilon)
        {
            _spriteRGBBase = _colorEnd;
            UpdateColors();
            ColorActive = false;
        }
        else
        {
            if (ColorActive == false)
            {
                ColorActive = true;
                StartCoroutine(DoBaseColor());
            }
        }
    }

    private IEnumerator DoBaseColor()
    {
        while (_baseColorRemaining >= 0 && ColorActive == true)
        {
            float tScaled = 1f - (_baseColorRemaining / _baseColorDuration);
            // Linear interpolation, unlike the eased fades, moves and scales.
            Color c = Color.Lerp(_colorStart, _colorEnd, tScaled);
            _spriteRGBBase = c;
            UpdateColors();

            _baseColorRemaining -= Time.deltaTime;
            yield return null;
        }

        if (ColorActive == false)
        {
            yield break;
        }

        _spriteRGBBase = _colorEnd;
        UpdateColors();
        ColorActive = false;
    }

    public void Flip(bool active)
    {
        _spriteRenderer.flipX = active;
        _outlineSpriteRenderer.flipX = active;
    }

    private void Start()
    {
        _pulseTOffset = UnityEngine.Random.Range(0f, 1f);
    }

    /// <summary>
    /// Colours are reapplied every frame, so any renderer colour set elsewhere is overwritten by
    /// the values held here.
    /// </summary>
    private void Update()
    {
        _pulseOutline = 1f;
        UpdateColors();
    }
}
