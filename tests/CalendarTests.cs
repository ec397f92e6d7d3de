/*
 * Builds CalendarPeriod3D and CalendarScriptable assets in memory by writing their serialized
 * fields, then checks date handling against today's date. The cases cover which periods count as
 * active, how a period's day index selects an image, which period is offered for unlocking, and
 * how CalendarTheme.Merge takes values from a fallback.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

// CalendarPeriod / CalendarScriptable dates and CalendarTheme.Merge.
public class CalendarTests
{
    /// <summary>
    /// Without an explicit end, a period lasts exactly one year from its begin date.
    /// </summary>
    static CalendarPeriod Period(DateTime begin, params string[] scenes) => Period(begin, begin.AddYears(1), scenes);

    static CalendarPeriod Period(DateTime begin, DateTime end, params string[] scenes)
    {
        var period = ScriptableObject.CreateInstance<CalendarPeriod3D>();
        // Dates are stored as Vector3Int in day, month, year order. The BeginDate assertions
        // confirm this: x is the day and z is the year.
        EngineHost.SetField(period, "beginTimeDMY", new Vector3Int(begin.Day, begin.Month, begin.Year));
        EngineHost.SetField(period, "endTimeDMY", new Vector3Int(end.Day, end.Month, end.Year));
        // Each scene name becomes a buyable image whose MainScene and ImageName are that name, so
        // the image chosen for a date can be checked by its name.
        var images = scenes.Select(s =>
        {
            var image = ScriptableObject.CreateInstance<VoxelImageScriptable>();
            image.MainScene = s;
            image.ImageName = s;
            image.IsBuyable = true;
            return image;
        }).ToList();
        EngineHost.SetField(period, "_VoxelImagesList", images);
        return period;
    }

    static CalendarScriptable Calendar(params CalendarPeriod[] periods)
    {
        var calendar = ScriptableObject.CreateInstance<CalendarScriptable>();
        EngineHost.SetField(calendar, "calendarPeriods", periods.ToList());
        return calendar;
    }

    [Fact]
    public void ActiveCalendars_HoldPeriodsFromTheirFirstDayToTheirLastDay_NotEndedOrFutureOnes()
    {
        Fresh.World();
        DateTime today = DateTime.Today;
        // past began 3 days ago, now begins today and future begins in 2 days. ended finished
        // yesterday and ending finishes today.
        CalendarPeriod past = Period(today.AddDays(-3), "a"), now = Period(today), future = Period(today.AddDays(2));
        CalendarPeriod ended = Period(today.AddDays(-5), today.AddDays(-1)), ending = Period(today.AddDays(-5), today);
        // The periods are passed in scrambled order. The expected result lists past, now and
        // ending in the order they were given, so filtering keeps the calendar's order.
        CalendarScriptable calendar = Calendar(future, past, ended, now, ending);

        Assert.Equal(new[] { past, now, ending }, calendar.ActiveCalendars);
        // 23:00 today still falls on today, so the time of day does not change which periods are
        // active.
        Assert.Equal(new[] { past, now, ending }, calendar.GetActiveCalendarsForDay(today.AddHours(23)));
    }

    [Fact]
    public void Period_DatesReadDayMonthYear_ImageIndexIsWholeDaysSinceBegin()
    {
        Fresh.World();
        CalendarPeriod period = Period(new DateTime(2026, 11, 3), "d0", "d1", "d2");

        Assert.Equal(new DateTime(2026, 11, 3), period.BeginDate);
        Assert.Equal(new DateTime(2027, 11, 3), period.EndDate);
        Assert.False(period.IsInDate(new DateTime(2026, 11, 2, 23, 0, 0)));
        Assert.True(period.IsInDate(new DateTime(2026, 11, 3)));
        // The end day counts as a whole day, up to 23:00 on 3 Nov 2027 and beyond, while 4 Nov is
        // outside.
        Assert.True(period.IsInDate(new DateTime(2027, 11, 3, 23, 0, 0)));
        Assert.False(period.IsInDate(new DateTime(2027, 11, 4)));
        Assert.Equal("d0", period.GetScriptableForDate(new DateTime(2026, 11, 3, 23, 0, 0)).MainScene);
        // 5 Nov at 06:00 is two whole days after 3 Nov, so it gets index 2 and image d2. Index 0
        // still covers 23:00 on the first day.
        Assert.Equal("d2", period.GetScriptableForDate(new DateTime(2026, 11, 5, 6, 0, 0)).MainScene);
        // 6 Nov gives index 3, past the three images, so the lookup returns null instead of
        // throwing.
        Assert.Null(period.GetScriptableForDate(new DateTime(2026, 11, 6)));

        // Moving BeginDate one day later shifts every index: 5 Nov now gives index 1, which is d1.
        period.BeginDate = new DateTime(2026, 11, 4);
        Assert.Equal("d1", period.GetScriptableForDate(new DateTime(2026, 11, 5, 6, 0, 0)).MainScene);
    }

    [Fact]
    public void FirstUnlockableCalendar_SkipsPeriodsWithoutTodaysImageOrAlreadyUnlocked()
    {
        Fresh.World();
        // The cached subscription state sits in a private static field that survives between tests
        // in one process, so it is reset to undefined first.
        typeof(VoxelPainterIAPs).GetField("s_cachedSubscriptionState", BindingFlags.NonPublic | BindingFlags.Static)
            .SetValue(null, VoxelPainterIAPs.SubscriptionState.undefined);
        DateTime today = DateTime.Today;
        // ended began two days ago with a single image, so today's index 2 has no image. The other
        // two periods began yesterday, so their index is 1 and today's images are u1 and l1.
        CalendarPeriod ended = Period(today.AddDays(-2), "e0");
        CalendarPeriod unlocked = Period(today.AddDays(-1), "u0", "u1");
        CalendarPeriod locked = Period(today.AddDays(-1), "l0", "l1");
        CalendarScriptable calendar = Calendar(ended, unlocked, locked);
        UnlockableController.UnlockModel("u1");

        // ended has no image for today and unlocked's u1 is already unlocked, so the first
        // candidate left is locked.
        Assert.Same(locked, calendar.GetFirstUnlockableCalendar());

        UnlockableController.UnlockModel("l1");
        Assert.Null(calendar.GetFirstUnlockableCalendar());
    }

    [Fact]
    public void ThemeMerge_FillsOnlyFieldsStillAtTheirInitialValues()
    {
        Fresh.World();
        Sprite own = Sprite.Create(new Texture2D(2, 2), new Rect(0, 0, 2, 2), Vector2.zero);
        Sprite other = Sprite.Create(new Texture2D(2, 2), new Rect(0, 0, 2, 2), Vector2.zero);
        Color a = new Color(0.1f, 0.2f, 0.3f, 1f), b = new Color(0.4f, 0.5f, 0.6f, 1f);
        var theme = new CalendarTheme { backgroundColor = a, futureFontColor = a, missedIco = own };
        var fallback = new CalendarTheme
        {
            backgroundColor = b, missedTileColor = b, currentTileColor = b, futureTileColor = b, missingTextColor = b,
            missedFontColor = b, timerFontColor = b, futureFontColor = b,
            missedIco = other, futureClaimIco = other, rewardedAdIco = other, clockIco = other, scarfIco = other,
            adIco = other, lockIco = other, helpIco = other
        };

        // theme set backgroundColor, futureFontColor and missedIco itself. Every other field is
        // still at its initial value and should take the fallback's b or other.
        theme.Merge(fallback);

        Assert.Equal(new[] { a, b, b, b, b, b, b, a }, new[] { theme.backgroundColor, theme.missedTileColor, theme.currentTileColor,
            theme.futureTileColor, theme.missingTextColor, theme.missedFontColor, theme.timerFontColor, theme.futureFontColor });
        Assert.Equal(new[] { own, other, other, other, other, other, other, other }, new[] { theme.missedIco, theme.futureClaimIco,
            theme.rewardedAdIco, theme.clockIco, theme.scarfIco, theme.adIco, theme.lockIco, theme.helpIco });

        // A second theme covers the two fields the first one left unset: given the value a, they
        // keep it through the merge.
        var custom = new CalendarTheme { missingTextColor = a, timerFontColor = a };
        custom.Merge(fallback);
        Assert.Equal(a, custom.missingTextColor);
        Assert.Equal(a, custom.timerFontColor);
    }
}
