using System;
using System.Collections.Generic;
using System.Globalization;
using Galnovia.Ads;
using Galnovia.Helpers;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// The menu scene's interface singleton. The menu scene stays loaded under the game: opening a model
/// loads "Gamelogic" additively (which loads the model's own scene, so that is scene 2), and going
/// back unloads both. UI owns the gallery, the screen state used by the back key, the in-game
/// palette and widgets, the shop screen and the ad calls.
/// </summary>
public class UI : MonoBehaviour
{
    public enum ScreenType { MainMenu, Ingame, ExitPopup, ShopScreen, Others, SubMenuAll, Popup }

    public enum RewardType { None, Model, Bucket, DailyPremium, Calendar }

    public enum AdPlacement { Timer }

    /// <summary>
    /// Who opened the shop; its name is reported with subscription checkouts and purchases.
    /// </summary>
    public enum ShopInvoker { Menu, Model, Bucket, Calendar }

    #region Serialized fields

    [Header("Gallery")]
    [SerializeField] private GameObject _MenuCanvas;
    [SerializeField] private CategoryConfig _CategoryConfig;
    [SerializeField] private CategoryView _CategoryView;
    [SerializeField] private LoopScrollRect _NoCategoriesList;
    [SerializeField] private GameObject _DrawingsPanel;
    [SerializeField] private LoopScrollRect _DrawingsList;

    [Header("Game")]
    [SerializeField] private GameObject _GameCanvas;
    [SerializeField] private GameObject _PaintingControls;
    [SerializeField] private GameObject _ShareSection;
    [SerializeField] private GameObject _LoadingCanvas;
    /// <summary>
    /// The content NewUI fills with colour buttons (the same object as NewUI's scroll view content).
    /// </summary>
    [SerializeField] private Transform _PaletteContent;
    [SerializeField] private ColorButton _EraserPrefab;

    public Toggle _BucketToggle;
    public Text BucketCounter;
    public Image BucketPlus;

    [Header("Shop")]
    [SerializeField] private ShopContentAdjuster _ShopScreen;

    #endregion

    #region Static state and events

    private static UI _instance;

    public static UI Instance
    {
        get
        {
            // Set in Awake; looked up if another object's Awake asks first.
            if (_instance == null)
            {
                _instance = FindObjectOfType<UI>();
            }
            return _instance;
        }
    }

    /// <summary>
    /// Name of the model scene that VoxelColorController loads next to "Gamelogic".
    /// </summary>
    public static string SceneToLoad;

    private static string _categoryToLoad;

    public static string CategoryToLoad
    {
        get { return _categoryToLoad; }
    }

    public static string ShopOpenedBy = string.Empty;
    public static string ShopModelClicked = string.Empty;

    /// <summary>
    /// Set when the interstitial timer runs out; painting then asks for an interstitial.
    /// </summary>
    public static bool _AdTimerFinished;

    public static event Action OnMainScreenViewEvt;
    public static event Action<bool> OnShopScreenViewEvt;
    public static event Action<string> OnNewViewEvt;

    public static void SetLoadedCategory(string category)
    {
        _categoryToLoad = category;
    }

    #endregion

    #region Instance state

    private ScreenType _currentScreen = ScreenType.MainMenu;
    private Stack<ScreenType> _previousScreens = new Stack<ScreenType>();

    private List<VoxelImageScriptable> _allImages;
    private List<ColorButton> _colorButtons = new List<ColorButton>();
    private Animator _lastColorAnimator;

    private string _gameScene;
    private bool _inGame;
    private bool _finishedShown;

    private TimedAction _adTimer;

    public VoxelImageScriptable currentPaintedScriptable { get; set; }

    public string CurrentScene => SceneToLoad;

    public CategoryView CategoryView => _CategoryView;

    /// <summary>
    /// Setting a screen puts it over the current one; RestorePreviousScreen goes back to that one.
    /// </summary>
    public ScreenType CurrentOpenedScreen
    {
        get { return _currentScreen; }
        set
        {
            _previousScreens.Push(_currentScreen);
            ApplyScreen(value);
        }
    }

