using UnityEngine;
using UnityEngine.UI;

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

	/// <summary>Lets every button on the object and under it take clicks, or stops them.</summary>
	public static void SetButtonsInteractable(this GameObject gameObject, bool interactable)
	{
		foreach (Button button in gameObject.GetComponentsInChildren<Button>(true))
		{
			button.interactable = interactable;
		}
	}
}
