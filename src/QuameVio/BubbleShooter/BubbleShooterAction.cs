using HutongGames.PlayMaker;

namespace QuameVio.BubbleShooter
{
	/// <summary>The base of the graph actions that work on the shooter of the graph's own object.</summary>
	public abstract class BubbleShooterAction : FsmStateAction
	{
		protected BubbleShooter bubbleShooter { get; private set; }

		public override void Awake()
		{
			base.Awake();
			bubbleShooter = Owner.GetComponent<BubbleShooter>();
		}
	}
}
