using HutongGames.PlayMaker;
using UnityEngine;
using QuameVio.Frameworks.Localization;
using QuameVio.BubbleShooter;

namespace QuameVio.Lannodex {
	/// <summary>
	/// Sets a bool in save data indicating that ftueLocation popout has been shown for the player
	/// </summary>
	[ActionCategory("Collection")]
	public class LocationFTUEShownAction : CollectionAction {

		/// <summary>
		/// Records the location FTUE as completed and saves at once, so a restart does not show it
		/// again.
		/// </summary>
		public override void OnEnter()
		{
			base.OnEnter();
			
			saveService.playerData.completedFtues.Add("INITIAL_LOCATION_FTUE");
			saveService.Save();

			// Clears any input restriction the tutorial set before the FSM moves on.
			InputLocker.Reset();
			Finish ();
		}
	}
}
