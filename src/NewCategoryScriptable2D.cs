/*
 * Menu-creatable CategoryScriptable2D subtype that adds nothing beyond its distinct type.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "NewCategory2D", menuName = "Voxelator/NewCategory2D", order = 101)]
public class NewCategoryScriptable2D : CategoryScriptable2D
{

}
