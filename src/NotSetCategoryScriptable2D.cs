/*
 * Menu-creatable CategoryScriptable2D subtype whose new assets are named NOT_SET_2D by default.
 */
using UnityEngine;


[CreateAssetMenu(fileName = "NOT_SET_2D", menuName = "Voxelator/NotSetCategory2D", order = 101)]
public class NotSetCategoryScriptable2D : CategoryScriptable2D
{

}
