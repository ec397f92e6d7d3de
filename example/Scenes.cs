// The game's scenes and content, built in code as Unity's scene files would hold them: objects, the fields
// the inspector sets, and the button clicks a scene wires. No game logic lives here.
using System;
using System.Collections.Generic;
using System.Linq;
using PicaVoxel;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Purchasing;
using UnityEngine.UI;

public static class Scenes
{
    /// <summary>
    /// FrameTime is one step of 1/60 s. Program advances the engine by this step for touches, keys
    /// and waits.
    /// </summary>
    public const float FrameTime = 1f / 60f;

    /// <summary>
    /// These are set by Content. Advent is also read by the calendar button that Popups wires.
    /// </summary>
    public static VoxelImageScriptable Cat, Dog, Owl, Fox;
    public static CalendarPeriod Advent;
    static Categories s_categories;
    static CalendarScriptable s_calendars;
    /// <summary>
    /// These prefabs are set by Prefabs. The scene builders read them when a scene loads, so
    /// Register must have run first.
    /// </summary>
    static GameObject s_tile, s_row, s_colorButton, s_eraser, s_particle, s_banner, s_rowTile, s_firework1, s_firework2;

    // Registers every scene and makes the content; call after EngineHost.Reset, then load "Splash".
    public static void Register()
    {
        // The price is set for the subscription product that the Splash scene's purchase
        // controller declares.
        StandInStore.SetPrice(VoxelPainterIAPs.SubscriptionID, "$4.99");
        Content();
        Prefabs();
        EngineHost.RegisterScene("Splash", Splash);
        EngineHost.RegisterScene("Menu", Menu);
        EngineHost.RegisterScene("Gamelogic", Gamelogic);
        foreach (var model in Models)
        {
            var art = model;
            // Each model gets a scene named after it, for example "Cat". Content gives each image
            // the same name as its main scene, which links image and scene.
            EngineHost.RegisterScene(art.Scene, () => ModelScene(art));
        }
    }

    // ---------------------------------------------------------------- content

    public class ModelArt
    {
        /// <summary>
        /// Scene is both the scene name and the image name.
        /// </summary>
        public string Scene;
        public string[] Rows;      // one string a row, top row first; a letter a voxel, '.' empty
        /// <summary>
        /// Palette holds only the Colors entries whose letter appears in Rows.
        /// </summary>
        public Dictionary<char, Color32> Palette;
    }

    /// <summary>
    /// Colors maps a letter to a colour, and Program.Cell maps colours back to letters, so the
    /// values must stay distinct. No entry has equal red, green and blue; otherwise Program.Look
    /// and Program.Cell would count it as grey.
    /// </summary>
    public static readonly Dictionary<char, Color32> Colors = new Dictionary<char, Color32>
    {
        { 'r', new Color32(220, 40, 40, 255) }, { 'b', new Color32(40, 80, 220, 255) },
        { 'y', new Color32(240, 210, 30, 255) }, { 'w', new Color32(250, 246, 235, 255) },
        { 'g', new Color32(40, 180, 60, 255) },
    };

    /// <summary>
    /// Rows give width by height at depth 1. Cat is 3×3, Dog, Owl and Fox are 2×2, and each Day
    /// model is 2×1.
    /// </summary>
    public static readonly List<ModelArt> Models = new List<ModelArt>
    {
        Art("Cat", "rrb", "rbb", "yyb"),
        Art("Dog", "ww", "wb"),
        Art("Owl", "gy", "yg"),
        Art("Fox", "rw", "rr"),
        Art("Day1", "bw"), Art("Day2", "yb"), Art("Day3", "gr"),
        Art("Day4", "wr"), Art("Day5", "rg"),
    };

    /// <summary>
    /// Art filters Colors down to the letters that occur in the rows. For example, Cat's "rrb",
    /// "rbb" and "yyb" keep r, b and y but not w or g.
    /// </summary>
    static ModelArt Art(string scene, params string[] rows) =>
        new ModelArt { Scene = scene, Rows = rows, Palette = Colors.Where(c => rows.Any(r => r.Contains(c.Key))).ToDictionary(c => c.Key, c => c.Value) };

    /// <summary>
    /// Image fills the private fields by name as the inspector would. The sprites are blank 8×8
    /// images, and the asset name, image name and main scene share one string.
    /// </summary>
    static VoxelImageScriptable Image(string name, bool buyable = false, bool ads = false)
    {
        var m = ScriptableObject.CreateInstance<VoxelImageScriptable>();
        m.name = name;
        EngineHost.SetField(m, "_ImageName", name);
        EngineHost.SetField(m, "_MainScene", name);
        EngineHost.SetField(m, "_isBuyable", buyable);
        EngineHost.SetField(m, "_unlockableByAds", ads);
        EngineHost.SetField(m, "_isHidden", false);
        EngineHost.SetField(m, "_VoxelImage", Blank(name));
        EngineHost.SetField(m, "_VoxelImagePreview", Blank(name + "Preview"));
        EngineHost.SetField(m, "_BackgroundColor", new Color(0.9f, 0.9f, 1f));
        return m;
    }

