/*
 * CalendarPeriod subtype labeled 2D in the asset menu; it adds no members.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "New Calendar Period 2D", menuName = "Voxelator/Calendar period 2D", order = 101)]
public class CalendarPeriod2D : CalendarPeriod
{
}
