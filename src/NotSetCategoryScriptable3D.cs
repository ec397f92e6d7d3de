/*
 * Menu-creatable CategoryScriptable3D subtype whose new assets are named NOT_SET_3D by default.
 */
using UnityEngine;


[CreateAssetMenu(fileName = "NOT_SET_3D", menuName = "Voxelator/NotSetCategory3D", order = 101)]
public class NotSetCategoryScriptable3D : CategoryScriptable3D
{

}
