/*
 * Records the current mission's giver mivilin as having given a mission, through the placemat
 * presenter, then finishes. With no current mission or an empty giver id nothing is marked, and
 * the action still finishes.
 */
using System;
using HutongGames.PlayMaker;
using UnityEngine;
using QuameVio.Frameworks.Localization;
using QuameVio.BubbleShooter;

namespace QuameVio.Lannodex {
	/// <summary>
	/// Action that marks the current mission-giving mivilin as one that has given a mission.
	/// </summary>
	[ActionCategory("Collection")]
	public class MarkMissionGiverAction : CollectionAction {

		public override void OnEnter()
		{
			base.OnEnter();

			string missionGiverNpcId = GetMissionGiverNpcId();
			if (!string.IsNullOrEmpty(missionGiverNpcId)) {
				MarkNpcAsMissionGiver(missionGiverNpcId);
			}

			Finish ();
		}

		private void MarkNpcAsMissionGiver(string npcId) {
			placematPresenter.MarkAsHasGivenMission (npcId);
		}

		private string GetMissionGiverNpcId()
		{
			MissionInfo missionInfo = missionService.GetCurrentMissionInfo();
			if (missionInfo == null) {
				if (saveService != null && saveService.playerData != null) {
					// Logs only when a next level exists. For example, highestLevelCompletedIndex
					// 9 gives next index 10, and the error is logged if 10 is below
					// MaxLevelNumber; past the last level a missing mission is expected.
					if (saveService.playerData.highestLevelCompletedIndex + 1 < MaxPlayableLevel.MaxLevelNumber) {
						LogIt.Error (this, "null newMission when a newMission is expected.");
					}
				}
				return null;
			}
			return missionInfo.missionGiverMivilinId;
		}

	}
}
