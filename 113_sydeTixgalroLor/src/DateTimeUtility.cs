/*
 * Formats dates as UTC text in a fixed US-English month, day, year pattern, and turns a remaining
 * time span into a colon-separated countdown string.
 */
using System;
using System.Globalization;

namespace sydeTix.galroLor
{
    public static class DateTimeUtility
    {
        private static readonly CultureInfo _englishUSCulture = CultureInfo.GetCultureInfo("en-US");
        /// <summary>
        /// A DateTime of unspecified kind is treated as local time by ToUniversalTime before
        /// formatting.
        /// </summary>
        public static string FormatDate(DateTime dt)
        {
            //Perform any format here. Return as string
            return dt.ToUniversalTime().ToString("MM/dd/yyyy HH:mm:ss", _englishUSCulture);
        }


        public static string FormatDate(string strDate)
        {
            DateTime date;
            // Parsing follows en-US rules, so the month comes before the day; null, empty or
            // unparsable input gives an empty string rather than throwing.
            if (!string.IsNullOrEmpty(strDate) && DateTime.TryParse(strDate, _englishUSCulture, DateTimeStyles.None, out date))
            {
                return date.ToUniversalTime().ToString("MM/dd/yyyy HH:mm:ss", _englishUSCulture);
            }
            return string.Empty;
        }

        public static string FormatTimeLeft(TimeSpan timeLeft)
        {
            // round up to the whole second
            timeLeft = TimeSpan.FromSeconds(Math.Ceiling(timeLeft.TotalSeconds));
            string timeLeftStr;

            // Seconds are rounded up first, so 59.2 seconds becomes 60 and falls into the minutes
            // case as 1:00, 0.4 seconds shows as 1, and 3725 seconds shows as 1:02:05.
            if (timeLeft.TotalMinutes < 1)
            {
                timeLeftStr = string.Format("{0}", timeLeft.Seconds);
            }
            else if (timeLeft.TotalHours < 1)
            {
                timeLeftStr = string.Format("{0}:{1:D2}", timeLeft.Minutes, timeLeft.Seconds);
            }
            else if (timeLeft.TotalDays < 1)
            {
                timeLeftStr = string.Format("{0}:{1:D2}:{2:D2}", timeLeft.Hours, timeLeft.Minutes, timeLeft.Seconds);
            }
            else
            {
                timeLeftStr = string.Format("{0}:{1:D2}:{2:D2}:{3:D2}", timeLeft.Days, timeLeft.Hours, timeLeft.Minutes, timeLeft.Seconds);
            }

            return timeLeftStr;
        }
    }
}
