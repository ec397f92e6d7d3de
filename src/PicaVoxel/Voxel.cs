/*
 * Packs a voxel's state, value and RGBA color into a fixed six-byte array and reads it back, with
 * the constructor using the same byte order that ToBytes writes.
 */
using System;
using UnityEngine;

namespace PicaVoxel
{
    [Serializable]
    public struct Voxel
    {
        public const int BYTE_SIZE = 6;

        public VoxelState State;
        public byte Value;
        public Color32 Color;

        public Voxel(byte[] bytes)
        {
            // An array of any other length gives an inactive black voxel with value 128 instead of
            // an error.
            if (bytes.Length != BYTE_SIZE)
            {
                State = VoxelState.Inactive;
                Value = 128;
                Color = UnityEngine.Color.black;
                return;
            }
            State = (VoxelState)bytes[0];
            Value = bytes[1];
            Color = new Color32(bytes[2], bytes[3], bytes[4], bytes[5]);
        }

        public bool Active { get { return State == VoxelState.Active; } }

        public byte[] ToBytes()
        {
            byte[] b = new byte[BYTE_SIZE];
            b[0] = (byte) State;
            b[1] = Value;
            b[2] = Color.r;
            b[3] = Color.g;
            b[4] = Color.b;
            b[5] = Color.a;
            return b;
        }
    }
}
