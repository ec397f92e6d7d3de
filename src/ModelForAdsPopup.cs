using System;

/// <summary>
/// Shown over a locked model that ads can unlock: a rewarded ad unlocks it and brings back the
/// painting UI, or the shop sells the subscription. Closing it returns to the gallery, since the
/// locked model cannot be painted. Scene buttons call Evt_WatchAd, Evt_OpenShop and Evt_Close.
/// </summary>
public class ModelForAdsPopup : VoxlySpecialPopup
{
    /// <summary>
    /// (model scene, category) of a model unlocked by a rewarded ad.
    /// </summary>
    public static event Action<string, string> OnRewardedUnlockedModelEvt;

    public void Evt_WatchAd()
    {
        PopupsController.Instance.HideModelLockedPopup();
        UI.Instance.RunRewardedAd(UI.RewardType.Model, OnModelUnlocked, OnAdClosed, OnAdFailed, null);
    }

    public void Evt_OpenShop()
    {
        PopupsController.Instance.HideModelLockedPopup();
        VoxelImageScriptable model = UI.Instance.currentPaintedScriptable;
        UI.Instance.OpenShopScreen(UI.ShopInvoker.Model, model != null ? model.ImageName : UI.SceneToLoad);
    }

    public void Evt_Close()
    {
        PopupsController.Instance.HideModelLockedPopup();
        UI.Instance.Evt_BackToMenuButton(false);
    }

    /// <summary>
    /// Back key: PopupsController hides the popup after this.
    /// </summary>
    public override void ClosePopup()
    {
        UI.Instance.Evt_BackToMenuButton(false);
    }

    private void OnModelUnlocked()
    {
        UnlockableController.AdWatched();
        if (OnRewardedUnlockedModelEvt != null)
        {
            OnRewardedUnlockedModelEvt(UI.SceneToLoad, UI.CategoryToLoad);
        }
        UI.Instance.ShowGameUI(false);
    }

    /// <summary>
    /// An ad closed before its reward leaves the model locked, so the popup comes back.
    /// </summary>
    private void OnAdClosed()
    {
        if (!UnlockableController.IsCurrentModelUnlocked())
        {
            PopupsController.Instance.ShowModelLockedPopup();
        }
    }

    private void OnAdFailed()
    {
        CustomPanelsController.instance.Evt_ShowCustomPanel(PopupType.Failure, "Failure",
            "We can't show You advert right now. Try again later", PopupsController.Instance.ShowModelLockedPopup);
    }
}
