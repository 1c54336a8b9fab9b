namespace QuameVio.Lannodex
{
	/// <summary>How a collectable is unlocked: by a mission, or only by buying it.</summary>
	public enum UnlockType
	{
		MISSION,
		PURCHASEONLY,
	}
}
