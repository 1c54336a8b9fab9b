using HutongGames.PlayMaker;

namespace QuameVio.Lannodex {

	/// <summary>
	/// Any non-null challenge state counts as a challenge, whatever its contents; Finish is never
	/// called, so the sent event drives the transition.
	/// </summary>
	[ActionCategory("Collection")]
	public class IsThereAHeftysChallengeAction : CollectionAction {

		// These variables will be exposed to the FSM and can be accessed by other 
		// Actions that are a part of the FSM

		public FsmEvent yesEvent;
		public FsmEvent noEvent;

		public override void OnEnter()
		{
			base.OnEnter();

			ActiveChallengeData challengeData = ChallengeManager.GetCurrentChallengeState();
			if (challengeData != null) {
				this.Fsm.Event(yesEvent);
			}
			else {
				this.Fsm.Event(noEvent);
			}
		}
	}
}
