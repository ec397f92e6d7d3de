using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The gallery's categories in display order.
/// </summary>
[CreateAssetMenu(fileName = "Categories", menuName = "Voxelator/Categories", order = 100)]
public class Categories : ScriptableObject
{
    public List<CategoryScriptable> CategoryScriptables = new List<CategoryScriptable>();

    /// <summary>
    /// Every shown image of the shown categories, each once, in category order. Hidden
    /// categories and hidden images are left out.
    /// </summary>
    public List<VoxelImageScriptable> GetAllImages()
    {
        var images = new List<VoxelImageScriptable>();
        foreach (CategoryScriptable category in CategoryScriptables)
        {
            if (category == null || category.IsHidden)
            {
                continue;
            }
            foreach (VoxelImageScriptable image in category.GetVoxelImagesList())
            {
                if (image != null && !images.Contains(image))
                {
                    images.Add(image);
                }
            }
        }
        return images;
    }
}
