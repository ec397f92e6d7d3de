/*
 * Exercises single MonoBehaviours by assembling minimal GameObjects, writing their private
 * serialized fields with EngineHost.SetField, and then activating them or stepping the engine.
 * Objects that need fields before Awake or OnEnable are created inactive and switched on only
 * after setup. Vector results are compared within a distance of 1e-3, because transform arithmetic
 * rarely gives exact floats.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Xunit;

// Small components, one test each.
public class ComponentsTests
{
    // A GameObject that stays asleep until activated, so fields can be set before Awake/OnEnable.
    static GameObject Asleep(string name, params Type[] components)
    {
        var go = new GameObject(name);
        // Deactivating before AddComponent makes Unity postpone Awake and OnEnable of each added
        // component until SetActive(true).
        go.SetActive(false);
        foreach (Type t in components) go.AddComponent(t);
        return go;
    }

    static T Ui<T>(string name, Transform parent = null) where T : Component
    {
        // The RectTransform is given at construction so UI components attach to a UI transform.
        // SetParent with false keeps local values instead of world ones.
        var go = new GameObject(name, typeof(RectTransform));
        if (parent != null) go.transform.SetParent(parent, false);
        return go.AddComponent<T>();
    }

    static Camera NewCamera(string name, string tag = "Untagged")
    {
        // Tagging a camera "MainCamera" is what makes Camera.main return it; other cameras default
        // to "Untagged".
        var go = new GameObject(name) { tag = tag };
        return go.AddComponent<Camera>();
    }

    static void Near(Vector3 expected, Vector3 actual) => Assert.True((expected - actual).magnitude < 1e-3f, $"expected {expected}, got {actual}");

    [Fact]
    public void Banner_InitializeFromData_SetsContentShadowBadgeAndClick()
    {
        Fresh.World();
        var banner = new GameObject("Banner").AddComponent<Banner>();
        Transform root = banner.transform;
        Image sprite = Ui<Image>("Right", root), shadow = Ui<Image>("Shadow", root), badge = Ui<Image>("Badge", root);
        var button = Ui<Button>("Univ", root);
        button.gameObject.AddComponent<ButtonDelayer>();
        var univ = button.gameObject.AddComponent<UnivButtonScript>();
        var buttonImage = button.gameObject.AddComponent<Image>();
        EngineHost.SetField(univ, "_ButtonImage", buttonImage);
        var hearts = new GameObject("Hearts");
        var fields = new Dictionary<string, object>
        {
            ["_RightSprite"] = sprite, ["_RightSpriteShadow"] = shadow, ["_RightSpritePremiumBadge"] = badge,
            ["_Text"] = Ui<Text>("Text", root), ["_ButtonLabel"] = Ui<Text>("Label", root), ["_BackgroundColor"] = Ui<Image>("Bg", root),
            ["_BackgroundColorUpper"] = Ui<Image>("BgUp", root), ["_Hearts"] = hearts, ["_UniversalButton"] = univ,
        };
        foreach (var f in fields) EngineHost.SetField(banner, f.Key, f.Value);
        // The shadow starts inactive and the badge at scale 1, so the assertions below show that
        // InitializeBanner changed them.
        shadow.gameObject.SetActive(false);
        badge.transform.localScale = Vector3.one;
        int clicks = 0;
        var data = new BannerData
        {
            Text = "Daily model", ButtonLabel = "Open", ButtonColor = Color.red, BackgroundColor = Color.green,
            RightSprite = Sprite.Create(new Texture2D(4, 4), new Rect(0, 0, 4, 4), Vector2.zero),
            Postion = new Vector3(5, 6, 0), Scale = new Vector3(1, 1, 0), ZRotation = 30, BannerType = BannerType.MODEL_PREV,
            HasButton = true, HasHearts = false, AddPremiumIcon = true, BannerTime = 7, OnClick = new UnityEvent(),
        };
        data.OnClick.AddListener(() => clicks++);

        banner.InitializeBanner(data, 3);

        // The text is expected in upper case ("Daily model" becomes "DAILY MODEL"), while the
        // button label is expected unchanged.
        Assert.Equal(("DAILY MODEL", "Open", 7f, 3), (((Text)fields["_Text"]).text, ((Text)fields["_ButtonLabel"]).text, banner.BannerTime, banner.GetBannerID()));
        Assert.Equal((true, false), (button.gameObject.activeSelf, hearts.activeSelf));
        Assert.Equal((Color.red, Color.green), (buttonImage.color, ((Image)fields["_BackgroundColorUpper"]).color));
        Assert.Same(data.RightSprite, sprite.sprite);
        Near(new Vector3(2, 2, 1), sprite.transform.localScale);
        Assert.True(shadow.gameObject.activeSelf);
        Assert.Same(data.RightSprite, shadow.sprite);
        Near(new Vector3(16, -5, 0), shadow.transform.localPosition);
        Near(new Vector3(2, 2, 1), shadow.transform.localScale);
        Assert.Equal(30f, shadow.transform.localRotation.eulerAngles.z, 3);
        Assert.True(badge.gameObject.activeSelf);
        // The badge is expected to shrink from scale 1 to 0.5 on x and y.
        Near(new Vector3(0.5f, 0.5f, 1), badge.transform.localScale);

        button.onClick.Invoke();
        // The button goes through ButtonDelayer, so the banner's OnClick has not fired right after
        // the click. After 0.3 s of engine time it has fired exactly once.
        Assert.Equal(0, clicks);
        EngineHost.Run(0.3f);
        Assert.Equal(1, clicks);
    }

    [Fact]
    public void PremiumOrSthPopup_ShowPopup_ColoursByState_ReplacesOldActions_CloseHidesAndCallsItsAction()
    {
        Fresh.World();
        var parent = new GameObject("Canvas");
        // The parent is inactive, so the popup is never active in the hierarchy. The closing check
        // therefore reads activeSelf.
        parent.SetActive(false);
        var popup = new GameObject("Popup").AddComponent<PremiumOrSthPopup>();
        popup.transform.SetParent(parent.transform, false);
        Transform r = popup.transform;
        Color pos = Color.green, neu = Color.yellow, neg = Color.red;
        Button premium = Ui<Button>("P", r), other = Ui<Button>("O", r), close = Ui<Button>("C", r);
        ImageShaderColor pIsc = Ui<Image>("PI", r).gameObject.AddComponent<ImageShaderColor>();
        ImageShaderColor oIsc = Ui<Image>("OI", r).gameObject.AddComponent<ImageShaderColor>();
        Text title = Ui<Text>("T", r), pText = Ui<Text>("PT", r), oText = Ui<Text>("OT", r);
        var fields = new Dictionary<string, object>
        {
            ["_positiveColor"] = pos, ["_neutralColor"] = neu, ["_negativeColor"] = neg, ["title"] = title,
            ["content"] = Ui<Text>("Ct", r), ["_premiumButton"] = premium, ["_premiumISC"] = pIsc, ["_premiumText"] = pText,
            ["_otherButton"] = other, ["_otherISC"] = oIsc, ["_otherText"] = oText, ["_closeButton"] = close,
        };
        foreach (var f in fields) EngineHost.SetField(popup, f.Key, f.Value);
        var calls = new List<string>();
        PremiumOrSthPopup.PremiumOrSthSettings Settings(string tag, PremiumOrSthPopup.ButtonState p, PremiumOrSthPopup.ButtonState o) =>
            new PremiumOrSthPopup.PremiumOrSthSettings(p, o, tag, "c", "Go premium", "Watch ad",
                () => calls.Add(tag + " premium"), () => calls.Add(tag + " other"), () => calls.Add(tag + " close"));

        popup.ShowPopup(Settings("first", PremiumOrSthPopup.ButtonState.Positive, PremiumOrSthPopup.ButtonState.Negative));
        Assert.Equal((pos, neg), (pIsc.color, oIsc.color));
        // Showing the popup a second time must replace both colours and every text, not keep the
        // first settings.
        popup.ShowPopup(Settings("second", PremiumOrSthPopup.ButtonState.Neutral, PremiumOrSthPopup.ButtonState.Positive));
        Assert.Equal((neu, pos), (pIsc.color, oIsc.color));
        Assert.Equal(("second", "Go premium", "Watch ad"), (title.text, pText.text, oText.text));

        premium.onClick.Invoke();
        other.onClick.Invoke();
        close.onClick.Invoke();
        // Only the "second" actions are recorded, so each ShowPopup replaces the button listeners
        // instead of adding to them.
        Assert.Equal(new[] { "second premium", "second other", "second close" }, calls);
        Assert.False(popup.gameObject.activeSelf);
    }

    [Fact]
    public void PulseColor_StepsToTargetAndBack()
    {
        Fresh.World();
        GameObject go = Asleep("Pulse", typeof(Image));
        // The image is black before PulseColor is added, and the object stays asleep until _To and
        // _Speed are set.
        go.GetComponent<Image>().color = Color.black;
        var pulse = go.AddComponent<PulseColor>();
        EngineHost.SetField(pulse, "_To", Color.white);
        EngineHost.SetField(pulse, "_Speed", 0.25f);
        go.SetActive(true);

        var reds = new List<float>();
        for (int i = 0; i < 12; i++) { EngineHost.Step(1 / 30f); reds.Add(go.GetComponent<Image>().color.r); }

        // Red rises by exactly 0.25 per frame even though each frame is 1/30 s, so _Speed is
        // applied per step, not per second, which would be only about 0.008.
        Assert.Equal(new[] { 0f, 0.25f, 0.5f, 0.75f, 1f }, reds.GetRange(0, 5));
        int white = reds.IndexOf(1f);
        // After reaching white the colour turns back, passing 0.75 and reaching 0 again within the
        // 12 frames.
        Assert.Contains(0f, reds.GetRange(white, reds.Count - white));
        Assert.Contains(0.75f, reds.GetRange(white, reds.Count - white));
    }

    [Fact]
    public void ScreenCarousel_SlidesOneScreenLeft_IgnoringCallsDuringTheSlide()
    {
        Fresh.World();
        new GameObject("UI").AddComponent<UI>().enabled = false;   // hosts the coroutine; its Start is not wanted here
        var carousel = new GameObject("Carousel", typeof(RectTransform)).AddComponent<ScreenCarousel>();

        carousel.Evt_NextPage();
        EngineHost.Step(1 / 30f);
        // This call comes one frame into the slide, so it is ignored: after 3 s the carousel sits
        // one screen left (-Screen.width), not two.
        carousel.Evt_NextPage();
        EngineHost.Run(3f);
        Assert.Equal(-Screen.width, carousel.transform.localPosition.x, 0);

        carousel.Evt_NextPage();
        EngineHost.Run(3f);
        Assert.Equal(-2 * Screen.width, carousel.transform.localPosition.x, 0);

        // The reset is checked on anchoredPosition, which returns to zero at once without any
        // stepping.
        carousel.ResetToFirstScreen();
        Assert.Equal(Vector2.zero, ((RectTransform)carousel.transform).anchoredPosition);
    }

    [Fact]
    public void ActivateOnClick_SwitchesEveryListedObjectOn()
    {
        Fresh.World();
        // a starts inactive and b active, so the test covers switching on an inactive object and
        // leaving an active one on.
        GameObject a = Asleep("a"), b = new GameObject("b");
        var activator = new GameObject("btn").AddComponent<ActivateOnClick>();
        EngineHost.SetField(activator, "_objectsToActivate", new List<GameObject> { a, b });

        activator.ActivateAll();

        Assert.True(a.activeSelf && b.activeSelf);
    }

    [Fact]
    public void GetVersion_ShowsTheAppVersion()
    {
        Fresh.World();
        var go = new GameObject("Version", typeof(RectTransform), typeof(Text), typeof(GetVersion));
        // No frame is stepped, so the text must already be set by the time the GameObject
        // constructor returns, that is, during Awake or OnEnable.
        Assert.Equal("v. " + Application.version, go.GetComponent<Text>().text);
    }

    [Fact]
    public void InfoSectionTextSetter_OnEnable_ShowsTheSubscriptionText()
    {
        Fresh.World();
        GameObject go = Asleep("Info", typeof(InfoSectionTextSetter));
        var text = Ui<Text>("Terms");
        EngineHost.SetField(go.GetComponent<InfoSectionTextSetter>(), "_subscriptionText", text);
        // Activation triggers OnEnable, which writes the shared subscription text into the
        // assigned Text.
        go.SetActive(true);
        Assert.Equal(SubscriptionTextSetter.SubscriptionText, text.text);
    }

    [Fact]
    public void LogoToCorner_FollowsTargetScaledByCameraSize()
    {
        Fresh.World();
        var target = Ui<Image>("Corner").transform;
        target.position = new Vector3(100, 50, 0);
        target.localScale = new Vector3(2, 2, 2);
        Camera cam = NewCamera("Cam");
        cam.orthographicSize = 15;
        GameObject logo = Asleep("Logo", typeof(LogoToCorner));
        EngineHost.SetField(logo.GetComponent<LogoToCorner>(), "targetTransform", target);
        EngineHost.SetField(logo.GetComponent<LogoToCorner>(), "camera", cam);
        logo.SetActive(true);

        // One step is enough for the logo to take the target's position and a scale derived from
        // the target and the camera's orthographic size.
        EngineHost.Step(1 / 30f);

        Near(new Vector3(100, 50, 0), logo.transform.position);
        Near(new Vector3(0.7f, 0.7f, 0.7f), logo.transform.localScale);
    }

    [Fact]
    public void UIPositioner_CopiesWorldPoseAndSize_OrWaitsForItsController()
    {
        Fresh.World();
        // Each positioner copies a source posed at (10, 20, 0), rotated 30° and scaled (2, 3, 1)
        // onto a target parented under a holder at (5, 5, 0).
        UIPositioner Make(bool requiresController, out Transform target)
        {
            var holder = new GameObject("Holder");
            holder.transform.position = new Vector3(5, 5, 0);
            target = Ui<Image>("Target", holder.transform).transform;
            var go = new GameObject("Source", typeof(RectTransform));
            go.SetActive(false);
            go.transform.position = new Vector3(10, 20, 0);
            go.transform.rotation = Quaternion.Euler(0, 0, 30);
            go.transform.localScale = new Vector3(2, 3, 1);
            var p = go.AddComponent<UIPositioner>();
            EngineHost.SetField(p, "_Target", target);
            EngineHost.SetField(p, "_OverwriteRect", true);
            EngineHost.SetField(p, "_RequiresController", requiresController);
            go.SetActive(true);
            return p;
        }
        UIPositioner free = Make(false, out Transform freeTarget);
        UIPositioner led = Make(true, out Transform ledTarget);

        EngineHost.Step(1 / 30f);

        Near(new Vector3(10, 20, 0), freeTarget.position);
        // Local position is the world position minus the holder's: (10, 20, 0) − (5, 5, 0) = (5,
        // 15, 0).
        Near(new Vector3(5, 15, 0), freeTarget.localPosition);
        Near(new Vector3(2, 3, 1), freeTarget.localScale);
        Assert.Equal(30f, freeTarget.rotation.eulerAngles.z, 3);
        // With _OverwriteRect set, the target's sizeDelta becomes the full screen size.
        Assert.Equal(new Vector2(Screen.width, Screen.height), ((RectTransform)freeTarget).sizeDelta);
        Assert.False(free.RequiresControllerAndIsEnabled);

        Assert.True(led.RequiresControllerAndIsEnabled);
        // The positioner that requires a controller does nothing on its own frame, so its target
        // stays at the holder's origin until LateUpdateArtificial copies the pose.
        Near(new Vector3(5, 5, 0), ledTarget.position);
        led.LateUpdateArtificial();
        Near(new Vector3(10, 20, 0), ledTarget.position);
    }

    [Theory]
    [InlineData(512, false)]
    [InlineData(4096, true)]
    public void DisableAnimationOnWeakDevice_StopsTheAnimatorOnlyUnder900MB(int memory, bool animated)
    {
        Fresh.World();
        // The reported memory decides the outcome: the 512 row expects the Animator disabled on
        // enable, and the 4096 row expects it left running.
        EngineHost.SetDevice(memory, "Android OS 10 / API-29");
        GameObject go = Asleep("Anim", typeof(Animator), typeof(DisableAnimationOnWeakDevice));
        EngineHost.SetField(go.GetComponent<DisableAnimationOnWeakDevice>(), "_Animator", go.GetComponent<Animator>());
        go.SetActive(true);
        Assert.Equal(animated, go.GetComponent<Animator>().enabled);
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void CFX_AutoDestructShuriken_RemovesTheEffectOnceParticlesDie(bool onlyDeactivate)
    {
        Fresh.World();
        GameObject go = Asleep("Fx", typeof(ParticleSystem));
        var ps = go.GetComponent<ParticleSystem>().main;
        ps.duration = 1f;
        go.AddComponent<CFX_AutoDestructShuriken>().OnlyDeactivate = onlyDeactivate;
        go.SetActive(true);

        // With a 1 s duration the effect is still there at 0.9 s; after 2.9 s in total it must be
        // gone.
        EngineHost.Run(0.9f);
        Assert.True(go != null && go.activeSelf);
        EngineHost.Run(2f);

        // Unity's overloaded == reports a destroyed object as null, which distinguishes destroying
        // the object from only deactivating it.
        if (onlyDeactivate) Assert.True(go != null && !go.activeSelf);
        else Assert.True(go == null);
    }

    [Fact]
    public void ToastMessage_ShowsTheTextOnAndroid()
    {
        Fresh.World();
        var logs = new List<string>();
        Application.logMessageReceived += (text, stack, type) => logs.Add(text);
        ToastMessage.ShowToast("Saved!");
        // Outside a device the toast appears as a log line in the form "[Android] Toast: "
        // followed by the text.
        Assert.Contains("[Android] Toast: Saved!", logs);
    }

    [Fact]
    public void TestConvertCamera_SetsPerspectiveFovToTheCornerAngle()
    {
        Fresh.World();
        var model = new GameObject("Model");
        // The model at (2, 1, 0) has a Holder/Chunks child chain, which the converter is expected
        // to find when it is created.
        model.transform.position = new Vector3(2, 1, 0);
        var holder = new GameObject("Holder");
        holder.transform.SetParent(model.transform, false);
        var chunks = new GameObject("Chunks");
        chunks.transform.SetParent(holder.transform, false);
        Camera cam = NewCamera("Main", "MainCamera");
        cam.transform.position = new Vector3(0, 0, -10);

        new GameObject("Converter").AddComponent<TestConvertCamera>();

        // c0 and c1 are opposite corners of a unit cube centred on the model, at (2, 1, 0) ± 0.5.
        // The expected field of view is the angle between the camera-to-corner vectors: acos of
        // their dot product over the product of their lengths, converted to degrees.
        Vector3 c0 = new Vector3(1.5f, 0.5f, 0.5f) - cam.transform.position, c1 = new Vector3(2.5f, 1.5f, -0.5f) - cam.transform.position;
        double angle = Math.Acos(Vector3.Dot(c0, c1) / (c0.magnitude * c1.magnitude)) * 180 / Math.PI;
        Assert.False(cam.orthographic);
        Assert.Equal(angle, cam.fieldOfView, 2);
    }

    [Fact]
    public void CameraAnimator_ZoomsFromTheStartSize_MirrorsReplayCamera_FinishesAfterFourSeconds()
    {
        Fresh.World();
        Camera cam = NewCamera("Main"), replay = NewCamera("Replay");
        cam.orthographicSize = 10;
        cam.transform.position = new Vector3(1, 2, -20);
        var model = new GameObject("Model");
        GameObject go = Asleep("Animator", typeof(CameraAnimator));
        var animator = go.GetComponent<CameraAnimator>();
        EngineHost.SetField(animator, "camera", cam);
        EngineHost.SetField(animator, "cameraForReplay", replay);
        // Both curves are flat over 4 s, zoom at 1 and angle at 90, so results at 2 s and after 4
        // s depend only on the start size and the target size of 3.
        EngineHost.SetField(animator, "zoomCurve", new AnimationCurve(new Keyframe(0, 1), new Keyframe(4, 1)));
        EngineHost.SetField(animator, "angleInTime", new AnimationCurve(new Keyframe(0, 90), new Keyframe(4, 90)));
        go.SetActive(true);

        animator.SetTarget(model, 3);
        animator.AnimateCamera();
        EngineHost.Run(2f);

        Assert.False(animator.Finished);
        Assert.Equal(12f, cam.orthographicSize, 3);
        Assert.Equal(9f, replay.orthographicSize, 3);
        // The replay camera is expected to sit exactly where the main camera is while keeping its
        // own size of 9 against the main camera's 12.
        Near(cam.transform.position, replay.transform.position);
        Assert.Equal(90f, model.transform.localRotation.eulerAngles.y, 2);

        // 4.5 s in total passes the curves' 4 s end, so Finished is true and the size holds at 12.
        EngineHost.Run(2.5f);
        Assert.True(animator.Finished);
        Assert.Equal(12f, cam.orthographicSize, 3);
    }

    [Fact]
    public void BackgroundColor_PlacedBehindModel_FadesMeshAndCamerasToItsColour()
    {
        Fresh.World();
        Camera main = NewCamera("Main", "MainCamera"), helper = NewCamera("Helper");
        // ReplayManager is set up asleep so its cameras are assigned before it wakes; the
        // background later colours both of them.
        GameObject rm = Asleep("Replay", typeof(ReplayManager));
        EngineHost.SetField(rm.GetComponent<ReplayManager>(), "mainCamera", main);
        EngineHost.SetField(rm.GetComponent<ReplayManager>(), "helpingCamera", helper);
        rm.SetActive(true);
        GameObject go = Asleep("Background", typeof(MeshRenderer), typeof(BackgroundColor));
        go.GetComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Unlit/Color"));
        var target = new Color(0.2f, 0.4f, 0.6f, 1f);
        EngineHost.SetField(go.GetComponent<BackgroundColor>(), "_Color", target);
        go.SetActive(true);

        EngineHost.Step(1 / 60f);
        var bg = BackgroundColor.Instance;
        Assert.Same(go.GetComponent<BackgroundColor>(), bg);
        // After one step the background sits at (0, -10, 500) at scale 5000, and its mesh colour
        // starts white.
        Near(new Vector3(0, -10, 500), go.transform.position);
        Near(Vector3.one * 5000, go.transform.localScale);
        Assert.Equal(Color.white, go.GetComponent<MeshRenderer>().material.GetColor("_Color"));

        bg.ColorizeBackground();
        EngineHost.Run(1.5f, 1 / 60f);
        Assert.Equal(target, go.GetComponent<MeshRenderer>().material.GetColor("_Color"));
        Assert.Equal(target, main.backgroundColor);
        Assert.Equal(target, helper.backgroundColor);

        bg.ResetBackgroundColor();
        // The reset turns only the mesh white again; the cameras keep the faded colour.
        Assert.Equal(Color.white, go.GetComponent<MeshRenderer>().material.GetColor("_Color"));
        Assert.Equal(target, main.backgroundColor);
    }

    [Fact]
    public void ImageProcessor_Properties_ReadSpriteSizes()
    {
        Fresh.World();
        GameObject go = Asleep("Processor", typeof(ImageProcessor));
        var processor = go.GetComponent<ImageProcessor>();
        var dest = Ui<Image>("Dest");
        dest.material = new Material(Shader.Find("Custom/Numbers"));
        EngineHost.SetField(processor, "_destContainer", dest);
        // The texture is 512×256 but the sprite rect is 300×200. LongestResolution reads the
        // texture's longer side (512), while Resolution reads the rect.
        processor.Source = Sprite.Create(new Texture2D(512, 256), new Rect(0, 0, 300, 200), Vector2.zero);
        go.SetActive(true);

        Assert.Same(processor, ImageProcessor.Instance);
        Assert.Equal(512, processor.LongestResolution);
        Assert.Equal(new Vector2(300, 200), processor.Resolution);
        processor.Source = Sprite.Create(new Texture2D(128, 512), new Rect(0, 0, 128, 512), Vector2.zero);
        // With a 128×512 texture the answer is again 512, so the height counts when it is the
        // longer side.
        Assert.Equal(512, processor.LongestResolution);
    }
}
