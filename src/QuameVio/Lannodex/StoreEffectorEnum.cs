namespace QuameVio.Lannodex
{
	/// <summary>A step of a store purchase, for analytics.</summary>
	public enum StoreEffectorEnum
	{
		OPEN,
		CLOSE,
		ATTEMPT,
		PURCHASE,
		FAIL,
	}
}
