namespace QuameVio.Lannodex
{
	/// <summary>How far a collection goal got: before and after a change, out of the total.</summary>
	public struct ItemProgress
	{
		public string stringId;
		public int beforeQuantity;
		public int afterQuantity;
		public int totalQuantity;
	}
}
