/*
 * Processor with a fixed priority of 100 and no other behavior.
 */
namespace QuameVio.Lannodex
{
	public class ButterflyBubbleProcessor : QuameVio.BubbleShooter.IProcessor
	{

        public float Priority
        {
            get
            {
                return 100f;
            }
        }
	}
}
