using HutongGames.PlayMaker;

namespace QuameVio.BubbleShooter
{
	/// <summary>
	/// Runs one step of the shooter's flow and finishes when the shooter says the step is over. The
	/// step is "Intro", "StartTurn", "EndTurn", "Win" or "Lose"; "SecondChance" runs nothing and waits
	/// for the second chance that the game gives after a loss.
	/// </summary>
	[ActionCategory("Bubble Shooter")]
	public class BubbleShooterStepAction : BubbleShooterAction
	{
		public FsmString step;

		public override void OnEnter()
		{
			base.OnEnter();
			switch (step.Value)
			{
				case "Intro":
					bubbleShooter.IntroEvent += Done;
					bubbleShooter.Intro();
					break;
				case "StartTurn":
					bubbleShooter.TurnStartEvent += Done;
					bubbleShooter.StartTurn();
					break;
				case "EndTurn":
					bubbleShooter.TurnEndEvent += Done;
					bubbleShooter.EndTurn();
					break;
				case "Win":
					bubbleShooter.GameOverEvent += GameOver;
					bubbleShooter.Win();
					break;
				case "Lose":
					bubbleShooter.GameOverEvent += GameOver;
					bubbleShooter.Lose();
					break;
				case "SecondChance":
					bubbleShooter.SecondChanceEvent += Done;
					break;
			}
		}

		public override void OnExit()
		{
			StopListening();
		}

		private void GameOver(bool won)
		{
			Done();
		}

		private void Done()
		{
			StopListening();
			Finish();
		}

		private void StopListening()
		{
			bubbleShooter.IntroEvent -= Done;
			bubbleShooter.TurnStartEvent -= Done;
			bubbleShooter.TurnEndEvent -= Done;
			bubbleShooter.GameOverEvent -= GameOver;
			bubbleShooter.SecondChanceEvent -= Done;
		}
	}
}
