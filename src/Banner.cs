/*
 * Fills a banner view from a BannerData entry and gives small accessors for its type, id and
 * labels. InitializeBanner is the single setup pass. It toggles the button and hearts, copies the
 * sprite, text and colors, and offsets the right sprite's transform. It then builds the optional
 * shadow, premium badge and vertical gradient, and last wires the entry's OnClick to the button.
 * ChangeText and ChangeButtonLabel can replace the labels afterwards, and ChangeText upper-cases
 * its input just as the setup pass does.
 */
using UnityEngine.UI.Extensions;
using UnityEngine;
using UnityEngine.UI;


public class Banner : MonoBehaviour
{
    [SerializeField] private Image _RightSprite;
    [SerializeField] private Image _RightSpriteShadow;
    [SerializeField] private Image _RightSpritePremiumBadge;
    [SerializeField] private Text _Text;
    [SerializeField] private Button _Button;
    [SerializeField] private Text _ButtonLabel;
    [SerializeField] private Image _BackgroundColor;
    [SerializeField] private Image _BackgroundColorUpper;
    [SerializeField] private GameObject _Hearts;
    [SerializeField] private UnivButtonScript _UniversalButton;

    private BannerType _bannerType;

    /// <summary>
    /// Display duration in seconds; the default of 5 is overwritten by the entry's BannerTime in
    /// InitializeBanner.
    /// </summary>
    public float BannerTime = 5;
    private int _id;

    public Image RightSprite => _RightSprite;

    public void InitializeBanner(BannerData bannerData, int bannerID)
    {
        this._id = bannerID;
        _UniversalButton.gameObject.SetActive(bannerData.HasButton);
        _Hearts.SetActive(bannerData.HasHearts);
        _RightSprite.sprite = bannerData.RightSprite;
        _Text.text = bannerData.Text.ToUpper();
        _ButtonLabel.text = bannerData.ButtonLabel;
        _UniversalButton.SetButtonColor(bannerData.ButtonColor);
        _BackgroundColor.color = bannerData.BackgroundColor;
        _BackgroundColorUpper.color = bannerData.BackgroundColor;
        // Position and Scale are added to the prefab's existing transform, so the BannerData
        // defaults of Vector3.zero leave the sprite as the prefab placed it, while the rotation is
        // replaced outright.
        _RightSprite.transform.localPosition += bannerData.Postion;
        _RightSprite.transform.localRotation = Quaternion.Euler(new Vector3(0, 0, bannerData.ZRotation));
        _RightSprite.transform.localScale += bannerData.Scale;
        _bannerType = bannerData.BannerType;
        BannerTime = bannerData.BannerTime;

        if (this._bannerType == BannerType.MODEL_PREV)
        {
            _RightSpriteShadow.gameObject.SetActive(true);

            //Adding a shadow to the sprite
            if (_RightSprite.sprite != null)
            {
                _RightSpriteShadow.sprite = _RightSprite.sprite;
            }

            // The shadow copies the sprite's final transform, so it must follow the offsets above;
            // it sits 11 units right and 11 down, e.g. a sprite at (40, 20) gets a shadow at (51,
            // 9).
            Vector3 spritePosition = _RightSprite.transform.localPosition;
            _RightSpriteShadow.transform.localPosition = new Vector3(spritePosition.x + 11, spritePosition.y - 11, spritePosition.z);
            _RightSpriteShadow.transform.localRotation = _RightSprite.transform.localRotation;
            _RightSpriteShadow.transform.localScale = _RightSprite.transform.localScale;
        }
        else
        {
            _RightSpriteShadow.gameObject.SetActive(false);
        }

        if (bannerData.AddPremiumIcon)
        {
            _RightSpritePremiumBadge.gameObject.SetActive(true);
            // Divides the badge's x and y scale by the right sprite's, e.g. badge scale 1 with
            // sprite scale 2 becomes 0.5; z is fixed at 1.
            _RightSpritePremiumBadge.transform.localScale = new Vector3(
                _RightSpritePremiumBadge.transform.localScale.x / _RightSprite.transform.localScale.x,
                _RightSpritePremiumBadge.transform.localScale.y / _RightSprite.transform.localScale.y, 1);

            float spriteWidth = _RightSprite.GetComponent<RectTransform>().rect.width;
            // Places the badge 10 units inside half the sprite's rect width and 5 up, e.g. a
            // 200-wide sprite puts it at (90, 5).
            _RightSpritePremiumBadge.GetComponent<RectTransform>().anchoredPosition = new Vector2(spriteWidth * 0.5f - 10f, 5);
        }
        else
        {
            _RightSpritePremiumBadge.gameObject.SetActive(false);
        }

        if (bannerData.HasGradient)
        {
            // The gradient is added as a new component on the background at runtime, vertical and
            // in Override mode over the flat BackgroundColor set above.
            var gr = _BackgroundColor.gameObject.AddComponent<Gradient2>();
            gr.GradientType = Gradient2.Type.Vertical;
            gr.EffectGradient = bannerData.Gradient;
            gr.BlendMode = Gradient2.Blend.Override;
        }

         // The click is routed through the ButtonDelayer on the universal button, which invokes
         // the entry's UnityEvent when it fires.
         _UniversalButton.GetComponent<ButtonDelayer>().onClick.AddListener(bannerData.OnClick.Invoke);
    }

    public void ChangeText(string text)
    {
        _Text.text = text.ToUpper();
    }

    public void ChangeButtonLabel(string label)
    {
        _ButtonLabel.text = label;
    }

    public BannerType GetBannerType()
    {
        return _bannerType;
    }

    public int GetBannerID()
    {
        return _id;
    }
}
