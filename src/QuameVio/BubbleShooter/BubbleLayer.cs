namespace QuameVio.BubbleShooter
{
	/// <summary>The layers of a cell: the bubble itself, and what sits over it (covers, butterflies).</summary>
	public enum BubbleLayer
	{
		BUBBLE_LAYER_DEFAULT = 0,
	}
}
