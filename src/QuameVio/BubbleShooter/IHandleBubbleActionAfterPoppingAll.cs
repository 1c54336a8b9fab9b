namespace QuameVio.BubbleShooter
{
	/// <summary>A bubble that is told once every pop of a shot has run.</summary>
	public interface IHandleBubbleActionAfterPoppingAll
	{
		void OnBubbleActionAfterPoppingAll();
	}
}
