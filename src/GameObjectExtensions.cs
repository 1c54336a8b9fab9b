using UnityEngine;

public static class GameObjectExtensions
{
	/// <summary>Puts the object and everything under it on the given layer.</summary>
	public static void SetLayerForChildren(this GameObject gameObject, int layer)
	{
		foreach (Transform t in gameObject.GetComponentsInChildren<Transform>(true))
		{
			t.gameObject.layer = layer;
		}
	}
}
