using UnityEngine;

/// <summary>
/// Gives the renderers on this object and under it their order in the sorting layer: each object
/// (a board cell) has a block of multiplier orders, and its renderers take them one after another in
/// draw order.
/// </summary>
public class SortingOrder : MonoBehaviour
{
	/// <summary>The number of orders in each object's block.</summary>
	public const int multiplier = 10;

	private int m_sortingOrder;

	public int sortingOrder
	{
		get { return m_sortingOrder; }
		set
		{
			m_sortingOrder = value;
			int order = value * multiplier;
			foreach (Transform t in transform.GetTransformsInSortOrder())
			{
				Renderer r = t.GetComponent<Renderer>();
				if (r != null)
				{
					r.sortingOrder = order++;
				}
			}
		}
	}
}
