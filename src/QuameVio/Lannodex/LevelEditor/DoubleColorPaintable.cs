/*
 * Level-editor paint tool for DoubleColorBubbles that shows a two-half preview. Before the base
 * class handles each left or right click, UpdateColors reads the editor's activePaint1 into the
 * left-side fields and activePaint2 into the right-side fields, then refreshes both preview
 * animators. OnClick applies those stored fields to an existing DoubleColorBubble on the default
 * layer or to a newly created one. Only a new bubble is written into the cell.
 */
using QuameVio.BubbleShooter;
using QuameVio.Lannodex.Bubbles;
using UnityEngine;
using UnityEngine.EventSystems;

namespace QuameVio.Lannodex.LevelEditor
{
	public class DoubleColorPaintable : BubbleShooter.LevelEditor.BubblePaintable
	{
		[SerializeField] private Transform m_leftArtParent;
		[SerializeField] private Transform m_rightArtParent;

		[SerializeField] private UnityEngine.Animator m_artPrefab;

		private UnityEngine.Animator m_leftAnimator;
		private UnityEngine.Animator m_rightAnimator;

		/// <summary>
		/// Per-side settings copied from the active paints. OnClick reads them, so they must be
		/// current before a click is applied.
		/// </summary>
		private BubbleColorMask m_rightColor = BubbleColorMask.Colorless;
		private bool isRightRandomizable = false;
		private ColorRandomizer rightColorRandomizer;
		private bool isRightRandomComplement = false;
		private RandomComplementMethod rightRandomComplementMethod;

		private BubbleColorMask m_leftColor = BubbleColorMask.Colorless;
		private bool isLeftRandomizable = false;
		private ColorRandomizer leftColorRandomizer;
		private bool isLeftRandomComplement = false;
		private RandomComplementMethod leftRandomComplementMethod;

		private void Awake()
		{
			m_leftAnimator = GameObject.Instantiate(m_artPrefab, m_leftArtParent.position, m_leftArtParent.rotation, m_leftArtParent);

			// Every child of the preview copy is moved onto this object's layer, so both halves
			// render with the paintable itself.
			foreach(Transform child in m_leftAnimator.GetComponentsInChildren<Transform>())
			{
				child.gameObject.layer = this.gameObject.layer;
			}

			m_rightAnimator = GameObject.Instantiate(m_artPrefab, m_rightArtParent.position, m_rightArtParent.rotation, m_rightArtParent);
			foreach (Transform child in m_rightAnimator.GetComponentsInChildren<Transform>())
			{
				child.gameObject.layer = this.gameObject.layer;
			}

			m_leftColor = BubbleColorMask.Blue;
			m_rightColor = BubbleColorMask.Red;

			// Starts as blue/red, under the same lowercase parameter names that later updates use.
			UpdateAnimators();
		}

		protected override void OnLeftClick(PointerEventData eventData)
		{
			UpdateColors();
			base.OnLeftClick(eventData);
		}

		protected override void OnRightClick(PointerEventData eventData)
		{
			UpdateColors();
			base.OnRightClick(eventData);
		}

		private void UpdateColors()
		{
			// The editor is looked up on every click. If none exists, the error is logged and the
			// previously stored colors stay in place.
			var levelEditor = UnityEngine.Object.FindObjectOfType<BubbleShooter.LevelEditor.LevelEditor>();

			if (levelEditor == null)
			{
				LogIt.Error(this, "null levelEditor");

				return;		
			}

			// Three paint types are recognised. A plain colored paint sets a fixed color and
			// clears randomization. A random paint sets Colorless plus its randomizer, and a
			// random-complement paint also copies its complement method. Any other paint leaves
			// that side unchanged.
			if (levelEditor.activePaint1 is BubbleShooter.LevelEditor.ColoredBubblePaintable)
			{
				m_leftColor = (levelEditor.activePaint1 as BubbleShooter.LevelEditor.ColoredBubblePaintable).color;
				isLeftRandomizable = false;
				leftColorRandomizer = null;
				isLeftRandomComplement = false;
				leftRandomComplementMethod = RandomComplementMethod.RandomColors;
			}
			else if (levelEditor.activePaint1 is BubbleShooter.LevelEditor.RandomBubblePaintable)
			{
				m_leftColor = BubbleColorMask.Colorless;
				isLeftRandomizable = true;
				leftColorRandomizer = (levelEditor.activePaint1 as BubbleShooter.LevelEditor.RandomBubblePaintable).colorRandomizer;
				isLeftRandomComplement = false;
				leftRandomComplementMethod = RandomComplementMethod.RandomColors;
			}
			else if (levelEditor.activePaint1 is BubbleShooter.LevelEditor.RandomComplementBubblePaintable)
			{
				m_leftColor = BubbleColorMask.Colorless;
				isLeftRandomizable = true;
				leftColorRandomizer = (levelEditor.activePaint1 as BubbleShooter.LevelEditor.RandomComplementBubblePaintable).colorRandomizer;
				isLeftRandomComplement = true;
				leftRandomComplementMethod = (levelEditor.activePaint1 as BubbleShooter.LevelEditor.RandomComplementBubblePaintable).randomComplementMethod;
			}

			if (levelEditor.activePaint2 is BubbleShooter.LevelEditor.ColoredBubblePaintable)
			{
				m_rightColor = (levelEditor.activePaint2 as BubbleShooter.LevelEditor.ColoredBubblePaintable).color;
				isRightRandomizable = false;
				rightColorRandomizer = null;
				isRightRandomComplement = false;
				rightRandomComplementMethod = RandomComplementMethod.RandomColors;
			}
			else if (levelEditor.activePaint2 is BubbleShooter.LevelEditor.RandomBubblePaintable)
			{
				m_rightColor = BubbleColorMask.Colorless;
				isRightRandomizable = true;
				rightColorRandomizer = (levelEditor.activePaint2 as BubbleShooter.LevelEditor.RandomBubblePaintable).colorRandomizer;
				isRightRandomComplement = false;
				rightRandomComplementMethod = RandomComplementMethod.RandomColors;
			}
			else if (levelEditor.activePaint2 is BubbleShooter.LevelEditor.RandomComplementBubblePaintable)
			{
				m_rightColor = BubbleColorMask.Colorless;
				isRightRandomizable = true;
				rightColorRandomizer = (levelEditor.activePaint2 as BubbleShooter.LevelEditor.RandomComplementBubblePaintable).colorRandomizer;
				isRightRandomComplement = true;
				rightRandomComplementMethod = (levelEditor.activePaint2 as BubbleShooter.LevelEditor.RandomComplementBubblePaintable).randomComplementMethod;
			}

			UpdateAnimators();
		}

