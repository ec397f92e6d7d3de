/*
 * Menu-creatable CategoryScriptable3D subtype that adds nothing beyond its distinct type.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "NewCategory3D", menuName = "Voxelator/NewCategory3D", order = 101)]
public class NewCategoryScriptable3D : CategoryScriptable3D
{

}
