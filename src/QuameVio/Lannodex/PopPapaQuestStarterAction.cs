using HutongGames.PlayMaker;

namespace QuameVio.Lannodex {
	/// <summary>
	/// Pops the papa quest intro
	/// </summary>
	[ActionCategory("Collection")]
	public class PopPapaQuestStarterAction : CollectionAction {

		/// <summary>
		/// Finish runs only once the quest intro reports it is done.
		/// </summary>
		public override void OnEnter()
		{
			base.OnEnter();

			PapaQuestHUD.PopQuestIntro(HandleInitComplete);
		}

		void HandleInitComplete ()
		{
			Finish ();
		}
	}
}
