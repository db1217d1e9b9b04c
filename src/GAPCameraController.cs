/*
 * Controls the orthographic camera through a static Instance. SetupCamera records a level's pose,
 * and DoResetCamera later eases back to it. DoPanCamera eases size, position and rotation while
 * refreshing the dialogue name label. Between StartSwipePan and StopSwipePan, Update reads touch
 * or mouse drags in explore mode and runs fixed 0.01 second steps that move only the camera's x.
 * Those steps add an elastic pull back past the limits and a decaying glide after release. When a
 * glide ends, the pan position is logged for the current level.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(Camera))]
public class GAPCameraController : MonoBehaviour
{
    /// <summary>
    /// Pose written only by SetupCamera and read by DoResetCamera.
    /// </summary>
    private Vector3 _levelCamPosition;
    private Quaternion _levelRotation;
    private float _levelCamSize;

    private Camera _gameCamera;

    /// <summary>
    /// _startPos and _curPos are world points of the drag; _camPos is the working x and y, resynced
    /// from the transform each frame.
    /// </summary>
    private Vector2 _curPos;
    private Vector2 _camPos;
    private Vector2 _camVel;
    private Vector2 _startPos;

    private float _swipeRightLimit;
    private float _swipeLeftLimit;
    private bool _swipePanActive;

    /// <summary>
    /// _tRemain holds leftover frame time not yet spent on fixed steps; _tVelRemain counts down the
    /// glide after release.
    /// </summary>
    private float _tRemain;
    private bool _touching;
    private float _tVelRemain;
    /// <summary>
    /// Off becomes Dragging on a press, Dragging becomes Gliding on release, and Gliding returns to
    /// Off when the glide time runs out or panning stops.
    /// </summary>
    private enum DragState
    {
        Off,
        Dragging,
        Gliding
    };
    private DragState _dragState;

    public float BoundarySize = 500f;//fudgeable value to determine how many pixels after the limit the edge sticks out. A little trick to make the boundaries feel a little springiers
    /// <summary>
    /// Fraction applied per step both to following the drag and to pulling back from a limit.
    /// </summary>
    public float StepToRatio = 0.2f;
    public float VelGlideTime = 1.5f;
    public float DefaultCameraSize = 16.875f;
    public float DefaultCameraZOffset = -20f;

    public Camera GameCamera
    {
        get
        {
            return _gameCamera;
        }
    }

    public static GAPCameraController Instance;

    private void Awake()
    {
        Instance = this;
        _gameCamera = GetComponent<Camera>();
    }

    private void OnDestroy()
    {
        Instance = null;
    }

    /// <summary>
    /// A second call while panning is ignored and the old limits stay in force, so StopSwipePan
    /// must come first.
    /// </summary>
    public virtual void StartSwipePan(float leftLimit, float rightLimit)
    {
        if (_swipePanActive == true)
        {
            return;
        }

        _swipePanActive = true;
        _swipeLeftLimit = leftLimit;
        _swipeRightLimit = rightLimit;

        _camPos = new Vector2(_gameCamera.transform.position.x, _gameCamera.transform.position.y);
    }

    /// <summary>
    /// Clearing the velocity and glide time stops any drift; Update then sets the drag state to
    /// Off.
    /// </summary>
    public virtual void StopSwipePan()
    {
        _swipePanActive = false;
        _tVelRemain = 0f;
        _camVel = Vector2.zero;
    }

    /// <summary>
    /// Does not touch the recorded level pose, so DoResetCamera still returns to the last
    /// SetupCamera values.
    /// </summary>
    public void SetToDefaults()
    {
        _gameCamera.orthographicSize = DefaultCameraSize;
        _gameCamera.transform.position = new Vector3(0f, 0f, DefaultCameraZOffset);
        _gameCamera.transform.rotation = Quaternion.identity;
    }

    public void SetupCamera(Vector3 pos, Quaternion rot, float size)
    {
        if (_gameCamera == null)
        {
            Debug.LogWarning("Camera is null");
            return;
        }

        _gameCamera.orthographicSize = size;
        _gameCamera.transform.position = pos;
        _gameCamera.transform.rotation = rot;

        _levelCamPosition = pos;
        _levelRotation = rot;
        _levelCamSize = size;
    }

    public IEnumerator DoResetCamera(float duration, bool dontModifyX)
    {
        //lerp back to where the camera was originally when the level was set up

        Vector3 targetPos = _levelCamPosition;
        if (dontModifyX)
        {
            // Keeps the current x, such as one reached by swiping, while restoring y, z, rotation
            // and size.
            targetPos = new Vector3(_gameCamera.transform.position.x, targetPos.y, targetPos.z);
        }
        yield return DoPanCamera(targetPos, _levelRotation, _levelCamSize, duration);
    }

    public IEnumerator DoPanCamera(Vector3 targetPos, Quaternion targetRot, float targetSize, float duration)
    {
        float startSize = _gameCamera.orthographicSize;
        Vector3 startPos = _gameCamera.transform.position;
        Quaternion startRot = _gameCamera.transform.rotation;

        // With a duration of 0 the loop never runs and the camera snaps straight to the target.
        for (float timer = 0f; timer < duration - float.Epsilon; timer += Time.deltaTime)
        {
            float tScaled = (timer / duration);

            _gameCamera.orthographicSize = Mathf.Lerp(startSize, targetSize, Mathf.SmoothStep(0f, 1f, tScaled));
            _gameCamera.transform.position = Vector3.Lerp(startPos, targetPos, Mathf.SmoothStep(0f, 1f, tScaled));
            _gameCamera.transform.rotation = Quaternion.Lerp(startRot, targetRot, Mathf.SmoothStep(0f, 1f, tScaled));

            // The label is refreshed every frame because its screen position depends on the
            // camera.
            GAPDialogue.Instance.RefreshNameLabel();
            yield return null;
        }

        GAPDialogue.Instance.RefreshNameLabel();
        _gameCamera.orthographicSize = targetSize;
        _gameCamera.transform.position = targetPos;
        _gameCamera.transform.rotation = targetRot;
    }

    private bool IgnoreInputMovement()
    {
        // With no game instance, drag input is treated as ignored.
        if (GAPGame.Instance == null)
        {
            return true;
        }

        return (GAPGame.Instance.CurrentGameMode == GAPGame.GameMode.explore) ? false : true;
    }

    /// <summary>
    /// Intended for if mouse or touch is no longer being interacted with, but if they drag was in progress
    /// </summary>
    void OnNoDrag()
    {
        if (_dragState == DragState.Off)
        {
            return;
        }

        if (_dragState == DragState.Dragging)
        {
            _dragState = DragState.Gliding;
        }
    }

    void Update()
    {
        if (_swipePanActive == false)
        {
            _dragState = DragState.Off;
            return;
        }

        // Reset every frame; only a press or a held drag below sets them again.
        _touching = false;
        _curPos = Vector2.zero;

        // Outside explore mode a drag in progress is released into a glide rather than stopped.
        if (IgnoreInputMovement() == true)
        {
            OnNoDrag();
        }
        else
        {
            if (Input.touchCount > 0)
            {
                if (Input.GetTouch(0).phase == TouchPhase.Began)
                {
                    _dragState = DragState.Dragging;
                    _touching = true;
                    _startPos = _gameCamera.ScreenToWorldPoint(Input.GetTouch(0).position);
                    _curPos = _startPos;
                }
                else if (Input.GetTouch(0).phase == TouchPhase.Moved)
                {
                    if (_dragState == DragState.Dragging)
                    {
                        _touching = true;
                        _curPos = _gameCamera.ScreenToWorldPoint(Input.GetTouch(0).position);
                    }
                }
                else if (Input.GetTouch(0).phase == TouchPhase.Stationary)
                {
                    if (_dragState == DragState.Dragging)
                    {
                        _touching = true;
                        _curPos = _gameCamera.ScreenToWorldPoint(Input.GetTouch(0).position);
                    }
                }
                else if (Input.GetTouch(0).phase == TouchPhase.Ended)
                {
                    OnNoDrag();
                }
                else
                {
                    OnNoDrag();
                }
            }

            // Mouse input is read after touch, so its branches can override what touch set this
            // frame, and with no button held the else branch calls OnNoDrag.
            if (Input.GetMouseButtonDown(0))
            {
                _dragState = DragState.Dragging;
                _touching = true;
                _startPos = _gameCamera.ScreenToWorldPoint(Input.mousePosition);
                _curPos = _startPos;
            }
            else if (Input.GetMouseButton(0))
            {
                if (_dragState == DragState.Dragging)
                {
                    _touching = true;
                    _curPos = _gameCamera.ScreenToWorldPoint(Input.mousePosition);
                }
            }
            else
            {
                OnNoDrag();
            }
        }

        // Frame time is spent in 0.01 second steps; a 0.016 second frame runs one step and carries
        // 0.006 forward.
        _tRemain += Time.deltaTime;
        // Resynced from the transform so moves made elsewhere, such as by DoPanCamera, are
        // respected.
        _camPos = new Vector2(_gameCamera.transform.position.x, _gameCamera.transform.position.y);

        //steps are set at 0.01s (strictlynot frames!), so the steps are framerate-independant
        const float tStep = 0.01f;
        while (_tRemain >= tStep)
        {
            _tRemain -= tStep;
            Step(tStep);
        }

        // The glide has effectively ended, so the state returns to Off and the resting position is
        // logged once.
        if (_dragState == DragState.Gliding && _tVelRemain <= tStep)
        {
            _dragState = DragState.Off;

            GAPLevel level = FindObjectOfType<GAPLevel>();
            var levelName = level.LevelName;

            if (levelName != null)
            {
                // The x position is truncated to an int, so 12.7 is logged as 12.
                GAPEventLogger.Instance.ExploreModePanTo(levelName, (int)_camPos.x);
            }
        }
    }

    /// <summary>
    /// Advances the camera by one fixed step: pull back past a limit, then follow the drag or
    /// continue the glide.
    /// </summary>
    private void Step(float tDelta)
    {
        //test if the camera has gone beyond the allowed bounds
        float overshootPixels = 0f;

        // Moves back by StepToRatio of the overshoot: with a left limit of 0 and x at -10, x
        // becomes -8.
        if (_camPos.x < _swipeLeftLimit)
        {
            overshootPixels = _swipeLeftLimit - _camPos.x;
            float bump = -overshootPixels * StepToRatio;
            _camPos.x -= bump;
        }

        if (_camPos.x > _swipeRightLimit)
        {
            overshootPixels = _camPos.x - _swipeRightLimit;
            float bump = overshootPixels * StepToRatio;
            _camPos.x -= bump;
        }

        if (_touching == true)
        {
            // Drag response shrinks with overshoot: with BoundarySize 500, an overshoot of 100
            // gives 0.8, and 500 or more gives 0; with BoundarySize near zero, any overshoot gives
            // 0.
            float edgeRatio = overshootPixels > 0f ? 0f : 1f;
            if (BoundarySize > 0.001)
            {
                edgeRatio = 1f - (overshootPixels / BoundarySize);
            }

            edgeRatio = Mathf.Max(0f, edgeRatio);

            // _curPos is reprojected from the screen point after the camera has moved, so this gap
            // closes as the camera catches up and the start point settles under the pointer.
            Vector2 delta = (_curPos - _startPos) * StepToRatio * edgeRatio;
            _camPos -= delta;
            // The velocity kept for the glide is the last step's movement per second, and the
            // glide timer is refilled while touching.
            _camVel = -delta / tDelta;
            _tVelRemain = VelGlideTime;
        }
        else
        {
            if (_tVelRemain >= 0f)
            {
                // Glide speed falls with the square of the remaining fraction: with VelGlideTime
                // 1.5 and 0.75 left, the velocity is scaled by 0.25.
                float t = _tVelRemain / VelGlideTime;
                t *= t;
                t = System.Math.Max(0f, t);

                _camPos += _camVel * t * tDelta;
                _tVelRemain -= tDelta;
            }
        }

        Vector3 pos = _gameCamera.transform.position;
        // Only x is written back, so swipe panning never changes the camera's y or z.
        _gameCamera.transform.position = new Vector3(_camPos.x, pos.y, pos.z);
    }

}
