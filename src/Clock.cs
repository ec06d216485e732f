/*
 * Tracks an in-story day, hour and minute from 12-hour timestamps, and turns them into a running
 * count of minutes and a weekday label.
 */
using System;
using UnityEngine;
using System.Text.RegularExpressions;

public class Clock
{
    public int day = 0;
    public int hour = 0;
    public int minute = 0;

    string pmSign = "";
    string americanTime = "";

    string[] days = new string[]{"MON", "TUE", "WED", "THU", "FRI", "SAT", "SUN"};
    string[] daysFull = new string[]{"MONDAY", "TUESDAY", "WEDNESDAY", "THURSDAY", "FRIDAY", "SATURDAY", "SUNDAY"};

    public void Reset(int day = 0, int hour = 0, int minute = 0)
    {
        this.day = day;
        this.hour = hour;
        this.minute = minute;
    }

    /// <summary>
    /// Example: stored 23:50, then "12:10am" loses its suffix, splits into 12 and 10, maps 12am to
    /// hour 0, and since 23 &gt; 0 the day advances. A time equal to the stored one keeps the day.
    /// Input without a colon or with non-numbers is logged and leaves day, hour and minute
    /// unchanged, though americanTime and pmSign are already overwritten.
    /// </summary>
    public void UpdateTime(string timestamp)
    {
        americanTime = timestamp;
        pmSign = timestamp.ToLower().Contains("pm") ? "pm" : "am";
        string time = Regex.Replace(timestamp, "pm|am", string.Empty, RegexOptions.IgnoreCase);
        string[] toks = time.Split(':');

        try
        {
            int h = Convert.ToInt32(toks[0]);
            int m = Convert.ToInt32(toks[1]);

            if (pmSign == "pm")
            {
                if (h != 12)
                {
                    h += 12;
                }
            }
            else
            {
                if (h == 12)
                {
                    h = 0;
                }
            }

            if (hour > h)
            {
                day++;
            }
            else if (hour == h && minute > m)
            {
                day++;
            }
            hour = h;
            minute = m;
        }
        catch (Exception)
        {
            Debug.LogError("Timestamp is incorrect format: " + timestamp);
        }
    }

    /// <summary>
    /// Day 1 at 2:30 gives 1440 + 120 + 30 = 1590.
    /// </summary>
    public int GetMinutes()
    {
        return ((day * 24 * 60) + (hour * 60) + minute);
    }

    public string GetAmericanTime()
    {
        return americanTime;
    }

    public string GetMilitaryTime()
    {
        return hour + ":" + minute;
    }

    public string GetDay()
    {
        // Day 0 is MON; day 8 gives 8 % 7 = 1, TUE.
        int i = day % 7;
        return days[i];
    }

    public int ConvertToMinutes(int day, int hour, int minute)
    {
        return ((day * 24 * 60) + (hour * 60) + minute);
    }
}
