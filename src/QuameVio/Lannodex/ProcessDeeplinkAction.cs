using HutongGames.PlayMaker;
using UnityEngine;

using QuameVio.ServerService;

namespace QuameVio.Lannodex {
	/// <summary>
	/// Processes campaign data for deeplinks
	/// </summary>
	[ActionCategory("Collection")]
	public class ProcessDeeplinkAction : CollectionAction {
		
		public override void OnEnter() {
			base.OnEnter();
			
			// Advance state machine after ProcessDeepLink is called 
			// with callback or there's no deeplink to process
			Sony.Deeplinks.ProcessSavedDeeplink(() => {
				Finish();
			});
		}
	}
}
