using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Decides whether a model may be painted. A model is unlocked when it is free (neither buyable
/// nor unlockable by ads), while the subscription is active, when PremiumModelUnlocker unlocked it,
/// or when an ad unlocked it; ad unlocks are kept in PlayerPrefs under the model's MainScene.
/// </summary>
public static class UnlockableController
{
    private const string AD_UNLOCKED_KEY_PREFIX = "UnlockableController.adUnlocked.";

    public static bool IsThisModelUnlocked(string scene)
    {
        VoxelImageScriptable model = FindModel(scene);
        if (model != null)
        {
            return IsThisModelUnlocked(ref model);
        }
        return IsSubscribed() || IsUnlockedByAd(scene);
    }

    public static bool IsThisModelUnlocked(ref VoxelImageScriptable model)
    {
        if (model == null)
        {
            return false;
        }
        return (!model.IsBuyable && !model.UnlockableByAds)
            || IsSubscribed()
            || PremiumModelUnlocker.IsModelUnlocked(model.ImageName)
            || PremiumModelUnlocker.IsModelUnlocked(model.name)
            || IsUnlockedByAd(model.MainScene);
    }

    public static bool IsCurrentModelUnlocked()
    {
        VoxelImageScriptable model = UI.Instance.currentPaintedScriptable;
        if (model != null)
        {
            return IsThisModelUnlocked(ref model);
        }
        return IsThisModelUnlocked(UI.SceneToLoad);
    }

    /// <summary>
    /// The rewarded ad for the model being painted was watched: that model stays unlocked.
    /// </summary>
    public static void AdWatched()
    {
        VoxelImageScriptable model = UI.Instance.currentPaintedScriptable;
        UnlockModel(model != null ? model.MainScene : UI.SceneToLoad);
    }

    public static void UnlockModel(string scene)
    {
        if (string.IsNullOrEmpty(scene))
        {
            return;
        }
        PlayerPrefs.SetInt(AD_UNLOCKED_KEY_PREFIX + scene, 1);
        PlayerPrefs.Save();
    }

    /// <summary>
    /// For the locked model being painted: the watch-an-ad popup when ads can unlock it, else the
    /// shop.
    /// </summary>
    public static void ShowShopOrRewardedPopup()
    {
        VoxelImageScriptable model = UI.Instance.currentPaintedScriptable;
        if (model != null && model.UnlockableByAds)
        {
            PopupsController.Instance.ShowModelLockedPopup();
        }
        else
        {
            UI.Instance.OpenShopScreen(UI.ShopInvoker.Model, model != null ? model.ImageName : string.Empty);
        }
    }

    private static bool IsSubscribed()
    {
        return VoxelPainterIAPs.GetSubscriptionState() == VoxelPainterIAPs.SubscriptionState.active;
    }

    private static bool IsUnlockedByAd(string scene)
    {
        return !string.IsNullOrEmpty(scene) && PlayerPrefs.GetInt(AD_UNLOCKED_KEY_PREFIX + scene, 0) == 1;
    }

    /// <summary>
    /// Looks the scene up in the gallery, then in the active calendars; null when neither has it.
    /// </summary>
    private static VoxelImageScriptable FindModel(string scene)
    {
        if (UI.Instance != null && UI.Instance.CategoryView != null)
        {
            VoxelImageScriptable model = Find(UI.Instance.CategoryView.GetAllImages(), scene);
            if (model != null)
            {
                return model;
            }
        }
        if (CalendarContainer.Instance != null && CalendarContainer.Instance.Calendar != null)
        {
            foreach (CalendarPeriod period in CalendarContainer.Instance.Calendar.ActiveCalendars)
            {
                VoxelImageScriptable model = Find(period.GetScriptables(), scene);
                if (model != null)
                {
                    return model;
                }
            }
        }
        return null;
    }

    private static VoxelImageScriptable Find(List<VoxelImageScriptable> models, string scene)
    {
        if (models == null)
        {
            return null;
        }
        return models.Find(x => x != null && x.MainScene == scene);
    }
}
