using System;
using System.Globalization;

namespace LumitesterSC
{
    /// <summary>
    /// Date texts of the program. The database and the cloud keep UTC as
    /// "yyyy-MM-dd HH:mm:ss.fff"; screens show local time. Every text is written and read with
    /// the Gregorian calendar, whatever the user's culture.
    /// </summary>
    public static class UtilDate
    {
        public const string FORMAT_YYYYMMDD = "yyyy-MM-dd";
        public const string FORMAT_YYYYMMDDHHMMSS = "yyyy-MM-dd HH:mm:ss";
        public const string FORMAT_YYYYMMDDHHMMSSFFF = "yyyy-MM-dd HH:mm:ss.fff";
        public const string FORMAT_YYYYMMDDHHMMSS_WITHOUT_HYPHEN = "yyyyMMddHHmmss";
        public const string FORMAT_M_D = "M/d";

        private static readonly CultureInfo GREGORIAN = CultureInfo.InvariantCulture;

        public static string GetGregorianUtcNowString(string format = FORMAT_YYYYMMDDHHMMSSFFF)
        {
            return DateTime.UtcNow.ToString(format, GREGORIAN);
        }

        public static string GetGregorianLocalNowString(string format = FORMAT_YYYYMMDDHHMMSSFFF)
        {
            return DateTime.Now.ToString(format, GREGORIAN);
        }

        /// <summary>
        /// Now in local time as the device takes it: year from 2000, month, day, hour, minute, second.
        /// </summary>
        public static byte[] GetGregorianLocalNowByteArray()
        {
            DateTime now = DateTime.Now;
            return new byte[] { (byte)(now.Year - 2000), (byte)now.Month, (byte)now.Day, (byte)now.Hour, (byte)now.Minute, (byte)now.Second };
        }

        /// <summary>The date that stands for "never".</summary>
        public static string GetGregorianMinValue()
        {
            return DateTime.MinValue.ToString(FORMAT_YYYYMMDDHHMMSSFFF, GREGORIAN);
        }

        /// <summary>
        /// True for no date, and for the date that stands for "never" (year 1).
        /// </summary>
        public static bool IsInitialDateTime(string dateTime)
        {
            return !TryParseDateTime(dateTime, out DateTime result) || result.Date == DateTime.MinValue.Date;
        }

        public static bool TryParseDateTime(string dateTime, out DateTime result)
        {
            return DateTime.TryParse(dateTime, GREGORIAN, DateTimeStyles.AllowWhiteSpaces, out result);
        }

        public static string ConvertToLocalTimeFromUtcTime(string utcDateTime, string format)
        {
            if (!TryParseDateTime(utcDateTime, out DateTime utc))
            {
                return utcDateTime;
            }
            return ToLocal(utc).ToString(format, GREGORIAN);
        }

        public static string ConvertFromUtcToLocal(string utcDateTime, string format)
        {
            return ConvertToLocalTimeFromUtcTime(utcDateTime, format);
        }

        public static string ConvertToUtcTimeFromLocalTime(string localDateTime, string format)
        {
            if (!TryParseDateTime(localDateTime, out DateTime local))
            {
                return localDateTime;
            }
            return ToUtc(local).ToString(format, GREGORIAN);
        }

        /// <summary>
        /// A date the user typed or picked (in the user's culture), local, as a UTC text; "" when
        /// it is no date.
        /// </summary>
        public static string ConvertFromInputLocalTimeToUTCTime(string localInput)
        {
            return ConvertInputToUtc(localInput, FORMAT_YYYYMMDDHHMMSS);
        }

        public static string ConvertFromInputLocalTimeToUTCTimeFFF(string localInput)
        {
            return ConvertInputToUtc(localInput, FORMAT_YYYYMMDDHHMMSSFFF);
        }

        public static string ConvertToFormatFromMMddHHmmssfff(string dateTime, string format)
        {
            return ConvertToFormatAddDaysFromMMddHHmmssfff(dateTime, format, 0);
        }

        public static string ConvertToFormatAddDaysFromMMddHHmmssfff(string dateTime, string format, int days)
        {
            if (!TryParseDateTime(dateTime, out DateTime result))
            {
                return dateTime;
            }
            return result.AddDays(days).ToString(format, GREGORIAN);
        }

        /// <summary>
        /// A UTC date of the cloud in local time.
        /// </summary>
        public static string AddTimeZone(string utcDateTime)
        {
            return ConvertToLocalTimeFromUtcTime(utcDateTime, FORMAT_YYYYMMDDHHMMSS);
        }

        public static string GetDateTimeString(string dateTime, string format)
        {
            return ConvertToFormatFromMMddHHmmssfff(dateTime, format);
        }

        public static string GetDateTimeString(int year, int month, int day, int hour, int minute, int second)
        {
            return new DateTime(year, month, day, hour, minute, second).ToString(FORMAT_YYYYMMDDHHMMSS, GREGORIAN);
        }

        public static DateTime DateCultureTimeNow()
        {
            return DateTime.Now;
        }

        /// <summary>The local time zone's offset from UTC, as "+09:00".</summary>
        public static string GetTimeZoneOffset()
        {
            TimeSpan offset = TimeZoneInfo.Local.GetUtcOffset(DateTime.Now);
            return (offset < TimeSpan.Zero ? "-" : "+") + offset.ToString(@"hh\:mm");
        }

        /// <summary>The time zone a measurement is taken in.</summary>
        public static string LocalTimezone()
        {
            return GetTimeZoneOffset();
        }

        /// <summary>Now in local time with its offset from UTC.</summary>
        public static string DateTimeWithTimezoneString()
        {
            return DateTime.Now.ToString(FORMAT_YYYYMMDDHHMMSSFFF, GREGORIAN) + " " + GetTimeZoneOffset();
        }

        private static string ConvertInputToUtc(string localInput, string format)
        {
            if (!DateTime.TryParse(localInput, CultureInfo.CurrentCulture, DateTimeStyles.AllowWhiteSpaces, out DateTime local)
                && !TryParseDateTime(localInput, out local))
            {
                return string.Empty;
            }
            return ToUtc(local).ToString(format, GREGORIAN);
        }

        private static DateTime ToLocal(DateTime utc)
        {
            try
            {
                return TimeZoneInfo.ConvertTimeFromUtc(DateTime.SpecifyKind(utc, DateTimeKind.Utc), TimeZoneInfo.Local);
            }
            catch (ArgumentException)
            {
                return utc;
            }
        }

        private static DateTime ToUtc(DateTime local)
        {
            try
            {
                return TimeZoneInfo.ConvertTimeToUtc(DateTime.SpecifyKind(local, DateTimeKind.Unspecified), TimeZoneInfo.Local);
            }
            catch (ArgumentException)
            {
                return local;
            }
        }
    }
}
