/// <summary>Boosters and the other kinds of reward a player can be granted; None is 0.</summary>
public enum BoosterType
{
	None = 0,
	Aimline,
	MoreBubbles,
	QueueExtend,
	RainbowBubble,
	SuperFill,
	CoinsSingle,
	CoinsPapaReward,
	UnlimitedHearts,
	ExtraHearts,
	NPCUnlock,
	MivilinLilyBoosterOnce,
}
