/*
 * Each helper builds a dictionary of named values and passes it to Custom_Event under a fixed
 * event name. Custom_Event turns every value into a string and sends them all to Swrve as one
 * named event. Enum arguments such as a source or step go out as their names, through ToString.
 */
using System.Collections.Generic;
using QuameVio.Lannodex;

namespace Sony
{
	/// <summary>The game's analytics: every event goes to the Swrve SDK as a named event with its values.</summary>
	public static class Analytics
	{
		public static void Custom_Event(string name, Dictionary<string, object> args)
		{
			// Swrve's named events take string values, so each value is converted with ToString. A
			// null value becomes an empty string, so its key is still sent.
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

		public static void Basic_Event(string name)
		{
			// An event with no values still sends an empty payload, not a null one.
			Custom_Event(name, new Dictionary<string, object>());
		}

		public static void SetUserLevel(int level)
		{
			Custom_Event("user_level", new Dictionary<string, object> { { "level", level } });
		}

		public static void BeginTrackLoadTime(LoadTimeTrackType track)
		{
			Custom_Event("load_time", new Dictionary<string, object> { { "track", track } });
		}

		public static void Funnel_event(FunnelEvents step)
		{
			Custom_Event("funnel", new Dictionary<string, object> { { "step", step } });
		}

		public static void Lives_Event(LifeEffector source)
		{
			Custom_Event("lives", new Dictionary<string, object> { { "source", source } });
		}

		public static void Tutorial_Event(string ftueName)
		{
			Custom_Event("tutorial", new Dictionary<string, object> { { "name", ftueName } });
		}

		public static void Minimap_Event(MinimapEffector step)
		{
			Custom_Event("minimap", new Dictionary<string, object> { { "step", step } });
		}

		public static void Quest_Event(QuestEffector step, ActivePapaQuest quest, string rewardId = null)
		{
			// Without a quest, questId goes out as an empty string and progress as 0. A missing
			// rewardId is also sent as an empty string.
			Custom_Event("quest", new Dictionary<string, object>
			{
				{ "step", step },
				{ "questId", quest != null ? quest.papaQuestId : null },
				{ "progress", quest != null ? quest.progress : 0 },
				{ "rewardId", rewardId },
			});
		}

		public static void Store_Event(StoreEffectorEnum step, string productId = null, int amount = 0, string source = null)
		{
			// Optional arguments that were not passed are still sent: productId and source as
			// empty strings, amount as 0.
			Custom_Event("store", new Dictionary<string, object> { { "step", step }, { "productId", productId }, { "amount", amount }, { "source", source } });
		}

		/// <summary>A coin purchase of an item; the level is -1 for a purchase outside a level.</summary>
		public static void VirtualPurchase_Event(string item, int cost, int level = 0)
		{
			Custom_Event("virtual_purchase", new Dictionary<string, object> { { "item", item }, { "cost", cost }, { "level", level } });
		}
	}
}
