/*
 * Resets InputLocker, triggers the play button's pulse through PulsePlayButton, and finishes at
 * once.
 */
using HutongGames.PlayMaker;
using QuameVio.BubbleShooter;

namespace QuameVio.Lannodex {
	[ActionCategory("Collection")]
	public class PulsePlayButtonAction : CollectionAction {
		public PulsePlayButtonAction() {
		}

		public override void OnEnter()
		{
			base.OnEnter();

			InputLocker.Reset();
			SendPulseEvent();
			
			Finish ();
		}

		private void SendPulseEvent() {
			PulsePlayButton.Pulse();
		}
	}
}
