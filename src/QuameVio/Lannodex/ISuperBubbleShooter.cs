namespace QuameVio.Lannodex
{
	/// <summary>A shooter with a super meter.</summary>
	public interface ISuperBubbleShooter
	{
		SuperManager super { get; }
	}
}