    static Sprite Blank(string name)
    {
        // A pivot of Vector2.zero puts the sprite's pivot at its bottom-left corner.
        var sprite = Sprite.Create(new Texture2D(8, 8), new Rect(0, 0, 8, 8), Vector2.zero);
        sprite.name = name;
        return sprite;
    }

    /// <summary>
    /// Category names the asset and its CategoryName, then hands the images to SetCategory as a
    /// list.
    /// </summary>
    static T Category<T>(string name, params VoxelImageScriptable[] images) where T : CategoryScriptable
    {
        var c = ScriptableObject.CreateInstance<T>();
        c.name = name;
        c.CategoryName = name;
        c.SetCategory(name, images.ToList());
        return c;
    }

    static void Content()
    {
        Cat = Image("Cat");
        Dog = Image("Dog", buyable: true);
        Owl = Image("Owl", buyable: true);
        Fox = Image("Fox", ads: true);
        // This makes five images, "Day1" to "Day5", all buyable, one for each day of the calendar.
        var days = Enumerable.Range(1, 5).Select(i => Image("Day" + i, buyable: true)).ToArray();

        Advent = Category<CalendarPeriod>("Advent", days);
        // The period begins two days before today and ends five days after its beginning, one day
        // per image. For example, if today is the 10th, begin is the 8th and end the 13th. Each
        // date is stored as (day, month, year) in a Vector3Int.
        DateTime begin = DateTime.Today.AddDays(-2), end = begin.AddDays(days.Length);
        EngineHost.SetField(Advent, "beginTimeDMY", new Vector3Int(begin.Day, begin.Month, begin.Year));
        EngineHost.SetField(Advent, "endTimeDMY", new Vector3Int(end.Day, end.Month, end.Year));
        Advent.calendarName = "Advent";
        Advent.description = "A picture a day";
        Advent.bannerText = "Advent calendar";
        Advent.theme = Theme();

        // The calendar asset lists the single Advent period.
        s_calendars = ScriptableObject.CreateInstance<CalendarScriptable>();
        EngineHost.SetField(s_calendars, "calendarPeriods", new List<CalendarPeriod> { Advent });

        s_categories = ScriptableObject.CreateInstance<Categories>();
        // Advent also appears as a menu category after "Animals". Among the animals, Dog and Owl
        // are buyable, Fox unlocks by ads, and Cat is neither.
        s_categories.CategoryScriptables.Add(Category<CategoryScriptable3D>("Animals", Cat, Dog, Owl, Fox));
        s_categories.CategoryScriptables.Add(Advent);
    }

    static CalendarTheme Theme() => new CalendarTheme
    {
        backgroundColor = new Color(0.2f, 0.2f, 0.4f), missedTileColor = new Color(0.5f, 0.5f, 0.5f), currentTileColor = Color.yellow,
        futureTileColor = Color.white, missedFontColor = Color.white, futureFontColor = Color.black,
    };

    // ---------------------------------------------------------------- helpers

    static GameObject Go(string name, Transform parent = null, bool active = true)
    {
        // Every object gets a RectTransform, so it fits under UI layouts. SetParent with false
        // keeps the local position and scale rather than the world ones. An object made inactive
        // does not enable its components until it is switched on.
        var go = new GameObject(name, typeof(RectTransform));
        if (parent) go.transform.SetParent(parent, false);
        go.SetActive(active);
        return go;
    }

    /// <summary>
    /// Add puts each component on a new named child object, which is how the labels and images
    /// inside a prefab are built.
    /// </summary>
    static T Add<T>(string name, Transform parent = null) where T : Component => Go(name, parent).AddComponent<T>();

    /// <summary>
    /// Set writes a field by name through EngineHost.SetField. The names must match the game
    /// classes' fields exactly.
    /// </summary>
    static void Set(object target, string field, object value) => EngineHost.SetField(target, field, value);

    /// <summary>
    /// Button also adds an Image to act as the button's graphic. A null onClick leaves the button
    /// with no listener from here.
    /// </summary>
    static Button Button(string name, Transform parent, UnityAction onClick)
    {
        var button = Add<Button>(name, parent);
        button.gameObject.AddComponent<Image>();
        if (onClick != null) button.onClick.AddListener(onClick);
        return button;
    }

