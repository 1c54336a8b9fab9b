using System.Collections;
using UnityEngine;

namespace QuameVio.BubbleShooter
{
	/// <summary>A pooled effect that plays its particles when it is taken from the pool and goes back to the pool when they have finished.</summary>
	public class ParticleEffectPoolable : MonoBehaviour
	{
		public virtual void OnSpawn()
		{
			StartCoroutine(PlayThenPool());
		}

		public virtual void OnDespawn()
		{
			StopAllCoroutines();
		}

		private IEnumerator PlayThenPool()
		{
			ParticleSystem[] systems = GetComponentsInChildren<ParticleSystem>();
			foreach (ParticleSystem system in systems)
			{
				system.Play();
			}
			yield return null;
			foreach (ParticleSystem system in systems)
			{
				while (system.isPlaying)
				{
					yield return null;
				}
			}
			PoolManager.PoolObject(gameObject);
		}
	}
}
