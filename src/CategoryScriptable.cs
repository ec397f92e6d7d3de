/*
 * Holds a named, ordered list of image assets that forms one category, with operations to rebuild,
 * merge, prune, shuffle and read that list. Most write operations create the list if it is null.
 * Readers and the shuffle expect it to be set already. The images' own flags drive the work:
 * IsBuyable picks what the shuffle moves to the front, IsNew decides what pruning keeps, and
 * IsHidden decides what the default getter returns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[CreateAssetMenu(fileName = "New Category", menuName = "Voxelator/Category", order = 101)]
public class CategoryScriptable : ScriptableObject
{
    public string CategoryName;

    [Tooltip("2D / 3D")]
    public string CategoryType;

    public bool IsHidden;



    [SerializeField]
    protected List<VoxelImageScriptable> _VoxelImagesList;

    [SerializeField]
    bool _ShowHidden = false;

    /// <summary>
    /// Always returns false whatever _ShowHidden holds, so GetVoxelImagesList always filters out
    /// hidden images.
    /// </summary>
    public bool ShowHidden
    {
        get
        {
            return false;
        }
    }


    public VoxelImageScriptable[] _Editor_ScriptablesArrayToAdd;

    #region CategoryOperations

    /// <summary>
    /// ONLY OF VoxelImagesList
    /// </summary>
    public void ShuffleCategory()
    {
        // Randomly reorders the whole list, then moves up to five randomly chosen non-buyable
        // images to the front; with no non-buyable images only the first reorder happens.
        System.Random rng = new System.Random();

        _VoxelImagesList = _VoxelImagesList.OrderBy(x => rng.Next()).ToList();
        var freeModels = _VoxelImagesList.FindAll(x => !x.IsBuyable).OrderBy(x => rng.Next()).ToList();

        if (freeModels.Count <= 0)
            return;

        // Index 4 covers five entries; with 3 free entries lastIndex becomes 2 and all three move.
        var lastIndex = 4;
        if (freeModels.Count <= 4)
            lastIndex = freeModels.Count - 1;

        // Inserting at 0 from the highest index down leaves freeModels[0] first, freeModels[1]
        // second, and so on.
        for (int i = lastIndex; i >= 0; i--)
        {
            _VoxelImagesList.Remove(freeModels[i]);
            _VoxelImagesList.Insert(0, freeModels[i]);
        }
    }
    /// <summary>
    /// Renames the category and replaces its contents with the given images in their order,
    /// duplicates kept; the caller's list object itself is not stored.
    /// </summary>
    public void SetCategory(string categoryName, List<VoxelImageScriptable> voxelImageScriptables)
    {
        if (_VoxelImagesList == null)
            _VoxelImagesList = new List<VoxelImageScriptable>();

        CategoryName = categoryName;
        _VoxelImagesList.Clear();
        _VoxelImagesList.AddRange(voxelImageScriptables);
    }

    /// <summary>
    /// Appends only images not already present, so an image repeated in the input is added once and
    /// existing order is kept.
    /// </summary>
    public void AddNewToCategory(List<VoxelImageScriptable> voxelImageScriptables)
    {
        if (_VoxelImagesList == null)
            _VoxelImagesList = new List<VoxelImageScriptable>();

        foreach (var item in voxelImageScriptables)
        {
            if (_VoxelImagesList.Contains(item))
                continue;

            _VoxelImagesList.Add(item);
        }
    }

    public void RecreateCategory(List<VoxelImageScriptable> voxelImageScriptables)
    {
        if (_VoxelImagesList == null)
            _VoxelImagesList = new List<VoxelImageScriptable>();
        else
            _VoxelImagesList.Clear();

        // Stores the caller's list object itself, so later changes through either reference show
        // in both; the Clear above empties the previous list object first.
        _VoxelImagesList = voxelImageScriptables;
    }

    /// <summary>
    /// Rebuilds from the input keeping the first of each repeat, e.g. A, B, A becomes A, B.
    /// </summary>
    public void RecreateCategoryNoDoubles(List<VoxelImageScriptable> voxelImageScriptables)
    {
        if (_VoxelImagesList == null)
            _VoxelImagesList = new List<VoxelImageScriptable>();
        else
            _VoxelImagesList.Clear();

        foreach (var item in voxelImageScriptables)
        {
            if (!_VoxelImagesList.Contains(item))
                _VoxelImagesList.Add(item);
        }
    }


    /// <summary>
    /// Keeps only images marked IsNew, in their order, by swapping in a freshly built list; a null
    /// list is left as is.
    /// </summary>
    public void RemoveNotNewFromCategory()
    {
        if (_VoxelImagesList == null)
            return;

        List<VoxelImageScriptable> temList = new List<VoxelImageScriptable>();

        foreach (var item in _VoxelImagesList)
        {
            if (item.IsNew)
            {
                temList.Add(item);
            }
        }

        _VoxelImagesList = temList;
    }


    #endregion

    #region ImplicitMain

    /// <summary>
    /// WITHOUT HIDDEN IMAGES
    /// </summary>
    /// <returns></returns>
    public List<VoxelImageScriptable> GetVoxelImagesList()
    {
        // The result is a new list, so adding to or removing from it leaves the category
        // unchanged.
        if (ShowHidden)
            return _VoxelImagesList;
        else
            return _VoxelImagesList.FindAll(x => !x.IsHidden);
    }

    public List<VoxelImageScriptable> GetAllVoxelImagesList()
    {
        return _VoxelImagesList;
    }

    /// <summary>
    /// Indexes the full list, hidden images included, so an index may not match a position in
    /// GetVoxelImagesList.
    /// </summary>
    public VoxelImageScriptable GetScriptableVoxel(int index)
    {
        return _VoxelImagesList[index];
    }

    public void AddScriptableAtBottom(VoxelImageScriptable image)
    {
        if (image != null)
        {
            // Lower-casing the name means Placeholder or PLACEHOLDER is also skipped with a
            // warning.
            if (image.name.ToLower() == "placeholder")
            {
                Debug.LogWarning("Adding placeholder ommited!");
                return;
            }

            if (_VoxelImagesList == null)
                _VoxelImagesList = new List<VoxelImageScriptable>();

            _VoxelImagesList.Add(image);
        }
        else
        {
            Debug.LogError("Error! Image is null!");
        }
    }
    #endregion
}

public class CategoryScriptable2D : CategoryScriptable
{
}

public class CategoryScriptable3D : CategoryScriptable
{
}