    /// <summary>
    /// Particle makes a one-second ParticleSystem whose auto-destruct component has OnlyDeactivate
    /// set.
    /// </summary>
    static GameObject Particle(string name)
    {
        var go = Go(name);
        var ps = go.AddComponent<ParticleSystem>();
        var main = ps.main;
        main.duration = 1f;
        go.AddComponent<CFX_AutoDestructShuriken>().OnlyDeactivate = true;
        return go;
    }

    /// <summary>
    /// The same builder makes the palette button and the eraser. Its icon starts inactive and its
    /// check starts active.
    /// </summary>
    static GameObject ColorButtonObject(string name)
    {
        var go = Go(name);
        var cb = go.AddComponent<ColorButton>();
        Set(cb, "_ButtonImage", go.AddComponent<Image>());
        Set(cb, "_NumberText", Add<Text>("Number", go.transform));
        Set(cb, "_Button", go.AddComponent<Button>());
        Set(cb, "_Animator", go.AddComponent<Animator>());
        Set(cb, "_ButtonIcon", Go("Icon", go.transform, false).AddComponent<Image>());
        Set(cb, "_ButtonCheck", Add<Image>("Check", go.transform));
        return go;
    }

    static GameObject Tile(string name)
    {
        var go = Go(name);
        var t = go.AddComponent<VoxelPaintingImage>();
        Set(t, "_Title", Add<Text>("Title", go.transform));
        var image = Add<RawImage>("Image", go.transform);
        // The RawImage draws with a material on the shader named "UI/Tile".
        image.material = new Material(Shader.Find("UI/Tile"));
        Set(t, "_Image", image);
        Set(t, "_NewIcon", Go("NewIcon", go.transform));
        Set(t, "_UnlockableByAdsIco", Go("AdsIcon", go.transform));
        Set(t, "_PayIcon", Add<Image>("PayIcon", go.transform));
        Set(t, "_Button", go.AddComponent<Button>());
        Set(t, "_Backgrounds", new[] { Add<Image>("Background", go.transform) });
        return go;
    }

    static void Prefabs()
    {
        // Each prefab is made through a builder passed to EngineHost.Prefab.
        s_tile = EngineHost.Prefab(() => Tile("Tile"));
        // A row's cell (calendar rows too) reads its model from its row.
        s_rowTile = EngineHost.Prefab(() => { var go = Tile("RowTile"); Set(go.GetComponent<VoxelPaintingImage>(), "_IsCategory", true); return go; });
        // The row's scroll uses s_rowTile as its cell prefab, so s_rowTile is assigned before this
        // row is built.
        s_row = EngineHost.Prefab(() =>
        {
            var go = Go("CategoryRow");
            var scroll = go.AddComponent<LoopHorizontalScrollRect>();
            scroll.content = Go("Content", go.transform).GetComponent<RectTransform>();
            scroll.prefabSource.prefab = s_rowTile;
            Set(go.AddComponent<Category>(), "_Title", Add<Text>("Title", go.transform));
            return go;
        });
        s_colorButton = EngineHost.Prefab(() => ColorButtonObject("ColorButton"));
        s_eraser = EngineHost.Prefab(() => ColorButtonObject("Eraser"));
        s_particle = EngineHost.Prefab(() => Particle("Particle"));
        s_firework1 = EngineHost.Prefab(() => Particle("Firework1"));
        s_firework2 = EngineHost.Prefab(() => Particle("Firework2"));
        // The banner's button carries its own Image, a ButtonDelayer and a UnivButtonScript, and
        // its label is a Text beneath that button.
        s_banner = EngineHost.Prefab(() =>
        {
            var go = Go("Banner");
            var banner = go.AddComponent<Banner>();
            var right = Add<Image>("Picture", go.transform);
            Set(banner, "_RightSprite", right);
            Set(banner, "_RightSpriteShadow", Add<Image>("Shadow", go.transform));
            Set(banner, "_RightSpritePremiumBadge", Add<Image>("PremiumBadge", go.transform));
            Set(banner, "_Text", Add<Text>("Text", go.transform));
            var univ = Add<UnivButtonScript>("BannerButton", go.transform);
            var button = univ.gameObject.AddComponent<Button>();
            univ.gameObject.AddComponent<ButtonDelayer>();
            Set(univ, "_ButtonImage", univ.gameObject.AddComponent<Image>());
            Set(banner, "_Button", button);
            Set(banner, "_UniversalButton", univ);
            Set(banner, "_ButtonLabel", Add<Text>("Label", univ.transform));
            Set(banner, "_BackgroundColor", Add<Image>("Back", go.transform));
            Set(banner, "_BackgroundColorUpper", Add<Image>("BackUpper", go.transform));
            Set(banner, "_Hearts", Go("Hearts", go.transform));
            return go;
        });
    }

    // ---------------------------------------------------------------- Splash

