/*
 * CalendarPeriod subtype labeled 3D in the asset menu; it adds no members.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "New Calendar Period 3D", menuName = "Voxelator/Calendar period 3D", order = 101)]
public class CalendarPeriod3D : CalendarPeriod
{
}