		private void UpdateAnimators()
		{
			SetColorOnAnimator(m_leftAnimator, m_leftColor);
			SetColorOnAnimator(m_rightAnimator, m_rightColor);
		}

		private void SetColorOnAnimator(UnityEngine.Animator anim, BubbleColorMask color)
		{
			if (anim != null)
			{
				// Exactly one flag is true for a single listed color. A combined mask or any other
				// value sets all seven flags false.
				bool colorless = color == BubbleColorMask.Colorless;
				bool red = color == BubbleColorMask.Red;
				bool blue = color == BubbleColorMask.Blue;
				bool green = color == BubbleColorMask.Green;
				bool yellow = color == BubbleColorMask.Yellow;
				bool teal = color == BubbleColorMask.Teal;
				bool purple = color == BubbleColorMask.Purple;

				anim.SetBool("colorless", colorless);
				anim.SetBool("red", red);
				anim.SetBool("blue", blue);
				anim.SetBool("green", green);
				anim.SetBool("yellow", yellow);
				anim.SetBool("teal", teal);
				anim.SetBool("purple", purple);
			}
		}

		public override void OnClick(BubbleShooter.LevelEditor.LevelEditor levelEditor, VectorHex gridPosition)
		{
			var cells = levelEditor.board.GetCells(gridPosition);

			DoubleColorBubble bubble = null;

			bool changedBubble = false;

			// An empty cell always gets a new bubble. A default-layer bubble that is not a
			// DoubleColorBubble is replaced. If the cell holds bubbles but none on the default
			// layer, bubble stays null and nothing changes.
			if (cells == null || cells.Count == 0)
			{
				bubble = GetBubble(levelEditor) as DoubleColorBubble;
				changedBubble = true;
			}
			else
			{
				foreach (var cell in cells)
				{
					if (cell.layer == (int)BubbleLayer.BUBBLE_LAYER_DEFAULT)
					{
						bubble = cell as DoubleColorBubble;

						if (bubble == null)
						{
							changedBubble = true;
							bubble = GetBubble(levelEditor) as DoubleColorBubble;
						}
					}
				}
			}

			if (bubble != null)
			{
				// The whole bubble is randomizable when either side is.
				bubble.isRandomizable = isLeftRandomizable || isRightRandomizable;

				bubble.LeftColor = m_leftColor;
				bubble.isLeftRandomizable = isLeftRandomizable;
				// Randomizer and complement fields for a side are written only when that side is
				// randomizable. Otherwise the bubble keeps whatever values it already had for that
				// side.
				if (isLeftRandomizable)
				{
					bubble.colorRandomizer = leftColorRandomizer;
					bubble.randomType = leftColorRandomizer.randomType;
					bubble.leftColorRandomizer = leftColorRandomizer;
					bubble.leftRandomType = leftColorRandomizer.randomType;

					bubble.isLeftRandomComplement = isLeftRandomComplement;
					bubble.leftRandomComplementMethod = leftRandomComplementMethod;
				}

				bubble.RightColor = m_rightColor;
				bubble.isRightRandomizable = isRightRandomizable;
				if (isRightRandomizable)
				{
					// The shared colorRandomizer and randomType are set again here. When both
					// sides are random, the right side's randomizer overwrites the left one
					// written just above.
					bubble.colorRandomizer = rightColorRandomizer;
					bubble.randomType = rightColorRandomizer.randomType; 
					bubble.rightColorRandomizer = rightColorRandomizer;
					bubble.rightRandomType = rightColorRandomizer.randomType;

					bubble.isRightRandomComplement = isRightRandomComplement;
					bubble.rightRandomComplementMethod = rightRandomComplementMethod;
				}

				bubble.Normalize();
				// An existing DoubleColorBubble is edited in place. Only a newly created bubble
				// needs SetCell to place it on the board.
				if (changedBubble)
				{
					SetCell(levelEditor.board, gridPosition, bubble);
				}
			}
		}
	}
}
