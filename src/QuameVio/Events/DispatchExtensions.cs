/*
 * Call an Action with zero, one or two arguments only when it is not null, so an event with no
 * subscribers raises nothing instead of throwing.
 */
using System;

namespace QuameVio.Events
{
	/// <summary>Invokes a delegate that may be null.</summary>
	public static class DispatchExtensions
	{
		public static void Dispatch(this Action action)
		{
			if (action != null)
			{
				action();
			}
		}

		public static void Dispatch<T>(this Action<T> action, T value)
		{
			if (action != null)
			{
				action(value);
			}
		}

		public static void Dispatch<T1, T2>(this Action<T1, T2> action, T1 value1, T2 value2)
		{
			if (action != null)
			{
				action(value1, value2);
			}
		}
	}
}
