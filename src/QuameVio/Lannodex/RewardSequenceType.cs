namespace QuameVio.Lannodex
{
	/// <summary>What a reward sequence rewards; the daily gift is the rest.</summary>
	public enum RewardSequenceType
	{
		HEFTYSCHALLENGE,
		SEASONAL,
		PAPAQUEST,
		MINIMAP,
		DAILYGIFT,
	}
}
