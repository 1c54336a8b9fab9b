namespace QuameVio.BubbleShooter.LevelEditor
{
	/// <summary>A brush that paints a bubble whose colour the randomizer picks when the level loads.</summary>
	public class RandomBubblePaintable : BubblePaintable
	{
		public ColorRandomizer colorRandomizer;

		public override void OnClick(LevelEditor levelEditor, VectorHex gridPosition)
		{
			IBubble bubble = GetBubble(levelEditor);
			ColoredBubble colored = bubble as ColoredBubble;
			if (colored == null)
			{
				return;
			}
			colored.isRandomizable = true;
			colored.randomType = colorRandomizer.randomType;
			colored.colorRandomizer = colorRandomizer;
			colored.Randomize();
			SetCell(levelEditor.board, gridPosition, bubble);
		}
	}
}
