/*
 * ScrollRect that adds zoom by mouse wheel and two-finger pinch. Update detects a pinch starting,
 * computes a target _zoom from the pinch or the wheel, and eases the content's scale toward it.
 * Each zoom start moves the content pivot to the point under the cursor or pinch centre, pulled
 * toward the view centre near minimum zoom. The SetContentAnchoredPosition override blocks normal
 * panning during a pinch and until every finger is lifted.
 */
using UnityEngine;
using UnityEngine.UI;

public class GAPZoomScrollRect : ScrollRect
{
    private const float _zoomOutLimit = 1;
    private const float _zoomInLimit = 3;

    private bool _pinching;
    /// <summary>
    /// Stays true after a pinch until no touches remain, so the finger left behind does not start a
    /// pan.
    /// </summary>
    private bool _stopPan;
    private float _startDist;
    private float _startPinchZoom;
    private float _zoom = 1f;

    private RectTransform _rect;
    private Vector3[] _corners = new Vector3[4];

    protected override void Awake()
    {
        if(content == null)
        {
            Debug.LogError("Content is null. Please set it up correctly.");
        }

        _rect = GetComponent<RectTransform>();
    }

    /// <summary>
    /// Only the target changes; the scale eases back to 1 over later frames and the pivot is left
    /// where it was.
    /// </summary>
    public void ResetValues()
    {
        _zoom = 1f;
        _pinching = false;
        _stopPan = false;
    }

    private float ClampZoom(float zoom)
    {
        return Mathf.Clamp(zoom, _zoomOutLimit, _zoomInLimit);
    }

    private Vector2 ScreenToRect(Vector2 screen)
    {
        RectTransformUtility.ScreenPointToLocalPointInRectangle(content, screen, null, out Vector2 localScreen);
        return localScreen;
    }

    /// <summary>
    /// The content-local point is measured from the pivot, so dividing by size moves the pivot onto
    /// it; shifting localPosition by the same offset times the scale keeps the content from
    /// jumping. For size 1000x500, pivot (0.5,0.5) and point (100,-50), the pivot becomes
    /// (0.6,0.4), and at scale 2 the position moves by (200,-100).
    /// </summary>
    private void SetNewPivotFromScreenPoint(Vector2 screenPoint)
    {
        var localSP = ScreenToRect(screenPoint);
        var size = content.rect.size;
        var newPivot = new Vector2(Mathf.Clamp01(content.pivot.x + (localSP.x / size.x)), 
                                   Mathf.Clamp01(content.pivot.y + (localSP.y / size.y)));
        content.pivot = newPivot;
        content.localPosition += new Vector3(localSP.x, localSP.y, 0) * content.localScale.x;
    }

    private Vector2 TweakScreenPoint(Vector2 screenPoint)
    {
        Vector3 rectCenter = Vector3.zero;
        _rect.GetWorldCorners(_corners);
        for(int i = 0; i < 4; i++)
        {
            rectCenter += _corners[i];
        }

        rectCenter /= 4.0f;
        Vector2 centerInScreen = RectTransformUtility.WorldToScreenPoint(null, rectCenter);
        
        // Maps zoom 1 to 1 and zoom 3 to 0; the next step leaves a non-zero weight only below zoom
        // 1.4. At zoom 1.2: 0.9, then 0.5, then 0.25 after squaring, so the point moves a quarter
        // of the way to the centre.
        float dist = (_zoom - _zoomInLimit) / -(_zoomInLimit - _zoomOutLimit);
        dist = Mathf.Clamp01((dist - 0.8f) * 5f);
        dist *= dist;
        screenPoint.x = Mathf.Lerp(screenPoint.x, centerInScreen.x, dist);
        screenPoint.y = Mathf.Lerp(screenPoint.y, centerInScreen.y, dist);
        return screenPoint;
    }

    private void DoMouse()
    {
        
        var scrollVal = Input.GetAxis("Mouse ScrollWheel");

        if(Mathf.Abs(scrollVal) > float.Epsilon)
        {
            // Multiplicative step, e.g. a wheel value of 0.1 at 0.016 s per frame scales zoom by
            // 1.016.
            _zoom *= 1 + scrollVal * Time.deltaTime * 10;
            _zoom = ClampZoom(_zoom);

            var screenPoint = TweakScreenPoint(Input.mousePosition);
            SetNewPivotFromScreenPoint(screenPoint);
        }
    }

    private void Update()
    {
        if(Input.touchCount == 2)
        {
            if(!_pinching)
            {
                _pinching = true;
                _stopPan = true;
                OnPinchStart();
            }
            OnPinch();
        }
        else
        {
            _pinching = false;
        }

        if(Input.touchCount == 0)
        {
            _stopPan = false;
        }

        // With empty content, zoom and easing are skipped, though pinch detection above has
        // already run.
        if(content.transform.childCount == 0)
            return;

        DoMouse();

        // Each frame covers 10 times deltaTime of the remaining gap, and the 0.001 threshold stops
        // the easing once it is close.
        if(Mathf.Abs(content.transform.localScale.x - _zoom) > 0.001f)
        {
            content.transform.localScale = Vector3.Lerp(content.transform.localScale, new Vector3(_zoom, _zoom, 1), 10 * Time.deltaTime);
        }
    }

    protected override void SetContentAnchoredPosition(Vector2 position)
    {
        if(_pinching)
        {
            return;
        }

        if(_stopPan)
        {
            return;
        }

        base.SetContentAnchoredPosition(position);
    }

    private void OnPinchStart()
    {
        var p1Screen = Input.touches[0].position;
        var p2Screen = Input.touches[1].position;

        var p1 = ScreenToRect(p1Screen);
        var p2 = ScreenToRect(p2Screen);

        // Points are converted into content space, which divides by the scale, and multiplying by
        // the scale undoes it so distances compare across frames.
        _startDist = Vector2.Distance(p1, p2) * content.transform.localScale.x;

        _startPinchZoom = _zoom;
        var screenPoint = (p1Screen + p2Screen) / 2;

        screenPoint = TweakScreenPoint(screenPoint);
        SetNewPivotFromScreenPoint(screenPoint);
    }

    private void OnPinch()
    {
        var p1 = Input.touches[0].position;
        var p2 = Input.touches[1].position;

        p1 = ScreenToRect(p1);
        p2 = ScreenToRect(p2);

        float dist = Vector2.Distance(p1, p2) * content.transform.localScale.x;

        // The ratio to the starting spread scales the starting zoom; 40 units grown to 80 at a
        // start of 1.5 gives 3, then clamped to the 1–3 range.
        _zoom = dist / _startDist * _startPinchZoom;
        _zoom = ClampZoom(_zoom);
    }
}
