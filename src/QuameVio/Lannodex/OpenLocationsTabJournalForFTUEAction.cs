using HutongGames.PlayMaker;

namespace QuameVio.Lannodex {
	/// <summary>
	/// Tells him to show the Locations Journal with posibility of completing Location FTUE
	/// </summary>
	[ActionCategory("Collection")]
	public class OpenLocationsTabJournalForFTUEAction : CollectionAction {
		
		/// <summary>
		/// The flag must be set before the tab click so the journal sees it when opening the
		/// locations tab.
		/// </summary>
		public override void OnEnter()
		{
			base.OnEnter();
			
			PanesController.ShouldShowLocationFTUE = true;
			
			PanesController.HandleLocationsTabClick();
			
			Finish ();
		}
		
	}
}
