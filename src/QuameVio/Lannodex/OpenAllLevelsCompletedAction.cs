/*
 * Opens the all-levels-completed popup and closes any others, keeping the state active until the
 * popup raises CloseEvent. Its handler then unsubscribes, closes the popup and finishes.
 */
using HutongGames.PlayMaker;

namespace QuameVio.Lannodex {
	[ActionCategory("Collection")]
	public class OpenAllLevelsCompletedAction : CollectionAction {
		AllLevelsCompletedPopup m_allLevelsCompletedPopup;

		public override void OnEnter()
		{
			base.OnEnter();

			m_allLevelsCompletedPopup = popupService.GetPopup<AllLevelsCompletedPopup>("AllLevelsCompletedPopup");

			// Removing before adding keeps a single subscription if the state is entered again
			// before the popup closes.
			m_allLevelsCompletedPopup.CloseEvent -= HandleCloseEvent;
			m_allLevelsCompletedPopup.CloseEvent += HandleCloseEvent;

			popupService.OpenAndCloseOthers(m_allLevelsCompletedPopup);
		}

		void HandleCloseEvent ()
		{
			m_allLevelsCompletedPopup.CloseEvent -= HandleCloseEvent;

			popupService.ClosePopup(m_allLevelsCompletedPopup);
			Finish();
		}
	}
}
