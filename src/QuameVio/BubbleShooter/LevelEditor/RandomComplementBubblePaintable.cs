namespace QuameVio.BubbleShooter.LevelEditor
{
	/// <summary>
	/// A brush that paints a bubble whose colour complements the randomizer's pick, by the chosen
	/// method.
	/// </summary>
	public class RandomComplementBubblePaintable : BubblePaintable
	{
		public ColorRandomizer colorRandomizer;

		public RandomComplementMethod randomComplementMethod;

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
			colored.isRandomComplement = true;
			colored.randomComplementMethod = randomComplementMethod;
			colored.Randomize();
			SetCell(levelEditor.board, gridPosition, bubble);
		}
	}
}
