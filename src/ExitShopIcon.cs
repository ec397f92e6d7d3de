using System.Collections;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The shop's way out, in the variant remote config picks: a "continue" or "skip" text button, a
/// standard close icon, a smaller (and for close3/close4 fainter) close icon, or a close icon that
/// appears only after _TimedDelay seconds. The scene wires each button to UI's close-shop action.
/// </summary>
public class ExitShopIcon : MonoBehaviour
{
    [SerializeField] private GameObject _ContinueExit;
    [SerializeField] private Text _ContinueLabel;
    [SerializeField] private GameObject _CloseStandardExit;
    [SerializeField] private GameObject _CloseSmallerExit;
    /// <summary>
    /// Graphics that take the exit colour.
    /// </summary>
    [SerializeField] private Graphic[] _ColoredGraphics;
    [SerializeField] private float _TimedDelay = 3f;

    private ShopContentAdjuster.ExitType _type = ShopContentAdjuster.ExitType.CloseStandard;
    private Color _color = Color.white;
    private float _alpha = 1f;

    public void SetExitColors(Color color)
    {
        _color = color;
        ApplyColors();
    }

    public void SetExitType(string variant)
    {
        _alpha = 1f;
        _ContinueLabel.text = "CONTINUE";
        switch (variant)
        {
            case RemoteConfigVariables.VARIABLE_SUB_CLOSE_VARIANT_CONTINUE:
                _type = ShopContentAdjuster.ExitType.Continue;
                break;
            case RemoteConfigVariables.VARIABLE_SUB_CLOSE_VARIANT_SKIP:
                _type = ShopContentAdjuster.ExitType.Continue;
                _ContinueLabel.text = "SKIP";
                break;
            case RemoteConfigVariables.VARIABLE_SUB_CLOSE_VARIANT_CLOSE2:
                _type = ShopContentAdjuster.ExitType.CloseSmaller;
                break;
            case RemoteConfigVariables.VARIABLE_SUB_CLOSE_VARIANT_CLOSE3:
                _type = ShopContentAdjuster.ExitType.CloseSmaller;
                _alpha = 0.6f;
                break;
            case RemoteConfigVariables.VARIABLE_SUB_CLOSE_VARIANT_CLOSE4:
                _type = ShopContentAdjuster.ExitType.CloseSmaller;
                _alpha = 0.35f;
                break;
            case RemoteConfigVariables.VARIABLE_SUB_CLOSE_VARIANT_TIMED:
                _type = ShopContentAdjuster.ExitType.Timed;
                break;
            default:
                // close1 and unknown values.
                _type = ShopContentAdjuster.ExitType.CloseStandard;
                break;
        }
        ApplyColors();
        ShowExit();
    }

    private void OnEnable()
    {
        ShowExit();
    }

    private void ShowExit()
    {
        StopAllCoroutines();
        _ContinueExit.SetActive(_type == ShopContentAdjuster.ExitType.Continue);
        _CloseStandardExit.SetActive(_type == ShopContentAdjuster.ExitType.CloseStandard);
        _CloseSmallerExit.SetActive(_type == ShopContentAdjuster.ExitType.CloseSmaller);
        // The timed close icon waits while the shop is shown; it restarts each time the shop opens.
        if (_type == ShopContentAdjuster.ExitType.Timed && isActiveAndEnabled)
        {
            StartCoroutine(ShowCloseAfterDelay());
        }
    }

    private IEnumerator ShowCloseAfterDelay()
    {
        yield return new WaitForSeconds(_TimedDelay);
        _CloseStandardExit.SetActive(true);
    }

    private void ApplyColors()
    {
        foreach (Graphic graphic in _ColoredGraphics)
        {
            graphic.color = new Color(_color.r, _color.g, _color.b, _color.a * _alpha);
        }
    }
}