    static void Splash()
    {
        var firebase = Go("Firebase");
        var remote = firebase.AddComponent<FirebaseRemoteConfig>();
        Set(firebase.AddComponent<FirebaseStartup>(), "_FirebaseRemoteConfig", remote);

        var purchases = Go("Purchases");
        purchases.AddComponent<SubscriptionTextSetter>();
        var subscription = new PurchaseProduct();
        subscription.SetProduct(VoxelPainterIAPs.SubscriptionID, VoxelPainterIAPs.SubscriptionID, "Premium", false);
        var controller = purchases.AddComponent<PurchaseController>();
        Set(controller, "_Products", new List<PurchaseProduct>());
        Set(controller, "_Subscriptions", new List<PurchaseProduct> { subscription });
        purchases.AddComponent<VoxelPainterIAPs>();
        Go("Analytics").AddComponent<GameAnalytics>();
        Go("AppsFlyer").AddComponent<AppsFlyerStartup>();
        Go("Loader").AddComponent<SplashLoader>();
    }

    // ---------------------------------------------------------------- Menu

    static void Menu()
    {
        // UI is created first so that the button actions below can capture it. Its existence is
        // what Program.Start waits for before it switches to fixed steps.
        var ui = Go("UI").AddComponent<UI>();
        var menu = Go("MenuCanvas");

        var carousel = Go("Carousel", menu.transform);
        carousel.AddComponent<Image>();
        var car = carousel.AddComponent<Carousel>();
        // The carousel gets the Banner component of the banner prefab, not the prefab object.
        Set(car, "_BannerPrefab", s_banner.GetComponent<Banner>());
        Set(car, "_Content", Go("Banners", carousel.transform).transform);
        Set(car, "_PremiumText", "Today's premium model");
        Set(car, "_PremiumButtonLabel", "WATCH");
        Set(car, "_PremiumBackgroundColor", new Color(0.4f, 0.2f, 0.6f));
        Set(car, "_PremiumButtonColor", new Color(1f, 0.8f, 0.2f));
        // The premium unlocker draws previews with a material on the shader named "UI/Preview".
        var unlocker = Go("PremiumModelUnlocker").AddComponent<PremiumModelUnlocker>();
        Set(unlocker, "_BannersCarousel3D", car);
        Set(unlocker, "_MaterialForPreviewDisplay", new Material(Shader.Find("UI/Preview")));
        var calendars = Go("Calendars").AddComponent<CalendarContainer>();
        Set(calendars, "_calendar3D", s_calendars);
        Set(calendars, "_defaultTheme", Theme());

        var categoriesLayout = Add<VerticalLayoutGroup>("CategoriesLayout", menu.transform);
        var categoryScroll = Add<ScrollRect>("CategoryScroll", menu.transform);
        var view = Go("CategoryView", categoryScroll.transform).AddComponent<CategoryView>();
        Set(view, "_Categories", s_categories);
        // Category rows come from s_row, and calendar entries in the category view use the row
        // tile, so they read their model from their row.
        Set(view, "_CategoryPrefab", s_row);
        Set(view, "_calendarPrefab", s_rowTile);
        Set(view, "_ContentRectTransform", Go("CategoryContent", menu.transform).GetComponent<RectTransform>());
        Set(view, "_VerticalLayoutGroup", categoriesLayout);
        // The full model list is a nested vertical loop scroll with plain tiles as cells.
        var list = Add<NestedLoopVerticalScrollRect>("AllModelsList", menu.transform);
        list.content = Go("Content", list.transform).GetComponent<RectTransform>();
        list.prefabSource.prefab = s_tile;
        var carouselScroll = Go("CarouselScroll", menu.transform);
        var config = Go("CategoryConfig", menu.transform).AddComponent<CategoryConfig>();
        Set(config, "_Categories", categoriesLayout);
        Set(config, "_CategoryView", view);
        Set(config, "_NoCategories", list.GetComponent<RectTransform>());
        Set(config, "_NoCategoriesScrollRect", list);
        Set(config, "_CarouselScroll", carouselScroll);
        Set(config, "_CarouselScrollContent", Go("CarouselContent", carouselScroll.transform).GetComponent<RectTransform>());
        Set(config, "_Logo", Go("Logo", menu.transform).GetComponent<RectTransform>());
        Set(config, "_InfoButton", Go("InfoButton", menu.transform).GetComponent<RectTransform>());
        Set(config, "_CarouselScrollRect", carouselScroll.AddComponent<ScrollRect>());
        Set(config, "_CategoryScrollRect", categoryScroll);

        // These actions stand for the click events a scene file would wire.
        Button("ShopButton", menu.transform, () => ui.Evt_ShopButton());
        Button("SeeAllButton", menu.transform, () => ui.OpenDrawings(true));
        var drawings = Go("DrawingsPanel", menu.transform);
        // The drawings list sits inside the drawings panel, which UI.OpenDrawings opens and
        // closes.
        var drawingsList = Add<LoopVerticalScrollRect>("DrawingsList", drawings.transform);
        drawingsList.content = Go("Content", drawingsList.transform).GetComponent<RectTransform>();
        drawingsList.prefabSource.prefab = s_tile;
        Button("CloseDrawingsButton", drawings.transform, () => ui.OpenDrawings(false));
        var badge = Go("StartedBadge", menu.transform);
        var notifications = Go("Notifications").AddComponent<NotificationController>();
        Set(notifications, "_StartedMapsBadge", badge);
        Set(notifications, "_StartedMapsCounter", Add<Text>("StartedCount", badge.transform));
        // The info section's subscription text is a separate Text placed directly under the menu
        // canvas.
        Set(Add<InfoSectionTextSetter>("InfoSection", menu.transform), "_subscriptionText", Add<Text>("InfoText", menu.transform));

        // In-game UI
        var game = Go("GameCanvas");
        Button("BackButton", game.transform, () => ui.Evt_BackToMenuButton(true));
        var controls = Go("PaintingControls", game.transform);
        var palette = Add<ScrollRect>("Palette", controls.transform);
        var paletteContent = Go("PaletteContent", palette.transform);
        var newUI = palette.gameObject.AddComponent<NewUI>();
        Set(newUI, "colorButtonPrefab", s_colorButton);
        Set(newUI, "scrollViewContent", paletteContent);
        // The bucket toggle gets an Animator on its own object.
        var bucket = Add<Toggle>("BucketToggle", controls.transform);
        bucket.gameObject.AddComponent<Animator>();
        var counterGroup = Go("BucketCounterGroup", controls.transform);
        Button("ResetButton", controls.transform, () => ui.Evt_ResetButton());
        var share = Go("ShareSection", game.transform);
        Button("ShareButton", share.transform, () => ui.Evt_ShareButton());
        Button("ResetFinishedButton", share.transform, () => ui.Evt_ResetButton());

        // UI's references are filled after every part they point to exists.
        Set(ui, "_MenuCanvas", menu);
        Set(ui, "_CategoryConfig", config);
        Set(ui, "_CategoryView", view);
        Set(ui, "_NoCategoriesList", list);
        Set(ui, "_DrawingsPanel", drawings);
        Set(ui, "_DrawingsList", drawingsList);
        Set(ui, "_GameCanvas", game);
        Set(ui, "_PaintingControls", controls);
        Set(ui, "_ShareSection", share);
        Set(ui, "_LoadingCanvas", Go("LoadingCanvas"));
        Set(ui, "_PaletteContent", paletteContent.transform);
        Set(ui, "_EraserPrefab", s_eraser.GetComponent<ColorButton>());
        Set(ui, "_BucketToggle", bucket);
        Set(ui, "BucketCounter", Add<Text>("BucketCounter", counterGroup.transform));
        Set(ui, "BucketPlus", Add<Image>("BucketPlus", controls.transform));
        // The shop screen is built by Shop, and UI keeps its ShopContentAdjuster.
        Set(ui, "_ShopScreen", Shop(ui));

        // Popups must run after MenuCanvas exists, because it finds that canvas by name to add the
        // calendar button.
        Popups(ui);
        Go("Sound").AddComponent<SoundManager>();
        Go("BackButtonLogic").AddComponent<BackButtonLogic>();
    }

