/*
 * Drives an orthographic camera by input. One-finger drags pan a pivot transform, while two-finger
 * pinches, or the scroll wheel in the editor, change the target size LerpOrthoSize. OnGUI eases
 * the real orthographic size toward that target each repaint and feeds the normalized size to the
 * shared VoxelColorController material as _Distance. Coroutines zoom in on a point or the center,
 * zoom in from the maximum, or animate back to the pose captured in Start. DisableCameraMovement
 * stops input and makes running zoom coroutines exit, and SaveCameraState and LoadCameraState keep
 * one pose.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ManualOrthoCameraController : MonoBehaviour
{
    [SerializeField] private Camera _Camera;
    [SerializeField] private Transform _CameraPivot;
    [SerializeField] private bool _InvertMovement;
    [SerializeField] private float _ZoomSpeed;
    [SerializeField] private float _MaxDistance;
    [SerializeField] private float _MinOrthoSize;
    [SerializeField] private float _LerpSpeed;
    /// <summary>
    /// Margin trimmed from both ends of the size range before mapping to _Distance;
    /// ResetPosition(false) recomputes it as a third of the range.
    /// </summary>
    private float minMaxOffset = 5;
    private Vector3 lastTouchPosition;
    /// <summary>
    /// Width of the trimmed size range used to normalize _Distance, set by ResetPosition(false).
    /// </summary>
    private float _MaxMinSizeDiff;
    /// <summary>
    /// Time a single touch must last before its position becomes the drag anchor; restored to
    /// COOLDOWN when all fingers lift.
    /// </summary>
    private float CurrentCooldown = COOLDOWN;
    private const float COOLDOWN = 0.05f;
    private Vector3 lastCameraVelocity;
    private bool _isTouching;
    /// <summary>
    /// Target orthographic size; OnGUI eases the camera toward it, so writes here take effect
    /// gradually.
    /// </summary>
    private float lerpOrthoSize = 0.1f;
    private Vector3 _lastCameraPivotBeforeZooming = Vector3.zero;
    private float _zoomLockPosTreshold = ZOOM_LOCK_POS_THRESHOLD;
    private const float ZOOM_LOCK_POS_THRESHOLD = 50;
    private const float MAX_ORTHO_SIZE_BOUNDARY = 18;
    private const string DISTANCE_PARAM = "_Distance";
    private float _lastOrtoSizeBeforeZooming;
    private Rect _bounds;
    private bool _isLocked;
    private bool _isZooming;
    private bool _animatedZoomOut;
    public Vector3 StartPivotPosition;
    public Vector3 StartingPosition;
    public float StartingSize;
    public float MaxOrthoSize;
    private CameraParameters _cameraParams;

    struct CameraParameters
    {
        public Vector3 position;
        public Vector3 pivotPosition;
        public float zoom;

        public CameraParameters(Vector3 position, Vector3 pivotPosition, float zoom)
        {
            this.position = position;
            this.pivotPosition = pivotPosition;
            this.zoom = zoom;
        }
    }

    public float ZoomSpeed
    {
        get { return _ZoomSpeed * ZoomSpeedModifier; }
        set
        {
            _ZoomSpeed = value;
        }
    }

    /// <summary>
    /// Speed grows with the target size, e.g. size 10 with _MaxDistance 20 gives 1.5 times
    /// _ZoomSpeed, so pinches move faster when zoomed out.
    /// </summary>
    private float ZoomSpeedModifier
    {
        get { return 1 + LerpOrthoSize / _MaxDistance; }
    }

    public float LerpSpeed
    {
        get => _LerpSpeed;
        set => _LerpSpeed = value;
    }

    public float LerpOrthoSize
    {
        get => lerpOrthoSize;
        set => lerpOrthoSize = value;
    }

    /// <summary>
    /// Zooming in is allowed only above the midpoint of the size range, e.g. a range of 2 to 18
    /// requires a size over 10.
    /// </summary>
    public bool CanZoom => LerpOrthoSize > (_MinOrthoSize + MaxOrthoSize) / 2;
    public bool PlayerSeeNumbers => LerpOrthoSize < _zoomLockPosTreshold;
    /// <summary>
    /// True above 90% of MaxOrthoSize, e.g. over 16.2 for 18.
    /// </summary>
    public bool IsMaxedOut => LerpOrthoSize > MaxOrthoSize * 0.9f;

    public bool IsTouching
    {
        get => _isTouching;
        set => _isTouching = value;
    }

    public bool IsLocked
    {
        get => _isLocked;
    }

    public bool IsZooming
    {
        get => _isZooming;
    }

    public bool ActiveAnimatedZoomOut
    {
        get { return _animatedZoomOut; }
        set => _animatedZoomOut = value;
    }

    void Start()
    {
        // Captures the initial pose as the reset target and as the first saved state for
        // LoadCameraState.
        StartingSize = _Camera.orthographicSize;
        StartingPosition = _Camera.transform.position;
        StartPivotPosition = _CameraPivot.transform.position;
        _cameraParams = new CameraParameters(StartingPosition, StartPivotPosition, StartingSize);
    }

    /// <summary>
    /// Each step covers the fraction Time.smoothDeltaTime of the remaining gap, at about 45 steps a
    /// second; the visible size follows only through OnGUI's easing, and the pivot is not moved.
    /// </summary>
    private IEnumerator AnimatedZoomOut()
    {
        // The loop runs until both the size and the position reach their targets.
        while (Mathf.Abs(_Camera.orthographicSize - StartingSize) > 0.1f ||
               Vector3.Distance(_Camera.transform.position, StartingPosition) > 0.01f)
        {
            _Camera.transform.position =
                Vector3.Lerp(_Camera.transform.position, StartingPosition, Time.smoothDeltaTime);
            // The new target is a step from the current camera size, not from the previous target.
            LerpOrthoSize = Mathf.Lerp(_Camera.orthographicSize, StartingSize, Time.smoothDeltaTime);
            yield return new WaitForSeconds(0.022222223f);
        }
    }


    public void ResetPosition(bool animated = false)
    {
        if (animated)
        {
            StartCoroutine(AnimatedZoomOut());
        }
        else
        {
            _CameraPivot.transform.position = StartPivotPosition;
            _Camera.transform.position = StartingPosition;
            _Camera.orthographicSize = StartingSize;
            LerpOrthoSize = _Camera.orthographicSize;
            // Only the instant branch recomputes the _Distance mapping: sizes 2 to 18 give an
            // offset of about 5.33 and a width of about 5.33, so _Distance runs from 0 at about
            // 7.33 to 1 at about 12.67.
            minMaxOffset = (MaxOrthoSize - _MinOrthoSize) / 3;
            _MaxMinSizeDiff = MaxOrthoSize - minMaxOffset - (_MinOrthoSize + minMaxOffset);
        }
    }

    void OnGUI()
    {
        // OnGUI runs for several events a frame; zoom and easing are applied once, on the repaint.
        if (Event.current.type != EventType.Repaint) return;
        // Nothing runs until the shared material exists; while painting, the drag anchor is
        // cleared so the next pan starts fresh.
        if (VoxelColorController.ObjectMaterial == null) return;
        if (VoxelColorController.IsPainting)
        {
            lastTouchPosition = Vector3.zero;
            return;
        }
        if (!_isLocked)
        {
            if (Application.isEditor) UpdateZoomEditor();
            UpdateCameraPosition();
            UpdateZoom();
        }

        // _Distance maps the actual, not the target, size across the trimmed range and is clamped
        // to 0 to 1.
        VoxelColorController.ObjectMaterial.SetFloat(DISTANCE_PARAM,
            Mathf.Clamp01((_Camera.orthographicSize - (_MinOrthoSize + minMaxOffset)) / _MaxMinSizeDiff));
        // The actual camera size eases toward the target every frame, including while the
        // camera is locked.
        _Camera.orthographicSize = Mathf.Lerp(_Camera.orthographicSize, LerpOrthoSize,
            Time.smoothDeltaTime * LerpSpeed);
    }

    public void Zoom(Vector3 touchPositionInSS)
    {
        if (!_isLocked && CanZoom && !IsZooming)
        {
            // Converts the touch from screen to world space and zooms the pivot toward that point.
            StartCoroutine(ModelZoom2D(_Camera.ScreenToWorldPoint(touchPositionInSS)));
        }
    }

    public void ZoomToCenter()
    {
        if (!IsLocked && CanZoom && !IsZooming)
        {
            // Zooms toward the world origin.
            StartCoroutine(ModelZoom2D(Vector3.zero));
        }
    }

    /// <summary>
    /// While no finger is down, drifts the pivot by the last recorded camera velocity scaled by
    /// 0.0055 and slowly decays that velocity; any nonzero camera velocity replaces the stored one.
    /// </summary>
    private void AddVelocity()
    {
        if (Input.touchCount == 0)
        {
            _CameraPivot.transform.Translate(lastCameraVelocity * 0.0055f);
            lastCameraVelocity = Vector3.Lerp(lastCameraVelocity, Vector3.zero, Time.smoothDeltaTime * 0.1f);
        }

        if (_Camera.velocity != Vector3.zero)
        {
            lastCameraVelocity = _Camera.velocity;
        }
    }

    public void IsMaxedZoomedOut()
    {
        // Needs exact equality, which the pinch and scroll clamps produce when they hit the upper
        // limit.
        if (LerpOrthoSize == MaxOrthoSize && !_isLocked)
        {
            StartCoroutine(ModelZoom());
        }
    }

    private IEnumerator ModelZoom()
    {
        // Moves the target from its start toward half of _MinOrthoSize and stops once it drops to
        // half of MaxOrthoSize or the camera locks; t grows by 0.08 plus the frame time, e.g.
        // about 11 frames to reach 1 at 0.016 s per frame.
        var startLerpSize = LerpOrthoSize;
        var t = 0f;
        while (LerpOrthoSize > MaxOrthoSize / 2)
        {
            if (_isLocked)
            {
                StopCoroutine("ModelZoom");
                break;
            }

            var size = Mathf.Lerp(startLerpSize, _MinOrthoSize / 2, t);
            lerpOrthoSize = size;
            yield return new WaitForEndOfFrame();

            t += 0.08f + Time.deltaTime;
        }
        yield return null;
    }

    //just move the pivot not the camera itself
    private IEnumerator ModelZoom2D(Vector3 zoomPosition)
    {
        // The flag makes Zoom and ZoomToCenter ignore new requests until this ends; it is cleared
        // on completion and when locking breaks the loop.
        _isZooming = true;
        var startLerpSize = LerpOrthoSize;
        float t = 0f;
        // Stops once the target reaches twice _MinOrthoSize, e.g. 4 for a minimum of 2.
        while (LerpOrthoSize > _MinOrthoSize * 2)
        {
            if (_isLocked)
            {
                StopCoroutine("ModelZoom2D");
                _isZooming = false;
                break;
            }

            var size = Mathf.Lerp(startLerpSize, _MinOrthoSize * 2, t);
            // The pivot lerps from its current position each step by the same growing t, so it
            // closes on the point faster than the size does.
            _CameraPivot.position = Vector2.Lerp(_CameraPivot.position, zoomPosition, t);
            lerpOrthoSize = size;
            yield return new WaitForEndOfFrame();

            t += 0.08f + Time.deltaTime;
        }

        _isZooming = false;
        yield return null;
    }

    private void UpdateZoom()
    {
        if (Input.touchCount == 2)
        {
            // Clearing the pan anchor prevents a jump when a pinch ends with one finger still
            // down.
            lastTouchPosition = Vector3.zero;
            Touch one = Input.GetTouch(0);
            Touch two = Input.GetTouch(1);

            Vector2 onePrevious = one.position - one.deltaPosition;
            Vector2 twoPrevious = two.position - two.deltaPosition;

            var prevTouchDelta = (onePrevious - twoPrevious).magnitude;
            var currentTouchDelta = (one.position - two.position).magnitude;
            // Positive when the fingers move closer, which raises the size; e.g. a spread falling
            // from 300 to 280 px at ZoomSpeed 0.01 adds 0.2 before the clamp.
            float zoomOut = prevTouchDelta - currentTouchDelta;

            LerpOrthoSize += zoomOut * ZoomSpeed;
            LerpOrthoSize = Mathf.Clamp(LerpOrthoSize, _MinOrthoSize, MaxOrthoSize);
        }
    }

    private void UpdateCameraPosition()
    {
        if (Input.touchCount == 1)
        {
            Touch touch = Input.GetTouch(0);

            // Touches in the bottom fifth of the screen do not pan.
            if (touch.position.y < Screen.height * 0.2)
            {
                return;
            }

            // A zero anchor means no earlier point, so the first frame of a drag only records one.
            if (lastTouchPosition != Vector3.zero)
            {
                Vector3 current = _Camera.ScreenToWorldPoint(touch.position);
                Vector3 last = _Camera.ScreenToWorldPoint(lastTouchPosition);

                Vector3 dif = current - last;
                // Before motion starts, world moves over 10 or under 0.3 units are dropped as
                // jumps or jitter; once moving, every delta pans.
                if (!VoxelColorController.CameraInMotion)
                {
                    if (Vector3.Distance(current, last) > 10) return;
                    if (Vector3.Distance(current, last) < 0.3f) return;
                }

                int invMov = _InvertMovement ? -1 : 1;
                Vector3 newCameraPos = _CameraPivot.transform.localPosition + invMov * dif;
                _CameraPivot.transform.localPosition = newCameraPos;
                VoxelColorController.CameraInMotion = true;
            }

            // The anchor is recorded only after the touch has lasted COOLDOWN, so the first 0.05 s
            // of a touch never pans.
            if (CurrentCooldown <= 0)
            {
                lastTouchPosition = touch.position;
            }
            else
            {
                CurrentCooldown -= Time.unscaledDeltaTime;
            }
        }
        else if (Input.touchCount == 0)
        {
            // Lifting every finger resets the drag, so the next touch starts with a fresh anchor
            // and cooldown.
            ResetLastTouchPosition();
            VoxelColorController.CameraInMotion = false;
            CurrentCooldown = COOLDOWN;
        }
    }

    public Vector3 GetPositionOnBounds()
    {
        // E.g. pivot (3, 1) with resolution 100 by 60: |x| is larger, so x = 50 and y = 0.316 × 60
        // ≈ 19.
        var normPos = _CameraPivot.localPosition;
        var res = ImageProcessor.Instance.Resolution;
        // Projects the pivot onto the image edge; the larger of |x| and |y| chooses the vertical or
        // horizontal side.
        if (Mathf.Abs(normPos.x) > Mathf.Abs(normPos.y)) return new Vector3(Mathf.Sign(normPos.x) * res.x / 2, normPos.normalized.y * res.y);
        return new Vector3(normPos.normalized.x * res.x, Mathf.Sign(normPos.y) * res.y / 2);
    }

    public void DisableCameraMovement()
    {
        // Stops pan and pinch input and makes running zoom coroutines exit, while OnGUI still
        // eases toward the current target.
        _isLocked = true;
    }

    public void ResetLastTouchPosition()
    {
        lastTouchPosition = Vector3.zero;
    }

    public void EnableCameraMovement()
    {
        _isLocked = false;
    }

    public void SaveCameraState()
    {
        // Only one state is kept; each save overwrites the previous one, first set to the Start
        // pose.
        _cameraParams = new CameraParameters(_Camera.transform.position, _CameraPivot.transform.position, LerpOrthoSize);
    }

    public void LoadCameraState()
    {
        _CameraPivot.transform.position = _cameraParams.pivotPosition;
        _Camera.transform.position = _cameraParams.position;
        // Sets only the target size; the visible size eases to it through OnGUI.
        LerpOrthoSize = _cameraParams.zoom;
    }

    private void UpdateZoomEditor()
    {
        float scroll = Input.GetAxis("Mouse ScrollWheel");
        var scrollZoomSpeed = 10f;

        // The wheel adds 10 units of size per axis unit, clamped to the size range, on top of any
        // touch input.
        LerpOrthoSize += scroll * scrollZoomSpeed;
        LerpOrthoSize = Mathf.Clamp(LerpOrthoSize, _MinOrthoSize, MaxOrthoSize);
    }
}
