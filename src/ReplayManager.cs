/*
 * Records each voxel the player colors as an ordered list of positions, saves and loads that list
 * per map, and replays it by revealing the recorded voxels over about one second. One scene
 * component holds the list, and static members reach it through Instance. LoadMap reads the saved
 * list, sets the colored flag, starts a replay without recording and schedules a 30-second
 * autosave. A recorded replay first checks Android storage permission. It then drives a
 * VirtualCamera recorder on the helping camera, or takes a screenshot on API-19 systems, and
 * passes the resulting file to NativeShare. AddMove appends moves, and once the count reaches the
 * colorable total it colors the model, saves, and marks the map finished.
 */
using Galnovia.Helpers;
using PicaVoxel;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;
using tw.com.championtek;

public class ReplayManager : MonoBehaviour
{
    #region SINGLETON
    private static ReplayManager _instance;

    /// <summary>
    /// Finds the first ReplayManager in the loaded scenes on first access and empties its voxel
    /// list. If none exists, the lookup returns null and the Clear call throws.
    /// </summary>
    public static ReplayManager Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = FindObjectOfType<ReplayManager>();
                // saved voxels are now loaded with LoadMap (dependency on current map name)
                _instance.voxels.Clear();
            }

            return _instance;
        }
    }

    /// <summary>
    /// Raised by ShareReplay with the current map name and UI.CategoryToLoad.
    /// </summary>
    public static event Action<string, string> OnVideoShared;
    /// <summary>
    /// Raised by CheckRevealedVoxels only when _imageColored turns from false to true, so it fires
    /// once per load of a finished map.
    /// </summary>
    public static event Action<string, string> OnModelColoredEvt;

    #endregion SINGLETON

    #region SERIALIZED FIELDS

    [SerializeField]
    private Camera mainCamera;

    [SerializeField]
    private Camera helpingCamera;

    [SerializeField]
    private RenderTexture videoRenderTexture;

    [SerializeField]
    private RenderTexture screenshotRenderTexture;

    [SerializeField]
    private ManualOrthoCameraController cameraController;

    [SerializeField]
    private SimpleCameraController _simpleCameraController;

    [SerializeField]
    private CameraAnimator _cameraAnimator;

    [SerializeField]
    private AnimationCurve curve;

    #endregion SERIALIZED FIELDS

    #region CONSTANTS

    private const string STORAGE_PERMISSION = "android.permission.WRITE_EXTERNAL_STORAGE";

    private const string BLEACH_PARAM = "_Bleach";

    #endregion CONSTANTS

    #region FIELDS

    private bool _imageColored = false;

    private bool _wasSharing = false;

    /// <summary>
    /// Multiplies the colorable count in LoadMap. At 1, a map with 300 colorable voxels needs at
    /// least 300 saved entries to load as colored.
    /// </summary>
    private const float TOLERANCE = 1f; // Default 1

    /// <summary>
    /// Delay in seconds before ShowShopOrRewardedPopup is invoked by name from LoadMap.
    /// </summary>
    private const int SECONDS_TO_DISPLAY = 1;

    /// <summary>
    /// Upper bound on the accumulated curve time in Rotate. With speed 1 the spin lasts about four
    /// seconds.
    /// </summary>
    private const int SEC_TO_ROTATE = 4;

    /// <summary>
    /// True while ColorNeccesaryFields and the steps after it run. OnApplicationPause reads it to
    /// avoid rendering a screenshot mid-replay.
    /// </summary>
    public bool isReplaying;

    private bool isRecordingReplay;

    /// <summary>
    /// Index of the next entry in voxels to reveal. ProceedWithReplay resets it to 0.
    /// </summary>
    private int currentObjectNo;

    private float elapsedTime;

    private float timePerVoxel;

    private Volume volume = null;

    private VoxelColorController vc = null;

    private float rotateAngle;

    private float rotationElapsedTime = 0f;

    [SerializeField]
    private GameObject anim;

    [SerializeField]
    private GameObject logo;

    private bool[,] _pixelsHistory;

    private bool[,] _wasGoodInHistory;

    private int _goodMoves = 0;

    private string lastExportedVideoPath = string.Empty;

    /// <summary>
    /// Cleared by CheckAndroidVersion on API-19 systems and never set back in this class. From then
    /// on, recordings produce a shared screenshot instead of a video.
    /// </summary>
    private bool shallRecordVideo = true;

    /// <summary>
    /// Unique hit positions in the order they were colored; this order is the order the replay
    /// reveals them in.
    /// </summary>
    private List<Vector3> voxels = new List<Vector3>();

    /// <summary>
    /// Handle of the running WaitForPermission coroutine, kept so it can be stopped before another
    /// starts or after a rejection.
    /// </summary>
    private Coroutine _waitForPermissionCoroutine = null;

    #endregion FIELDS

    #region PROPERTIES

    #region PUBLIC PROPERTIES

    public Camera MainReplayCamera
    {
        get { return mainCamera; }
    }

    public Transform ReplayCameraParentTransform
    {
        get { return transform; }
    }

    public bool ImageColored
    {
        get { return _imageColored; }
    }

    /// <summary>
    /// Name of the third currently loaded scene. It keys save files, screenshots, share names and
    /// the started or finished map registration, so at least three scenes must be loaded.
    /// </summary>
    public static string CurrentMapName
    {
        get
        {
            return SceneManager.GetSceneAt(2).name;
        }
    }

    public string LastExportedVideoPath
    {
        get { return lastExportedVideoPath; }
    }

    public static int MoveCount
    {
        get
        {
            return Instance.voxels.Count;
        }
    }

    /// <summary>
    /// Uses &gt;=, so a list holding more entries than the colorable count still counts as
    /// complete.
    /// </summary>
    public static bool AllPixelsColored
    {
        get
        {
            return Instance.voxels.Count >= VoxelColorController.Instance._VoxelParameters.ColorableVoxelsCount;
        }
    }

    #endregion PUBLIC PROPERTIES

    #endregion PROPERTIES

    #region METHODS

    #region PUBLIC METHODS

    /// <summary>
    /// Stops the repeating Autosave scheduled by LoadMap and removes the handler from the static
    /// VirtualCamera.OnSaved, which would otherwise keep referencing this destroyed component.
    /// </summary>
    private void OnDestroy()
    {
        Instance.CancelInvoke("Autosave");
        VirtualCamera.OnSaved -= OnSavedGIFEvent;
    }

    /// <summary>
    /// Runs after every move and after a replay without recording. The event and the save happen
    /// only the first time. The UI, background, map registration and camera steps repeat on every
    /// call made while the map is complete.
    /// </summary>
    private static void CheckRevealedVoxels()
    {
        if (AllPixelsColored)
        {
            VoxelColorController.Instance.ColorAllVoxels();

            if (!Instance._imageColored)
            {
                if (OnModelColoredEvt != null)
                {
                    OnModelColoredEvt(CurrentMapName, UI.CategoryToLoad);
                }
                Instance._imageColored = true;
                // Saves only the move list; no screenshot is rendered here.
                Instance.SaveGameState(false);
            }

            UI.Instance.ShowGameUI(true);
            BackgroundColor.Instance.ColorizeBackground();
            SaveLoadManager.UnregisterMapStarted(CurrentMapName);
            SaveLoadManager.RegisterMapFinished(CurrentMapName);
            Instance.cameraController.DisableCameraMovement();
            NotificationController.Instance.StartedMapsChanged();

            // volume is set by ProceedWithReplay, which LoadMap reaches through ShowReplay, so
            // this expects a replay to have been started earlier.
            Instance._cameraAnimator.SetTarget(Instance.volume.gameObject, VoxelColorController.Instance._VoxelParameters.ZoomInOnPreview);
        }
    }

    private static void CheckRevealedPixels()
    {
    }

    /// <summary>
    /// Returns true only when the position was not already recorded. List.Contains compares with
    /// Vector3.Equals, an exact component match, and scans the whole list.
    /// </summary>
    public static bool AddMove(Vector3 hitPositionOffseted)
    {
        bool wasSuccessfull = false;
        if (!Instance.voxels.Contains(hitPositionOffseted))
        {
            Instance.voxels.Add(hitPositionOffseted);
            wasSuccessfull = true;
        }

        // Registers the map as started when the list first holds one entry. A duplicate of that
        // first move keeps the count at 1 and registers it again.
        if (Instance.voxels.Count == 1)
        {
            SaveLoadManager.RegisterMapStarted(CurrentMapName);
            NotificationController.Instance.StartedMapsChanged();
        }

        CheckRevealedVoxels();
        return wasSuccessfull;
    }

    public static void AddMove(ColoredPixels pix)
    {
    }

    public static bool WasColorGood(Vector2Int pixelHit)
    {
        return false;
    }

    public static void CorrectHistory(Vector2Int pixelHit, Color color)
    {
    }

    public static void RemoveFromHistory(Vector2Int pixelHit)
    {
    }

    public static ColoredPixels GetColoredPixel(Vector2Int pixelHit)
    {
        return new ColoredPixels();
    }

    /// <summary>
    /// SaveMap and SaveMap2D both write the same voxel list under the current map name.
    /// </summary>
    public static void SaveMap()
    {
        SaveLoadManager.SaveHistoryToFile(CurrentMapName, Instance.voxels);
    }

    public static void SaveMap2D()
    {
        SaveLoadManager.SaveHistoryToFile(CurrentMapName, Instance.voxels);
    }

    public static void LoadMap()
    {
        // Replaces the whole list, so the replay started below reveals exactly the saved history.
        Instance.voxels = SaveLoadManager.LoadHistoryFromFile<Vector3>(CurrentMapName);

        int nonBackgroundColoredVoxels = VoxelColorController.Instance._VoxelParameters.ColorableVoxelsCount;
        // Example: 250 colorable voxels and 250 saved entries gives 250 >= 250 * 1, so the map
        // loads as colored.
        Instance._imageColored = Instance.voxels.Count >= nonBackgroundColoredVoxels * TOLERANCE;

        // replay from the start - without recording
        Instance.ShowReplay(false, false);

        // With saved progress the game UI stays hidden while the replay runs, and a locked model
        // gets UnlockableController.AdWatched.
        if (Instance.voxels.Count != 0)
        {
            UI.Instance.HideGameUI();
            if (!UnlockableController.IsCurrentModelUnlocked())
            {
                UnlockableController.AdWatched();
            }
        }
        else
        {
            if (UnlockableController.IsCurrentModelUnlocked())
            {
                UI.Instance.ShowGameUI(false);
            }
            else
            {
                UI.Instance.HideGameUI();
                // A fresh, locked model shows the shop or rewarded popup after SECONDS_TO_DISPLAY
                // seconds.
                Instance.Invoke("ShowShopOrRewardedPopup", SECONDS_TO_DISPLAY);
            }
        }

        // First save after 30 seconds, then every 30 seconds. OnDestroy cancels it.
        Instance.InvokeRepeating("Autosave", 30f, 30f);
    }

    public static void LoadMap2D()
    {
    }

    private void Autosave()
    {
        // Skips the write while no move is recorded, so an empty list is not saved.
        if (MoveCount <= 0)
        {
            return;
        }
        SaveMap();
    }

    private void ShowShopOrRewardedPopup()
    {
        UnlockableController.ShowShopOrRewardedPopup();
    }

    /// <summary>
    /// Clears the saved history and resets colors, background, celebration and rotation. LoadMap
    /// runs last so the replay and UI setup follow the reset state.
    /// </summary>
    public static void ResetMap()
    {
        SaveLoadManager.ClearHistoryFromFile(CurrentMapName);
        SaveLoadManager.UnregisterMapStarted(CurrentMapName);
        UI.Instance.SwitchToColor(0);
        BackgroundColor.Instance.ResetBackgroundColor();
        UI.ColorButtonsSceneReset();
        VoxelColorController.Instance.ResetColorCount();
        Fireworks.ResetCelebration();

        ResetObjectRotation();

        if (VoxelColorController.ObjectMaterial)
        {
            VoxelColorController.SetNoColorSelected();
        }

        LoadMap();
    }

    private static void ResetObjectRotation()
    {
        VoxelColorController.Instance.ObjectVolume.transform.rotation = Quaternion.identity;
    }

    /// <summary>
    /// Renders the helping camera into screenshotRenderTexture with a transparent background and
    /// bleach 0. It saves the image, then restores bleach 0.8, full viewport, white background, the
    /// video texture and skybox clearing. The camera state saved here is restored by the caller
    /// through LoadCameraState, as SaveGameState does.
    /// </summary>
    public static void MakeScreenshot(string mapName = "")
    {
        Instance.cameraController.SaveCameraState();

        ResetObjectRotation();

        VoxelColorController.ObjectMaterial.SetFloat(BLEACH_PARAM, 0);
        Instance.PrepareCameras(true);

        Instance.helpingCamera.rect = new Rect(0, 0, 2, 1);
        Instance.helpingCamera.backgroundColor = new Color(1, 1, 1, 0);
        VoxelColorController.SetMaxDistance();

        RenderTexture currentRender = Instance.screenshotRenderTexture;

        Instance.helpingCamera.targetTexture = currentRender;
        // ReadPixels copies from RenderTexture.active, so the screenshot texture must be active
        // before reading.
        RenderTexture.active = currentRender;
        Instance.helpingCamera.clearFlags = CameraClearFlags.SolidColor;
        Instance.helpingCamera.Render();

        // Sized from the render texture so ReadPixels copies the full frame; the final Apply
        // uploads the read pixels.
        Texture2D screenshot = new Texture2D(currentRender.width, currentRender.height);
        screenshot.filterMode = FilterMode.Point;
        screenshot.Apply();
        screenshot.ReadPixels(new Rect(0, 0, currentRender.width, currentRender.height), 0, 0);
        screenshot.Apply();


        // An empty name falls back to the current map. FinishRecording passes a name with a
        // relative share-folder prefix, which is used unchanged.
        if (string.IsNullOrEmpty(mapName))
            SaveLoadManager.SaveScreenshot(CurrentMapName, screenshot);
        else
            SaveLoadManager.SaveScreenshot(mapName, screenshot);
        // Frees the texture once it is saved, since each screenshot allocates a new one.
        Destroy(screenshot);

        VoxelColorController.ObjectMaterial.SetFloat(BLEACH_PARAM, 0.8f);
        Instance.helpingCamera.rect = new Rect(0, 0, 1, 1);
        Instance.helpingCamera.backgroundColor = new Color(1, 1, 1, 1);
        Instance.helpingCamera.targetTexture = Instance.videoRenderTexture;
        Instance.helpingCamera.clearFlags = CameraClearFlags.Skybox;
    }

    public static void SetCameraForReplayBackgroundColor(Color color)
    {
        Instance.helpingCamera.backgroundColor = color;
    }

    public void ShowReplay(bool shouldRecord, bool shallRevealAllVoxels)
    {
        VoxelColorController.Instance.RotationLocked = true;
        CheckForPermissions(shouldRecord, shallRevealAllVoxels);
    }

    /// <summary>
    /// Without recording, the replay starts at once. With recording, a missing permission starts a
    /// poll that waits for the grant and shows a consent popup; agreeing requests the system
    /// permission and rejecting replays without recording. The return keeps the replay from
    /// starting before the permission exists.
    /// </summary>
    private void CheckForPermissions(bool shouldRecord, bool shallRevealAllVoxels)
    {
        if (shouldRecord)
        {
            CheckAndroidVersion();
            bool iosVersionSupported = CheckIOSVersion();

            bool shouldRecordVideo = true;

            bool hasPermissions = CheckPermissions();

            if (!hasPermissions)
            {
                KillWaitingForPermissionCoroutine();
                // Stopping any earlier poll first keeps at most one WaitForPermission running.
                _waitForPermissionCoroutine = StartCoroutine(WaitForPermission());
                Debug.LogWarning("Missing permission to browse device gallery, please grant the permission first");
                MonoSingleton<CustomPanelsController>.instance.Evt_ShowCustomPanel(PopupType.Maintenance, "Permission", "Do You agree to store your last replay? \n\nStoring replay is neccesary to share.", OnPermissionGranted, OnPermissionRejected);
                return;
            }

            // iosVersionSupported and shouldRecordVideo are always true here, and hasPermissions
            // is true past the early return, so a permitted recording always proceeds.
            if (iosVersionSupported && shouldRecordVideo && hasPermissions)
                ProceedWithReplay(shouldRecord, shallRevealAllVoxels);
        }
        else
        {
            ProceedWithReplay(shouldRecord, shallRevealAllVoxels);
        }
    }

    private void KillWaitingForPermissionCoroutine()
    {
        if (_waitForPermissionCoroutine != null)
        {
            StopCoroutine(_waitForPermissionCoroutine);
            _waitForPermissionCoroutine = null;
        }
    }

    private bool CheckIOSVersion()
    {
        return true;
    }

    /// <summary>
    /// Matches Android API level 19 in the system description and switches recordings to the
    /// screenshot fallback.
    /// </summary>
    public static bool CheckAndroidVersion()
    {
        if (SystemInfo.operatingSystem.Contains("API-19"))
        {
            Instance.shallRecordVideo = false;
            return false;
        }
        return true;
    }

    private void ShowRepeatWithAllVoxels()
    {
        ProceedWithReplay(false, false);
    }

    /// <summary>
    /// Only Android needs the runtime check; every other platform reports the permission as
    /// present.
    /// </summary>
    private bool CheckPermissions()
    {
        if (Application.platform != RuntimePlatform.Android)
        {
            return true;
        }

        return AndroidPermissionsManager.IsPermissionGranted(STORAGE_PERMISSION);
    }

    private void OnPermissionGranted()
    {
        // The grant callback is empty because WaitForPermission notices the grant and starts the
        // recording. A denial runs OnPermissionRejected.
        AndroidPermissionsManager.RequestPermission(new[] { STORAGE_PERMISSION }, new AndroidPermissionCallback(grantedPermission => { }, deniedPermission => OnPermissionRejected()));
    }

    private void OnPermissionRejected()
    {
        KillWaitingForPermissionCoroutine();
        // Stops the poll, then replays without recording but still colors all voxels and rotates.
        ProceedWithReplay(false, true);
    }

    /// <summary>
    /// Grays out the model and resets the reveal counters before the coroutine starts. With no
    /// recorded moves, nothing replays and the UI and camera movement are handed back at once.
    /// </summary>
    private void ProceedWithReplay(bool shouldRecord, bool shallRevealMap)
    {
        PrepareCameras(false);

        vc = VoxelColorController.Instance;
        vc.RotationLocked = true;

        vc.GrayOutAllVoxels();

        volume = vc.ObjectVolume;

        currentObjectNo = 0;
        elapsedTime = 0f;
        rotationElapsedTime = 0f;
        if (voxels.Count > 0)
        {
            timePerVoxel = 1f / voxels.Count;
            StartCoroutine(FillObjectAsBefore(shouldRecord, shallRevealMap));
        }
        else
        {
            UI.Instance.ShowGameUI(false);
            cameraController.EnableCameraMovement();
        }
    }

    /// <summary>
    /// Eases the model back to identity rotation, optionally starts the recorder, and pauses 0.5 s
    /// on the gray model. It then reveals the moves and, when recording or revealing everything,
    /// colors all voxels and spins. Finally it either leaves the recorder running with anim shown,
    /// shares a screenshot after 0.2 s, or re-checks completion.
    /// </summary>
    private IEnumerator FillObjectAsBefore(bool shouldRecord, bool shallRevealAllVoxels)
    {
        UI.Instance.HideGameUI();

        // Each frame moves Time.deltaTime * 5 of the remaining angle, about 8% at 60 fps, until
        // within 0.3 degrees.
        while (Quaternion.Angle(volume.transform.rotation, Quaternion.identity) > 0.3f)
        {
            volume.transform.rotation = Quaternion.Lerp(volume.transform.rotation, Quaternion.identity, Time.deltaTime * 5);
            yield return null;
        }
        if (shouldRecord)
        {
            BeginRecording();
            yield return StartCoroutine(WaitBeforeRecording());
            SoundManager.Instance.PlayReplayMusic();
        }
        yield return StartCoroutine(WaitShowingNotColoredModel());

        isReplaying = true;
        isRecordingReplay = shouldRecord;
        yield return StartCoroutine(ColorNeccesaryFields(shouldRecord));

        if (shouldRecord || shallRevealAllVoxels)
        {
            vc.ColorAllVoxels();
            yield return StartCoroutine(Rotate(1f, shouldRecord));
            _cameraAnimator.ResetRotation();
        }

        if (shouldRecord)
        {
            if (shallRecordVideo)
            {
                anim.SetActive(true);
            }
            else
            {
                yield return new WaitForSeconds(.2f);
                FinishRecording();
            }
        }
        else
        {
            // A plain replay of a finished map runs the completion steps again, which restores the
            // finished UI and camera target.
            CheckRevealedVoxels();
            UI.Instance.ShowGameUI(AllPixelsColored);
        }

        VoxelColorController.Instance.RotationLocked = false;
        // Bleach is 0.8 after the replay, as after any screenshot that MakeScreenshot renders at 0.
        VoxelColorController.ObjectMaterial.SetFloat(BLEACH_PARAM, 0.8f);
        isReplaying = false;
    }

    /// <summary>
    /// Reveals voxels in proportion to elapsed time over one second. Both branches of maxTime are
    /// 1, so recorded and plain replays take the same time. Example: 200 voxels and a first frame
    /// of 0.016 s gives ceil(3.2) = 4 voxels revealed.
    /// </summary>
    private IEnumerator ColorNeccesaryFields(bool shouldRecord)
    {
        while (currentObjectNo < voxels.Count)
        {
            // Waiting a frame first makes elapsedTime positive before the first target is
            // computed.
            yield return null;
            elapsedTime += Time.deltaTime;

            float maxTime = shouldRecord ? 1 : 1;
            int targetRevealedCount = Mathf.CeilToInt(voxels.Count * (elapsedTime / maxTime));
            if (targetRevealedCount > currentObjectNo)
            {
                for (int a = currentObjectNo; a < targetRevealedCount; a++)
                {
                    // Guards the index once elapsed time passes one second and targetRevealedCount
                    // exceeds the list size, for example 200 * 1.1 rounds up to 220.
                    if (currentObjectNo >= voxels.Count)
                    {
                        break;
                    }
                    vc.RevealVoxel(voxels[currentObjectNo]);
                    currentObjectNo++;
                }
            }
        }
    }

    private IEnumerator WaitBeforeRecording()
    {
        yield return null;
    }

    private IEnumerator WaitShowingNotColoredModel()
    {
        yield return new WaitForSeconds(.5f);
    }

    /// <summary>
    /// Resets the main camera, copies its position to the helping camera and shrinks the
    /// orthographic size by ZoomInOnPreview, or by 18 when the controller or its parameters are
    /// missing. Example: size 30 with 18 gives 12. The replay branch also sets the viewport width
    /// to height/width, about 1.78 for a 1080x1920 screen.
    /// </summary>
    private void PrepareCameras(bool zoomIn)
    {
        cameraController.ResetPosition(false);
        helpingCamera.transform.position = mainCamera.transform.position;
        if (zoomIn)
        {
            float zoomTo = VoxelColorController.Instance && VoxelColorController.Instance._VoxelParameters ? VoxelColorController.Instance._VoxelParameters.ZoomInOnPreview : 18f;
            helpingCamera.orthographicSize = mainCamera.orthographicSize - zoomTo;
        }
        else
        {
            Instance.helpingCamera.rect = new Rect(0, 0, (float)Screen.height / (float)Screen.width, 1);
            float zoomTo = VoxelColorController.Instance && VoxelColorController.Instance._VoxelParameters ? VoxelColorController.Instance._VoxelParameters.ZoomInOnPreview : 18f;
            Instance.helpingCamera.orthographicSize = mainCamera.orthographicSize - zoomTo;
        }
        helpingCamera.gameObject.SetActive(true);
    }

    public void EnableCameraMovement()
    {
        cameraController.EnableCameraMovement();
    }

    public void DisableCameraMovement()
    {
        cameraController.DisableCameraMovement();
    }

    public void ActivateFirstColorableColor()
    {
    }

    #endregion PUBLIC METHODS

    #region PRIVATE METHODS

    /// <summary>
    /// Polls each frame until the storage permission is granted, then runs a recorded replay that
    /// reveals all voxels.
    /// </summary>
    public IEnumerator WaitForPermission()
    {
        yield return new WaitWhile(() => !AndroidPermissionsManager.IsPermissionGranted(STORAGE_PERMISSION));
        ProceedWithReplay(true, true);
    }

    /// <summary>
    /// When recording, the camera animator orbits the model and this waits for Finished. Otherwise
    /// the model is turned around Y by the curve value at the accumulated time. rotationElapsedTime
    /// is reset only in ProceedWithReplay, so the spin runs once per replay, and speed 2 halves it
    /// to about two seconds.
    /// </summary>
    public IEnumerator Rotate(float speed = 1f, bool shouldRecord = false)
    {
        if (shouldRecord)
        {
            cameraController.DisableCameraMovement();
            _cameraAnimator.SetTarget(VoxelColorController.Instance.ObjectVolume.gameObject, VoxelColorController.Instance._VoxelParameters.ZoomInOnPreview);
            _cameraAnimator.AnimateCamera();
            yield return new WaitWhile(() => !_cameraAnimator.Finished);
        }
        else
        {
            cameraController.DisableCameraMovement();
            while (rotationElapsedTime < SEC_TO_ROTATE)
            {
                rotationElapsedTime += Time.deltaTime * speed;

                volume.transform.localRotation = Quaternion.Euler(0, curve.Evaluate(rotationElapsedTime), 0);

                yield return null;
            }
        }
    }

    /// <summary>
    /// Removing before adding keeps exactly one OnSaved handler across repeated recordings. Without
    /// a VirtualCamera on the helping camera, nothing is recorded.
    /// </summary>
    private void BeginRecording()
    {
        if (shallRecordVideo)
        {
            var recorder = helpingCamera.GetComponent<VirtualCamera>();
            if (recorder)
            {
                recorder.SetFileName(CurrentMapName);
                VirtualCamera.OnSaved -= OnSavedGIFEvent;
                VirtualCamera.OnSaved += OnSavedGIFEvent;
                recorder.BeginShot();
            }
        }
    }

    /// <summary>
    /// The thread argument suggests the callback can arrive off the main thread. The path is stored
    /// and sharing starts through Loom.QueueOnMainThread, since UI calls need the main thread.
    /// </summary>
    private void OnSavedGIFEvent(int thread, string path)
    {
        Debug.Log("File saved: " + path);

        Loom.QueueOnMainThread(() =>
        {
            lastExportedVideoPath = path;
            OnReplayGenerationComplete(path);
        });
    }

    /// <summary>
    /// For video, EndShot closes the recording and the path arrives later through OnSaved. For the
    /// fallback, the logo is shown only while the screenshot renders, and it is shared if the file
    /// exists. The loading canvas stays on until OnApplicationFocus sees a finished share.
    /// </summary>
    public void FinishRecording()
    {
        if (shallRecordVideo)
        {
            helpingCamera.GetComponent<VirtualCamera>().EndShot();
        }
        else
        {
            logo.SetActive(true);
            MakeScreenshot("../SHARE/" + CurrentMapName);
            if (SaveLoadManager.HasScreenshot(CurrentMapName))
            {
                string screenFileName = SaveLoadManager.SharePath + CurrentMapName + ".jpg";
                lastExportedVideoPath = screenFileName;
                OnReplayGenerationComplete(screenFileName);
            }
            logo.SetActive(false);
        }
        isReplaying = false;
        UI.Instance.SetCurrentScreen(UI.ScreenType.Ingame);
        UI.Instance.EnableLoadingCanvas(true);
    }

    /// <summary>
    /// The default path applies only when called without an argument. A non-empty path starts
    /// sharing with type 1.
    /// </summary>
    public void OnReplayGenerationComplete(string filepath = "/storage/emulated/0/Movies/exported.mp4")
    {
        Debug.LogWarning("Sharing started");

        lastExportedVideoPath = filepath;
        if (!String.IsNullOrEmpty(lastExportedVideoPath))
        {
            ShareReplay(1);
        }
    }

    /// <summary>
    /// With no path, a failure popup appears and nothing is shared. The type is passed to
    /// NativeShare unchanged. _wasSharing makes the next focus gain report the share as finished.
    /// </summary>
    public void ShareReplay(int type)
    {
        if (String.IsNullOrEmpty(lastExportedVideoPath))
        {
            MonoSingleton<CustomPanelsController>.instance.Evt_ShowCustomPanel(PopupType.Failure, "Sharing error", "Sorry, we are not able to share your video. \n Please try again later", null);
            return;
        }

        Debug.LogFormat("Sharing file: {0} for app {1}", lastExportedVideoPath, "3D Color Number");

        NativeShare.Share(lastExportedVideoPath, "3D Color Number", "Just chillin’ coloring with Voxly https://share.example/app", false, "mobi.galnovia.threedcolorbynumber", type);

        if (OnVideoShared != null)
        {
            OnVideoShared(CurrentMapName, UI.CategoryToLoad);
        }


        _wasSharing = true;
    }

    /// <summary>
    /// The screenshot path moves and zooms the camera, so LoadCameraState restores the state
    /// MakeScreenshot saved.
    /// </summary>
    private void SaveGameState(bool saveScreenshot = true)
    {
        SaveMap();
        // save screen here
        if (saveScreenshot)
        {
            MakeScreenshot(string.Empty);
            cameraController.LoadCameraState();
        }
    }

    /// <summary>
    /// Focus returns after the share sheet closes; this hides the loading canvas and shows the
    /// share result once.
    /// </summary>
    private void OnApplicationFocus(bool focus)
    {
        if (focus)
        {
            Debug.Log("=== got focus");
            if (_wasSharing)
            {
                Debug.Log("=== got focus and was sharing");
                UI.Instance.EnableLoadingCanvas(false);
                UI.Instance.ShowShareFinished();
                _wasSharing = false;
            }
        }
    }

    public void OnApplicationPause(bool paused)
    {
        // Pausing mid-recording cancels the recording and returns to the menu. Any other replay
        // saves without a screenshot, which would otherwise be rendered during the replay.
        if (paused)
        {
            // Not replaying saves with a screenshot; replaying without recording saves without
            // one; recording cancels the recorder and returns to the menu.
            if (!isReplaying || !isRecordingReplay)
            {
                SaveGameState(!isReplaying);
            }
            else
            {
                var cancelRecorder = helpingCamera.GetComponent<VirtualCamera>();
                cancelRecorder.CancelRecording();
                UI.Instance.Evt_BackToMenuButton(false);
            }
        }
    }

    public void CancelRecording()
    {
        var cancelRecorder = helpingCamera.GetComponent<VirtualCamera>();
        cancelRecorder.CancelRecording();
    }

    /// <summary>
    /// Unlike PrepareCameras, this calls ResetPosition with true.
    /// </summary>
    public static void ResetCameraPostion()
    {
        Instance.cameraController.ResetPosition(true);
    }

    #endregion PRIVATE METHODS

    #endregion METHODS
}