    private List<VoxelImageScriptable> AllImages
    {
        get
        {
            if (_allImages == null)
            {
                _allImages = _CategoryView.GetAllImages();
            }
            return _allImages;
        }
    }

    private static bool IsSubscribed =>
        VoxelPainterIAPs.GetSubscriptionState() == VoxelPainterIAPs.SubscriptionState.active;

    #endregion

    #region Lifecycle

    private void Awake()
    {
        _instance = this;
    }

    private void Start()
    {
        _GameCanvas.SetActive(false);
        _LoadingCanvas.SetActive(false);
        _ShopScreen.gameObject.SetActive(false);
        _DrawingsPanel.SetActive(false);
        _MenuCanvas.SetActive(true);

        _CategoryConfig.Initialize();
        // The plain-list layout shows no category rows.
        _CategoryView.gameObject.SetActive(_CategoryConfig.ShowCategories);
        _CategoryView.Initialize();
        BucketFill.MaxFills = (int)ConfigFloat(RemoteConfigVariables.PROPERTY_BUCKET_USE_COUNT, BucketFill.MaxFills);
        FillList(_NoCategoriesList);

        // Screenshots queued by the tiles are loaded one at a time for as long as the menu lives.
        StartCoroutine(SaveLoadManager.LoadScreenshotsOneByOne());

        SetCurrentScreen(ScreenType.MainMenu);
    }

    private void Update()
    {
        // The interstitial timer only counts while the player is on the painting screen.
        if (_adTimer != null && _currentScreen == ScreenType.Ingame)
        {
            _adTimer.UpdateTimer();
        }
    }

    private void OnDestroy()
    {
        if (_instance == this)
        {
            _instance = null;
        }
    }

    #endregion

    #region Screens

    /// <summary>
    /// MainMenu and Ingame are root screens and forget the history; any other screen goes over the
    /// current one.
    /// </summary>
    public void SetCurrentScreen(ScreenType screen)
    {
        if (screen == ScreenType.MainMenu || screen == ScreenType.Ingame)
        {
            _previousScreens.Clear();
        }
        else
        {
            _previousScreens.Push(_currentScreen);
        }
        ApplyScreen(screen);
    }

    public void RestorePreviousScreen()
    {
        ApplyScreen(_previousScreens.Count > 0
            ? _previousScreens.Pop()
            : (_inGame ? ScreenType.Ingame : ScreenType.MainMenu));
    }

    /// <summary>
    /// Popups are overlays and the painting view is reported by the tile that opens it, so only the
    /// menu, shop, drawings and other screens are reported as views.
    /// </summary>
    private void ApplyScreen(ScreenType screen)
    {
        _currentScreen = screen;

        if (screen == ScreenType.MainMenu)
        {
            OnMainScreenViewEvt?.Invoke();
        }
        if (screen != ScreenType.Ingame && screen != ScreenType.Popup && screen != ScreenType.ExitPopup)
        {
            OnNewViewEvt?.Invoke(screen.ToString());
        }
    }

    #endregion

    #region Gallery

    public VoxelImageScriptable GetScriptableVoxel(int idx)
    {
        List<VoxelImageScriptable> images = AllImages;
        return idx >= 0 && idx < images.Count ? images[idx] : null;
    }

    /// <summary>
    /// Gives the model's saved screenshot (queued, loaded one by one) with true, else its preview
    /// with false.
    /// </summary>
    public void SetupImageAsync(VoxelImageScriptable scriptable, Action<Texture, bool> onLoaded)
    {
        Sprite previewSprite = scriptable.VoxelImagePreview ? scriptable.VoxelImagePreview : scriptable.VoxelImage;
        Texture preview = previewSprite ? previewSprite.texture : null;

        if (!SaveLoadManager.HasScreenshot(scriptable.MainScene))
        {
            onLoaded(preview, false);
            return;
        }

        SaveLoadManager.LoadScreenshot(scriptable.MainScene, texture =>
        {
            if (texture != null)
            {
                onLoaded(texture, true);
            }
            else
            {
                onLoaded(preview, false);
            }
        });
    }

