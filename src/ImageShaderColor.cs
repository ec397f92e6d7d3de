using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Colours an Image through its material's "_Color", on a material of its own so other images
/// keep theirs.
/// </summary>
[RequireComponent(typeof(Image))]
public class ImageShaderColor : MonoBehaviour
{
    private const string COLOR_PROPERTY = "_Color";

    private Image _image;
    private Material _material;
    private Color _color = Color.white;

    public Color color
    {
        get { return _color; }
        set
        {
            _color = value;
            if (_image == null)
            {
                _image = GetComponent<Image>();
            }
            if (_material == null && _image.material != null)
            {
                _material = Instantiate(_image.material);
                _image.material = _material;
            }
            if (_material != null)
            {
                _material.SetColor(COLOR_PROPERTY, value);
            }
            else
            {
                _image.color = value;
            }
        }
    }
}
