namespace QuameVio.BubbleShooter
{
	/// <summary>How a complement bubble picks a colour other than its group's: once for all of them, or each its own.</summary>
	public enum RandomComplementMethod
	{
		RandomColors,
		Once,
		Each,
	}
}
