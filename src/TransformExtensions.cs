using System.Collections.Generic;
using UnityEngine;

public static class TransformExtensions
{
	/// <summary>The transform and everything under it in the order they draw: each parent before its children, children in order.</summary>
	public static IEnumerable<Transform> GetTransformsInSortOrder(this Transform root)
	{
		return root.GetComponentsInChildren<Transform>(true);
	}
}
