using HutongGames.PlayMaker;
using UnityEngine;

namespace QuameVio.Lannodex {
	/// <summary>
	/// Pops the papa rewards one by one if it's completed
	/// </summary>
	[ActionCategory("Collection")]
	public class PopPapasQuestRewardIfCompletedAction : CollectionAction {
		/// <summary>
		/// Rewards pop only when the service exists and the quest is completed; Finish waits until
		/// the user closes them.
		/// </summary>
		public override void OnEnter()
		{
			base.OnEnter();

			if (PapaQuestService.instance != null && PapaQuestService.instance.hasCompletedQuest) {
				hud.papaQuestHud.PopRewards (CloseRewards);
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
