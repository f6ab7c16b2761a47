/*
 * Splits a second count into calendar-like parts and prints them. It also converts between
 * DateTime values, UTC strings, Julian dates and seconds from the epoch returned by
 * GetJ2000AsDateTime. Every J2000 conversion passes through DateTimeToJ2000 or J2000ToDateTime, so
 * changing that epoch shifts all of them together.
 */
using UnityEngine;
using System;
using System.Globalization;

namespace Common.Time
{
  public static class TimeUtil
  {
    /// <summary>
    /// Splits the numSeconds into component parts:
    /// Sign + "yr" + "wk" + "day" + "hr" + "min" + "sec".  For
    /// example:
    /// 
    /// SecondsToComponents(60) = {
    /// 1 (sign)
    /// 0 (years),
    /// 0  (weeks),
    /// 0 (days)
    /// 0 (hours),
    /// 1 (minutes),
    /// 0.0f (seconds)}
    /// </summary>
    /// <param name="numSeconds"></param>
    /// <returns></returns>
    public static float[] SecondsToComponents(float numSeconds)
    {
      //retrieve sign and set number to absolute value
      float sign = Mathf.Sign(numSeconds);
      // Mathf.Sign gives 1 for zero, so only negative inputs are marked negative; the split itself
      // works on the magnitude.
      numSeconds = Mathf.Abs(numSeconds);

      // Each step floors into the next unit and keeps the remainder. E.g. 90061 s gives 1501 min
      // and 1 s, then 25 hr and 1 min, then 1 day and 1 hr, so the result is {1, 0, 0, 1, 1, 1,
      // 1}.
      float numMinutes = Mathf.Floor(numSeconds / 60.0f);
      numSeconds -= numMinutes * 60.0f;
      
      float numHours = Mathf.Floor(numMinutes / 60.0f);
      numMinutes -= numHours * 60.0f;
      
      float numDays = Mathf.Floor(numHours / 24.0f);
      numHours -= numDays * 24.0f;

      float numWeeks = Mathf.Floor(numDays / 7.0f);
      numDays -= numWeeks * 7.0f;

      float numYears = Mathf.Floor(numWeeks / 52.0f);
      numWeeks -= numYears * 52.0f;

      return new float[] { sign, numYears, numWeeks, numDays, numHours, numMinutes, numSeconds };
    }

    public static string ComponentsToString(float[] components)
    {
      return ComponentsToString(components, 3);
    }
    
    public static string ComponentsToString(float[] components, int maxNumComponents)
    {
      string[] tagNames = { string.Empty, "yr", "wk", "day", "hr", "min", "sec" };
      int componentCount = 0;
      string outputString = string.Empty;

      // A minus is written only for a negative sign part; a zero input has no positive parts and
      // yields an empty string.
      if (components[0] < 0)
      {
        outputString += "-";
      }

      for (int i = 1; i < 7; i++)
      {
        //print any component that is not zero
        if (components[i] > 0)
        {
	  // Seconds keep their fraction through the #.00 pattern, so 1 prints as 1.00 and 0.5 as .50.
	  if (i == 6) {
            outputString += string.Format("{0:#.00}", components[i]) + " " + tagNames[i] + "(s) ";
	  } else { 
            outputString += components[i] + " " + tagNames[i] + "(s) ";
	  }
          componentCount++;

          // Only printed parts count, so zero parts do not use up the limit, and a limit of zero
          // or less prints all parts. With the default 3, {1, 0, 0, 1, 1, 1, 1} gives 1 day(s) 1
          // hr(s) 1 min(s).
          if (componentCount >= maxNumComponents && maxNumComponents > 0)
          {
            return outputString.TrimEnd();
          }
        }
      }

      return outputString.TrimEnd();
    }

    public static DateTime GetNowAsDateTime()
    {
      return DateTime.UtcNow;
    }

    public static double GetNowAsJ2000()
    {
      return DateTimeToJ2000(GetNowAsDateTime());
    }

    public static DateTime GetJ2000AsDateTime()
    {
      // reference: http://aa.usno.navy.mil/faq/docs/JD_Formula.php

      return new DateTime(2000, 1, 1, 11, 58, 55, 816, DateTimeKind.Utc);
    }

    public static double JulianDateToJ2000(double julianDate)
    {
      // Days past the constant are added to the epoch, so a Julian date equal to the constant maps
      // to 0 seconds.
      return DateTimeToJ2000(GetJ2000AsDateTime().AddDays(julianDate - 2451545.0));
    }

    public static double DateTimeToJ2000(DateTime dateTime)
    {
      // DateTime subtraction ignores Kind, so a local-time argument is treated as if it were UTC.
      return dateTime.Subtract(GetJ2000AsDateTime()).TotalSeconds;
    }

    public static DateTime J2000ToDateTime(double seconds)
    {
      return GetJ2000AsDateTime().AddSeconds(seconds);
    }

    public static DateTime UtcToDateTime(string utcTimeStamp)
    {
      DateTime dt;

      //attempt to convert date
      if (DateTime.TryParse(utcTimeStamp, null, DateTimeStyles.AdjustToUniversal, out dt))
      {
        return dt;
      }

      //error parsing timestamp
      throw new System.Exception("Could not parse string as a DateTime object.");
    }

    public static double UtcToJ2000(string utcTimeStamp)
    {
      DateTime dt;

      //attempt to convert date
      if (DateTime.TryParse(utcTimeStamp, null, DateTimeStyles.AdjustToUniversal, out dt))
      {
        return DateTimeToJ2000(dt);
      }

      //error parsing timestamp
      throw new System.Exception("Could not parse string as a DateTime object.");
    }

    public static string J2000SecondsToString(double seconds)
    {
      return TimeUtil.J2000ToDateTime(seconds).ToString();
    }

    public static string J2000SecondsToFormattedString(double seconds, string format)
    {
      return TimeUtil.J2000ToDateTime(seconds).ToString(format);
    }

    public static int MonthToInt(string month)
    {
      // Input is lower-cased but not trimmed; any unmatched text, padded input included, falls
      // through to 1.
      month = month.ToLower();
      switch (month)
      {
      case "jan":
      case "january":
      case "1":
      case "01":
        return 1;
      case "feb":
      case "february":
      case "2":
      case "02":
        return 2;
      case "mar":
      case "march":
      case "3":
      case "03":
        return 3;
      case "apr":
      case "april":
      case "4":
      case "04":
        return 4;
      case "may":
      case "5":
      case "05":
        return 5;
      case "jun":
      case "june":
      case "6":
      case "06":
        return 6;
      case "jul":
      case "july":
      case "7":
      case "07":
        return 7;
      case "aug":
      case "august":
      case "8":
      case "08":
        return 8;
      case "sep":
      case "september":
      case "9":
      case "09":
        return 9;
      case "oct":
      case "october":
      case "10":
        return 10;
      case "nov":
      case "november":
      case "11":
        return 11;
      case "dec":
      case "december":
      case "12":
        return 12;
      }

      return 1;
    }
  }
}
