/*
 * Menu-creatable CategoryScriptable subtype that adds no fields or behavior of its own.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "AllCategoriesCategory", menuName = "Voxelator/AllCategoriesCategory", order = 101)]
public class AllCategoriesScriptable : CategoryScriptable
{

}
