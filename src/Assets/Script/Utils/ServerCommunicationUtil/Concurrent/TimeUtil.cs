/*
 * Unix time helpers: seconds or milliseconds counted from midnight UTC on 1 January 1970, and one
 * fixed date-text form.
 */
using System;

namespace CyteTec.Time
{
	public static class TimeUtil
	{
		public enum DateTimeFormat { YYYY_MM_DD__HH_mm_ss }

		private static readonly DateTime EPOCH = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

		public static long DateTimeToUnixTimestamp(DateTime dateTime) {
			// A local time is turned into UTC first; the cast drops any fraction, so 1.9 seconds
			// gives 1.
			return (long)(dateTime.ToUniversalTime() - EPOCH).TotalSeconds;
		}

		public static long CurrentTimeMillis() {
			return (long)(DateTime.UtcNow - EPOCH).TotalMilliseconds;
		}

		public static string ToString(DateTime dateTime, DateTimeFormat format) {
			return dateTime.ToString("yyyy-MM-dd HH:mm:ss");
		}
	}
}