    /// <summary>
    /// Opens or closes the list of all drawings (ScreenType.SubMenuAll).
    /// </summary>
    public void OpenDrawings(bool open)
    {
        if (_DrawingsPanel.activeSelf == open)
        {
            return;
        }

        _DrawingsPanel.SetActive(open);
        if (open)
        {
            FillList(_DrawingsList);
            SetCurrentScreen(ScreenType.SubMenuAll);
        }
        else
        {
            RestorePreviousScreen();
        }
    }

    /// <summary>
    /// A hidden list (the plain list while categories are shown) is left empty.
    /// </summary>
    private void FillList(LoopScrollRect list)
    {
        if (list.gameObject.activeInHierarchy)
        {
            list.totalCount = AllImages.Count;
            list.RefillCells();
        }
    }

    /// <summary>
    /// Tiles set themselves up again: new screenshots, badges after an unlock or a purchase.
    /// </summary>
    private void RefreshGallery()
    {
        _CategoryView.RefreshCategorieScrollRects();
        foreach (LoopScrollRect list in new[] { _NoCategoriesList, _DrawingsList })
        {
            if (list.gameObject.activeInHierarchy)
            {
                list.RefreshCells();
            }
        }
    }

    #endregion

    #region Navigation

    /// <summary>
    /// Leaves the gallery for a game scene. Additive keeps the menu scene (and this object) loaded.
    /// </summary>
    public void ChangeScene(string sceneName, bool additive)
    {
        // Screenshots still queued for the gallery are not needed while playing.
        SaveLoadManager.ResetQueue();

        _gameScene = sceneName;
        _inGame = true;

        _MenuCanvas.SetActive(false);
        _GameCanvas.SetActive(true);
        HideGameUI();
        EnableLoadingCanvas(true);
        SetCurrentScreen(ScreenType.Ingame);

        SceneManager.LoadScene(sceneName, additive ? LoadSceneMode.Additive : LoadSceneMode.Single);
    }

    /// <summary>
    /// Back to the gallery: saves the history and a screenshot when asked (and there is something to
    /// save), unloads the model scene and the game scene, and refreshes the tiles.
    /// </summary>
    public void Evt_BackToMenuButton(bool save)
    {
        if (!_inGame)
        {
            return;
        }

        // A model scene that has not loaded yet has nothing to save.
        if (save && VoxelColorController.Instance && ReplayManager.MoveCount > 0)
        {
            ReplayManager.SaveMap();
            if (!ReplayManager.Instance.isReplaying)
            {
                ReplayManager.MakeScreenshot(string.Empty);
            }
        }

        _inGame = false;
        _ShopScreen.gameObject.SetActive(false);

        // BucketFill adds its listener to this toggle on every game load; the next load adds a new one.
        _BucketToggle.onValueChanged.RemoveAllListeners();
        ClearPalette();
        HideGameUI();
        EnableLoadingCanvas(false);
        _GameCanvas.SetActive(false);

        SceneManager.UnloadSceneAsync(SceneToLoad);
        SceneManager.UnloadSceneAsync(_gameScene);

        _MenuCanvas.SetActive(true);
        SetCurrentScreen(ScreenType.MainMenu);
        if (_DrawingsPanel.activeSelf)
        {
            SetCurrentScreen(ScreenType.SubMenuAll);
        }
        RefreshGallery();
    }

    #endregion

    #region Painting UI

    /// <summary>
    /// Called while the model scene wakes: builds one numbered button per colour (in the order of
    /// the model's colours, so button i is colour i) and an eraser, then starts the session.
    /// </summary>
    public void InitializeColors(Dictionary<Color32, Color32> gray2color)
    {
        ClearPalette();

        List<Color> colors = new List<Color>();
        foreach (Color32 color in gray2color.Values)
        {
            colors.Add(color);
        }
        // NewUI is looked up among active objects; LoadMap decides right after what stays shown.
        _PaintingControls.SetActive(true);
        NewUI.Instance.SetUI(colors);

        for (int i = 0; i < _PaletteContent.childCount; i++)
        {
            ColorButton button = _PaletteContent.GetChild(i).GetComponent<ColorButton>();
            if (button)
            {
                _colorButtons.Add(button);
            }
        }

        ColorButton eraser = Instantiate(_EraserPrefab.gameObject, _PaletteContent, false).GetComponent<ColorButton>();
        eraser.SetupEraser();

        EnableLoadingCanvas(false);
        ReplayManager.LoadMap();
    }

