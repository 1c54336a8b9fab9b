using UnityEngine;

namespace QuameVio.BubbleShooter
{
	/// <summary>
	/// The shooter whose flow of play is a PlayMaker graph on the same object: intro, then turns
	/// (start, wait for a shot, wait for the board to settle, end, check for a win or a loss) until
	/// the game is won or lost. The graph's actions call the turn methods of the shooter.
	/// </summary>
	public class PlaymakerBubbleShooter : BubbleShooter
	{
		/// <summary>The event that takes the graph from idle into the intro.</summary>
		public const string START_GAME_EVENT = "START GAME";

		[SerializeField]
		private PlayMakerFSM m_fsm;

		/// <summary>The board is the one the shooter's object holds.</summary>
		protected virtual void Awake()
		{
			board = GetComponentInChildren<IBoard>();
		}

		/// <summary>Deals the first bubbles of the loaded level and starts the flow of play.</summary>
		public override void StartGame()
		{
			while (bubbleQueue.GenerateNextBubble())
			{
			}
			bubbleQueue.Reposition();
			m_fsm.SendEvent(START_GAME_EVENT);
		}
	}
}
