/*
 * Builds the menu's premium banner from BannerData, clones the prefab under _Content and gives it
 * a numeric id from a counter. The banner is kept in _banners, so RemoveBanner and
 * ChangeBannerTexts can find it by that id later. The click re-checks the lock each time. A locked
 * model starts a rewarded ad whose success only raises OnPremiumModelUnlockedEvent; this class
 * does not unlock the model itself.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// The menu's banners, built from _BannerPrefab under _Content. Its GameObject carries the Image
/// that CategoryConfig turns on.
/// </summary>
public class Carousel : MonoBehaviour
{
    [SerializeField] private Banner _BannerPrefab;
    [SerializeField] private Transform _Content;

    [Header("Daily premium model banner")]
    [SerializeField] private string _PremiumText = "Today's premium model for free!";
    [SerializeField] private string _PremiumButtonLabel = "WATCH AD";
    [SerializeField] private Color _PremiumBackgroundColor = new Color(0.42f, 0.31f, 0.85f);
    [SerializeField] private Color _PremiumButtonColor = new Color(0.39f, 0.77f, 0.25f);

    /// <summary>
    /// Raised with the model's asset name when a rewarded ad unlocked today's model.
    /// </summary>
    public event Action<string> OnPremiumModelUnlockedEvent;

    private List<Banner> _banners = new List<Banner>();
    /// <summary>
    /// Starts at 0 and only counts up, so ids stay unique even after banners are removed.
    /// </summary>
    private int _nextBannerID;

    /// <summary>
    /// Adds a MODEL_PREV banner for today's premium model and returns its id. Its button opens
    /// the model once unlocked, else runs a DailyPremium rewarded ad that unlocks it.
    /// </summary>
    public int SetPremiumModelUnlockBanner(VoxelImageScriptable model, Material material)
    {
        var data = new BannerData
        {
            ID = model != null ? model.name : string.Empty,
            RightSprite = model == null ? null : model.VoxelImagePreview != null ? model.VoxelImagePreview : model.VoxelImage,
            BackgroundColor = _PremiumBackgroundColor,
            Text = _PremiumText,
            ButtonLabel = _PremiumButtonLabel,
            ButtonColor = _PremiumButtonColor,
            BannerType = BannerType.MODEL_PREV,
            HasButton = true,
            AddPremiumIcon = true,
            OnClick = new UnityEvent()
        };
        data.OnClick.AddListener(() => OnPremiumBannerClicked(model));

        Banner banner = Instantiate(_BannerPrefab.gameObject, _Content, false).GetComponent<Banner>();
        // The post-increment hands out 0 to the first banner, 1 to the second, and so on.
        int id = _nextBannerID++;
        banner.InitializeBanner(data, id);
        // With no material, the banner keeps the prefab's own material.
        if (material != null)
        {
            banner.RightSprite.material = material;
        }
        _banners.Add(banner);
        return id;
    }

    public void RemoveBanner(int id)
    {
        // Entries destroyed elsewhere are skipped, and an unknown id changes nothing.
        Banner banner = _banners.Find(x => x != null && x.GetBannerID() == id);
        if (banner != null)
        {
            _banners.Remove(banner);
            Destroy(banner.gameObject);
        }
    }

    public void ChangeBannerTexts(int id, string text, string label)
    {
        Banner banner = _banners.Find(x => x != null && x.GetBannerID() == id);
        if (banner != null)
        {
            banner.ChangeText(text);
            banner.ChangeButtonLabel(label);
        }
    }

    private void OnPremiumBannerClicked(VoxelImageScriptable model)
    {
        if (model == null)
        {
            return;
        }
        // The lock is checked at click time, so a model unlocked after the banner was built opens
        // directly.
        if (UnlockableController.IsThisModelUnlocked(ref model))
        {
            VoxelPaintingImage.OpenScene(model, null);
            return;
        }
        UI.Instance.RunRewardedAd(UI.RewardType.DailyPremium,
            () =>
            {
                if (OnPremiumModelUnlockedEvent != null)
                {
                    OnPremiumModelUnlockedEvent(model.name);
                }
            },
            null,
            () => CustomPanelsController.instance.Evt_ShowCustomPanel(PopupType.Failure, "Failure",
                "We can't show You advert right now. Try again later", null),
            null);
    }
}