    private void ClearPalette()
    {
        _colorButtons.Clear();
        _lastColorAnimator = null;
        _finishedShown = false;
        // Detached first so the new buttons are the only children once Destroy runs at frame end.
        for (int i = _PaletteContent.childCount - 1; i >= 0; i--)
        {
            Transform child = _PaletteContent.GetChild(i);
            child.SetParent(null);
            Destroy(child.gameObject);
        }
    }

    private ColorButton GetColorButton(int index)
    {
        return index >= 0 && index < _colorButtons.Count ? _colorButtons[index] : null;
    }

    /// <summary>
    /// Marks a colour finished while painting; the button plays its finished animation once.
    /// </summary>
    public static void ColorDone(int index, bool done)
    {
        ColorButton button = Instance.GetColorButton(index);
        if (!button)
        {
            return;
        }

        bool wasDone = button.IsColorDone;
        button.ColorDone(done);
        if (done && !wasDone)
        {
            button.TriggerNewAnimation();
        }
    }

    /// <summary>
    /// Marks a colour finished while the saved moves are replayed, without the animation.
    /// </summary>
    public static void ColorDoneReplay(int index)
    {
        ColorButton button = Instance.GetColorButton(index);
        if (button)
        {
            button.ColorDone(true);
        }
    }

    public static void ColorButtonsSceneReset()
    {
        foreach (ColorButton button in Instance._colorButtons)
        {
            button.ColorDone(false);
        }
        Instance.DisableColorButtonAnimation();
    }

    /// <summary>
    /// Scrolls the palette so that the button of the given colour is in view.
    /// </summary>
    public void SwitchToColor(int index)
    {
        ScrollRect palette = _PaletteContent.GetComponentInParent<ScrollRect>();
        if (palette && _colorButtons.Count > 0)
        {
            palette.horizontalNormalizedPosition = _colorButtons.Count > 1
                ? Mathf.Clamp01(index / (float)(_colorButtons.Count - 1))
                : 0f;
        }
    }

    /// <summary>
    /// Highlights the chosen colour button and takes the highlight off the previous one. Forcing
    /// replays the highlight even when the same button is chosen again.
    /// </summary>
    public void LastColorButtonAnimator(Animator animator, bool forceNewAnimator = false)
    {
        if (_lastColorAnimator && (_lastColorAnimator != animator || forceNewAnimator))
        {
            SetSelected(_lastColorAnimator, false);
        }
        _lastColorAnimator = animator;
        SetSelected(animator, true);
    }

    public void DisableColorButtonAnimation()
    {
        if (_lastColorAnimator)
        {
            SetSelected(_lastColorAnimator, false);
        }
        _lastColorAnimator = null;
    }

    private static void SetSelected(Animator animator, bool selected)
    {
        animator.SetBool("Selected", selected);
        animator.SetTrigger("Animate");
    }

    /// <summary>
    /// The eraser: with no colour chosen the camera goes back to the whole model, so choosing the
    /// next colour zooms in again.
    /// </summary>
    public void Evt_ClearButtonPressed()
    {
        ReplayManager.ResetCameraPostion();
    }

    /// <summary>
    /// Not finished: the palette and bucket. Finished: those hide and the model is celebrated once,
    /// which ends with the share section.
    /// </summary>
    public void ShowGameUI(bool finished)
    {
        _PaintingControls.SetActive(!finished);
        if (!finished)
        {
            _ShareSection.SetActive(false);
            _finishedShown = false;
            return;
        }

        if (_finishedShown)
        {
            return;
        }
        _finishedShown = true;

        Fireworks fireworks = FindObjectOfType<Fireworks>();
        if (fireworks)
        {
            fireworks.StartFireworks();
        }
        else
        {
            ShowShareSection();
        }
    }

    /// <summary>
    /// Hidden during replays and while a locked model waits; the next ShowGameUI(true) celebrates
    /// again (fireworks run once per model, otherwise only the share section shows).
    /// </summary>
    public void HideGameUI()
    {
        _PaintingControls.SetActive(false);
        _ShareSection.SetActive(false);
        _finishedShown = false;
    }

