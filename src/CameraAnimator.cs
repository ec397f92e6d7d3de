/*
 * Plays a four-second camera move driven by animation curves. The main camera's orthographic size
 * follows zoomCurve, the target object spins about its Y axis per angleInTime, and a replay camera
 * copies the main camera's pose each frame. SetTarget must come first to supply the object and the
 * replay camera's size offset. AnimateCamera then restarts the clock and runs the coroutine, with
 * Finished false until the time elapses. ResetRotation restores the rotation captured in
 * SetTarget.
 */
using System.Collections;
using UnityEngine;

public class CameraAnimator : MonoBehaviour
{
    private const float _TIME = 4f;
    [SerializeField] private AnimationCurve heightCurve;
    [SerializeField] private AnimationCurve zoomCurve;
    [SerializeField] private AnimationCurve speedMultiplier;
    [SerializeField] private AnimationCurve angleInTime;
    [SerializeField] private AnimationCurve trackingAngle;
    [SerializeField] private Camera camera;
    [SerializeField] private Camera cameraForReplay;
    private float currentTime = 0;
    private bool _finished = true;
    private float origOrthoSize;
    private Vector3 camInitPosition;
    private Quaternion camInitRotation;
    private float zoomChange;
    private GameObject objToRotate;

    public bool Finished
    {
        get => _finished;
    }

    public void SetTarget(GameObject objToRotate, float zoomChange)
    {
        this.objToRotate = objToRotate;
        this.zoomChange = zoomChange;
        this.origOrthoSize = camera.orthographicSize;
        camInitPosition = camera.transform.position;
        camInitRotation = camera.transform.rotation;
    }
    public void AnimateCamera()
    {
        _finished = false;
        currentTime = 0;
        // Re-captures the size so the curve applies relative to the size at the start of this run.
        this.origOrthoSize = camera.orthographicSize;
        camInitPosition = camera.transform.position;
        
        StartCoroutine(AdjustZoom());
    }

    private IEnumerator AdjustZoom()
    {
        yield return null;
        while (currentTime < _TIME)
        {
            currentTime += Time.deltaTime;
            // The curve scales 20% of the starting size, e.g. size 10 and a curve value of 0.5
            // give 10 + 0.5 × 2 = 11.
            camera.orthographicSize = origOrthoSize + zoomCurve.Evaluate(currentTime) * (origOrthoSize * 0.2f);
            cameraForReplay.transform.position = camera.transform.position;
            cameraForReplay.transform.rotation = camera.transform.rotation;
            // The replay camera keeps the main pose but is smaller by zoomChange, e.g. 11 with
            // zoomChange 3 gives 8.
            cameraForReplay.orthographicSize = camera.orthographicSize - zoomChange;
            objToRotate.transform.localRotation = Quaternion.Euler(0,angleInTime.Evaluate(currentTime), 0);
            yield return null;
        }
        _finished = true;
        yield return null;
        
    }

    public void ResetRotation()
    {
        this.camera.transform.rotation = camInitRotation;
    }
}
