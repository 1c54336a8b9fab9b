namespace QuameVio.BubbleShooter.LevelEditor
{
	/// <summary>A brush that paints a bubble of one colour.</summary>
	public class ColoredBubblePaintable : BubblePaintable
	{
		public BubbleColorMask color;

		public override void OnClick(LevelEditor levelEditor, VectorHex gridPosition)
		{
			IBubble bubble = GetBubble(levelEditor);
			if (bubble == null)
			{
				return;
			}
			bubble.bubbleColorMask = color;
			SetCell(levelEditor.board, gridPosition, bubble);
		}
	}
}
