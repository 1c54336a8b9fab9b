namespace QuameVio.BubbleShooter
{
	/// <summary>Something that runs in order of its priority.</summary>
	public interface IProcessor
	{
		float Priority { get; }
	}
}
