using UnityEngine;

namespace QuameVio.BubbleShooter
{
	/// <summary>Pooled bubble art: each time it is taken from the pool it sits at its bubble's art point, unturned and at full size.</summary>
	public class BubbleArtPoolable : MonoBehaviour
	{
		public virtual void OnSpawn()
		{
			transform.localPosition = Vector3.zero;
			transform.localRotation = Quaternion.identity;
			transform.localScale = Vector3.one;
		}
	}
}
