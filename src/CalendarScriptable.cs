/*
 * Asset holding a list of calendar periods. The subset active today is cached and rebuilt after
 * the local date changes. ActiveCalendars feeds GetFirstUnlockableCalendar, which returns the
 * first active period whose image for today is not unlocked. GetActiveCalendarsForDay filters the
 * full list for any date, without caching.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "New Calendars container", menuName = "Voxelator/Calendars container", order = 101)]
public class CalendarScriptable : ScriptableObject
{
    [Header("Calendars")]
    [SerializeField] List<CalendarPeriod> calendarPeriods;

    private List<CalendarPeriod> _cachedActiveCalendars = new List<CalendarPeriod>();
    /// <summary>
    /// Stays null until the first build, which forces ActiveCalendars to build on its first read.
    /// </summary>
    private System.DateTime? _lastCheckingDate;

    public List<CalendarPeriod> ActiveCalendars
    {
        get
        {
            if (_lastCheckingDate == null) CacheCalendars();
            // Right after a build the two values are equal, so the list is rebuilt only on the
            // first read of a new day.
            bool dayHasChanged = System.DateTime.Today != _lastCheckingDate;

            if (dayHasChanged) CacheCalendars();

            return _cachedActiveCalendars;
        }
    }

    public CalendarPeriod GetFirstUnlockableCalendar()
    {
        if (ActiveCalendars.Count > 0)
        {
            // Now includes the time of day, so IsInDate is checked again against the current
            // moment instead of relying on the day-level cache.
            System.DateTime today = System.DateTime.Now;
            for (int i = 0; i < ActiveCalendars.Count; i++)
            {
                if (ActiveCalendars[i].IsInDate(today))
                {
                    VoxelImageScriptable vi = ActiveCalendars[i].GetScriptableForDate(today);
                    // A period with no image at today's index is skipped.
                    if (!vi) continue;
                    if (!UnlockableController.IsThisModelUnlocked(vi.MainScene))
                    {
                        // The order follows calendarPeriods, so the earliest listed match wins.
                        return ActiveCalendars[i];
                    }
                }
            }
        }
        return null;
    }


    /// <summary>
    /// Returns all calendars that should be active at specified date (Disregards start/end in the past/future)
    /// </summary>
    /// <param name="date"></param>
    /// <returns>All calendars at the input date.</returns>
    public List<CalendarPeriod> GetActiveCalendarsForDay(System.DateTime date)
    {
        List<CalendarPeriod> calendars = new List<CalendarPeriod>();
        for (int i = 0; i < calendarPeriods.Count; i++)
        {
            if (calendarPeriods[i].IsInDate(date))
            {
                calendars.Add(calendarPeriods[i]);
            }
        }
        return calendars;
    }

    void CacheCalendars()
    {
        // A new list is made instead of clearing the old one, so a list returned earlier by
        // ActiveCalendars keeps its contents.
        _cachedActiveCalendars = new List<CalendarPeriod>();
        // Today is midnight, so a period whose BeginDate is today is cached from its first day.
        System.DateTime today = System.DateTime.Today;
        for (int i = 0; i < calendarPeriods.Count; i++)
        {
            if (calendarPeriods[i].IsInDate(today))
            {
                _cachedActiveCalendars.Add(calendarPeriods[i]);
            }
        }

        _lastCheckingDate = System.DateTime.Today;
    }
}
