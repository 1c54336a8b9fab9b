using System.Collections.Generic;
using UnityEngine;

namespace QuameVio.BubbleShooter
{
	/// <summary>
	/// Reuses instances of prefabs. An instance taken from the pool is active and has been told
	/// OnSpawn; one given back is told OnDespawn and put away inactive.
	/// </summary>
	public static class PoolManager
	{
		private static readonly Dictionary<GameObject, Stack<GameObject>> s_pools = new Dictionary<GameObject, Stack<GameObject>>();
		private static readonly Dictionary<GameObject, GameObject> s_prefabOfInstance = new Dictionary<GameObject, GameObject>();

		public static GameObject GetInstance(GameObject prefab)
		{
			Stack<GameObject> pool;
			if (!s_pools.TryGetValue(prefab, out pool))
			{
				pool = s_pools[prefab] = new Stack<GameObject>();
			}
			GameObject instance = null;
			while (instance == null && pool.Count > 0)
			{
				instance = pool.Pop();
			}
			if (instance == null)
			{
				instance = Object.Instantiate(prefab);
				s_prefabOfInstance[instance] = prefab;
			}
			instance.SetActive(true);
			instance.BroadcastMessage("OnSpawn");
			return instance;
		}

		/// <summary>Makes instances ahead of time, so the pool holds at least count of the prefab.</summary>
		public static void PreloadObjects(GameObject prefab, int count)
		{
			Stack<GameObject> pool;
			if (!s_pools.TryGetValue(prefab, out pool))
			{
				pool = s_pools[prefab] = new Stack<GameObject>();
			}
			while (pool.Count < count)
			{
				GameObject instance = Object.Instantiate(prefab);
				s_prefabOfInstance[instance] = prefab;
				instance.SetActive(false);
				pool.Push(instance);
			}
		}

		public static void PoolObject(Component instance)
		{
			PoolObject(instance != null ? instance.gameObject : null);
		}

		public static void PoolObject(GameObject instance)
		{
			if (instance == null)
			{
				return;
			}
			GameObject prefab;
			if (!s_prefabOfInstance.TryGetValue(instance, out prefab))
			{
				Object.Destroy(instance);
				return;
			}
			if (!instance.activeSelf)
			{
				return;
			}
			instance.BroadcastMessage("OnDespawn");
			instance.transform.SetParent(null, true);
			instance.SetActive(false);
			s_pools[prefab].Push(instance);
		}
	}
}
