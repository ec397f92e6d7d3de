/*
 * Calendar asset for a range of dates. The begin and end dates are built on first read from
 * day/month/year vectors set in the inspector. Each whole day since the begin date picks one image
 * from the inherited _VoxelImagesList. CalendarTheme holds the period's colors and sprites, and
 * Merge fills its unset entries from another theme.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "New Calendar Period", menuName = "Voxelator/Calendar period", order = 101)]
public class CalendarPeriod : CategoryScriptable
{
    /// <summary>
    /// x is the day, y the month and z the year, matching how the DateTime constructors below read
    /// them.
    /// </summary>
    [Header("Dates")][SerializeField]private Vector3Int beginTimeDMY;
    [SerializeField]private Vector3Int endTimeDMY;
    [Header("Info")]
    public string calendarName;
    public string description;
    [TextArea]
    public string bannerText;

    private DateTime _beginDate;
    private DateTime _endDate;

    [Header("Colors")]
    public CalendarTheme theme;

    public DateTime BeginDate
    {
        get
        {
            // default(DateTime) means "not built yet", so the vector is converted once and cached.
            // A value assigned through the setter is kept unless it is itself default.
            if(_beginDate == default(DateTime))
            {
                // Throws ArgumentOutOfRangeException when the vector is not a valid date, such as
                // a month of 13.
                _beginDate = new DateTime(beginTimeDMY.z, beginTimeDMY.y, beginTimeDMY.x);
            }
            return _beginDate;
        }
        set => _beginDate = value;
    }

    public DateTime EndDate
    {
        get
        {
            if(_endDate == default(DateTime))
            {
                _endDate = new DateTime(endTimeDMY.z, endTimeDMY.y, endTimeDMY.x);
            }
            return _endDate;
        }
        set => _endDate = value;
    }

    public List<VoxelImageScriptable> GetScriptables()
    {
        return _VoxelImagesList;
    }

    /// <summary>
    /// Checks if specified DateTime is within this period, from its begin date to the end of its end date
    /// </summary>
    /// <param name="date"></param>
    /// <returns>true if so.</returns>
    public bool IsInDate(DateTime date)
    {
        // The begin bound compares the full moment, but the end bound compares only the date part.
        // So a time of 23:59 on end day D gives date.Date == D and still passes.
        return date >= BeginDate && date.Date <= EndDate;
    }


    /// <summary>
    /// Return null if failed to retrieve
    /// </summary>
    /// <param name="date"></param>
    /// <returns></returns>
    public VoxelImageScriptable GetScriptableForDate(DateTime date)
    {
        // Days truncates to whole days. With BeginDate at midnight, a moment two days and ten
        // hours later gives 2 and selects the third image.
        int days = (date - BeginDate).Days;
        // An index past the end of the list yields null instead of throwing.
        return _VoxelImagesList.Count > days ? _VoxelImagesList[days] : null;
    }
}

[Serializable]
public class CalendarTheme
{
    [Header("Colors")]
    public Color backgroundColor;
    public Color missedTileColor;
    public Color currentTileColor;
    public Color futureTileColor;

    public Color missingTextColor = Color.white;
    [Space(10)]
    public Color missedFontColor;
    public Color timerFontColor = Color.black;
    public Color futureFontColor;

    [Header("Icos")]
     public Sprite missedIco;
     public Sprite futureClaimIco;
     public Sprite rewardedAdIco;
     [Space(5)]
     public Sprite clockIco;
     public Sprite scarfIco;

    [Header("Helping icos")]
    public Sprite adIco;
    public Sprite lockIco;
    public Sprite helpIco;

    [Header("Enabled?")]
    public bool useTheme;

    /// <summary>
    /// Keeps every field this theme has set and copies other's value where it is unset, so other
    /// must not be null. Colors count as unset at default(Color), except missingTextColor at white
    /// and timerFontColor at black, which match their initializers.
    /// </summary>
    public void Merge(CalendarTheme other)
    {
        backgroundColor = backgroundColor == default(Color) ? other.backgroundColor : backgroundColor;
        missedTileColor = missedTileColor == default(Color) ? other.missedTileColor : missedTileColor;
        currentTileColor = currentTileColor == default(Color) ? other.currentTileColor : currentTileColor;
        futureTileColor = futureTileColor == default(Color) ? other.futureTileColor : futureTileColor;

        missingTextColor = missingTextColor == Color.white ? other.missingTextColor : missingTextColor;
        missedFontColor = missedFontColor == default(Color) ? other.missedFontColor : missedFontColor;
        futureFontColor = futureFontColor == default(Color) ? other.futureFontColor : futureFontColor;
        timerFontColor = timerFontColor == Color.black ? other.timerFontColor : timerFontColor;

        // Sprites use Unity's object truth test, so a missing or destroyed sprite is replaced by
        // other's.
        missedIco = !missedIco ? other.missedIco : missedIco;
        futureClaimIco = !futureClaimIco ? other.futureClaimIco : futureClaimIco;
        rewardedAdIco = !rewardedAdIco ? other.rewardedAdIco : rewardedAdIco;
        clockIco = !clockIco ? other.clockIco : clockIco;
        scarfIco = !scarfIco ? other.scarfIco : scarfIco;

        adIco = !adIco ? other.adIco : adIco;
        lockIco = !lockIco ? other.lockIco : lockIco;
        helpIco = !helpIco ? other.helpIco : helpIco;
    }
}
