using HutongGames.PlayMaker;

namespace QuameVio.Lannodex
{
	/// <summary>
	/// Collection FSM action: shows the mission-complete HUD for the character just rescued and
	/// finishes when the player taps it, which hides it.
	/// </summary>
	[ActionCategory("Collection")]
	public class ShowMissionCompleteHudAction : CollectionAction
	{
		public override void OnEnter()
		{
			base.OnEnter();
			hud.ShowMissionCompleteHud(HandleClicked);
		}

		private void HandleClicked()
		{
			hud.HideMissionCompleteHud();
			Finish();
		}
	}
}
