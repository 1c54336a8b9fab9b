using System;

namespace QuameVio.Lannodex
{
	/// <summary>A shooter whose level has items (or a character) to collect.</summary>
	public interface ICollectionBubbleShooter
	{
		event Action<ItemProgress> CollectionCountUpdated;

		bool isCollectionLevel { get; }

		ItemGoal[] collectionGoals { get; }
	}
}
