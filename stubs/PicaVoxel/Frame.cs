// Stand-in for PicaVoxel's Frame (voxel plug-in not available here): one frame's voxel array, no meshes.
// Voxel (x, y, z) is Voxels[x + XSize * (y + YSize * z)].
using UnityEngine;

namespace PicaVoxel
{
    public class Frame : MonoBehaviour
    {
        public int XSize, YSize, ZSize;
        public Voxel[] Voxels = new Voxel[0];

        /// <summary>Host API: sizes the frame; every voxel starts inactive.</summary>
        public void SetSize(int x, int y, int z)
        {
            XSize = x; YSize = y; ZSize = z;
            Voxels = new Voxel[x * y * z];
        }

        /// <summary>The voxel at that array position, or null outside the grid.</summary>
        public Voxel? GetVoxelAtArrayPosition(int x, int y, int z)
        {
            if (!Contains(x, y, z)) return null;
            return Voxels[x + XSize * (y + YSize * z)];
        }

        /// <summary>Host API (as in the plug-in): writes a voxel; outside the grid nothing happens.</summary>
        public void SetVoxelAtArrayPosition(int x, int y, int z, Voxel voxel)
        {
            if (Contains(x, y, z)) Voxels[x + XSize * (y + YSize * z)] = voxel;
        }

        /// <summary>No meshes here: nothing to rebuild.</summary>
        public void UpdateAllChunks() { }

        /// <summary>No meshes here: the volume's VolumeCollider walks the grid instead.</summary>
        public void GenerateMeshColliders() { }

        internal bool Contains(int x, int y, int z)
        {
            return x >= 0 && y >= 0 && z >= 0 && x < XSize && y < YSize && z < ZSize;
        }
    }
}
