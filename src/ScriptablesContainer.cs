/*
 * Asset from the Voxelator menu that only holds a serialized list of VoxelImageScriptable
 * references.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "New scriptable container", menuName = "Voxelator/VoxelImageScriptableContainer", order = 101)]
public class ScriptablesContainer : ScriptableObject
{
    public List<VoxelImageScriptable> scriptables;
}
