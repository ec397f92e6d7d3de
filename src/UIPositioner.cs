/*
 * Makes a target follow this object: local scale, world position and rotation are copied onto it
 * after each frame's updates, in edit mode too, and the target's size can be matched to this rect.
 * When _RequiresController is set, LateUpdate skips the copy and another caller must invoke
 * LateUpdateArtificial, which RequiresControllerAndIsEnabled helps it decide.
 */
using UnityEngine;

[ExecuteInEditMode]
public class UIPositioner : MonoBehaviour
{
    [SerializeField] Transform _Target;
    [SerializeField] bool _OverwriteRect;
    [SerializeField] bool _RequiresController;

    RectTransform _rectTransform;
    RectTransform _targetRectTransform;
    
    public bool RequiresControllerAndIsEnabled { get { return _RequiresController && enabled && gameObject.activeInHierarchy; } }

    private void Awake()
    {
        _rectTransform = gameObject.GetComponent<RectTransform>();
        _targetRectTransform = _Target.gameObject.GetComponent<RectTransform>();
    }

    void OnEnable()
    {
        _rectTransform = gameObject.GetComponent<RectTransform>();
        _targetRectTransform = _Target.gameObject.GetComponent<RectTransform>();
    }

    void LateUpdate()
    {
        if(!_RequiresController)
        {
            LateUpdateArtificial();
        }
    }

    public void LateUpdateArtificial()
    {
        _Target.localScale = transform.localScale;
        _Target.position = transform.position;
        _Target.rotation = transform.rotation;

        if (_OverwriteRect)
        {
            _targetRectTransform.sizeDelta = new Vector2(_rectTransform.rect.width, _rectTransform.rect.height);
        }
    }
}
