/*
 * Menu-creatable CategoryScriptable subtype whose new assets are named NOT_SET by default.
 */
using UnityEngine;


[CreateAssetMenu(fileName = "NOT_SET", menuName = "Voxelator/NotSetCategory", order = 101)]
public class NotSetCategoryScriptable : CategoryScriptable
{

}
