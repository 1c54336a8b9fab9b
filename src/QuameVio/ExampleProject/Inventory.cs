/*
 * Keeps a count per item in a dictionary, reads absent items as zero, and calls the update
 * callback after each Add or Remove.
 */
using System;
using System.Collections.Generic;

namespace QuameVio.ExampleProject
{
	/// <summary>How many of each item a player holds; never below zero.</summary>
	[Serializable]
	public class Inventory<T>
	{
		public Dictionary<T, int> items = new Dictionary<T, int>();

		/// <summary>Called after every change.</summary>
		[NonSerialized]
		public Action onInventoryUpdated;

		public int GetQuantity(T item)
		{
			int quantity;
			return items.TryGetValue(item, out quantity) ? quantity : 0;
		}

		public void Add(T item, int quantity)
		{
			items[item] = GetQuantity(item) + quantity;
			Updated();
		}

		public void Remove(T item, int quantity)
		{
			// Removing 5 from 3 stores 0, not -2, and the item keeps its entry at zero.
			items[item] = Math.Max(0, GetQuantity(item) - quantity);
			Updated();
		}

		private void Updated()
		{
			if (onInventoryUpdated != null)
			{
				onInventoryUpdated();
			}
		}
	}
}
