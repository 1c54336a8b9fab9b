using HutongGames.PlayMaker;
using QuameVio.Lannodex.Collection;

namespace QuameVio.Lannodex
{
	/// <summary>
	/// Collection FSM branch: yesEvent when the location tutorial is due, that is when the player
	/// has a second location and INITIAL_LOCATION_FTUE is not completed yet; else noEvent.
	/// </summary>
	[ActionCategory("Collection")]
	public class IsLocationFTUEDueAction : CollectionAction
	{
		public FsmEvent yesEvent;
		public FsmEvent noEvent;

		public override void OnEnter()
		{
			base.OnEnter();
			bool isDue = !saveService.playerData.completedFtues.Contains("INITIAL_LOCATION_FTUE")
				&& CollectionLocationDatabase.Instance.GetAllUnlockedLocationIds(saveService.playerData).Count > 1;
			Fsm.Event(isDue ? yesEvent : noEvent);
		}
	}
}
