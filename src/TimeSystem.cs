/*
 * Night is local hours 20 through 5, by the device clock.
 */
using System;

public static class TimeSystem
{
    public static bool isNight()
    {
        int hour = DateTime.Now.Hour;
        return hour < 6 || hour >= 20;
    }
}
