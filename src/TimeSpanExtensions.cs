/*
 * Turns a duration into a DateTime by adding it to DateTime.MinValue.
 */
using System;

public static class TimeSpanExtensions
{
	public static DateTime ToDateTime(this TimeSpan timeSpan)
	{
		return DateTime.MinValue + timeSpan;
	}
}
