using System;

/// <summary>Time spans as a timer shows them.</summary>
public static class TimeSpanExtensions
{
	/// <summary>"mm:ss", with the hours in front ("h:mm:ss") from one hour up.</summary>
	public static string ToPrettyString(this TimeSpan time)
	{
		if (time < TimeSpan.Zero)
		{
			time = TimeSpan.Zero;
		}
		int hours = (int)time.TotalHours;
		return hours > 0
			? string.Format("{0}:{1:00}:{2:00}", hours, time.Minutes, time.Seconds)
			: string.Format("{0:00}:{1:00}", time.Minutes, time.Seconds);
	}
}
