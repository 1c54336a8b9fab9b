using UnityEngine;

namespace QuameVio.ToolTips
{
	/// <summary>The scene's tooltips, by name, from the ones it holds.</summary>
	public class ToolTipService : MonoBehaviour
	{
		public static ToolTipService instance { get; private set; }

		[SerializeField]
		private ToolTip[] m_toolTips = new ToolTip[0];

		private void Awake()
		{
			instance = this;
		}

		/// <summary>The tooltip of that name; null when there is none.</summary>
		public T GetToolTip<T>(string key) where T : ToolTip
		{
			return System.Array.Find(m_toolTips, toolTip => toolTip.name == key) as T;
		}

		public void OpenAt(ToolTip toolTip, Vector3 worldPosition)
		{
			toolTip.ShowAt(worldPosition);
		}
	}
}