    /// <summary>
    /// The shop has seven sub-screen parents, named as in the list. The price text starts inactive
    /// while the main text is active.
    /// </summary>
    static ShopContentAdjuster Shop(UI ui)
    {
        var shop = Go("ShopScreen");
        var adjuster = shop.AddComponent<ShopContentAdjuster>();
        var screens = new[] { "brush_white_purple", "brush_white", "watermelon_white", "pictures_white", "brush_blue", "white_idylla", "color_idylla" };
        Set(adjuster, "SubScreensParents", screens.Select(s => Go(s, shop.transform)).ToArray());
        Set(adjuster, "ButtonTextMain", new[] { Go("BuyTextMain", shop.transform).GetComponent<RectTransform>() });
        Set(adjuster, "ButtonTextPrice", new[] { Go("BuyTextPrice", shop.transform, false).GetComponent<RectTransform>() });
        Set(adjuster, "_RestorePurchaseGameObjects", new[] { Go("RestoreButton", shop.transform) });
        var buy = Button("BuyButton", shop.transform, () => ui.Evt_BuySubscription());
        Set(adjuster, "_AdditionalColorableItems", new[] { buy.GetComponent<Image>() });
        Set(adjuster, "_AdditionalColorableTexts", new[] { Add<Text>("BuyPrice", buy.transform) });
        Set(adjuster, "_MainButtonTexts", new[] { Add<Text>("BuyLabel", buy.transform) });
        // All three exit buttons close the shop. _TimedDelay is set to 3 seconds.
        var exit = Add<ExitShopIcon>("Exit", shop.transform);
        Set(exit, "_ContinueExit", Button("ContinueButton", exit.transform, () => ui.Evt_CloseShopScreen()).gameObject);
        Set(exit, "_ContinueLabel", Add<Text>("ContinueLabel", exit.transform));
        Set(exit, "_CloseStandardExit", Button("CloseShopButton", exit.transform, () => ui.Evt_CloseShopScreen()).gameObject);
        Set(exit, "_CloseSmallerExit", Button("SmallCloseShopButton", exit.transform, () => ui.Evt_CloseShopScreen()).gameObject);
        Set(exit, "_ColoredGraphics", new Graphic[] { Add<Image>("ExitIcon", exit.transform) });
        Set(exit, "_TimedDelay", 3f);
        Set(adjuster, "_ExitShopIcon", exit);
        // _DeactivateWhenSubscribtionActive_ is given the buy button and an empty set of bottom
        // texts.
        var premiumOnly = Add<DeactivateWhenSubscribtionActive>("PremiumOnly", shop.transform);
        Set(premiumOnly, "ButtonsBuySubscription", new[] { buy.gameObject });
        Set(premiumOnly, "BottomTexts", new RectTransform[0]);
        return adjuster;
    }

