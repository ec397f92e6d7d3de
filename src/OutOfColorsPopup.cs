/// <summary>
/// Shown when the bucket fills run out: a rewarded ad refills the bucket, or the shop sells the
/// subscription. Scene buttons call Evt_WatchAd, Evt_OpenShop and Evt_Close.
/// </summary>
public class OutOfColorsPopup : VoxlySpecialPopup
{
    public void Evt_WatchAd()
    {
        PopupsController.Instance.HideOutOfColorsPopup();
        UI.Instance.RunRewardedAd(UI.RewardType.Bucket, BucketFill.RefillBucket, null, OnAdFailed, null);
    }

    public void Evt_OpenShop()
    {
        PopupsController.Instance.HideOutOfColorsPopup();
        UI.Instance.OpenShopScreen(UI.ShopInvoker.Bucket, UI.SceneToLoad);
    }

    public void Evt_Close()
    {
        PopupsController.Instance.HideOutOfColorsPopup();
    }

    private void OnAdFailed()
    {
        CustomPanelsController.instance.Evt_ShowCustomPanel(PopupType.Failure, "Failure",
            "We can't show You advert right now. Try again later", null);
    }
}