    public void ShowShareSection()
    {
        _ShareSection.SetActive(true);
    }

    /// <summary>
    /// Back from sharing: the finished model with its share section again.
    /// </summary>
    public void ShowShareFinished()
    {
        _PaintingControls.SetActive(false);
        ShowShareSection();
    }

    public void EnableLoadingCanvas(bool enable)
    {
        _LoadingCanvas.SetActive(enable);
    }

    public void Evt_ShareButton()
    {
        ReplayManager.Instance.ShowReplay(true, true);
    }

    public void Evt_ResetButton()
    {
        ReplayManager.ResetMap();
    }

    /// <summary>
    /// The player's first stroke in a model: the interstitial timer starts from
    /// interstitial_start_time the first time, and carries on in later models.
    /// </summary>
    public void PlayerImpressionDrawing()
    {
        if (IsSubscribed)
        {
            return;
        }

        if (_adTimer == null)
        {
            _adTimer = new TimedAction(ConfigFloat(RemoteConfigVariables.PROPERTY_INTERSTITIAL_START_TIME,
                RemoteConfigVariables.VARIABLE_AD_PLACEMENT_START_TIME_VALUE));
            _adTimer.ActionFinishedTimer += () => _AdTimerFinished = true;
        }
    }

    #endregion

    #region Shop

    public void OpenShopScreen(ShopInvoker invoker, string modelName = null)
    {
        ShopOpenedBy = invoker.ToString();
        ShopModelClicked = modelName;

        ConfigureShop();
        if (!_ShopScreen.gameObject.activeSelf)
        {
            _ShopScreen.gameObject.SetActive(true);
            SetCurrentScreen(ScreenType.ShopScreen);
        }
        OnShopScreenViewEvt?.Invoke(IsSubscribed);
    }

    public void Evt_ShopButton()
    {
        OpenShopScreen(ShopInvoker.Menu);
    }

    public void Evt_CloseShopScreen()
    {
        if (!_ShopScreen.gameObject.activeSelf)
        {
            return;
        }
        _ShopScreen.gameObject.SetActive(false);
        RestorePreviousScreen();
    }

    public void Evt_BuySubscription()
    {
        CustomPanelsController panels = MonoSingleton<CustomPanelsController>.instance;
        if (VoxelPainterIAPs.Instance == null)
        {
            panels.Evt_ShowCustomPanel(PopupType.Failure, "Error", "Purchases are not available", null);
            return;
        }

        VoxelPainterIAPs.Instance.BuySubscription(
            (title, message) =>
            {
                Evt_CloseShopScreen();
                if (!_inGame)
                {
                    RefreshGallery();
                }
                else
                {
                    ShowGameUI(false);
                }
                panels.Evt_ShowCustomPanel(PopupType.Success, title, message, null);
            },
            (title, message) => panels.Evt_ShowCustomPanel(PopupType.Failure, title, message, null));
    }

