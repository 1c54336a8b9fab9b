using System.Collections;
using UnityEngine;

namespace QuameVio.ToolTips
{
	/// <summary>A tooltip: shown at a point for a few seconds.</summary>
	public class ToolTip : MonoBehaviour
	{
		[SerializeField]
		private float m_seconds = 2f;

		public void ShowAt(Vector3 worldPosition)
		{
			transform.position = worldPosition;
			gameObject.SetActive(true);
			StopAllCoroutines();
			StartCoroutine(HideLater());
		}

		private IEnumerator HideLater()
		{
			yield return new WaitForSeconds(m_seconds);
			gameObject.SetActive(false);
		}
	}
}
