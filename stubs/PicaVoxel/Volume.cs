// Stand-in for PicaVoxel's Volume (voxel plug-in not available here): a real voxel grid with no meshes.
// Array space: voxel (x, y, z) fills the cube [x, x+1) x [y, y+1) x [z, z+1); a local point p of the
// volume's transform is at array position (p + Pivot) / VoxelSize. World <-> local uses the transform.
using System.Collections.Generic;
using UnityEngine;

namespace PicaVoxel
{
    public class Volume : MonoBehaviour
    {
        public int XSize, YSize, ZSize;
        public float VoxelSize = 1f;
        public Vector3 Pivot;
        public List<Frame> Frames = new List<Frame>();
        public Material Material;

        void Awake()
        {
            if (GetComponent<VolumeCollider>() == null) gameObject.AddComponent<VolumeCollider>();
        }

        /// <summary>Host API: gives the volume one frame of x*y*z inactive voxels, pivot at its centre.</summary>
        public void Setup(int x, int y, int z)
        {
            if (Frames.Count == 0)
            {
                GameObject frameObject = new GameObject("Frame");
                frameObject.transform.SetParent(transform, false);
                Frames.Add(frameObject.AddComponent<Frame>());
            }
            Frames[0].SetSize(x, y, z);
            XSize = x; YSize = y; ZSize = z;
            Pivot = new Vector3(x, y, z) * (VoxelSize / 2f);
        }

        public Voxel? GetVoxelAtArrayPosition(int x, int y, int z)
        {
            return Frames.Count > 0 ? Frames[0].GetVoxelAtArrayPosition(x, y, z) : null;
        }

        public Voxel? GetVoxelAtWorldPosition(Vector3 position)
        {
            Vector3 p = GetVoxelPosition(position);
            return GetVoxelAtArrayPosition((int)p.x, (int)p.y, (int)p.z);
        }

        /// <summary>The array position (whole numbers) of the voxel cell that contains a world point.</summary>
        public Vector3 GetVoxelPosition(Vector3 worldPosition)
        {
            Vector3 a = ToArraySpace(worldPosition);
            return new Vector3(Mathf.Floor(a.x), Mathf.Floor(a.y), Mathf.Floor(a.z));
        }

        /// <summary>Host API: the world position of the centre of voxel (x, y, z).</summary>
        public Vector3 GetVoxelWorldPosition(int x, int y, int z)
        {
            return FromArraySpace(new Vector3(x + 0.5f, y + 0.5f, z + 0.5f));
        }

        /// <summary>Changes the colour of the voxel at that array position; its state stays.</summary>
        public void SetVoxelColor(int x, int y, int z, Color32 color)
        {
            if (Frames.Count == 0 || !Frames[0].Contains(x, y, z)) return;
            Frames[0].Voxels[x + XSize * (y + YSize * z)].Color = color;
        }

        internal Vector3 ToArraySpace(Vector3 world)
        {
            return (transform.InverseTransformPoint(world) + Pivot) / VoxelSize;
        }

        internal Vector3 FromArraySpace(Vector3 arrayPosition)
        {
            return transform.TransformPoint(arrayPosition * VoxelSize - Pivot);
        }
    }
}
