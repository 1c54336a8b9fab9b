using UnityEngine;

/// <summary>Puts every renderer on this object and under it in the given sorting layer.</summary>
public class SetSortingLayer : MonoBehaviour
{
	public string sortingLayer
	{
		set
		{
			foreach (Renderer r in GetComponentsInChildren<Renderer>(true))
			{
				r.sortingLayerName = value;
			}
		}
	}
}
