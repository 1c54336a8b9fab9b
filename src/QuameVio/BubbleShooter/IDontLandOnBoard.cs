namespace QuameVio.BubbleShooter
{
	/// <summary>A shot that never takes a cell: it is activated as it is thrown.</summary>
	public interface IDontLandOnBoard
	{
	}
}