    static void Popups(UI ui)
    {
        // Each popup starts inactive and wires its buttons straight to its own methods.
        var popups = Go("Popups").AddComponent<PopupsController>();

        var outOfColors = Go("OutOfColorsPopup", null, false).AddComponent<OutOfColorsPopup>();
        Button("WatchAdButton", outOfColors.transform, outOfColors.Evt_WatchAd);
        Button("PremiumButton", outOfColors.transform, outOfColors.Evt_OpenShop);
        Button("ClosePopupButton", outOfColors.transform, outOfColors.Evt_Close);
        Set(popups, "_outOfColorsPopup", outOfColors);

        var modelForAds = Go("ModelForAdsPopup", null, false).AddComponent<ModelForAdsPopup>();
        // Both ad popups have buttons with the same names. Program.Click takes only active ones,
        // so the popup on show is the one pressed.
        Button("WatchAdButton", modelForAds.transform, modelForAds.Evt_WatchAd);
        Button("PremiumButton", modelForAds.transform, modelForAds.Evt_OpenShop);
        Button("ClosePopupButton", modelForAds.transform, modelForAds.Evt_Close);
        Set(popups, "_modelFoAdsPopup", modelForAds);

        var calendar = Go("CalendarPopup", null, false).AddComponent<CalendarController>();
        // The calendar entry template starts inactive under the inactive calendar popup.
        var tile = Go("CalendarEntry", calendar.transform, false).AddComponent<CalendarImageEntry>();
        Set(tile, "_Background", tile.gameObject.AddComponent<Image>());
        Set(tile, "_Preview", Add<Image>("Preview", tile.transform));
        Set(tile, "_StatusIcon", Add<Image>("Status", tile.transform));
        Set(tile, "_DayText", Add<Text>("Day", tile.transform));
        Set(tile, "_Button", tile.gameObject.AddComponent<Button>());
        var days = Add<LoopVerticalScrollRect>("Days", calendar.transform);
        days.content = Go("Content", days.transform).GetComponent<RectTransform>();
        Set(calendar, "_calendars", s_calendars);
        Set(calendar, "title", Add<Text>("Title", calendar.transform));
        Set(calendar, "infoText", Add<Text>("Info", calendar.transform));
        Set(calendar, "noCalendars", Add<Image>("NoCalendars", calendar.transform));
        Set(calendar, "background", calendar.gameObject.AddComponent<Image>());
        Set(calendar, "scrollRect", days);
        Set(calendar, "_verticalScrollRect", days);
        Set(calendar, "tile", tile);
        Set(calendar, "_layoutGroup", Add<GridLayoutGroup>("Grid", calendar.transform));
        Button("CloseCalendarButton", calendar.transform, () => PopupsController.Instance.HideCalendar());
        Set(popups, "_calendarContainer", calendar);
        // The menu's calendar button opens the period it was set up with, as a scene's click event would.
        Button("CalendarButton", GameObject.Find("MenuCanvas").transform, () => PopupsController.Instance.ShowCalendar(Advent));

        var premium = Go("PremiumOrSthPopup", null, false).AddComponent<PremiumOrSthPopup>();
        Set(premium, "_positiveColor", Color.green);
        Set(premium, "_neutralColor", new Color(0.5f, 0.5f, 0.5f));
        Set(premium, "_negativeColor", Color.red);
        Set(premium, "title", Add<Text>("Title", premium.transform));
        Set(premium, "content", Add<Text>("Content", premium.transform));
        Set(premium, "_premiumButton", Button("PremiumChoiceButton", premium.transform, null));
        Set(premium, "_premiumISC", Add<ImageShaderColor>("PremiumShader", premium.transform));
        Set(premium, "_premiumText", Add<Text>("PremiumText", premium.transform));
        Set(premium, "_otherButton", Button("OtherChoiceButton", premium.transform, null));
        Set(premium, "_otherISC", Add<ImageShaderColor>("OtherShader", premium.transform));
        Set(premium, "_otherText", Add<Text>("OtherText", premium.transform));
        Set(premium, "_closeButton", Button("ClosePremiumButton", premium.transform, null));
        // The popup is inactive, so GetComponentsInChildren needs true to find the
        // ImageShaderColor objects. Each of them then gets an Image.
        premium.GetComponentsInChildren<ImageShaderColor>(true).ToList().ForEach(i => i.gameObject.AddComponent<Image>());
        Set(popups, "_premiumOrSthPopup", premium);

        var panels = Go("CustomPanels").AddComponent<CustomPanelsController>();
        var panel = Go("Panel", panels.transform);
        Set(panels, "_Panel", panel);
        Set(panels, "_Header", Add<Image>("Header", panel.transform));
        Set(panels, "_Title", Add<Text>("PanelTitle", panel.transform));
        Set(panels, "_Message", Add<Text>("PanelMessage", panel.transform));
        Set(panels, "_OkButton", Button("OkButton", panel.transform, null));
        Set(panels, "_CancelButton", Button("CancelButton", panel.transform, null));
        // Four colours are set, one for each panel type, in this order.
        Set(panels, "_TypeColors", new[] { Color.white, Color.green, Color.red, Color.yellow });
    }

