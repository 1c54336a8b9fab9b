/*
 * Level-editor paint tool that puts a mirror bubble over a cell that already holds a
 * ColoredBubble. A click looks the cell up, refuses to paint anything else, asks the base class
 * for the bubble to paint, and places it on the layer that bubble reports rather than on the cell
 * as a whole. Whatever already sits on that layer at the position is taken off the board and its
 * GameObject destroyed before the new bubble is set.
 */
using QuameVio.BubbleShooter;
using UnityEngine;

namespace QuameVio.BubbleShooter.LevelEditor
{
    public class LannodexMagicMirrorPaintable : BubblePaintable
    {
        public override void OnClick(LevelEditor levelEditor, VectorHex gridPosition)
        {
            Debug.Log("LannodexMagicMirrorPaintable.OnClick(" + levelEditor + ", " + gridPosition + ") is running.");
            // This GetCell call has no layer argument. An empty cell or any non-ColoredBubble ends
            // the click with only a log line, so nothing is painted there.
            var fromGrid = levelEditor.board.GetCell(gridPosition);
            var replaceMe = fromGrid as ColoredBubble;
            if (replaceMe == null)
            {
                Debug.Log(System.DateTimeOffset.Now.ToString("T") + " LannodexMagicMirrorPaintable could not find a regular colored bubble to cover.");
                return;
            }
            // If the base class cannot supply the configured bubble type, an error is logged and
            // the board is left untouched.
            var mirrorBubble = GetBubble(levelEditor);
            if (mirrorBubble == null)
            {
                Debug.LogError("Unable to get bubble type " + bubbleType);
                return;
            }
            SetCell(levelEditor.board, gridPosition, mirrorBubble);
        }

        /// <summary>
        /// Only the painted bubble's own layer at this position is touched, so occupants of other
        /// layers at the same cell are not removed here.
        /// </summary>
        protected override void SetCell(IBoard board, VectorHex gridPosition, IBubble bubble)
        {
            Debug.Log("LannodexMagicMirrorPaintable is going to try to paint on the level editor. Checking for bubble at layer " + bubble.layer);
            var existingBubble = board.GetCell(gridPosition, bubble.layer);
            Debug.Log("LannodexMagicMirrorPaintable found existing bubble " + existingBubble + " at " + gridPosition);
            if (existingBubble != null)
            {
                Debug.Log("Removing existing from layer " + bubble.layer);
                // The old occupant is removed from the board before its GameObject is destroyed,
                // so the board never holds it after its art is gone.
                board.RemoveCell(gridPosition, bubble.layer);
                Debug.Log("Destroying the old bubble art.");
                Object.Destroy(existingBubble.gameObject);
            }
            Debug.Log("Setting " + bubble.GetType() + " to layer " + bubble.layer);
            board.SetCell(gridPosition, bubble, bubble.layer);
        }
    }
}
