namespace QuameVio.BubbleShooter
{
	/// <summary>A bubble found by a search over the board, with the number of steps it took to reach it.</summary>
	public class BubbleDistance
	{
		public IBubble bubble;
		public int distance;

		public BubbleDistance(IBubble bubble, int distance)
		{
			this.bubble = bubble;
			this.distance = distance;
		}
	}
}
