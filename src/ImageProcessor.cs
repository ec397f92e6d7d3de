/*
 * Holds the coloring state for one image: the source sprite, the palette and gray lists, per-color
 * lookups and counters, and the destination material settings. Other scripts reach it through the
 * lazily found Instance. Setting ChoosenColor or NumbersBlendThreshold also writes the value into
 * the destination Image's material, so the shader picks it up right away.
 */
using System.Collections.Generic;
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Purchasing;

public class ImageProcessor : MonoBehaviour
{
    /// <summary>
    /// Cached by Instance and null until its first access.
    /// </summary>
    private static ImageProcessor _instance;
    private const int MAX_COLORS_AMOUNT = 256;

    [SerializeField] private Sprite _source;
    [SerializeField] private Image _destContainer;
    private Sprite _dest;
    [SerializeField] private Sprite _unlocked;

    [SerializeField] private ObjectPool particlePool;
    [SerializeField] private ObjectPool startParticlePool;
    [SerializeField] private BucketFill bucketFill;
    [SerializeField] private List<Color> colors = new List<Color>();
    [SerializeField] private List<Color> grays = new List<Color>();
    private Dictionary<Color, Color> colorsDict = new Dictionary<Color, Color>();
    private Dictionary<Color, int> colorsAmount = new Dictionary<Color, int>();
    private Dictionary<Color, int> _initialColorsAmount = new Dictionary<Color, int>();

    private Camera _camera;
    /// <summary>
    /// Starts at -1 until a color index is assigned through ChoosenColor.
    /// </summary>
    private int _choosenColor = -1;
    private int _numOfColorsField;
    /// <summary>
    /// This starting value stays in the field only; the material gets no value until the
    /// NumbersBlendThreshold setter runs.
    /// </summary>
    private float _numbersBlendThreshold = 5f;
    private bool _useBucket = true;

    private Texture2D _colorNumTexture;
    private Texture2D _mergedTexture;
    private int _mergedTextureOffset;
    private Texture2D _initialEmptyTexture;

    private bool _allPixelsColored;
    private static bool _anyVoxelsColored = false;

    private bool playerInteracted;
    [SerializeField] private ManualOrthoCameraController _moc;

    private int numOfBucketCoroutines = 0;
    private bool bucketReady;
    private Coroutine _bucketCoroutine;

    public static event Action<string> OnSessionFirstVoxelColored;

    public static ImageProcessor Instance
    {
        get
        {
            // Unity's overloaded == also treats a destroyed object as null, which triggers a new
            // search. If the scene has no ImageProcessor, the result stays null and every access
            // searches again.
            if (_instance == null)
            {
                _instance = FindObjectOfType<ImageProcessor>();
            }
            return _instance;
        }
    }

    public Sprite Source
    {
        get
        {
            return _source;
        }
        set
        {
            _source = value;
        }
    }

    public int LongestResolution
    {
        get
        {
            // On a tie the height is returned: 512x512 gives 512, and 1024x768 gives 1024.
            if (_source.texture.width > _source.texture.height)
            {
                return _source.texture.width;
            }
            else
            {
                return _source.texture.height;
            }
        }
    }

    public int ChoosenColor
    {
        get
        {
            return _choosenColor;
        }
        set
        {
            _choosenColor = value;
            // The shader property is written on every set, even when the value has not changed.
            _destContainer.material.SetInt("_ChoosenColor", value);
        }
    }

    public float NumbersBlendThreshold
    {
        get
        {
            return _numbersBlendThreshold;
        }
        set
        {
            _numbersBlendThreshold = value;
            _destContainer.material.SetFloat("_BlendUpRange", value);
        }
    }

    public int NumOfColorsField
    {
        get
        {
            return _numOfColorsField;
        }
        set
        {
            _numOfColorsField = value;
        }
    }

    public Vector2 Resolution
    {
        get
        {
            // Reads the sprite rect rather than the texture size, so for an atlas-packed sprite it
            // can differ from LongestResolution, which measures the whole texture.
            return new Vector2(_source.rect.width, _source.rect.height);
        }
    }

    public bool AllPixelsColored
    {
        get
        {
            return _allPixelsColored;
        }
        set
        {
            _allPixelsColored = value;
        }
    }

    public bool UseBucket
    {
        get
        {
            return _useBucket;
        }
        set
        {
            _useBucket = value;
        }
    }

    public List<Vector2Int> _bucketPositions = new List<Vector2Int>();
}
