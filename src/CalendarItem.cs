/*
 * Empty asset type, creatable from the Voxelator asset menu, with no data or behaviour.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "New Calendar Item", menuName = "Voxelator/Calendar item", order = 101)]
public class CalendarItem : ScriptableObject {
    
}
