using System.Collections.Generic;

namespace QuameVio.Lannodex
{
	public static class ListExtensions
	{
		/// <summary>Adds the item unless the list holds it already; true when added.</summary>
		public static bool AddDistinct<T>(this IList<T> list, T item)
		{
			if (list.Contains(item))
			{
				return false;
			}
			list.Add(item);
			return true;
		}

		/// <summary>Adds each item the list does not hold yet; true when any was added.</summary>
		public static bool AddRangeDistinct<T>(this IList<T> list, IEnumerable<T> items)
		{
			bool added = false;
			foreach (T item in items)
			{
				added |= list.AddDistinct(item);
			}
			return added;
		}
	}
}
