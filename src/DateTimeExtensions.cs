/*
 * Inclusive range check: a date equal to either bound counts as inside.
 */
using System;

public static class DateTimeExtensions
{
    public static bool InRange(this DateTime dateToCheck, DateTime startDate, DateTime endDate)
    {
        return dateToCheck >= startDate && dateToCheck <= endDate;
    }
}
