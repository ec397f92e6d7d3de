/*
 * Drives one selectable model cell: it shows a model's title, preview and lock icons, and a click
 * runs an eligibility check before loading the Gamelogic scene with that model.
 * SetupImageSelectButton fills the cell, directly or through ScrollCellIndex, and requests the
 * preview asynchronously so SetImage can mark the cell set up. Static events report each opened
 * view and each ad-based unlock.
 */
using Galnovia.Helpers;
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class VoxelPaintingImage : MonoBehaviour
{
    [SerializeField]
    private Text _Title;
    [SerializeField]
    private RawImage _Image;
    [SerializeField] private GameObject _NewIcon;
    [SerializeField] private GameObject _UnlockableByAdsIco;
    [SerializeField] private Image _PayIcon;
    [SerializeField]
    private Button _Button;
    [SerializeField]
    private Image[] _Backgrounds;

    [SerializeField]
    private bool _IsCategory;

    /// <summary>
    /// Only set true by SetImage, once the asynchronously requested preview has arrived.
    /// </summary>
    private bool _isSetup = false;
    private VoxelImageScriptable _voxelScriptable;
    private Category category;
    /// <summary>
    /// Per-instance copy of the image material, created on first real setup so shader changes stay
    /// local to this cell.
    /// </summary>
    private Material _material;

    public bool IsSetup => _isSetup;
    public VoxelImageScriptable Scriptable => _voxelScriptable;
    public Category Category => category;
    [HideInInspector] public bool IsDrawing { get; set; }

    /// <summary>
    /// Raised with the category name and model name each time the static OpenScene loads a model.
    /// </summary>
    public static event Action<string,string> OnNewViewEvt;
    public static event Action<string> OnPremiumModelUnlockedEvent;
    public void SetupImageSelectButton(VoxelImageScriptable voxelScriptable, bool isPlaceholder = false)
    {
        // Placeholder mode hides text, icons, button and backgrounds but leaves the image, the
        // stored model and the click listeners as they were.
        if (isPlaceholder)
        {
            _Title.enabled = false;
            this._NewIcon.gameObject.SetActive(false);
            _PayIcon.gameObject.SetActive(false);
            this._UnlockableByAdsIco.gameObject.SetActive(false);
            _Button.enabled = false;

            foreach (var back in _Backgrounds)
            {
                back.enabled = false;
            }
        }
        else 
        {
            if(voxelScriptable == null)
            {
                return;
            }
            
            if(_material == null)
            {
                _material = Instantiate(_Image.material);
                _Image.material = _material;
            }

            _voxelScriptable = voxelScriptable;
            name = voxelScriptable.ImageName;
            _Image.texture = voxelScriptable.VoxelImage.texture;
            _Title.text = voxelScriptable.ImageName;

            this._Title.enabled = true;
            this._Image.enabled = true;
            this._Button.enabled = true;
            this._Button.interactable = true;

            // The pay icon shows only for locked buyable models, the ad icon only for locked
            // ad-unlockable ones; the new icon always starts hidden.
            bool unlocked = UnlockableController.IsThisModelUnlocked(ref voxelScriptable);
            this._NewIcon.gameObject.SetActive(false);
            this._PayIcon.gameObject.SetActive(voxelScriptable.IsBuyable && !unlocked);
            this._UnlockableByAdsIco.gameObject.SetActive(!unlocked && voxelScriptable.UnlockableByAds);

            if (voxelScriptable.IsHidden)
            {
                this._Image.color = new Color(1, 0.808f, 0.808f);
            }
            else
            {
                this._Image.color = Color.white;
            }

            foreach (var back in _Backgrounds)
            {
                back.enabled = true;
            }
            
            // The loaded texture arrives through OnTextureLoaded and replaces the VoxelImage
            // texture set above.
            UI.Instance.SetupImageAsync(Scriptable, OnTextureLoaded);

            // Clearing first keeps a single click handler when the same cell is set up again, as
            // happens each time ScrollCellIndex reuses it.
            _Button.onClick.RemoveAllListeners();
            _Button.onClick.AddListener(() =>
            {
                SoundManager.Instance.PlayOKSound();
                OpenScene(voxelScriptable);
            });
        }
    }

    public void OpenScene(VoxelImageScriptable voxelScriptable)
    {
        // Ineligible models open nothing here; CheckIfEligible has already shown the ad offer or
        // the shop when relevant.
        if (CheckIfEligible())
        {
            OpenScene(voxelScriptable, category);
        }
    }

    public static void OpenScene(VoxelImageScriptable voxelScriptable, Category category)
    {
        Resources.UnloadUnusedAssets();
        if (category != null)
        {
            UI.SetLoadedCategory(category.CategoryName);
        }
        else
        {
            // Without a category, an existing CategoryToLoad is kept and only an empty one becomes
            // "UNKNOWN".
            if (string.IsNullOrEmpty(UI.CategoryToLoad)) 
            {
                UI.SetLoadedCategory("UNKNOWN");
            }
        }

        LoadSceneWithModel(voxelScriptable);
        
        // Reported after the scene change is requested; with no subscriber an error is logged
        // instead.
        if (OnNewViewEvt != null)
            OnNewViewEvt(UI.CategoryToLoad, voxelScriptable != null ? voxelScriptable.ImageName : "notset");
        else
            Debug.LogError("--- On new view is null!");

    }

    public static void LoadSceneWithModel(VoxelImageScriptable modelData)
    {
        // The target scene and model are stored on UI before ChangeScene is called with
        // "Gamelogic".
        UI.SceneToLoad = modelData.MainScene;
        UI.Instance.currentPaintedScriptable = modelData;
        UI.Instance.ChangeScene("Gamelogic", true);
    }

    public void ProvideCategory(Category category)
    {
        this.category = category;
    }

    public void ScrollCellIndex(int idx)
    {
        // The null check uses UI's global list even in category mode, where the category's model
        // at the same index then replaces it; ProvideCategory must have run first.
        var scriptable = UI.Instance.GetScriptableVoxel(idx);

        if(scriptable == null)
        {
            return;
        }

        if (_IsCategory)
        {
            scriptable = category.GetScriptableVoxel(idx);
        }

        SetupImageSelectButton(scriptable);
    }

    public string SceneName()
    {
        if (_voxelScriptable != null)
            return _voxelScriptable.MainScene;

        return string.Empty;
    }

    void OnTextureLoaded(Texture texture, bool hasScreenshot = false)
    {
        SetImage(texture, hasScreenshot);
    }

    /// <summary>
    /// hasScreenshot is not used. This needs a prior non-placeholder setup, since _material is created
    /// there.
    /// </summary>
    public void SetImage(Texture texture, bool hasScreenshot = false)
    {
        _Image.texture = texture;
        _material.SetInt("_ShowInGray", 0);
        _isSetup = true;
    }

    /// <summary>
    /// Non-buyable models always pass; buyable ones pass on an active subscription or either unlock
    /// record. Today's released, still locked model instead gets a rewarded-ad offer, and expired
    /// or undefined subscriptions open the shop; both return false.
    /// </summary>
    bool CheckIfEligible()
    {
        if(_voxelScriptable.IsBuyable)
        {
            var subscriptionState = VoxelPainterIAPs.GetSubscriptionState();
            if (subscriptionState == VoxelPainterIAPs.SubscriptionState.active)
            {
                return true;
            }
            else if (PremiumModelUnlocker.IsModelUnlocked(_voxelScriptable.ImageName))
            {
                return true;
            }
            else if (UnlockableController.IsThisModelUnlocked(ref _voxelScriptable))
            {
                return true;
            }
            else if (PremiumModelUnlocker.GetReleasedTodayNotUnlockedModel() == _voxelScriptable.ImageName)
            {
                // Confirming the popup starts the ad; a completed reward raises the unlock event,
                // then a success popup whose confirmation loads the model directly, skipping this
                // check.
                CustomPanelsController.instance.Evt_ShowCustomPanel(PopupType.Success, "Unlock", $"Watch video to unlock this model", () =>
                {
                    UI.Instance.RunRewardedAd(
                        UI.RewardType.DailyPremium,
                        () =>
                        {
                            OnPremiumModelUnlockedEvent?.Invoke(_voxelScriptable.name);
                            CustomPanelsController.instance.Evt_ShowCustomPanel(
                                PopupType.Success,
                                "Success",
                                $"Model unlocked",
                                () =>
                                {
                                    CustomPanelsController.instance.HidePopupPanel();
                                    LoadSceneWithModel(_voxelScriptable);
                                });
                        },
                    () =>
                    {
                        // ignored
                    },
                    OnRewardsFailed,
                    OnRewardsLoaded
                    );
                });
                return false;
            }

            else if(subscriptionState == VoxelPainterIAPs.SubscriptionState.expired || subscriptionState == VoxelPainterIAPs.SubscriptionState.undefined)
            {
                UI.Instance.OpenShopScreen(UI.ShopInvoker.Model, _voxelScriptable.ImageName);
                return false;
            }
        }

        // Also reached by buyable models whose subscription state matches none of the checks
        // above.
        return true;
    }

    private void OnRewardsFailed()
    {
        CustomPanelsController.instance.HidePopupPanel();

        CustomPanelsController.instance.Evt_ShowCustomPanel(
            PopupType.Failure,
            "Failure",
            $"We can't show You advert right now. Try again later",
            null);
    }

    private void OnRewardsLoaded()
    {
        CustomPanelsController.instance.HidePopupPanel();
    }

    public void EnableNewIcon(bool bValue)
    {
        _NewIcon.SetActive(bValue);
    }

    public void EnablePayIcon(bool bValue)
    {
        // Toggles only the Image component, whereas setup toggles its GameObject; both must be on
        // for the icon to show.
        _PayIcon.enabled = bValue;
    }

    void OnDisable()
    {
    }
}
