using System;
using Galnovia.Ads;

/// <summary>
/// Shows rewarded ads through Adverts and tells listeners which reward each ad was for.
/// </summary>
public static class AdController
{
    public static event Action<UI.RewardType> OnRewardedOpenedEvent;
    public static event Action<UI.RewardType> OnRewardedCompleted;

    /// <summary>
    /// onRewarded runs after OnRewardedCompleted once the reward is earned; onClosed, onFailed and
    /// onLoaded are handed to Adverts unchanged and may be null.
    /// </summary>
    public static void ShowRewarded(string adUnitId, UI.RewardType type,
        Action onRewarded, Action onClosed, Action onFailed, Action onLoaded)
    {
        Adverts.instance.ShowRewarded(adUnitId,
            () =>
            {
                if (OnRewardedCompleted != null) OnRewardedCompleted(type);
                if (onRewarded != null) onRewarded();
            },
            onClosed,
            onFailed,
            onLoaded,
            () =>
            {
                if (OnRewardedOpenedEvent != null) OnRewardedOpenedEvent(type);
            });
    }
}