    // ---------------------------------------------------------------- Gamelogic

    static void Gamelogic()
    {
        // The main camera sits under a pivot and is tagged MainCamera, so Camera.main, used by
        // Program.VoxelOnScreen, finds it. It is placed at z = −20 and faces the model at the
        // origin.
        var pivot = Go("CameraPivot");
        var camera = Go("MainCamera", pivot.transform);
        camera.tag = "MainCamera";
        camera.transform.position = new Vector3(0, 0, -20);
        var cam = camera.AddComponent<Camera>();
        cam.orthographicSize = 4;
        // The replay camera starts inactive at the same position and size as the main camera.
        var help = Go("ReplayCamera", null, false);
        help.transform.position = new Vector3(0, 0, -20);
        var helpCam = help.AddComponent<Camera>();
        helpCam.orthographicSize = 4;
        help.AddComponent<tw.com.championtek.VirtualCamera>();
        help.AddComponent<SimpleCameraController>();

        var controller = Go("CameraController").AddComponent<ManualOrthoCameraController>();
        Set(controller, "_Camera", cam);
        Set(controller, "_CameraPivot", pivot.transform);
        Set(controller, "_ZoomSpeed", 0.02f);
        Set(controller, "_MaxDistance", 10f);
        Set(controller, "_MinOrthoSize", 1f);
        Set(controller, "_LerpSpeed", 8f);
        // MaxOrthoSize matches the camera's starting orthographic size of 4.
        controller.MaxOrthoSize = 4;

        var animator = Go("CameraAnimator").AddComponent<CameraAnimator>();
        // Every named curve on the camera animator is set to the same linear curve from (0,0) to
        // (1,1).
        foreach (var curve in new[] { "heightCurve", "zoomCurve", "speedMultiplier", "angleInTime", "trackingAngle" })
            Set(animator, curve, new AnimationCurve(new Keyframe(0, 0), new Keyframe(1, 1)));
        Set(animator, "camera", cam);
        Set(animator, "cameraForReplay", helpCam);

        var replay = Go("ReplayManager").AddComponent<ReplayManager>();
        Set(replay, "mainCamera", cam);
        Set(replay, "helpingCamera", helpCam);
        Set(replay, "videoRenderTexture", new RenderTexture(64, 64, 0));
        Set(replay, "screenshotRenderTexture", new RenderTexture(64, 64, 0));
        Set(replay, "cameraController", controller);
        Set(replay, "_simpleCameraController", help.GetComponent<SimpleCameraController>());
        Set(replay, "_cameraAnimator", animator);
        // The replay curve rises linearly from 0 to 360 over the unit range.
        Set(replay, "curve", new AnimationCurve(new Keyframe(0, 0), new Keyframe(1, 360)));
        // The replay's closing animation ends the recording through its animation event.
        var closing = Go("ReplayEndAnimation", null, false);
        closing.AddComponent<AnimationEvent>().Event.AddListener(() => ReplayManager.Instance.FinishRecording());
        Set(replay, "anim", closing);
        Set(replay, "logo", Go("ShareLogo", null, false));

        // The colour controller gets its camera, camera controller, both particle pools and the
        // bucket fill.
        var bucket = Go("BucketFill").AddComponent<BucketFill>();
        var particles = Go("ParticlePool").AddComponent<ObjectPool>();
        Set(particles, "_Prefab", s_particle);
        var startParticles = Go("StartParticlePool").AddComponent<ObjectPool>();
        Set(startParticles, "_Prefab", s_particle);

        // This controller is the component that Program.Look checks to find an open model.
        var colors = Go("VoxelColorController").AddComponent<VoxelColorController>();
        Set(colors, "cam", cam);
        Set(colors, "_CameraController", controller);
        Set(colors, "_ParticlePool", particles);
        Set(colors, "_StartParticlePool", startParticles);
        Set(colors, "_BucketFill", bucket);

        var background = Go("Background");
        background.AddComponent<MeshRenderer>().material = new Material(Shader.Find("Background"));
        Set(background.AddComponent<BackgroundColor>(), "_Color", new Color(0.55f, 0.75f, 0.95f));

        var fireworks = Go("Fireworks").AddComponent<Fireworks>();
        Set(fireworks, "_Fireworks", new[] { s_firework1, s_firework2 });
        // 4410 samples at 44100 Hz make a 0.1 s clip, and the fanfare's 44100 samples make a 1 s
        // clip.
        Set(fireworks, "_FireworksSFX", new[] { AudioClip.Create("pop", 4410, 1, 44100, false) });
        Set(fireworks, "_Fanfare", AudioClip.Create("fanfare", 44100, 1, 44100, false));
        Set(fireworks, "_ButtonAnim", Go("ShareButtonAnimation").AddComponent<Animator>());
    }

