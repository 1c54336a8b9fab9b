namespace QuameVio.Lannodex
{
	/// <summary>Prices of characters under test: the constant "NPC_PRICE_" + the character's id, when set.</summary>
	public class NpcItemPriceABTesting
	{
		public static NpcItemPriceABTesting Instance { get; } = new NpcItemPriceABTesting();

		/// <summary>The test price; null when the character's price is not under test.</summary>
		public int? GetNpcPrice(string npcId)
		{
			int price;
			return GameConstants.TryGetInt("NPC_PRICE_" + npcId, out price) ? price : (int?)null;
		}
	}
}
