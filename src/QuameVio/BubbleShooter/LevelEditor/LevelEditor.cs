using System.Collections.Generic;
using System.Linq;
using QuameVio.ExampleProject;
using QuameVio.Lannodex;
using QuameVio.Popups;
using UnityEngine;
using UnityEngine.EventSystems;

namespace QuameVio.BubbleShooter.LevelEditor
{
	/// <summary>
	/// The level editor: a board painted with two brushes (a left click on the board paints with
	/// paint 1, a right click with paint 2), and a test that plays the painted level in the test
	/// game.
	/// </summary>
	public class LevelEditor : MonoBehaviour, IPointerClickHandler
	{
		[SerializeField]
		private MonoBehaviour m_board;

		[SerializeField]
		private BubbleDatabase m_bubbleDatabase;

		[SerializeField]
		private TestGame m_testGame;

		[SerializeField]
		private LannodexGameplayHud m_hud;

		[SerializeField]
		private string m_levelName = "EditedLevel";

		[SerializeField]
		private string m_gameMode = "PopBubbles";

		[SerializeField]
		private int m_bubbleCount = 30;

		[SerializeField]
		private ColorWeightPair[] m_colorWeights = new ColorWeightPair[0];

		[SerializeField]
		private LannodexData m_lannodexData = new LannodexData();

		public BubblePaintable activePaint1;

		public BubblePaintable activePaint2;

		public IBoard board
		{
			get { return m_board as IBoard; }
		}

		public BubbleDatabase bubbleDatabase
		{
			get { return m_bubbleDatabase; }
		}

		/// <summary>A click on the board paints the cell under it.</summary>
		public void OnPointerClick(PointerEventData eventData)
		{
			BubblePaintable brush = eventData.button == PointerEventData.InputButton.Right ? activePaint2 : activePaint1;
			if (brush == null)
			{
				return;
			}
			Vector2 worldPoint = Camera.main.ScreenToWorldPoint(eventData.position);
			VectorHex cell = board.GetIndexFromWorldPoint(worldPoint);
			if (board.IsValidGridPosition(cell))
			{
				brush.OnClick(this, cell);
			}
		}

		/// <summary>The painted level.</summary>
		public ILevelData GetLevelData()
		{
			IBubble[] cells = board.cells;
			return new LannodexLevelData
			{
				GameMode = m_gameMode,
				rowCount = cells.Length == 0 ? 0 : cells.Max(b => b.row) + 1,
				bubbleCount = m_bubbleCount,
				startingBubbles = new BubbleColorMask[0],
				colorWeights = m_colorWeights,
				colorRandomizers = cells.OfType<ColoredBubble>().Select(b => b.colorRandomizer).Where(r => r != null).Distinct().ToArray(),
				bubbles = cells.Select(b => new BubbleTypeBubbleDataPair { bubbleType = b.bubbleType, bubbleData = b.GetSaveData() }).ToList(),
				LannodexData = m_lannodexData,
			};
		}

		/// <summary>Plays the painted level in the test game, in place of the editor's board.</summary>
		public void TestLevel()
		{
			ILevelData levelData = GetLevelData();
			BaseGameInitializer.SetLevelConfiguration("isTesting", true);
			m_board.gameObject.SetActive(false);
			m_testGame.Init(m_levelName, levelData, NewPopupService.Instance, m_hud);
		}
	}
}
