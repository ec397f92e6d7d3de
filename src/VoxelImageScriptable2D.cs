/*
 * Menu-creatable VoxelImageScriptable subtype that adds nothing beyond its distinct type.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "New Image", menuName = "Voxelator/VoxelImageScriptable2D", order = 101)]
public class VoxelImageScriptable2D : VoxelImageScriptable
{
}
