/*
 * Counts the bubbles a pop-bubbles level needs cleared and shows that count in one objective slot.
 * Setup accepts only a LannodexBubbleShooter and hides the slot for any other game mode. Otherwise
 * it seeds both TotalTrackedBubbles and the slot from the board; RefreshBubbleQuantity recounts
 * later. When the shooter raises WinEventStart, a nonzero remaining count is logged as an error.
 */
using UnityEngine;

namespace QuameVio.Lannodex
{
	public class GameplayBubbleObjectiveHud : MonoBehaviour
	{
		[SerializeField]		
		private SingleBubbleObjectiveHud m_objectiveHud;	
				
		public int TotalTrackedBubbles { get; private set; }

		private bool isShown = false;
		private LannodexBubbleShooter lannodexShooter;
		/// <summary>
		/// Buffer handed to the board by ref on each count; only as many entries as the returned
		/// count are read.
		/// </summary>
		private BubbleShooter.IBubble[] tempArray;

		public void Setup(BubbleShooter.BubbleShooter bubbleShooter)
		{
			lannodexShooter = bubbleShooter as LannodexBubbleShooter;
			if (lannodexShooter == null)
			{
				string typeString = (bubbleShooter == null) ? "null" : bubbleShooter.GetType().ToString();
				Debug.LogError("LannodexGameplayHud expected to receive a LannodexBubbleShooter but instead received " + typeString);
				return;
			}
			
			if (lannodexShooter.levelData.GameMode != GameMode.PopBubbles.ToString())
			{
				Hide();
				return;
			}
			
			lannodexShooter.WinEventStart += CheckWinState;
			
			var trackedBubbles = GetTrackedBubbleQuantity(lannodexShooter.board);
			TotalTrackedBubbles = trackedBubbles;
			
			m_objectiveHud.quantityLeft = trackedBubbles;
			Show();
		}

		void Show()
		{
			isShown = true;
			m_objectiveHud.gameObject.SetActive(true);
		}

		void Hide()
		{
			isShown = false;
			m_objectiveHud.gameObject.SetActive(false);
		}	
		
		public void RefreshBubbleQuantity()
		{
			m_objectiveHud.quantityLeft = GetTrackedBubbleQuantity(lannodexShooter.board);
		}

		private int GetTrackedBubbleQuantity(BubbleShooter.IBoard board)
		{
			var quantity = 0;
			var detectedBubbles = board.GetAllCellsNonAlloc(ref tempArray);
			// Both bounds are checked, so a returned count larger than the buffer never reads past
			// its end.
			for (var i = 0; i < tempArray.Length && i < detectedBubbles; ++i)
			{
				if (IsTrackedBubble(tempArray[i]))
				{
					quantity++;
					continue;
				}
			}
			return quantity;
		}

		private bool IsTrackedBubble(BubbleShooter.IBubble bubble)
		{
			if (bubble.bubbleType == BubbleType.NormalColored || bubble.bubbleType == BubbleType.IceBubble 
			    || bubble.bubbleType == BubbleType.ButterflyBubble || bubble.bubbleType == BubbleType.DuplicatorBubble
				|| bubble.bubbleType == BubbleType.DoubleColorBubble)
			{
			    return true;
			}
			
			// A ghost bubble counts only while invisible; other types outside the list above are
			// not counted.
			var ghostBubble = bubble as GhostBubble;
			return ghostBubble != null && ghostBubble.IsInvisible;
		}

		private void CheckWinState()
		{
			if (m_objectiveHud.quantityLeft > 0)
			{
				LogIt.Error(this, "Game won with " + m_objectiveHud.quantityLeft + " remaining. Level " + lannodexShooter.levelIndex);
			}
		}
	}
}