    /// <summary>
    /// Applies the remote config: the screen variant (and the exit icon colour that suits it), the
    /// price on the trial button, the button colours and text, and the close variant.
    /// </summary>
    private void ConfigureShop()
    {
        ShopContentAdjuster.SubScreenType screen;
        switch (ConfigString(RemoteConfigVariables.PROPERTY_SUBSCRIPTION_SCREEN))
        {
            case RemoteConfigVariables.VARIABLE_SUB_SCREEN_VARIANT_BRUSH_WHITE:
                screen = ShopContentAdjuster.SubScreenType.BrushWhite;
                break;
            case RemoteConfigVariables.VARIABLE_SUB_SCREEN_VARIANT_WATERMELON_WHITE:
                screen = ShopContentAdjuster.SubScreenType.WatermelonWhite;
                break;
            case RemoteConfigVariables.VARIABLE_SUB_SCREEN_VARIANT_PICTURES_WHITE:
                screen = ShopContentAdjuster.SubScreenType.PicturesWhite;
                break;
            case RemoteConfigVariables.VARIABLE_SUB_SCREEN_VARIANT_BRUSH_BLUE:
                screen = ShopContentAdjuster.SubScreenType.BrushBlue;
                break;
            case RemoteConfigVariables.VARIABLE_SUB_SCREEN_VARIANT_WHITE_IDYLLA:
                screen = ShopContentAdjuster.SubScreenType.WhiteIdylla;
                break;
            case RemoteConfigVariables.VARIABLE_SUB_SCREEN_VARIANT_COLOR_IDYLLA:
                screen = ShopContentAdjuster.SubScreenType.ColorIdylla;
                break;
            default:
                screen = ShopContentAdjuster.SubScreenType.PaintBrush;
                break;
        }
        bool lightScreen = screen == ShopContentAdjuster.SubScreenType.BrushWhite
            || screen == ShopContentAdjuster.SubScreenType.WatermelonWhite
            || screen == ShopContentAdjuster.SubScreenType.PicturesWhite
            || screen == ShopContentAdjuster.SubScreenType.WhiteIdylla;
        _ShopScreen.SetSubscriptionScreen(screen, lightScreen ? new Color(0.25f, 0.25f, 0.25f) : Color.white);

        _ShopScreen.SetButtonPrice(FirebaseRemoteConfig.GetConfigValue(RemoteConfigVariables.PROPERTY_SHOW_PRICE_TRIAL).BooleanValue);
        _ShopScreen.SetAdditionalColors(ConfigString(RemoteConfigVariables.VARIABLE_SUB_SCREEN_BUTTON_COLOR));
        _ShopScreen.SetButtonTextColors(ConfigString(RemoteConfigVariables.VARIABLE_SUB_SCREEN_BUTTON_TEXT_COLOR));
        _ShopScreen.SetButtonText(ConfigString(RemoteConfigVariables.VARIABLE_SUB_SCREEN_BUTTON_TEXT_STRING));
        _ShopScreen.SetExitType(ConfigString(RemoteConfigVariables.PROPERTY_SUBSCRIPTION_CLOSE_VARIANT));
    }

    private static string ConfigString(string key)
    {
        return FirebaseRemoteConfig.GetConfigValue(key).StringValue ?? string.Empty;
    }

    private static float ConfigFloat(string key, float fallback)
    {
        float value;
        return float.TryParse(ConfigString(key), NumberStyles.Float, CultureInfo.InvariantCulture, out value)
            ? value
            : fallback;
    }

    #endregion

    #region Ads

    /// <summary>
    /// Shows a rewarded video; AdController reports which reward it was for.
    /// </summary>
    public void RunRewardedAd(RewardType type, Action onRewarded, Action onClosed, Action onFailed, Action onLoaded)
    {
        AdController.ShowRewarded(AdIds.ID_VIDEO_AD, type, onRewarded, onClosed, onFailed, onLoaded);
    }

    /// <summary>
    /// True when an interstitial is being shown; subscribers never get one, and an ad that is not
    /// loaded yet is requested and tried again on a later stroke.
    /// </summary>
    public bool ActivateAd(AdPlacement placement, Action onFinished, Action onFailed)
    {
        if (IsSubscribed)
        {
            _AdTimerFinished = false;
            return false;
        }

        Adverts adverts = Adverts.instance;
        if (!adverts.IsInterstitialAvailable(AdIds.ID_INTERSTITIAL_AD))
        {
            return false;
        }

        Debug.Log("[UI] Interstitial shown, placement: " + placement);
        _AdTimerFinished = false;
        EnableLoadingCanvas(true);
        adverts.ShowInterstitial(AdIds.ID_INTERSTITIAL_AD, onFinished, onFailed, null);
        return true;
    }

    public void InterstitialFinishedUI()
    {
        EnableLoadingCanvas(false);
        RestartAdTimer();
    }

    public void FailedToRunAdInGame()
    {
        Debug.LogWarning("[UI] Interstitial failed in game");
        EnableLoadingCanvas(false);
        RestartAdTimer();
    }

    private void RestartAdTimer()
    {
        _AdTimerFinished = false;
        if (_adTimer != null)
        {
            _adTimer.SetTimer(ConfigFloat(RemoteConfigVariables.PROPERTY_INTERSTITIAL_INTERVAL,
                RemoteConfigVariables.VARIABLE_AD_PLACEMENT_INTERVAL_VALUE));
        }
    }

    #endregion
}
