using System;
using UnityEngine;

namespace QuameVio.BubbleShooter
{
	/// <summary>A colour and the object that goes with it (a pop effect prefab, for instance).</summary>
	[Serializable]
	public class ColorGameObjectPair
	{
		public BubbleColorMask color;
		public GameObject gameObject;
	}
}
