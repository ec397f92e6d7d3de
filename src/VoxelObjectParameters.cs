/*
 * Holds one drawing's palette, index-matched gray list and per-colour voxel counts. On Awake it
 * nudges exactly-gray palette colours off gray, rebuilds the static Color2gray and Gray2color
 * maps, and passes itself and its volume to VoxelColorController.SetupGamelogic, which needs the
 * maps already filled.
 */
using System.Collections.Generic;
using UnityEngine;
using PicaVoxel;

public class VoxelObjectParameters : MonoBehaviour
{
    [SerializeField] private Volume _ObjectVolume;

    //Available colors
    public List<Color> AvailableColors;

    //Grayed colors
    public List<Color> GrayedColors;

    //Number of voxels for each color
    public List<int> ColorCount;


    [HideInInspector]
    public List<Vector3Int> VisibleVoxels;

    /// <summary>
    /// Gray to Color
    /// </summary>
    public static Dictionary<Color32, Color32> Gray2color;

    /// <summary>
    /// Color to Gray
    /// </summary>
    public static Dictionary<Color32, Color32> Color2gray;

    public int ColorableVoxelsCount;

    public float ZoomInOnPreview;

    private void Awake()
    {
        // Runs before the maps are built, so keys match the adjusted colours and never pass the
        // controller's r == g == b gray test.
        for (int i = 0; i < AvailableColors.Count; i++)
        {
            AvailableColors[i] = ModifyIfGray(AvailableColors[i]);
        }

        FillDictionaries();
        VoxelColorController.Instance.SetupGamelogic(_ObjectVolume, this);
    }

    void FillDictionaries()
    {
        Color2gray = new Dictionary<Color32, Color32>();
        Gray2color = new Dictionary<Color32, Color32>();
        for (int i = 0; i < AvailableColors.Count; i++)
        {
            // Add throws on a duplicate key, so both lists need distinct entries, and GrayedColors
            // must be at least as long.
            Color2gray.Add(AvailableColors[i], GrayedColors[i]);
            Gray2color.Add(GrayedColors[i], AvailableColors[i]);
        }
    }

    /// <summary>
    /// Moves red one step: (128,128,128) becomes (129,128,128), and white becomes (254,255,255).
    /// </summary>
    public Color32 ModifyIfGray(Color32 startColor)
    {
        if (startColor.r == startColor.g && startColor.g == startColor.b && startColor.b == startColor.r)
        {
            //its gray
            if (startColor.r < 255)
            {
                startColor.r++;
            }
            else
            {
                startColor.r--;
            }
        }

        return startColor;
    }
}
