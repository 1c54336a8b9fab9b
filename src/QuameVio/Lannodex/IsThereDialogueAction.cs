using HutongGames.PlayMaker;

namespace QuameVio.Lannodex {

	/// <summary>
	/// Can play npc speak after beating level or not
	/// </summary>
	[ActionCategory("Collection")]
	public class IsThereDialogueAction : CollectionAction {

		// These variables will be exposed to the FSM and can be accessed by other 
		// Actions that are a part of the FSM

		public FsmEvent yesEvent;
		public FsmEvent noEvent;

		/// <summary>
		/// Yes only when the mission just ending has a completion dialogue, its unlocked mivilin is
		/// the one waiting in missionNpcNotYetAwarded, and the cinematic database holds that
		/// dialogue.
		/// </summary>
		public override void OnEnter()
		{
			base.OnEnter();
			bool hasDialogueToPlay = false;

			if (missionService == null) {
				LogIt.Error ("IsThereDialogueAction", "null missionService");
			} else {
				MissionInfo missionJustEnding = missionService.GetMissionJustEnding();
				if (missionJustEnding != null && !string.IsNullOrEmpty(missionJustEnding.dialogueIdOnComplete)) {
					// The comparison uses unlocksMivilinId, not missionGiverMivilinId.
					string unlockedMivilinId = missionJustEnding.unlocksMivilinId;

					if (saveService == null) {
						LogIt.Error ("IsThereDialogueAction", "null SaveService");
					} else if (saveService.playerData == null) {
						LogIt.Error ("IsThereDialogueAction", "null playerData");
					} else if (cinematicDatabase == null) {
						LogIt.Error ("IsThereDialogueAction", "null cinematicDatabase");
					} else {

						string missionNpcInWaitingListId = saveService.playerData.missionNpcNotYetAwarded;
						// An empty waiting id never matches, so with no mivilin waiting there is no
						// dialogue even when the mission defines one.
						if (!string.IsNullOrEmpty(missionNpcInWaitingListId) && missionNpcInWaitingListId == unlockedMivilinId) {
							//There's a dialogue triggered by the current mission
							CinematicData dialogueToPlayForLevelCompletion = 
								cinematicDatabase.GetCinematicData(missionJustEnding.dialogueIdOnComplete);
							hasDialogueToPlay = dialogueToPlayForLevelCompletion != null;
						}
					}
				} else if (missionJustEnding != null && string.IsNullOrEmpty(missionJustEnding.dialogueIdOnComplete)) {
					// A null mission falls through silently; only a mission without a completion
					// dialogue id is logged.
					LogIt.Error ("IsThereDialogueAction", "Null or empty dialogueIdOnComplete");
				}
			}


			//Actual conditions checking
			if (hasDialogueToPlay){
				this.Fsm.Event(yesEvent);
			} else {
				this.Fsm.Event(noEvent);
			}
		}
	}
}
