/*
 * Stores the data for one image entry as an editable asset: a name, a scene name, a full sprite
 * and a preview sprite, a background color, a Category string and four flags. Each property only
 * reads or writes its serialized field, so values set in the inspector and in code are the same
 * values. CategoryScriptable reads IsBuyable when shuffling, IsNew when pruning and IsHidden when
 * listing.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "New Image", menuName = "Voxelator/VoxelImageScriptable", order = 101)]
public class VoxelImageScriptable : ScriptableObject
{
    [SerializeField]
    private string _ImageName;
    public string ImageName
    {
        get
        {
            return _ImageName;
        }
        set
        {
            _ImageName = value;
        }
    }

    /// <summary>
    /// Hidden from the inspector but still serialized, since Unity saves public fields by default.
    /// </summary>
    [HideInInspector]
    public string Category;

    [SerializeField]
    private string _MainScene;
    public string MainScene
    {
        get
        {
            return _MainScene;
        }
        set
        {
            _MainScene = value;
        }
    }


    [SerializeField]
    private Sprite _VoxelImage;
    public Sprite VoxelImage
    {
        get
        {
            return _VoxelImage;
        }
        set
        {
            _VoxelImage = value;
        }
    }

    [SerializeField]
    private Sprite _VoxelImagePreview;
    public Sprite VoxelImagePreview
    {
        get
        {
            return _VoxelImagePreview;
        }
        set
        {
            _VoxelImagePreview = value;
        }
    }

    [SerializeField]
    private bool _isBuyable = false;
    public bool IsBuyable
    {
        get
        {
            return _isBuyable;
        }
        set
        {
            _isBuyable = value;
        }
    }

    [SerializeField]
    private bool _isNew = false;
    public bool IsNew
    {
        get
        {
            return _isNew;
        }
        set
        {
            _isNew = value;
        }
    }
    [SerializeField]
    private bool _unlockableByAds = false;
    public bool UnlockableByAds
    {
        get
        {
            return _unlockableByAds;
        }
        set
        {
            _unlockableByAds = value;
        }
    }

    /// <summary>
    /// Defaults to true, so a newly created image is left out of
    /// CategoryScriptable.GetVoxelImagesList until this flag is cleared.
    /// </summary>
    [SerializeField]
    private bool _isHidden = true;
    public bool IsHidden
    {
        get
        {
            return _isHidden;
        }
        set
        {
            _isHidden = value;
        }
    }

    [SerializeField]
    private Color _BackgroundColor;
    public Color BackgroundColor
    {
        get
        {
            return _BackgroundColor;
        }
        set
        {
            _BackgroundColor = value;
        }
    }

}
