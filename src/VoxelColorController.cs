/*
 * Runs a colour-by-number voxel painting scene. Awake registers the static Instance and loads
 * UI.SceneToLoad additively. VoxelObjectParameters later calls SetupGamelogic, which grays frame 0
 * of the volume through the static Color2gray map and resets the per-colour counters. Each Update
 * either rotates the volume, once ReplayManager reports the image coloured, or paints. While the
 * input is held, rays recolour voxels whose gray maps back to ChosenColor, throttled by a hit
 * cooldown; a short tap colours one voxel or starts a bucket flood-fill coroutine. Each coloured
 * voxel is counted per colour and recorded with ReplayManager, and static fields share the
 * selection and camera state with other classes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using PicaVoxel;
using UnityEngine;
using UnityEngine.SceneManagement;

public class VoxelColorController : MonoBehaviour
{
    #region Fields

    /// <summary>
    /// Set in Awake and cleared in OnDestroy; the static methods below dereference it, so they need
    /// a live controller in the scene.
    /// </summary>
    public static VoxelColorController Instance;
    /// <summary>
    /// Replaced by SetupGamelogic; every pass below reads and writes frame 0 of this volume.
    /// </summary>
    [SerializeField] PicaVoxel.Volume _ObjectVolume;
    /// <summary>
    /// Assigned by SetupGamelogic; its ColorCount list sets how many per-colour counters exist, and
    /// its indices match AvailableColors.
    /// </summary>
    public VoxelObjectParameters _VoxelParameters;
    [SerializeField] Camera cam;
    [SerializeField] ManualOrthoCameraController _CameraController;
    [SerializeField] private ObjectPool _ParticlePool;
    [SerializeField] private ObjectPool _StartParticlePool;

    [SerializeField] private BucketFill _BucketFill;

    /// <summary>
    /// Delay before a held press starts drag painting. ShootRay subtracts unscaled frame time, and
    /// once the value reaches zero it stays there until a release or camera motion resets it to
    /// 0.13 s, so every later frame of the drag paints.
    /// </summary>
    private const float VOXEL_HIT_COOLDOWN = 0.13f;
    float CurrentVoxelHitCooldown = VOXEL_HIT_COOLDOWN;

    /// <summary>
    /// One counter per palette index, rebuilt with zeros in SetupGamelogic and compared against
    /// ColorCount in ColorCountUp.
    /// </summary>
    private List<int> _voxelsColoredPerColor = new List<int>();

    private Voxel? lastHitVoxel = null;
    /// <summary>
    /// Last surface hit from ShootRay; the tap path uses its point and normal to place the
    /// particle.
    /// </summary>
    private RaycastHit lastRaycastHit;

    /// <summary>
    /// Unscaled time of the press, so a tap is measured the same when the time scale changes.
    /// </summary>
    private float tapStart = 0f;
    /// <summary>
    /// True while FloodFill runs; Update returns early, so no painting or rotation can interleave
    /// with the fill.
    /// </summary>
    private bool isFilling = false;

    /// <summary>
    /// Turns true on the first drag frame whose cooldown has expired and false on release or
    /// multi-touch; ShootRay reads it to tell whether the drag has started.
    /// </summary>
    public static bool IsPainting = false;
    /// <summary>
    /// Cached from the volume in InitializeGamelogic; the static colour setters write shader
    /// parameters on it, so they need setup to have run first.
    /// </summary>
    public static UnityEngine.Material ObjectMaterial;

    /// <summary>
    /// World-space point inside the last hit voxel, refreshed by ShootRay while the button is held
    /// and read on release to find the tapped voxel.
    /// </summary>
    public static Vector3 LastClickedVoxel = Vector3.zero;
    /// <summary>
    /// Previous pointer position used for rotation deltas; zero means no rotation drag is in
    /// progress.
    /// </summary>
    public static Vector3 LastClickPosition = Vector3.zero;
    /// <summary>
    /// While true, Update drops any partial paint state and ignores input.
    /// </summary>
    public static bool CameraInMotion = false;
    /// <summary>
    /// White stands for no selection, so GetVoxelColor then reveals true colours. No palette colour
    /// can equal white, because ModifyIfGray moves it to (254,255,255).
    /// </summary>
    public static Color ChosenColor = Color.white;

    /// <summary>
    /// Limits IsMaxedZoomedOut to one call per selection; SetNoColorSelected clears it.
    /// </summary>
    bool _zoomedInCurrentDrawing;

    /// <summary>
    /// Set only by ReportPaintingStart when the event has a subscriber, so the event fires once per
    /// SetupGamelogic call.
    /// </summary>
    private bool _anyVoxelsColored;
    public static event Action<string> OnSessionFirstVoxelColored;

    private Vector3Int[] VisibleVoxels;

    #endregion

    #region Highlighting Fields

    /// <summary>
    /// Handle of the running FlickerColor, kept so it can be stopped before a restart or when the
    /// selection changes.
    /// </summary>
    IEnumerator flickerCoroutine = null;

    const string SELECTED_COLOR_PARAM = "_SelectedColor";
    const string BLEACH_PARAM = "_Bleach";

    #endregion

    #region Properties
    
    /// <summary>
    /// Reads through Instance, so it needs a live controller whose parameters are assigned.
    /// </summary>
    public static List<Color> AvailableGrayscaleColors
    {
        get { return Instance._VoxelParameters.GrayedColors; }
    }

    public Volume ObjectVolume
    {
        get { return _ObjectVolume; }
    }
    #endregion

    #region Base Methods

    /// <summary>
    /// Registers the singleton and loads UI.SceneToLoad additively, so this scene stays loaded
    /// beside it. It also resets the shared MeshGenerator colour list.
    /// </summary>
    public void Awake()
    {
        Instance = this;
        _zoomedInCurrentDrawing = false;

        SceneManager.LoadScene(UI.SceneToLoad, LoadSceneMode.Additive);

        // init shared color list
        MeshGenerator.UsedColors = new System.Collections.Generic.List<Color>();

        // cache the end of frame wait
        eof = new WaitForEndOfFrame();
    }

    /// <summary>
    /// The order matters: the volume is grayed before the UI builds its palette from Gray2color,
    /// and the material is cached last for the shader setters.
    /// </summary>
    void InitializeGamelogic()
    {
        InitializeVoxelGrayColors();
        UI.Instance.InitializeColors(VoxelObjectParameters.Gray2color);
        ObjectMaterial = _ObjectVolume.Material;
    }

    /// <summary>
    /// Called by VoxelObjectParameters.Awake after it has filled the colour maps. It resets the
    /// first-colour flag, grays the volume, sets bleach to 0.8 and rebuilds the counters with one
    /// zero per ColorCount entry.
    /// </summary>
    public void SetupGamelogic(Volume volume, VoxelObjectParameters voxelObjectParameters)
    {
        _anyVoxelsColored = false;
        _ObjectVolume = volume;
        _VoxelParameters = voxelObjectParameters;
        InitializeGamelogic();
        // Must follow InitializeGamelogic, because ObjectMaterial is only cached there.
        ObjectMaterial.SetFloat(BLEACH_PARAM, 0.8f);
        _voxelsColoredPerColor = new List<int>();
        for (int i = 0; i < _VoxelParameters.ColorCount.Count; i++)
        {
            _voxelsColoredPerColor.Add(0);
        }
    }

    private void OnDestroy()
    {
        ObjectMaterial = null;
        Instance = null;
        LastClickedVoxel = Vector3.zero;
    }

    /// <summary>
    /// Walks every array position of frame 0 and maps each active coloured voxel to its gray
    /// through Color2gray; colours without an entry stay as they are.
    /// </summary>
    public void GrayOutAllVoxels()
    {
        int sizeX = _ObjectVolume.XSize;
        int sizeY = _ObjectVolume.YSize;
        int sizeZ = _ObjectVolume.ZSize;

        Voxel? voxel = null;
        Color32 color;
        Frame firstFrame = _ObjectVolume.Frames[0];
        for (int x = 0; x < sizeX; x++)
        {
            for (int y = 0; y < sizeY; y++)
            {
                for (int z = 0; z < sizeZ; z++)
                {
                    voxel = firstFrame.GetVoxelAtArrayPosition(x, y, z);
                    if (voxel != null)
                    {
                        if (voxel.Value.Active)
                        {
                            // check if voxel is already grayed
                            color = voxel.Value.Color;
                            // Skips voxels that are already gray (r == g == b), e.g.
                            // (128,128,128). Palette colours are never exactly gray, because
                            // ModifyIfGray nudges them off gray.
                            if ((color.r != color.g) || (color.g != color.b))
                            {
                                if (VoxelObjectParameters.Color2gray.ContainsKey(color))
                                {
                                    _ObjectVolume.SetVoxelColor(x, y, z,
                                        VoxelObjectParameters.Color2gray[color]);
                                }
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Inverse pass: every active voxel whose stored colour is a Gray2color key gets its palette
    /// colour back, which reveals the whole drawing.
    /// </summary>
    public void ColorAllVoxels()
    {
        int sizeX = _ObjectVolume.XSize;
        int sizeY = _ObjectVolume.YSize;
        int sizeZ = _ObjectVolume.ZSize;

        Voxel? voxel = null;
        Color32 color;
        Frame firstFrame = _ObjectVolume.Frames[0];

        for (int x = 0; x < sizeX; x++)
        {
            for (int y = 0; y < sizeY; y++)
            {
                for (int z = 0; z < sizeZ; z++)
                {
                    voxel = firstFrame.GetVoxelAtArrayPosition(x, y, z);
                    if (voxel != null)
                    {
                        if (voxel.Value.Active)
                        {
                            color = voxel.Value.Color;
                            if (VoxelObjectParameters.Gray2color.ContainsKey(color))
                            {
                                _ObjectVolume.SetVoxelColor(x, y, z,
                                    VoxelObjectParameters.Gray2color[color]);
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Assigns the gray straight into the elements of frame 0's voxel array, rather than through
    /// SetVoxelColor as the passes above do.
    /// </summary>
    void InitializeVoxelGrayColors()
    {
        Voxel[] voxels = _ObjectVolume.Frames[0].Voxels;
        for (int i = 0; i < voxels.Length; i++)
        {
            if (voxels[i].Active)
            {
                Color32 color = voxels[i].Color;
                if (VoxelObjectParameters.Color2gray.ContainsKey(color))
                {
                    voxels[i].Color = VoxelObjectParameters.Color2gray[color];
                }
            }
        }
    }

    /// <summary>
    /// Returns to the no-selection state. It stops the flicker, sets the highlight and ChosenColor
    /// to white, and clears the zoom flag and hit state, so the next selection zooms again.
    /// </summary>
    public static void SetNoColorSelected()
    {
        Instance.KillFlickerColorCoroutine();
        Color defaultColor = new Color(1, 1, 1);
        ObjectMaterial.SetColor(SELECTED_COLOR_PARAM, defaultColor);
        ChosenColor = defaultColor;
        Instance._zoomedInCurrentDrawing = false;
        Instance.lastHitVoxel = default(Voxel?);
        LastClickedVoxel = Vector3.zero;
    }

    public static void SetMaxDistance()
    {
        ObjectMaterial.SetFloat("_Distance", 1);
    }

    /// <summary>
    /// Picking the colour that is already chosen replays the flicker; a different colour stops it.
    /// The highlight gets the colour's gray counterpart, so Color2gray must contain the colour or
    /// the lookup throws.
    /// </summary>
    public static void SetChosenColor(Color color)
    {
        if (ChosenColor == color)
        {
            Instance.RunFlickerColorCoroutine();
        }
        else
        {
            Instance.KillFlickerColorCoroutine();
        }

        ChosenColor = color;
        ObjectMaterial.SetColor(
            SELECTED_COLOR_PARAM,
            VoxelObjectParameters.Color2gray[color]
        );

        // Only the first selection after a reset asks the camera controller to zoom.
        if (!Instance._zoomedInCurrentDrawing)
        {
            Instance._CameraController.IsMaxedZoomedOut();
            Instance._zoomedInCurrentDrawing = true;
        }
    }

    /// <summary>
    /// Resets the highlight to white without touching the flicker or the zoom state.
    /// </summary>
    public static void SetDefaultColor()
    {
        ChosenColor = Color.white;
        ObjectMaterial.SetColor(SELECTED_COLOR_PARAM, ChosenColor);
    }

    /// <summary>
    /// Stops any running flicker first, so only one runs at a time.
    /// </summary>
    void RunFlickerColorCoroutine()
    {
        if (Instance.flickerCoroutine != null)
        {
            Instance.StopCoroutine(Instance.flickerCoroutine);
            Instance.flickerCoroutine = null;
        }
        Instance.flickerCoroutine = Instance.FlickerColor();
        Instance.StartCoroutine(Instance.flickerCoroutine);
    }

    public void KillFlickerColorCoroutine()
    {
        if (Instance.flickerCoroutine != null)
        {
            Instance.StopCoroutine(Instance.flickerCoroutine);
            Instance.flickerCoroutine = null;
        }
    }

    /// <summary>
    /// Alternates the highlight between the chosen colour's gray and black three times, 0.2 s each,
    /// 1.2 s in all. It then restores the gray and clears the handle. ChosenColor is read at every
    /// step, so a change during the flicker is followed.
    /// </summary>
    IEnumerator FlickerColor()
    {
        for (var i = 0; i < 3; i++)
        {
            ObjectMaterial.SetColor(
                SELECTED_COLOR_PARAM,
                VoxelObjectParameters.Color2gray[ChosenColor]
                );
            yield return new WaitForSeconds(0.2f);
            ObjectMaterial.SetColor(SELECTED_COLOR_PARAM, Color.black);
            yield return new WaitForSeconds(0.2f);
        }

        ObjectMaterial.SetColor(
            SELECTED_COLOR_PARAM,
            VoxelObjectParameters.Color2gray[ChosenColor]
        );

        Instance.flickerCoroutine = null;
        yield return null;
    }

    /// <summary>
    /// Checks run in this order: the debug mesh rebuild on K, camera motion, a running fill, and
    /// then either rotation of a finished image or painting.
    /// </summary>
    private void Update()
    {
        if (Input.GetKeyDown(KeyCode.K))
        {
            // mesh generation stress test with K key
            _ObjectVolume.Frames[0].UpdateAllChunks();
            _ObjectVolume.Frames[0].GenerateMeshColliders();
        }

        if (CameraInMotion)
        {
            // Resetting here keeps a pan or zoom from leaving a half-expired cooldown that would
            // paint as soon as the gesture ends.
            CurrentVoxelHitCooldown = VOXEL_HIT_COOLDOWN;
            lastHitVoxel = default(Voxel?);
            LastClickedVoxel = Vector3.zero;
            return;
        }

        if (isFilling)
        {
            return;
        }

        // Once ReplayManager reports the image coloured, painting stops and input rotates the
        // volume instead, unless RotationLocked is set.
        if (ReplayManager.Instance.ImageColored)
        {
            // do not allow to paint
            lastHitVoxel = default(Voxel?);
            LastClickedVoxel = Vector3.zero;
            IsPainting = false;

            if (RotationLocked)
            {
                return;
            }

            ObjectRotationTwoAxis();
        }
        else
        {
            Painting();
        }
    }

    /// <summary>
    /// Ignores the bottom and top 15% of the screen; on a 1920 px tall screen, a pointer y below
    /// 288 or above 1632 resets the drag.
    /// </summary>
    private void ObjectRotationTwoAxis()
    {
        // rotation
        if ((Input.mousePosition.y < Screen.height * 0.15f) ||
        (Input.mousePosition.y > Screen.height * 0.85f))
        {
            LastClickPosition = Vector3.zero;
            return;
        }

        if (Input.GetButtonDown("Fire1"))
        {
            LastClickPosition = Input.mousePosition;
        }
        if (Input.GetButton("Fire1") && (LastClickPosition != Vector3.zero))
        {
            // Each pixel of pointer movement turns the volume 0.25°, so a 40 px move to the left
            // gives rotx = 10 and yaws it 10° about world Y.
            float rotx = (LastClickPosition.x - Input.mousePosition.x) * 0.25f;
            float roty = (LastClickPosition.y - Input.mousePosition.y) * 0.25f;
            // severly limit x rotation
            float safeXrot = xRotated - roty;
            if (safeXrot > 115.0f)
            {
                roty = 0;
            }
            else if (safeXrot < -55.0f)
            {
                roty = 0;
            }
            else
            {
                xRotated = safeXrot;
            }
            // Pitch turns about the camera's right axis and yaw about world up, so a drag behaves
            // the same whatever the volume's current orientation.
            _ObjectVolume.transform.Rotate(cam.transform.right, -roty, Space.World);
            _ObjectVolume.transform.Rotate(0, rotx, 0, Space.World);
        }

        if (Input.GetButtonUp("Fire1"))
        {
            LastClickPosition = Vector3.zero;
        }

        // Overwritten every frame, so the next frame's delta is the movement since this frame, not
        // since the press.
        LastClickPosition = Input.mousePosition;
    }

    /// <summary>
    /// Yaw-only variant: the vertical delta is multiplied by zero, and the turn is applied in local
    /// space.
    /// </summary>
    private void ObjectRotationOneAxis()
    {
        // rotation
        if (Input.GetButtonDown("Fire1"))
        {
            LastClickPosition = Input.mousePosition;
        }
        if (Input.GetButton("Fire1") && (LastClickPosition != Vector3.zero))
        {
            float rotx = (LastClickPosition.x - Input.mousePosition.x) * 0.25f;
            float roty = (LastClickPosition.y - Input.mousePosition.y) * 0.00f;
            _ObjectVolume.transform.Rotate(roty, rotx, 0);
        }

        if (Input.GetButtonUp("Fire1"))
        {
            LastClickPosition = Vector3.zero;
        }

        LastClickPosition = Input.mousePosition;
    }

    /// <summary>
    /// While held, ShootRay paints every frame. A release within 0.2 s of unscaled time counts as a
    /// tap and colours the voxel at LastClickedVoxel, either alone or by bucket fill.
    /// </summary>
    private void Painting()
    {
        RaycastHit hit;
        Ray ray = cam.ScreenPointToRay(Input.mousePosition);

        // disable painting during multi touch
        if (Input.touchCount >= 2)
        {
            IsPainting = false;
            return;
        }

        // Start timing on button down
        if (Input.GetButtonDown("Fire1"))
        {
            tapStart = Time.unscaledTime;
        }

        // continue painting
        if (Input.GetButton("Fire1"))
        {
            ShootRay(ray, true);
        }

        // On button up, check if this was a short tap (clicking):
        if (Input.GetButtonUp("Fire1"))
        {
            float tapDuration = Time.unscaledTime - tapStart;
            if (tapDuration < 0.2f)
            {
                // LastClickedVoxel holds the last point ShootRay sampled while the button was
                // down, so the tap acts on the voxel that was last under the pointer.
                Voxel? voxel = _ObjectVolume.GetVoxelAtWorldPosition(LastClickedVoxel);
                if (voxel != null)
                {
                    if (voxel.Value.Active)
                    {
                        Color newVoxelColor = GetVoxelColor(voxel).Color;

                        // GetVoxelPosition returns array coordinates as floats; rounding gives the
                        // indices that SetVoxelColor and FloodFill use.
                        Vector3 voxelPositionVec = _ObjectVolume.GetVoxelPosition(LastClickedVoxel);
                        Vector3Int voxelPosition = new Vector3Int(
                            Mathf.RoundToInt(voxelPositionVec.x),
                            Mathf.RoundToInt(voxelPositionVec.y),
                            Mathf.RoundToInt(voxelPositionVec.z)
                            );
                        // With the bucket toggle on, the fill starts only from a voxel that is
                        // still gray, and it fills that voxel's true colour whatever is chosen.
                        if (_BucketFill.IsFillActive.isOn)
                        {
                            Color32 colorInVoxel = voxel.Value.Color;
                            if (colorInVoxel.r == colorInVoxel.g && colorInVoxel.g == colorInVoxel.b)
                            {
                                if (!_anyVoxelsColored)
                                {
                                    ReportPaintingStart();
                                }
                                StartCoroutine(
                                    FloodFill(voxelPosition)
                                );
                            }
                        }
                        else
                        {
                            // Without the bucket, a single voxel is coloured only when its gray
                            // maps to ChosenColor, so newVoxelColor here is the chosen colour.
                            bool voxelColorable = IsVoxelColorableWithCurrentColor(voxel);

                            if (voxelColorable)
                            {
                                if (!_anyVoxelsColored)
                                {
                                    ReportPaintingStart();
                                }

                                _ObjectVolume.SetVoxelColor(
                                    voxelPosition.x,
                                    voxelPosition.y,
                                    voxelPosition.z,
                                    newVoxelColor
                                );

                                // create and pool particle
                                CreateParticle(lastRaycastHit.point, lastRaycastHit.normal, newVoxelColor);

                                ColorCountUp(newVoxelColor);

                                ReplayManager.AddMove(voxelPositionVec);

                                // PlayerImpressionDrawing is raised once per controller, on the
                                // first coloured voxel from either a tap or a drag.
                                if (!playerInteracted)
                                {
                                    playerInteracted = true;
                                    UI.Instance.PlayerImpressionDrawing();
                                }
                            }
                        }
                    }
                }
            }

            // Clear the time of the last click when unclicking
            tapStart = 0;
            // Release clears all drag state, so the next press starts with a fresh cooldown and
            // gets a start particle.
            IsPainting = false;
            CurrentVoxelHitCooldown = VOXEL_HIT_COOLDOWN;
            lastHitVoxel = default(Voxel?);
            LastClickedVoxel = new Vector3(-1, -1, -1);

            // do camera zoom out only after we are doing a clear tap (not move finger, zoom gestures etc.)
            if (!CameraInMotion
                && Physics.Raycast(ray, out hit, Mathf.Infinity)
                && !IsPainting
                && !_zoomedInCurrentDrawing
               )
            {
                // Runs at most once per selection, and only when the released ray hits a collider
                // while the camera is still.
                _CameraController.IsMaxedZoomedOut();
                _zoomedInCurrentDrawing = true;
            }
        }
    }

    /// <summary>
    /// Called on every held frame. It samples the voxel under the pointer and, once the cooldown
    /// has expired, colours it when its gray maps to ChosenColor. Pointer positions in the bottom
    /// 15% of the screen are ignored.
    /// </summary>
    private void ShootRay(Ray ray, bool bucketFill = false)
    {
        if (Input.mousePosition.y < Screen.height * 0.15f)
        {
            LastClickPosition = Vector3.zero;
            return;
        }
        //Shoot a ray into the object
        CurrentVoxelHitCooldown -= Time.unscaledDeltaTime;

        // Read before IsPainting is set below: true only on the first cooldown-expired frame of a
        // drag, whose voxel gets the start particle.
        bool firstVoxelInDrawing = (!IsPainting);
        if ((CurrentVoxelHitCooldown <= 0) && (!IsPainting))
        {
            IsPainting = true;
        }

        RaycastHit hit;
        if (Physics.Raycast(ray, out hit, Mathf.Infinity))
        {
            // Uses Unity's overloaded truth test, so a destroyed volume also ends the call.
            if (!_ObjectVolume)
                return;

            // Moves the hit half a unit back along the normal, so the lookup lands inside the hit
            // voxel and not on its face. For example, a hit at x 3.0 with normal (1,0,0) samples x
            // 2.5.
            Vector3 pointInVoxel = hit.point - (hit.normal / 2.0f);
            Voxel? voxel = _ObjectVolume.GetVoxelAtWorldPosition(pointInVoxel);
            lastRaycastHit = hit;
            lastHitVoxel = voxel;

            // Is it time for a new voxel hit, and has the finger moved?
            if (CurrentVoxelHitCooldown <= 0)
            {
                bool voxelColorable = IsVoxelColorableWithCurrentColor(voxel);
                if (voxelColorable)
                {
                    // When the ad timer has finished and an ad starts, the frame ends without
                    // colouring; the voxel can still be coloured on a later frame of the drag.
                    if (UI._AdTimerFinished)
                    {
                        if (UI.Instance.ActivateAd(UI.AdPlacement.Timer,
                            () => { UI.Instance.InterstitialFinishedUI(); },
                            () => { UI.Instance.FailedToRunAdInGame(); }))
                        {
                            // we are showing an ad
                            return;
                        }
                    }

                    Vector3 voxelPositionVec = _ObjectVolume.GetVoxelPosition(pointInVoxel);
                    Vector3Int voxelPosition = new Vector3Int(
                        Mathf.RoundToInt(voxelPositionVec.x),
                        Mathf.RoundToInt(voxelPositionVec.y),
                        Mathf.RoundToInt(voxelPositionVec.z)
                        );

                    Color newVoxelColor = GetVoxelColor(voxel).Color;

                    _ObjectVolume.SetVoxelColor(
                        voxelPosition.x,
                        voxelPosition.y,
                        voxelPosition.z,
                        newVoxelColor
                    );

                    voxelPositionVec = _ObjectVolume.GetVoxelPosition(pointInVoxel);

                    ColorCountUp(newVoxelColor);

                    ReplayManager.AddMove(voxelPositionVec);

                    if (firstVoxelInDrawing)
                    {
                        CreateStartParticle(hit.point, hit.normal, newVoxelColor);
                    }
                    else
                    {
                        CreateParticle(hit.point, hit.normal, newVoxelColor);
                    }

                    if (!_anyVoxelsColored)
                    {
                        ReportPaintingStart();
                    }

                    if (!playerInteracted)
                    {
                        playerInteracted = true;
                        UI.Instance.PlayerImpressionDrawing();
                    }
                }
            }

            // Update the lastclicked voxel:
            LastClickedVoxel = pointInVoxel;
        }
    }

    /// <summary>
    /// Works in two passes. First, each entry of _VoxelParameters.VisibleVoxels whose true colour
    /// equals the start voxel's is marked, wherever it lies. Then a breadth-first walk from the
    /// start over all 26 neighbours colours only marked cells, so the fill covers the connected
    /// visible region of that colour.
    /// </summary>
    private System.Collections.IEnumerator FloodFill(Vector3Int startVoxelPos)
    {
        // Blocks Update until the walk finishes and the flag is cleared below.
        isFilling = true;

        Voxel? voxel = _ObjectVolume.Frames[0].GetVoxelAtArrayPosition(startVoxelPos.x, startVoxelPos.y, startVoxelPos.z);
        Voxel startTrueColor = GetVoxelColor(voxel, true);

        // find out how many voxels to color
        bool[,,] allForColor = new bool[_ObjectVolume.XSize, _ObjectVolume.YSize, _ObjectVolume.ZSize];
        int numVoxelsToColor = 0;
        List<Vector3Int> visibleVoxels = _VoxelParameters.VisibleVoxels;
        int numVisibleVoxels = _VoxelParameters.VisibleVoxels.Count;
        for (int i = 0; i < numVisibleVoxels; i++)
        {
            Vector3Int visibleVoxel = visibleVoxels[i];

            Voxel? candidate = _ObjectVolume.Frames[0].GetVoxelAtArrayPosition(visibleVoxel.x, visibleVoxel.y, visibleVoxel.z);
            // A voxel whose stored colour is not a Gray2color key is compared by that stored
            // colour, so voxels already painted in the start colour also match.
            Voxel candidateTrueColor = GetVoxelColor(candidate, true);

            if (startTrueColor.Color.Equals(candidateTrueColor.Color))
            {
                numVoxelsToColor++;
                allForColor[visibleVoxel.x, visibleVoxel.y, visibleVoxel.z] = true;
            }
        }

        // Sets how many voxels are coloured per frame: a tenth of the matches, clamped to 1..10.
        // For example, 57 matches give 5, 5 give 1, and 400 give 10.
        int maxColoredAtOnce = Mathf.Clamp(numVoxelsToColor / 10, 1, 10);
        yield return null;

        // perform the flood fill
        bool[,,] alreadyColored = new bool[_ObjectVolume.XSize, _ObjectVolume.YSize, _ObjectVolume.ZSize];
        // Neighbours are enqueued without checks, so the queue holds duplicates and out-of-range
        // cells; the bounds, mark and alreadyColored tests below discard them.
        System.Collections.Generic.Queue<Vector3Int> queue = new System.Collections.Generic.Queue<Vector3Int>();
        queue.Enqueue(startVoxelPos);
        int coloredThisFrame = 0;
        int coloredVoxels = 0;
        while (queue.Count > 0)
        {
            Vector3Int newVoxelPos = queue.Dequeue();

            if (newVoxelPos.x < 0 || newVoxelPos.x >= _ObjectVolume.XSize)
            {
                continue;
            }
            if (newVoxelPos.y < 0 || newVoxelPos.y >= _ObjectVolume.YSize)
            {
                continue;
            }
            if (newVoxelPos.z < 0 || newVoxelPos.z >= _ObjectVolume.ZSize)
            {
                continue;
            }

            if (!allForColor[newVoxelPos.x, newVoxelPos.y, newVoxelPos.z])
            {
                continue;
            }

            if (!alreadyColored[newVoxelPos.x, newVoxelPos.y, newVoxelPos.z])
            {
                alreadyColored[newVoxelPos.x, newVoxelPos.y, newVoxelPos.z] = true;

                {
                    _ObjectVolume.SetVoxelColor(
                        newVoxelPos.x,
                        newVoxelPos.y,
                        newVoxelPos.z,
                        startTrueColor.Color
                    );

                    // Counting follows AddMove's result, so a voxel it reports as not added is
                    // recoloured but not counted.
                    bool added = ReplayManager.AddMove(newVoxelPos);

                    if (added)
                    {
                        ColorCountUp(startTrueColor.Color);
                        coloredVoxels++;
                    }
                }

                // coloredThisFrame starts at 0 and the check runs before the increment, so the first frame
                // colours one voxel more than the limit.
                if (coloredThisFrame == maxColoredAtOnce)
                {
                    yield return null;
                    coloredThisFrame = 0;
                }
                coloredThisFrame++;

                // new queue stuff - with diag checks
                for (int xMove = -1; xMove < 2; xMove++)
                {
                    for (int yMove = -1; yMove < 2; yMove++)
                    {
                        for (int zMove = -1; zMove < 2; zMove++)
                        {
                            if ((yMove == 0) && (zMove == 0) && (xMove == 0))
                            {
                                continue;
                            }
                            queue.Enqueue(newVoxelPos + new Vector3Int(xMove, yMove, zMove));
                        }
                    }
                }
            }
        }
        isFilling = false;

        // The fill is charged only when at least one voxel was counted.
        if (coloredVoxels > 0)
        {
            _BucketFill.UseFill();
        }
    }

    private void CreateStartParticle(Vector3 position, Vector3 direction, Color voxelColor)
    {
        CreateParticleInternal(_StartParticlePool, position, direction, voxelColor);
    }

    private void CreateParticle(Vector3 position, Vector3 direction, Color voxelColor)
    {
        CreateParticleInternal(_ParticlePool, position, direction, voxelColor);
    }

    /// <summary>
    /// Takes a pooled particle and places it at the hit, facing along the normal. It sets a
    /// voxel-colour-to-white gradient with full alpha as both the start colour and the colour over
    /// lifetime, and returns the particle to the pool after 3 s. Assignments through the module
    /// structs write to the particle system.
    /// </summary>
    private void CreateParticleInternal(ObjectPool pool, Vector3 position, Vector3 direction, Color voxelColor)
    {
        var particle = pool.GetObject();
        particle.transform.position = position;
        particle.transform.rotation = Quaternion.LookRotation(direction);

        ParticleSystem particleSystem = particle.GetComponent<ParticleSystem>();

        ParticleSystem.ColorOverLifetimeModule colorOverLifetimeModule = particleSystem.colorOverLifetime;
        ParticleSystem.MainModule mainModule = particleSystem.main;

        Gradient gradient = new Gradient();
        GradientColorKey[] colorKeys = new GradientColorKey[2];
        GradientAlphaKey[] alphaKeys = new GradientAlphaKey[2];

        colorKeys[0].color = voxelColor;
        colorKeys[0].time = 0f;
        colorKeys[1].color = Color.white;
        colorKeys[1].time = 1f;

        alphaKeys[0].alpha = 1f;
        alphaKeys[1].alpha = 1f;

        alphaKeys[0].time = 0f;
        alphaKeys[1].time = 1f;

        gradient.SetKeys(colorKeys, alphaKeys);

        mainModule.startColor = gradient;
        colorOverLifetimeModule.color = gradient;

        pool.ReleaseObject(particle, 3.0f);
    }

    #endregion


    #region Functionality

    /// <summary>
    /// Finds the colour's index by exact match in AvailableColors, bounded by ColorCount.Count, and
    /// increments that counter; the colour must be in the palette. Once a counter reaches its
    /// ColorCount, every further voxel reports completion again: with ColorCount 40, voxels 40 and
    /// 41 both call ColorDone.
    /// </summary>
    public void ColorCountUp(Color color)
    {
        int index = 0;
        for (; index < _VoxelParameters.ColorCount.Count; index++)
        {
            if (_VoxelParameters.AvailableColors[index] == color)
            {
                _voxelsColoredPerColor[index]++;
                break;
            }
        }

        if (_voxelsColoredPerColor[index] >= _VoxelParameters.ColorCount[index])
        {
            // A replay reports completion through its own UI call.
            if (ReplayManager.Instance.isReplaying)
            {
                UI.ColorDoneReplay(index);
            }
            else
            {
                UI.ColorDone(index, true);
            }
        }
    }

    /// <summary>
    /// Zeroes the counters in place; the list length stays as SetupGamelogic built it.
    /// </summary>
    public void ResetColorCount()
    {
        for (int i = 0; i < _VoxelParameters.ColorCount.Count; i++)
        {
            _voxelsColoredPerColor[i] = 0;
        }
    }

    #endregion

    #region Helper Functions

    private WaitForEndOfFrame eof;

    /// <summary>
    /// Reveals voxel at selected array position.
    /// </summary>
    public void RevealVoxel(Vector3 position)
    {
        // Rounds the position to array indices. A voxel already coloured is not a Gray2color key,
        // so it is left alone and not counted again.
        Vector3Int voxelPosition = new Vector3Int(
                            Mathf.RoundToInt(position.x),
                            Mathf.RoundToInt(position.y),
                            Mathf.RoundToInt(position.z)
                            );

        Voxel? voxel = _ObjectVolume.GetVoxelAtArrayPosition(voxelPosition.x, voxelPosition.y, voxelPosition.z);

        if (voxel == null)
        {
            return;
        }

        Color32 color = voxel.Value.Color;

        if (VoxelObjectParameters.Gray2color.ContainsKey(color))
        {
            _ObjectVolume.SetVoxelColor(voxelPosition.x, voxelPosition.y, voxelPosition.z, VoxelObjectParameters.Gray2color[color]);
            ColorCountUp(VoxelObjectParameters.Gray2color[color]);
        }
    }



    /// <summary>
    /// Accumulated pitch in degrees, kept within -55..115 by ObjectRotationTwoAxis.
    /// </summary>
    private float xRotated = 0.0f; //dстолько уже повернул по вертикали

    /// <summary>
    /// A null voxel is read as its default value. Voxels already painted are not Gray2color keys,
    /// so they return false, and a white selection never matches because palette colours are moved
    /// off gray.
    /// </summary>
    private bool IsVoxelColorableWithCurrentColor(Voxel? voxel)
    {
        if (!voxel.GetValueOrDefault().Active)
        {
            return false;
        }

        if (!VoxelObjectParameters.Gray2color.ContainsKey(voxel.GetValueOrDefault().Color))
        {
            // not in original colors
            return false;
        }

        Color newVoxelColor = VoxelObjectParameters.Gray2color[voxel.GetValueOrDefault().Color];

        return ChosenColor == newVoxelColor;
    }

    /// <summary>
    /// Returns a copy of the voxel with the colour a paint action would give. White, meaning no
    /// selection, or trueColor (the bucket fills the touched colour whatever is chosen) gives the
    /// voxel's true colour. A colour with no mapping falls back to the stored one.
    /// </summary>
    private Voxel GetVoxelColor(Voxel? voxel, bool trueColor = false)
    {
        Voxel v = voxel.GetValueOrDefault();

        Voxel modifiedVoxel = v;
        try
        {
            if (trueColor || ChosenColor == Color.white)
            {
                modifiedVoxel.Color = VoxelObjectParameters.Gray2color[v.Color];
            }
            else
            {
                // When the voxel's mapped colour differs from ChosenColor, the stored gray is
                // kept, so writing the result changes nothing visible.
                modifiedVoxel.Color = (ChosenColor == VoxelObjectParameters.Gray2color[v.Color])
                    ? ChosenColor
                    : (Color)v.Color;
            }
        }
        //couldn't load gray2color, so return the current color.
        catch (System.Exception) 
        { }

        return modifiedVoxel;
    }

    /// <summary>
    /// The flag is set only inside the null check, so without subscribers the first-voxel test
    /// repeats on later voxels.
    /// </summary>
    private void ReportPaintingStart()
    {
        if (OnSessionFirstVoxelColored != null)
        {
            _anyVoxelsColored = true;
            OnSessionFirstVoxelColored.Invoke(_ObjectVolume.name);
        }
    }
    #endregion

    /// <summary>
    /// When true, Update leaves a finished image unrotated.
    /// </summary>
    public bool RotationLocked = false;
    /// <summary>
    /// Guards PlayerImpressionDrawing to one call per controller.
    /// </summary>
    bool playerInteracted = false;
}
