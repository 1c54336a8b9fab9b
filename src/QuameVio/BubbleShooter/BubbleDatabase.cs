/*
 * Finds a bubble type's prefab by scanning the serialized entries in order, so the first entry
 * with that code wins.
 */
using System;
using UnityEngine;

namespace QuameVio.BubbleShooter
{
	/// <summary>The bubble prefab of each bubble type code.</summary>
	public class BubbleDatabase : ScriptableObject
	{
		[Serializable]
		public class Entry
		{
			public int bubbleType;
			public GameObject prefab;
		}

		[SerializeField]
		private Entry[] m_bubbles = new Entry[0];

		public GameObject GetBubblePrefab(int bubbleType)
		{
			foreach (Entry entry in m_bubbles)
			{
				if (entry.bubbleType == bubbleType)
				{
					return entry.prefab;
				}
			}
			// An unknown code is logged and gives null.
			LogIt.Error("BubbleDatabase", "No prefab for bubble type " + bubbleType);
			return null;
		}
	}
}
