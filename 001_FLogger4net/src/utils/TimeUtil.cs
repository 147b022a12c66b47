/*
 * Builds the local-time strings the logger uses: a full timestamp for each line, a day string with
 * a chosen separator for the daily folders, and compact date and time strings for the names of
 * rotated files. Each method reads DateTime.Now once and pads every field except the year with
 * zeros by hand, so month 3 becomes 03.
 */
using System;
using System.Linq;
using System.Text;

namespace FLogger4net.utils
{
    public class TimeUtil
    {
        /// <summary>
        /// 获取YY-MM-DD HH:MM:ss:mmm
        /// </summary>
        public static String getFullDateTime()
        {
            StringBuilder sbFullDateTime = new StringBuilder(30);

            // All fields come from one reading of the clock, so a call at a midnight or month
            // boundary cannot mix values from two instants.
            System.DateTime now = System.DateTime.Now;
            int year = now.Year;
            int month = now.Month;
            int day = now.Day;
            int hour = now.Hour;
            int minute = now.Minute;
            int second = now.Second;
            int milisecond = now.Millisecond;

            // The year is appended as it is, with no padding.
            sbFullDateTime.Append(year);
            sbFullDateTime.Append("-");
            if (month < 10)
            {
                sbFullDateTime.Append("0");
            }
            sbFullDateTime.Append(month);
            sbFullDateTime.Append("-");
            if (day < 10)
            {
                sbFullDateTime.Append("0");
            }
            sbFullDateTime.Append(day);
            sbFullDateTime.Append(" ");
            if (hour < 10)
            {
                sbFullDateTime.Append("0");
            }
            sbFullDateTime.Append(hour);
            sbFullDateTime.Append(":");
            if (minute < 10)
            {
                sbFullDateTime.Append("0");
            }
            sbFullDateTime.Append(minute);
            sbFullDateTime.Append(":");
            if (second < 10)
            {
                sbFullDateTime.Append("0");
            }
            sbFullDateTime.Append(second);
            // A colon, not a dot, separates seconds from milliseconds: 9:05:07 with 45 ms gives
            // 09:05:07:045.
            sbFullDateTime.Append(":");
            // Milliseconds are padded to three digits: 7 gives 007, 45 gives 045, and 123 stays
            // 123.
            if (milisecond < 10)
            {
                sbFullDateTime.Append("00");
            }
            else if (milisecond < 100)
            {
                sbFullDateTime.Append("0");
            }
            sbFullDateTime.Append(milisecond);

            return sbFullDateTime.ToString();
        }

        /// <summary>
        /// 获取 YY${C}MM${C}DD 的日期
        /// </summary>
        public static String getPCDate(char c)
        {
            // With '-' this gives year-MM-dd, the name of a day folder in LogManager; month 3 and
            // day 9 give year-03-09.
            StringBuilder sbPCDate = new StringBuilder(30);

            System.DateTime now = System.DateTime.Now;
            int year = now.Year;
            int month = now.Month;
            int day = now.Day;

            sbPCDate.Append(year);
            sbPCDate.Append(c);
            if (month < 10)
            {
                sbPCDate.Append("0");
            }
            sbPCDate.Append(month);
            sbPCDate.Append(c);
            if (day < 10)
            {
                sbPCDate.Append("0");
            }
            sbPCDate.Append(day);

            return sbPCDate.ToString();
        }
        /// <summary>
        /// 获取YYMMDD
        /// </summary>
        public static String getPCDate()
        {
            // Gives the same fields as getPCDate(char) with no separator; LogManager places it
            // before getCurrTime in a rotated file's name.
            StringBuilder sbPCDate = new StringBuilder(30);

            System.DateTime now = System.DateTime.Now;
            int year = now.Year;
            int month = now.Month;
            int day = now.Day;

            sbPCDate.Append(year);
            if (month < 10)
            {
                sbPCDate.Append("0");
            }
            sbPCDate.Append(month);
            if (day < 10)
            {
                sbPCDate.Append("0");
            }
            sbPCDate.Append(day);

            return sbPCDate.ToString();
        }

        /// <summary>
        /// 获取 HHMMSS
        /// </summary>
        public static String getCurrTime()
        {
            // Hours are 0 to 23 from DateTime.Hour, so 15:04:05 gives 150405.
            StringBuilder sbCurrTime = new StringBuilder(30);

            System.DateTime now = System.DateTime.Now;
            int hour = now.Hour;
            int minute = now.Minute;
            int second = now.Second;

            // Each field is padded to two digits, so the result always has six digits: 9:05:07
            // gives 090507.
            if (hour < 10)
            {
                sbCurrTime.Append("0");
            }
            sbCurrTime.Append(hour);
            if (minute < 10)
            {
                sbCurrTime.Append("0");
            }
            sbCurrTime.Append(minute);
            if (second < 10)
            {
                sbCurrTime.Append("0");
            }
            sbCurrTime.Append(second);

            return sbCurrTime.ToString();
        }

    }
}
