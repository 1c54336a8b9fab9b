using System.Collections.Generic;

namespace QuameVio.BubbleShooter
{
	/// <summary>
	/// Drops every bubble that no longer hangs from the top row or from an anchor. A cell hangs through
	/// its neighbouring cells, whatever layers hold their bubbles (a ghost keeps its cell while its
	/// bubble is hidden); a dropped cell takes the bubbles of all its layers with it. Bubbles already
	/// popping stay to pop.
	/// </summary>
	public class MultilayerDropUnanchoredBubblesCommand
	{
		private readonly BubbleShooter m_shooter;
		private readonly VectorHex[] m_neighbors = new VectorHex[VectorHex.c_NEIGHBOR_COUNT];

		public MultilayerDropUnanchoredBubblesCommand(BubbleShooter shooter)
		{
			m_shooter = shooter;
		}

		public void Execute()
		{
			IBoard board = m_shooter.board;
			IBubble[] all = board.cells;
			var held = new HashSet<VectorHex>();
			var toVisit = new Queue<VectorHex>();
			foreach (IBubble bubble in all)
			{
				bool hangs = bubble.row == m_shooter.firstRowIndex || bubble.isAnchor;
				if (hangs && held.Add(bubble.Position))
				{
					toVisit.Enqueue(bubble.Position);
				}
			}
			while (toVisit.Count > 0)
			{
				VectorHex.GetNeighborsNonAlloc(toVisit.Dequeue(), m_neighbors);
				foreach (VectorHex neighbor in m_neighbors)
				{
					if (board.IsValidGridPosition(neighbor) && board.GetCells(neighbor).Count > 0 && held.Add(neighbor))
					{
						toVisit.Enqueue(neighbor);
					}
				}
			}
			foreach (IBubble bubble in all)
			{
				if (held.Contains(bubble.Position) || bubble.isScheduledToPop || bubble.isPopped || bubble.isDropped)
				{
					continue;
				}
				bubble.Drop();
			}
		}
	}
}
