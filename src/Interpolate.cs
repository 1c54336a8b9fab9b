using UnityEngine;

/// <summary>
/// Penner easing curves. Each takes the start value, the distance to travel (the change, not the end
/// value), the time elapsed and the duration; the elapsed time is clamped to the duration.
/// </summary>
public static class Interpolate
{
	public static float Linear(float start, float distance, float elapsedTime, float duration)
	{
		return distance * Progress(elapsedTime, duration) + start;
	}

	public static float EaseInQuad(float start, float distance, float elapsedTime, float duration)
	{
		float t = Progress(elapsedTime, duration);
		return distance * t * t + start;
	}

	public static float EaseOutQuad(float start, float distance, float elapsedTime, float duration)
	{
		float t = Progress(elapsedTime, duration);
		return -distance * t * (t - 2) + start;
	}

	public static float EaseInOutSine(float start, float distance, float elapsedTime, float duration)
	{
		return -distance / 2 * (Mathf.Cos(Mathf.PI * Progress(elapsedTime, duration)) - 1) + start;
	}

	public static float EaseInExpo(float start, float distance, float elapsedTime, float duration)
	{
		return distance * Mathf.Pow(2, 10 * (Progress(elapsedTime, duration) - 1)) + start;
	}

	public static float EaseOutExpo(float start, float distance, float elapsedTime, float duration)
	{
		return distance * (-Mathf.Pow(2, -10 * Progress(elapsedTime, duration)) + 1) + start;
	}

	static float Progress(float elapsedTime, float duration)
	{
		return elapsedTime > duration ? 1f : elapsedTime / duration;
	}
}
