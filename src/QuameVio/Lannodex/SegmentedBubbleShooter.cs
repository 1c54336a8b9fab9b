namespace QuameVio.Lannodex
{
	/// <summary>A shooter whose level comes in segments; a segment is clear when the level is won.</summary>
	public class SegmentedBubbleShooter : LannodexBubbleShooter
	{
		public virtual bool IsSegmentClear()
		{
			return IsGameWon();
		}
	}
}
