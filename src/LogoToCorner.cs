/*
 * Each LateUpdate, places this object on a UI rect and scales it from that rect's scale and the
 * camera's orthographic size.
 */
using UnityEngine;

public class LogoToCorner : MonoBehaviour
{
    [SerializeField] RectTransform targetTransform;
    [SerializeField] Camera camera;
    private const float scaleFactor = 30;

    public void LateUpdate()
    {
        transform.position = targetTransform.position;
        // With an orthographic size of 30, the size cancels scaleFactor, so the result is 0.7
        // times the target's scale.
        transform.localScale = ((targetTransform.localScale * camera.orthographicSize) / scaleFactor) * 0.7f;
    }
}
