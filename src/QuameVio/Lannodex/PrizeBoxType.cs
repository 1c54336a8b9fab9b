namespace QuameVio.Lannodex
{
	/// <summary>The daily-gift boxes, each drawing from its reward pool.</summary>
	public enum PrizeBoxType
	{
		None,
		Bronze,
		Silver,
		Gold,
		MivilinLily,
	}
}
