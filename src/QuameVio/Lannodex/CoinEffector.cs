namespace QuameVio.Lannodex
{
	/// <summary>Where coins came from or went, for the coin ledger and its analytics.</summary>
	public enum CoinEffector
	{
		NEWPLAYER,
		BUYCOINS,
		BUYSECONDCHANCE,
		BUYAIMLINE,
		BUYEXTRABUBBLES,
		BUYEXTRASWAP,
		BUYRAINBOWBUBBLE,
		BUYSUPERFILL,
		BUYHEARTS,
		DAILYGIFT,
		GIFTPAPA,
		GIFTSEASONAL,
		GIFTIAM,
		GIFTFBCONNECT,
		HEFTYCHALLENGE,
		COLLECTIONTAP_BURST,
		BUYDECORATION,
	}
}
