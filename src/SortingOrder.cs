using UnityEngine;

/// <summary>Gives every renderer on this object and under it the given order in its sorting layer.</summary>
public class SortingOrder : MonoBehaviour
{
	public int sortingOrder
	{
		set
		{
			foreach (Renderer r in GetComponentsInChildren<Renderer>(true))
			{
				r.sortingOrder = value;
			}
		}
	}
}
