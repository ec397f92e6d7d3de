using System;
using Galnovia.Helpers;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One shared message panel: a title, a message, an OK button and, when a cancel action is given,
/// a cancel button. Either button hides the panel before its action runs. A panel shown with
/// isExitPrompt set is the exit prompt: the screen counts as UI.ScreenType.ExitPopup while it is
/// shown.
/// </summary>
public class CustomPanelsController : MonoSingleton<CustomPanelsController>
{
    [SerializeField] private GameObject _Panel;
    [SerializeField] private Image _Header;
    [SerializeField] private Text _Title;
    [SerializeField] private Text _Message;
    [SerializeField] private Button _OkButton;
    [SerializeField] private Button _CancelButton;
    /// <summary>
    /// Header colour per PopupType, in the enum's order.
    /// </summary>
    [SerializeField] private Color[] _TypeColors = { Color.white, Color.green, Color.red, Color.yellow };

    private Action _onOk;
    private Action _onCancel;
    private bool _screenChanged;

    public override void Init()
    {
        _OkButton.onClick.RemoveAllListeners();
        _OkButton.onClick.AddListener(() => Close(_onOk));
        _CancelButton.onClick.RemoveAllListeners();
        _CancelButton.onClick.AddListener(() => Close(_onCancel));
        _Panel.SetActive(false);
    }

    public void Evt_ShowCustomPanel(PopupType type, string title, string message, Action onOk, Action onCancel = null, bool isExitPrompt = false)
    {
        // A panel still shown is replaced, and the screen it set is given back first.
        HidePopupPanel();

        _onOk = onOk;
        _onCancel = onCancel;

        _Title.gameObject.SetActive(!string.IsNullOrEmpty(title));
        _Title.text = title ?? string.Empty;
        _Message.text = message ?? string.Empty;
        _CancelButton.gameObject.SetActive(onCancel != null);
        if (_Header != null && (int)type < _TypeColors.Length)
        {
            _Header.color = _TypeColors[(int)type];
        }

        if (isExitPrompt)
        {
            UI.Instance.SetCurrentScreen(UI.ScreenType.ExitPopup);
            _screenChanged = true;
        }
        _Panel.SetActive(true);
    }

    public void HidePopupPanel()
    {
        _Panel.SetActive(false);
        if (_screenChanged)
        {
            _screenChanged = false;
            UI.Instance.RestorePreviousScreen();
        }
    }

    private void Close(Action action)
    {
        _onOk = null;
        _onCancel = null;
        HidePopupPanel();
        if (action != null)
        {
            action();
        }
    }
}
