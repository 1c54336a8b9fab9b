/*
 * Level-editor paint tool that places a free-floating bubble only where a colored bubble already
 * sits on the default layer. OnClick checks for that colored bubble and builds the new bubble with
 * GetBubble. It then calls the overridden SetCell, which looks for a bubble on the new bubble's
 * own layer. If one is there, SetCell copies its color and randomization settings onto the new
 * bubble, then removes and destroys it before storing the new one.
 */
using QuameVio.BubbleShooter;
using UnityEngine;

namespace QuameVio.BubbleShooter.LevelEditor
{
	public class FreeFloatingBubblePaintable : BubblePaintable
	{
		public override void OnClick(LevelEditor levelEditor, VectorHex gridPosition)
		{
			Debug.Log("FreeFloatingBubblePaintable.OnClick(" + levelEditor + ", " + gridPosition + ") is running.");

			// Only the default layer is checked. If the cell is empty, or holds something that is
			// not a ColoredBubble, the click does nothing.
			IBubble coveredBubble = levelEditor.board.GetCell( gridPosition, (int)BubbleLayer.BUBBLE_LAYER_DEFAULT );
			ColoredBubble coveredColoredBubble = coveredBubble as ColoredBubble;
			if ( coveredColoredBubble == null )
			{
				Debug.Log( System.DateTimeOffset.Now.ToString( "T" ) + " FreeFloatingBubblePaintable could not find a regular colored bubble to cover." );
				return;
			}

			IBubble ffb = GetBubble( levelEditor );
			if ( ffb == null )
			{
				Debug.LogError( "Unable to get bubble type " + bubbleType );
				return;
			}

			SetCell( levelEditor.board, gridPosition, ffb );
		}

		override protected void SetCell( IBoard board, VectorHex gridPosition, IBubble bubble )
		{
			Debug.Log( "FreeFloatingBubblePaintable is going to try to paint on the level editor. Checking for bubble at layer " + bubble.layer );
			IBubble ffb = board.GetCell( gridPosition, bubble.layer );
			ColoredBubble existingSpecial = ffb as ColoredBubble;
			Debug.Log( "FreeFloatingBubblePaintable found existing bubble " + ffb + " at " + gridPosition );
			if ( ffb != null )
			{
				// The mask and all five randomization fields are copied before Normalize, so
				// repainting a cell keeps the existing bubble's color setup rather than the fresh
				// bubble's defaults.
				bubble.bubbleColorMask = ffb.bubbleColorMask;
				ColoredBubble newSpecial = bubble as ColoredBubble;
				newSpecial.isRandomizable = existingSpecial.isRandomizable;
				newSpecial.colorRandomizer = existingSpecial.colorRandomizer;
				newSpecial.randomType = existingSpecial.randomType;
				newSpecial.isRandomComplement = existingSpecial.isRandomComplement;
				newSpecial.randomComplementMethod = existingSpecial.randomComplementMethod;
				newSpecial.Normalize();

				Debug.Log( "Removing existing from layer " + bubble.layer );
				// The old bubble leaves the board before its GameObject is destroyed, so the layer
				// is empty when the new bubble is written into it.
				board.RemoveCell( gridPosition, bubble.layer );
				Debug.Log( "Destroying the old bubble art." );
				GameObject.Destroy( ffb.gameObject );
			}

			Debug.Log( "Setting " + bubble.GetType() + " to layer " + bubble.layer );
			board.SetCell( gridPosition, bubble, bubble.layer );
		}
	}
}
