using HutongGames.PlayMaker;

namespace QuameVio.Lannodex {
	/// <summary>
	/// Saves the placemat model in a subcollection of save data
	/// </summary>
	[ActionCategory("Collection")]
	public class PlacematSaveAction : CollectionAction {
		
		/// <summary>
		/// Stores the presenter's current model as the saved placemat layout and writes the save
		/// immediately.
		/// </summary>
		public override void OnEnter()
		{
			base.OnEnter();
			
			saveService.playerData.placematPositions = placematPresenter.Model;
			saveService.Save();
			
			Finish ();
		}
		
	}
}
