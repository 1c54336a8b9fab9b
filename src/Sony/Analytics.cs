using System.Collections.Generic;
using QuameVio.Lannodex;

namespace Sony
{
	/// <summary>The game's analytics: every event goes to the Swrve SDK as a named event with its values.</summary>
	public static class Analytics
	{
		public static void Custom_Event(string name, Dictionary<string, object> args)
		{
			var payload = new Dictionary<string, string>();
			foreach (KeyValuePair<string, object> pair in args)
			{
				payload[pair.Key] = pair.Value == null ? "" : pair.Value.ToString();
			}
			SwrveComponent.Instance.SDK.NamedEvent(name, payload);
		}

		public static void Coins_Event(CoinEffector source, int amount)
		{
			Custom_Event("coins", new Dictionary<string, object> { { "source", source }, { "amount", amount } });
		}
	}
}
