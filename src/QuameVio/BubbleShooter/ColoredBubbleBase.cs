using System.Collections.Generic;

namespace QuameVio.BubbleShooter
{
	/// <summary>
	/// A bubble that matches by colour: when it is activated (a shot lands), the group of three or
	/// more connected bubbles sharing its colour pops, outward from it. Its colour may be rolled at
	/// load time by a randomizer shared by its random group.
	/// </summary>
	public abstract class ColoredBubbleBase : BaseBubble
	{
		/// <summary>The smallest group that pops.</summary>
		public const int MATCH_COUNT = 3;
		/// <summary>Each step away from the shot pops this much later.</summary>
		public const float POP_STEP_SECONDS = 0.05f;

		public bool isRandomizable { get; set; }
		public RandomType randomType { get; set; }
		public ColorRandomizer colorRandomizer { get; set; }
		public bool isRandomComplement { get; set; }
		public RandomComplementMethod randomComplementMethod { get; set; }

		public override void OnSpawn()
		{
			isRandomizable = false;
			isRandomComplement = false;
			colorRandomizer = null;
			base.OnSpawn();
		}

		public override void Activate()
		{
			List<BubbleDistance> group = GetConnectedBubblesWithSameColor(this);
			if (group.Count >= MATCH_COUNT)
			{
				foreach (BubbleDistance found in group)
				{
					found.bubble.wasPoppedBy = PopCondition.ByColor;
					found.bubble.SchedulePop(POP_STEP_SECONDS * found.distance, false);
				}
			}
			base.Activate();
		}

		/// <summary>
		/// The poppable bubbles on the bottom layer connected to the first one through bubbles sharing
		/// one of its colours, the first one included, each with its number of steps from it.
		/// </summary>
		protected virtual List<BubbleDistance> GetConnectedBubblesWithSameColor(IBubble first)
		{
			var found = new List<BubbleDistance> { new BubbleDistance(first, 0) };
			var seen = new HashSet<IBubble> { first };
			var neighbors = new VectorHex[VectorHex.c_NEIGHBOR_COUNT];
			for (int i = 0; i < found.Count; i++)
			{
				BubbleDistance current = found[i];
				current.bubble.Position.GetNeighborsNonAlloc(neighbors);
				foreach (VectorHex position in neighbors)
				{
					if (!board.IsValidGridPosition(position))
					{
						continue;
					}
					IBubble neighbor = board.GetCell(position, (int)BubbleLayer.BUBBLE_LAYER_DEFAULT);
					if (neighbor == null || seen.Contains(neighbor) || !neighbor.isPoppable || neighbor.isScheduledToPop
						|| !neighbor.bubbleColorMask.HasAtLeastOneColor(first.bubbleColorMask))
					{
						continue;
					}
					seen.Add(neighbor);
					found.Add(new BubbleDistance(neighbor, current.distance + 1));
				}
			}
			return found;
		}

		/// <summary>Rolls the colour of a randomizable bubble from its randomizer.</summary>
		public virtual void Randomize()
		{
			if (!isRandomizable || colorRandomizer == null)
			{
				return;
			}
			if (!isRandomComplement)
			{
				bubbleColorMask = colorRandomizer.GetRandomColor();
			}
			else if (randomComplementMethod == RandomComplementMethod.Once)
			{
				bubbleColorMask = colorRandomizer.GetRandomComplementOnce();
			}
			else
			{
				bubbleColorMask = colorRandomizer.GetRandomComplementEach();
			}
		}

		/// <summary>A forced roll forgets the colour its random group already rolled.</summary>
		public virtual void Randomize(bool forced)
		{
			if (!isRandomizable)
			{
				return;
			}
			if (forced && colorRandomizer != null)
			{
				colorRandomizer.ResetActiveRandomBubble();
			}
			Randomize();
		}

		/// <summary>A random bubble shows no colour until it is rolled.</summary>
		public virtual void Normalize()
		{
			if (isRandomizable)
			{
				bubbleColorMask = BubbleColorMask.None;
			}
		}

		protected override Dictionary<string, string> KeyAndPropertyNameMapping()
		{
			Dictionary<string, string> map = base.KeyAndPropertyNameMapping();
			map.Add("color", PropertyHelper<ColoredBubbleBase>.GetProperty(x => x.bubbleColorMask).Name);
			map.Add("isRandomizable", PropertyHelper<ColoredBubbleBase>.GetProperty(x => x.isRandomizable).Name);
			map.Add("randomType", PropertyHelper<ColoredBubbleBase>.GetProperty(x => x.randomType).Name);
			map.Add("isRandomComplement", PropertyHelper<ColoredBubbleBase>.GetProperty(x => x.isRandomComplement).Name);
			map.Add("randomComplementMethod", PropertyHelper<ColoredBubbleBase>.GetProperty(x => x.randomComplementMethod).Name);
			return map;
		}
	}
}
