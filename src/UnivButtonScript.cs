using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The shared coloured button of banners.
/// </summary>
public class UnivButtonScript : MonoBehaviour
{
    [SerializeField] private Image _ButtonImage;

    public void SetButtonColor(Color color)
    {
        _ButtonImage.color = color;
    }
}
