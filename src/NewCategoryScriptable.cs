/*
 * Menu-creatable CategoryScriptable subtype that adds nothing beyond its distinct type.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "NewCategory", menuName = "Voxelator/NewCategory", order = 101)]
public class NewCategoryScriptable : CategoryScriptable
{

}
