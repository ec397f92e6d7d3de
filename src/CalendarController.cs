/*
 * Popup that shows one CalendarPeriod as a recycled vertical list of image tiles and registers
 * itself as the static Instance when enabled. SetData takes the period as its first argument and
 * refreshes the scroll cells. OnEnable then, if a period is set, applies its name, description and
 * theme and rebuilds the list with one pooled tile per scriptable. The background color comes from
 * the period's theme when useTheme is on, otherwise from CalendarContainer's default theme. Cells
 * are refreshed again whenever the application pauses or resumes.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class CalendarController : VoxlySpecialPopup
{
    private static CalendarController _instance;
    [SerializeField] private CalendarScriptable _calendars;
    [SerializeField] private Text title;
    [SerializeField] private Text infoText;
    [SerializeField] private Image noCalendars;
    [SerializeField] private Image background;
    [SerializeField] private LoopVerticalScrollRect scrollRect;
    [SerializeField] private CalendarImageEntry tile;
    [SerializeField] private GridLayoutGroup _layoutGroup;
    [SerializeField] private LoopVerticalScrollRect _verticalScrollRect;
    private CalendarPeriod _currentCalendar;
    
    public static CalendarController Instance
    {
        get { return _instance; }
        set => _instance = value;
    }

    public CalendarPeriod CurrentCalendar
    {
        get { return _currentCalendar; }
        set => _currentCalendar = value;
    }

    public override void SetData(params object[] data)
    {
        // Expects data[0] to be a CalendarPeriod; the cast throws on another type and the index
        // throws on an empty array.
        CurrentCalendar = (CalendarPeriod) data[0];
        _verticalScrollRect.RefillCells();
        _verticalScrollRect.RefreshCells();
    }

    protected override void OnEnable()
    {
        base.OnEnable();
        _instance = this;
        
        // Without a period from SetData there is nothing to lay out, so the list keeps whatever it
        // showed before.
        if (CurrentCalendar == null)
        {
            return;
        }

        VoxelImageScriptable scriptable = CurrentCalendar.GetScriptableForDate(DateTime.Today);
        if (scriptable)
        {
            int currentCalendarIterator = CurrentCalendar.GetScriptables().IndexOf(scriptable);
        }
        SetCalendar(CurrentCalendar);
    }


    private void SetCalendar(CalendarPeriod calendar)
    {
        title.text = calendar.calendarName;
        infoText.text = calendar.description;
        SetTheme();

        noCalendars.gameObject.SetActive(false);
        scrollRect.totalCount = calendar.GetScriptables().Count;
        scrollRect.prefabSource.prefab = tile.gameObject;
        scrollRect.prefabSource.prefabName = tile.gameObject.name;
        // The pool is sized to the tile count, so each entry can have its own pooled instance.
        scrollRect.prefabSource.poolSize = scrollRect.totalCount;
        scrollRect.RefillCells();
    }

    private void OnApplicationPause(bool pause)
    {
        _verticalScrollRect.RefreshCells();
    }

    private void SetTheme()
    {
        if (CurrentCalendar.theme.useTheme)
        {
            background.color = CurrentCalendar.theme.backgroundColor;
        }
        else
        {
            background.color = CalendarContainer.Instance.DefaultTheme.backgroundColor;
        }
    }
    
}
