/*
 * Converts DateTime values to milliseconds since 1970-01-01, and from UTC to local time by adding
 * the current local-minus-UTC offset.
 */
using System;

namespace WakeOnLanClient
{
    public static class DateTimeExtension
    {
        public static long GetTimestamp(this DateTime dateTime)
        {
            return (long)(dateTime - new DateTime(1970, 1, 1)).TotalMilliseconds;
        }

        public static DateTime ConvertUtcTimeToCurrentTime(this DateTime utcDateTime)
        {
            return utcDateTime.AddMilliseconds((DateTime.Now - DateTime.UtcNow).TotalMilliseconds);
        }
    }
}
