using UnityEngine;

namespace QuameVio.BubbleShooter
{
	/// <summary>
	/// The plain single-colour bubble. Its art's animator shows the colour through one bool per colour
	/// ("red", "blue", ..., "colorless").
	/// </summary>
	public class ColoredBubble : ColoredBubbleBase
	{
		[SerializeField]
		private GameObject m_artPrefab;

		public override BubbleColorMask bubbleColorMask
		{
			get { return base.bubbleColorMask; }
			set
			{
				base.bubbleColorMask = value;
				ShowColor();
			}
		}

		/// <summary>Subclasses that set their own art before this runs keep it.</summary>
		public override void OnSpawn()
		{
			if (bubbleArt == null)
			{
				SetArt(m_artPrefab, artPlacement);
			}
			base.OnSpawn();
			ShowColor();
		}

		private void ShowColor()
		{
			Animator artAnimator = bubbleArt != null ? bubbleArt.GetComponent<Animator>() : null;
			if (artAnimator == null)
			{
				return;
			}
			BubbleColorMask color = base.bubbleColorMask;
			artAnimator.SetBool("colorless", color == BubbleColorMask.None);
			artAnimator.SetBool("red", color == BubbleColorMask.Red);
			artAnimator.SetBool("blue", color == BubbleColorMask.Blue);
			artAnimator.SetBool("green", color == BubbleColorMask.Green);
			artAnimator.SetBool("yellow", color == BubbleColorMask.Yellow);
			artAnimator.SetBool("teal", color == BubbleColorMask.Teal);
			artAnimator.SetBool("purple", color == BubbleColorMask.Purple);
		}
	}
}
