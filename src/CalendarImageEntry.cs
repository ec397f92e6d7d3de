/*
 * Fills one reusable calendar cell for a day index and reacts to its clicks. ScrollCellIndex reads
 * the current period from CalendarController.Instance, takes that period's idx-th image and works
 * out the cell's day from BeginDate. It then stores the image and day state, which Show and
 * OnClicked read later. Show paints the theme colours and the status icon. OnClicked checks the
 * lock again when the cell is pressed. A successful ad unlocks the image through
 * UnlockableController, raises OnCalendarImageUnlockedEvent and repaints the cell if it still
 * shows that image.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One day of the calendar shown by CalendarController: the period's image for that day, coloured
/// by the period's theme as missed, today or future. An unlocked image opens; a locked one offers
/// premium, and today's also a rewarded ad, through the PremiumOrSthPopup.
/// </summary>
public class CalendarImageEntry : MonoBehaviour
{
    [SerializeField] private Image _Background;
    [SerializeField] private Image _Preview;
    [SerializeField] private Image _StatusIcon;
    [SerializeField] private Text _DayText;
    [SerializeField] private Button _Button;

    /// <summary>
    /// Raised with the image's ImageName when a rewarded ad unlocked it.
    /// </summary>
    public static event Action<string> OnCalendarImageUnlockedEvent;

    private enum DayState { Missed, Today, Future }

    private CalendarPeriod _period;
    private VoxelImageScriptable _image;
    /// <summary>
    /// Set by ScrollCellIndex and read by Show and OnClicked; it has meaning only while _image is
    /// not null.
    /// </summary>
    private DayState _state;

    public void ScrollCellIndex(int idx)
    {
        CalendarController calendar = CalendarController.Instance;
        _period = calendar != null ? calendar.CurrentCalendar : null;
        _image = null;
        // An index outside the period's image list, or no current period, leaves _image null, and
        // the cell is shown blank.
        if (_period != null && idx >= 0 && idx < _period.GetScriptables().Count)
        {
            _image = _period.GetScriptables()[idx];
        }
        // Without a calendar the cell stays blank; it is kept active so that later indices still
        // reach it.
        _Preview.enabled = _image != null;
        _Button.interactable = _image != null;
        if (_image == null)
        {
            _DayText.text = string.Empty;
            _StatusIcon.gameObject.SetActive(false);
            return;
        }

        // Index 0 is BeginDate's own day and index 3 is three days later. Taking .Date drops any
        // time of day, so the comparison with DateTime.Today, which is also at midnight, is by
        // date only.
        DateTime day = _period.BeginDate.Date.AddDays(idx);
        _state = day < DateTime.Today ? DayState.Missed : day == DateTime.Today ? DayState.Today : DayState.Future;
        // day.Day is the day of the month, so a period that crosses into a new month starts
        // counting again from 1.
        _DayText.text = _state == DayState.Today ? "TODAY" : day.Day.ToString();
        _Preview.sprite = _image.VoxelImage;

        // The cell is reused for other indices as the list scrolls. Without RemoveAllListeners,
        // each refill would add another OnClicked, and one press would run it several times.
        _Button.onClick.RemoveAllListeners();
        _Button.onClick.AddListener(OnClicked);
        Show();
    }

    private void Show()
    {
        // A period theme is used only when it exists and has useTheme set. Otherwise the
        // container's DefaultTheme is used.
        CalendarTheme theme = _period.theme != null && _period.theme.useTheme ? _period.theme : CalendarContainer.Instance.DefaultTheme;
        bool unlocked = UnlockableController.IsThisModelUnlocked(ref _image);

        switch (_state)
        {
            case DayState.Missed:
                _Background.color = theme.missedTileColor;
                _DayText.color = theme.missedFontColor;
                _StatusIcon.sprite = theme.missedIco;
                break;
            case DayState.Today:
                _Background.color = theme.currentTileColor;
                _DayText.color = theme.timerFontColor;
                _StatusIcon.sprite = theme.rewardedAdIco;
                break;
            default:
                _Background.color = theme.futureTileColor;
                _DayText.color = theme.futureFontColor;
                _StatusIcon.sprite = theme.lockIco;
                break;
        }
        // The day state picks only the colours and the icon sprite. The lock state decides whether
        // the icon is shown at all, so an unlocked missed or future day shows no icon.
        _StatusIcon.gameObject.SetActive(!unlocked);
    }

    private void OnClicked()
    {
        // The local copy keeps the popup and ad callbacks tied to this image even if the cell is
        // refilled with another day before they run.
        VoxelImageScriptable image = _image;
        if (UnlockableController.IsThisModelUnlocked(ref image))
        {
            PopupsController.Instance.HideCalendar();
            UI.SetLoadedCategory(_period.CategoryName);
            VoxelPaintingImage.OpenScene(image, null);
            return;
        }

        // Ads unlock only today's image; missed and later days need premium.
        bool adAllowed = _state == DayState.Today;
        // Premium always leads to the shop. The second button starts an ad only for today's image;
        // for other days it just closes the popup.
        PopupsController.Instance.ShowPremiumOrSthPopup(new PremiumOrSthPopup.PremiumOrSthSettings(
            PremiumOrSthPopup.ButtonState.Positive,
            adAllowed ? PremiumOrSthPopup.ButtonState.Neutral : PremiumOrSthPopup.ButtonState.Negative,
            _period.calendarName,
            adAllowed ? "Unlock this picture with premium or watch a video." : "Unlock this picture with premium.",
            "GO PREMIUM",
            adAllowed ? "WATCH VIDEO" : "CLOSE",
            () =>
            {
                PopupsController.Instance.HidePremiumOrSthPopup();
                UI.Instance.OpenShopScreen(UI.ShopInvoker.Calendar, image.ImageName);
            },
            () =>
            {
                PopupsController.Instance.HidePremiumOrSthPopup();
                if (adAllowed)
                {
                    WatchAd(image);
                }
            },
            PopupsController.Instance.HidePremiumOrSthPopup));
    }

    private void WatchAd(VoxelImageScriptable image)
    {
        UI.Instance.RunRewardedAd(UI.RewardType.Calendar,
            () =>
            {
                // The image is unlocked by its MainScene, while listeners receive its ImageName.
                UnlockableController.UnlockModel(image.MainScene);
                if (OnCalendarImageUnlockedEvent != null)
                {
                    OnCalendarImageUnlockedEvent(image.ImageName);
                }
                // The cell may show another day by now.
                if (this != null && _image == image)
                {
                    Show();
                }
            },
            null,
            () => CustomPanelsController.instance.Evt_ShowCustomPanel(PopupType.Failure, "Failure",
                "We can't show You advert right now. Try again later", null),
            null);
    }
}
