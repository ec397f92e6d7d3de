/*
 * Sets up a shop screen's UI through outside calls. It shows the one sub-screen chosen by an enum
 * index and hides the others, and recolors images and texts from HTML color strings. It also
 * writes one label to every main button and passes the back-button color and exit type on to an
 * ExitShopIcon. Restore-purchase objects are hidden once, at Start.
 */
using UnityEngine;
using UnityEngine.UI;

public class ShopContentAdjuster : MonoBehaviour
{
    public enum SubScreenType
    {
        PaintBrush = 0,
        BrushWhite = 1,
        WatermelonWhite = 2,
        PicturesWhite = 3,
        BrushBlue = 4,
        WhiteIdylla = 5,
        ColorIdylla = 6
    };

    public enum ExitType
    {
        Continue = 0,
        CloseStandard = 1,
        CloseSmaller = 2,
        Timed = 3 
    };
    [SerializeField] private GameObject[] SubScreensParents;
    [SerializeField] private RectTransform[] ButtonTextMain;
    [SerializeField] private RectTransform[] ButtonTextPrice;

    [SerializeField] private GameObject[] _RestorePurchaseGameObjects;
    [SerializeField] private UnityEngine.UI.Image[] _AdditionalColorableItems;
    [SerializeField] private UnityEngine.UI.Text[] _AdditionalColorableTexts;
    [SerializeField] private UnityEngine.UI.Text[] _MainButtonTexts;

    [SerializeField] private ExitShopIcon _ExitShopIcon;

    void Start()
    {
        DisableRestorePurchase();
    }
    public void SetSubscriptionScreen (SubScreenType subType, Color BackButtonColor)
    {
        // The enum's integer values index SubScreensParents directly, so the array order must
        // match the enum; for example, WatermelonWhite (2) activates only element 2.
        for (int i = 0; i < SubScreensParents.Length; i++)
        {
            if (i == (int)subType)
            {
                SubScreensParents[i].SetActive(true);
            }
            else
            {
                SubScreensParents[i].SetActive(false);
            }
        }
        _ExitShopIcon.SetExitColors(BackButtonColor);
    }

    public void SetButtonPrice(bool bValue)
    {
        // When true, both vertical offsets of each main text are set to 10 and every price text is
        // shown; when false, nothing changes.
        if (bValue) // set price in text
        {
            foreach (RectTransform textMain in ButtonTextMain)
            {
                textMain.offsetMin= new Vector2(textMain.offsetMin.x, 10);
                textMain.offsetMax= new Vector2(textMain.offsetMax.x, 10);
            }
            foreach (RectTransform textPrice in ButtonTextPrice)
            {
                textPrice.gameObject.SetActive(bValue);
            }
        }
        else
        {

        }
    }
    
    private void DisableRestorePurchase()
    {
        foreach (GameObject restorePurchaseGO in _RestorePurchaseGameObjects)
        {
            restorePurchaseGO.SetActive(false);
        }
    }
    public void SetAdditionalColors(string color)
    {
        Color newCol = new Color();
        // The string is read as an HTML color such as "#FF8800", and the images are given the
        // parsed color whether or not parsing succeeded.
        ColorUtility.TryParseHtmlString(color, out newCol);
        foreach (UnityEngine.UI.Image addColorImg in _AdditionalColorableItems)
        {
            addColorImg.color = newCol;
        }
    }
    public void SetButtonTextColors(string color)
    {
        Color newCol = new Color();
        // Same parsing as SetAdditionalColors, applied to the additional texts instead of the
        // images.
        ColorUtility.TryParseHtmlString(color, out newCol);
        foreach (UnityEngine.UI.Text addColorText in _AdditionalColorableTexts)
        {
            addColorText.color = newCol;
        }
    }
    public void SetButtonText(string sString)
    {
        foreach (UnityEngine.UI.Text buttonText in _MainButtonTexts)
        {
            buttonText.text = sString;
        }
    }
    public void SetExitType (string exitType)
    {
        _ExitShopIcon.SetExitType(exitType);
    }
}
