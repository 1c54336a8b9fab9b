using UnityEngine;

/// <summary>
/// Puts the renderer on this object in a sorting layer, for renderers whose sorting layer the editor
/// does not show (mesh renderers); the layer set in the scene is applied on Awake.
/// </summary>
public class SortingLayer : MonoBehaviour
{
	[SerializeField] private string m_sortingLayerName = "Default";

	public string sortingLayerName
	{
		set
		{
			m_sortingLayerName = value;
			Apply();
		}
	}

	void Awake()
	{
		Apply();
	}

	void Apply()
	{
		Renderer r = GetComponent<Renderer>();
		if (r != null)
		{
			r.sortingLayerName = m_sortingLayerName;
		}
	}
}
