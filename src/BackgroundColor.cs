/*
 * Drives a huge backdrop mesh and the main and replay cameras' background colours from white
 * toward a serialized colour. Start registers the static Instance, whitens the material and parks
 * the mesh far along the replay camera's view, so ReplayManager.Instance must exist first.
 * ColorizeBackground runs one fade coroutine at a time. InstantColorCoroutineEnd cancels that fade
 * and jumps straight to the target, and ResetBackgroundColor whitens only the material.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class BackgroundColor : MonoBehaviour
{
    [SerializeField]
    private Color _Color;
    private const float COLOR_CHANGESPEED = .005f;
    public Color BackColor
    {
        get
        {
            return _Color;
        }
    }

    private MeshRenderer _meshRenderer;

    private Color _targetColor;
    private Color _currentColor;

    private IEnumerator _colorizeBackgroundCoroutine;

    public static BackgroundColor Instance;

    private void Start()
    {
        Instance = this;
        _meshRenderer = GetComponent<MeshRenderer>();
        Material material = _meshRenderer.material;
        material.SetColor("_Color", Color.white);
        _meshRenderer.material = material;

        // Scaled by 5000 and placed 500 units out along the camera's forward at height -10, then
        // tilted -90 on X and turned to the camera parent's yaw, so it fills the view behind the
        // scene.
        transform.localScale = Vector3.one * 5000;
        SetPosition();
        _targetColor = Color.white;
    }

    private void SetPosition()
    {
        Vector3 pos = ReplayManager.Instance.MainReplayCamera.transform.forward * 500;
        transform.position = new Vector3(pos.x, -10, pos.z);
        Quaternion camParentRotation = ReplayManager.Instance.ReplayCameraParentTransform.rotation;
        Vector3 eulerAngles = new Vector3(-90, camParentRotation.eulerAngles.y, 0);
        transform.rotation = Quaternion.Euler(eulerAngles);
    }

    private void OnDestroy()
    {
        Instance = null;
    }

    public void ColorizeBackground()
    {
        _targetColor = _Color;

        // Stopping the running fade first keeps two coroutines from writing the colour at once;
        // the handle is kept so InstantColorCoroutineEnd can stop it too.
        if (_colorizeBackgroundCoroutine != null)
        {
            StopCoroutine(_colorizeBackgroundCoroutine);
            _colorizeBackgroundCoroutine = null;
        }
        _colorizeBackgroundCoroutine = ColorizeBackgroundCor();
        StartCoroutine(_colorizeBackgroundCoroutine);
    }

    public void ResetBackgroundColor()
    {
        // Touches only the material; the cameras keep whatever colour the last fade gave them.
        _targetColor = Color.white;
        Material material = _meshRenderer.material;
        material.SetColor("_Color", _targetColor);
        _meshRenderer.material = material;
    }

    private IEnumerator ColorizeBackgroundCor()
    {
        Material material = _meshRenderer.material;
        float t = 0;//lerp parameter
        while (t < 1)
        {
            // The start colour is re-read from the material each step, so with t also growing it
            // closes in faster than a linear fade: at t = 0.5 it covers half of the gap still
            // left.
            _currentColor = Color.Lerp(material.GetColor("_Color"), _targetColor, t);
            material.SetColor("_Color", _currentColor);
            _meshRenderer.material = material;
            Camera.main.backgroundColor = _currentColor;

            ReplayManager.SetCameraForReplayBackgroundColor(_currentColor);

            // t grows by frame time, so the fade lasts about one second; WaitForSeconds(0.005)
            // resumes on a later frame, so in effect the loop runs once per frame.
            t += Time.deltaTime;
            yield return new WaitForSeconds(COLOR_CHANGESPEED);
        }
        // After the loop the exact target is written, since the last lerp step stops short of t =
        // 1.
        _currentColor = _targetColor;
        material.SetColor("_Color", _currentColor);
        _meshRenderer.material = material;
        Camera.main.backgroundColor = _currentColor;
        ReplayManager.SetCameraForReplayBackgroundColor(_currentColor);
        yield return null;
    }

    public void InstantColorCoroutineEnd()
    {
        if (_colorizeBackgroundCoroutine != null)
        {
            StopCoroutine(_colorizeBackgroundCoroutine);
            _colorizeBackgroundCoroutine = null;
        }

        Material material = _meshRenderer.material;
        _currentColor = _targetColor;
        material.SetColor("_Color", _currentColor);
        _meshRenderer.material = material;
        Camera.main.backgroundColor = _currentColor;
        ReplayManager.SetCameraForReplayBackgroundColor(_currentColor);
    }
}
