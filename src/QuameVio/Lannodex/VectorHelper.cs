using UnityEngine;

namespace QuameVio.Lannodex
{
	/// <summary>Small vector helpers for the placemat.</summary>
	public static class VectorHelper
	{
		/// <summary>A small random offset that is never zero, so that spreading always has a direction.</summary>
		public static Vector2 GetNonZeroVector2()
		{
			Vector2 v;
			do
			{
				v = new Vector2(Random.Range(-1f, 1f), Random.Range(-1f, 1f));
			}
			while (v.x == 0f && v.y == 0f);
			return v;
		}

		public static bool HasNaN(Vector2 v)
		{
			return float.IsNaN(v.x) || float.IsNaN(v.y);
		}
	}
}
