// Stand-in for PicaVoxel's VoxelState and MeshGenerator (voxel plug-in not available here).
using System.Collections.Generic;
using UnityEngine;

namespace PicaVoxel
{
    public enum VoxelState : byte { Inactive, Active }

    public static class MeshGenerator
    {
        /// <summary>Colours used by the meshes; no meshes are built here, so it only holds what is set.</summary>
        public static List<Color> UsedColors = new List<Color>();
    }
}
