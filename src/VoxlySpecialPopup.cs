/*
 * Base for popups that register with PopupsController.Instance while enabled and unregister when
 * disabled; SetData and ClosePopup are empty hooks that subclasses may override.
 */
using UnityEngine;

public abstract class VoxlySpecialPopup : MonoBehaviour
{
    public virtual void SetData(params object[] data)
    {
    }

    public virtual void ClosePopup()
    {
    }

    protected virtual void RegisterPopup()
    {
        PopupsController.Instance.RegisterPopup(this);
    }

    protected virtual void UnregisterPopup()
    {
        PopupsController.Instance.UnregisterPopup(this);
    }

    protected virtual void OnEnable()
    {
        RegisterPopup();
    }

    protected virtual void OnDisable()
    {
        UnregisterPopup();
    }
}