    // ---------------------------------------------------------------- one scene per model

    static void ModelScene(ModelArt art)
    {
        var go = Go(art.Scene);
        // The volume is width by height voxels and one voxel deep.
        var volume = go.AddComponent<Volume>();
        int height = art.Rows.Length, width = art.Rows[0].Length;
        volume.Setup(width, height, 1);
        volume.Material = new Material(Shader.Find("Voxel"));
        var keys = art.Palette.Keys.ToList();
        var parameters = go.AddComponent<VoxelObjectParameters>();
        parameters.AvailableColors = keys.Select(k => (Color)art.Palette[k]).ToList();
        // The i-th palette key gets grey 60 + 40·i. For Cat, r, b and y get 60, 100 and 140. With
        // at most five keys the top value is 220, which fits in a byte.
        parameters.GrayedColors = keys.Select((k, i) => (Color)new Color32((byte)(60 + 40 * i), (byte)(60 + 40 * i), (byte)(60 + 40 * i), 255)).ToList();
        // ColorCount counts each key's letters across all rows. For Cat that is r 3, b 4 and y 2,
        // which makes 9.
        parameters.ColorCount = keys.Select(k => art.Rows.Sum(r => r.Count(c => c == k))).ToList();
        parameters.VisibleVoxels = new List<Vector3Int>();
        for (int y = 0; y < height; y++)
            for (int x = 0; x < width; x++)
            {
                // Rows are top first while volume y rises, so y = 0 reads the last row. For Cat, y
                // = 0 reads "yyb".
                char c = art.Rows[height - 1 - y][x];
                if (c == '.') continue;
                // Each voxel is set active with its palette colour, and its position is added to
                // VisibleVoxels.
                volume.Frames[0].SetVoxelAtArrayPosition(x, y, 0, new Voxel { State = VoxelState.Active, Color = art.Palette[c] });
                parameters.VisibleVoxels.Add(new Vector3Int(x, y, 0));
            }
        // The colourable count equals the number of set voxels, 9 for Cat.
        parameters.ColorableVoxelsCount = parameters.VisibleVoxels.Count;
        parameters.ZoomInOnPreview = 1f;
        Set(parameters, "_ObjectVolume", volume);
    }
}

// An animation clip's event: raised once when the clip's object is switched on (the clip has no length here);
// the clip's last key switches the object off again, so the next switch-on plays it anew.
public class AnimationEvent : MonoBehaviour
{
    /// <summary>
    /// Scene builders add the listeners here; for example, Gamelogic adds
    /// ReplayManager.FinishRecording.
    /// </summary>
    public UnityEvent Event = new UnityEvent();

    void OnEnable() { Event.Invoke(); gameObject.SetActive(false); }
}
