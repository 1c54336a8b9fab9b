namespace QuameVio.Lannodex
{
	/// <summary>A collection goal of a level: how many of an item (or the character) to collect, and how many are.</summary>
	public struct ItemGoal
	{
		public string itemName;
		public int totalQuantity;
		public int currentQuantity;

		public ItemGoal(ItemGoal other)
		{
			itemName = other.itemName;
			totalQuantity = other.totalQuantity;
			currentQuantity = other.currentQuantity;
		}
	}
}
