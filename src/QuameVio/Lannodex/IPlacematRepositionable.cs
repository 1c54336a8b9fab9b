using UnityEngine;

namespace QuameVio.Lannodex
{
	/// <summary>A placemat object that is placed in depth by its height, as the characters are.</summary>
	public interface IPlacematRepositionable
	{
		Transform transform { get; }
	}
}
