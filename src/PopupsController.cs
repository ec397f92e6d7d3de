/*
 * Keeps one scene-wide instance that shows and hides four serialized popups by switching their
 * GameObjects on and off. It also tracks registered special popups on a stack. RegisterPopup
 * pushes a popup, makes it active and marks the UI as showing a popup. UnregisterPopup pops the
 * stack, makes the next entry active and asks the UI to restore its previous screen.
 * CloseLastPopup closes and hides the active popup without changing the stack.
 */
using UnityEngine;
using System.Collections.Generic;

public class PopupsController : MonoBehaviour
{
    /// <summary>
    /// Assigned in Awake, so Instance stays null until this component has awoken.
    /// </summary>
    static PopupsController _instance = null;
    public static PopupsController Instance {get { return _instance; }}

    [SerializeField]
    OutOfColorsPopup          _outOfColorsPopup;
    [SerializeField]
    ModelForAdsPopup          _modelFoAdsPopup;
    [SerializeField]
    CalendarController        _calendarContainer;
    [SerializeField]
    PremiumOrSthPopup         _premiumOrSthPopup;

    VoxlySpecialPopup _activePopup = null;
    Stack<VoxlySpecialPopup>  _popupsStack = new Stack<VoxlySpecialPopup>();

    void Awake()
    {
        _instance = this;
        // Null sentinel at the bottom: after registering A the stack is [null, A], and
        // unregistering pops A and peeks null, so no popup is active.
        _popupsStack.Push(null);
    }

    public void ShowOutOfColorsPopup()
    {
        _outOfColorsPopup.gameObject.SetActive(true);
    }

    public void HideOutOfColorsPopup()
    {
        _outOfColorsPopup.gameObject.SetActive(false);
    }

    public void ShowModelLockedPopup()
    {
        _modelFoAdsPopup.gameObject.SetActive(true);
    }
    
    public void HideModelLockedPopup()
    {
        _modelFoAdsPopup.gameObject.SetActive(false);
    }

    public void ShowCalendar(CalendarPeriod period)
    {
        // Data is set before the object is activated.
        _calendarContainer.SetData(period);
        _calendarContainer.gameObject.SetActive(true);
    }

    public bool IsCalendarActive()
    {
        // Also false when a parent object is inactive, even if this object is active itself.
        return _calendarContainer.gameObject.activeInHierarchy;
    }

    public void HideCalendar()
    {
        _calendarContainer.gameObject.SetActive(false);
    }

    public void ShowPremiumOrSthPopup(PremiumOrSthPopup.PremiumOrSthSettings settings)
    {
        _premiumOrSthPopup.ShowPopup(settings);
        _premiumOrSthPopup.gameObject.SetActive(true);
    }

    public void HidePremiumOrSthPopup()
    {
        _premiumOrSthPopup.gameObject.SetActive(false);
    }

    public VoxlySpecialPopup GetCurrentPopup()
    {
        return _activePopup;
    }

    void SetNextActivePopup()
    {
        if (_popupsStack.Count > 0)
        {
            // Removes the top entry so the one beneath becomes the active popup.
            _popupsStack.Pop();
            if (_popupsStack.Count > 0)
            {
                _activePopup = _popupsStack.Peek();
            }
            else
            {
                _activePopup = null;
            }
        }
        else
        {
            _activePopup = null;
        }
    }

    public void CloseLastPopup()
    {
        // Unity's bool conversion is false for null or destroyed objects, including the sentinel.
        if (_activePopup)
        {
            _activePopup.ClosePopup();
            _activePopup.gameObject.SetActive(false);
        }
    }

    public void RegisterPopup(VoxlySpecialPopup popup)
    {
        _activePopup = popup;
        _popupsStack.Push(popup);
        UI.Instance.CurrentOpenedScreen = UI.ScreenType.Popup;
    }

    public void UnregisterPopup(VoxlySpecialPopup popup)
    {
        SetNextActivePopup();
        UI.Instance.RestorePreviousScreen();
    }
}
