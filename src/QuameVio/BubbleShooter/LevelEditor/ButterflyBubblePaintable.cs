/*
 * Level editor brush that places its bubble type, tinted with the chosen color, over an existing
 * regular colored bubble. A click on a cell without a ColoredBubble in the default layer does
 * nothing. SetCell replaces only what occupies the new bubble's own layer at that position.
 */
using System;
using UnityEngine;

namespace QuameVio.BubbleShooter.LevelEditor
{
	public class ButterflyBubblePaintable : BubblePaintable
	{
		public BubbleColorMask color;

		public override void OnClick(LevelEditor levelEditor, VectorHex gridPosition)
		{
			Debug.Log("ButterflyBubblePaintable.OnClick(" + levelEditor + ", " + gridPosition + ") is running.");
			IBubble existing = levelEditor.board.GetCell(gridPosition, (int)BubbleLayer.BUBBLE_LAYER_DEFAULT);
			ColoredBubble coloredBubble = existing as ColoredBubble;

			if (coloredBubble == null)
			{
				Debug.Log(DateTimeOffset.Now.ToString("T") + " ButterflyBubblePaintable could not find a regular colored bubble to cover.");
				return;
			}

            IBubble newBubble = GetBubble(levelEditor);
			if (newBubble == null)
			{
				Debug.LogError("Unable to get bubble type " + bubbleType);
				return;
			}
			
            newBubble.bubbleColorMask = color;
            SetCell(levelEditor.board, gridPosition, newBubble);
		}
		
        /// <summary>
        /// Clearing uses bubble.layer, so a bubble on another layer at the same cell, such as the
        /// covered colored bubble, stays in place.
        /// </summary>
        protected override void SetCell(IBoard board, VectorHex gridPosition, IBubble bubble)
        {
	        Debug.Log("ButterflyBubblePaintable is going to try to paint on the level editor. Checking for bubble at layer " + bubble.layer);
            IBubble existingBubble = board.GetCell(gridPosition, bubble.layer);
			Debug.Log("ButterflyBubblePaintable found existing bubble " + existingBubble + " at " + gridPosition);
			if (existingBubble != null)
            {
	            Debug.Log("Removing existing from layer " + bubble.layer);
	            board.RemoveCell(gridPosition, bubble.layer);
	            Debug.Log("Destroying the old bubble art.");
	            GameObject.Destroy(existingBubble.gameObject);
            }

            Debug.Log("Setting " + bubble.GetType() + " to layer " + bubble.layer);
            board.SetCell(gridPosition, bubble, bubble.layer);
        }

	}
}
