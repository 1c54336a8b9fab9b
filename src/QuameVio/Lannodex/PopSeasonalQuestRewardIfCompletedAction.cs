using HutongGames.PlayMaker;
using UnityEngine;

namespace QuameVio.Lannodex {
	/// <summary>
	/// Pops the seasonal event rewards if it's completed
	/// </summary>
	[ActionCategory("Collection")]
	public class PopSeasonalQuestRewardIfCompletedAction : CollectionAction {
		/// <summary>
		/// With a completed seasonal event, the FSM waits until the rewards are closed; otherwise
		/// it finishes at once.
		/// </summary>
		public override void OnEnter()
		{
			base.OnEnter();

			if (SeasonalEventManager.HasCompletedSeasonalEvent) {
				hud.seasonalEventHud.PopSeasonalEventRewards (CloseRewards);
			} else {
				Finish ();
			}
		}

		//When a user closes rewards
		void CloseRewards(){
			Finish ();
		}
	}
}
