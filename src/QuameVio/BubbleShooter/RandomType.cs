namespace QuameVio.BubbleShooter
{
	/// <summary>The random groups of a level: the bubbles of one group share one rolled colour.</summary>
	public enum RandomType
	{
		R1,
		R2,
		R3,
		R4,
	}
}
