using UnityEngine;

/// <summary>
/// A behaviour that lives for the whole run, so that coroutines started on it outlast the object and
/// the scene that started them. It makes itself the first time it is asked for.
/// </summary>
public class CoroutineRunner : MonoBehaviour
{
	static CoroutineRunner s_instance;

	public static CoroutineRunner Instance
	{
		get
		{
			if (s_instance == null)
			{
				GameObject go = new GameObject("CoroutineRunner");
				DontDestroyOnLoad(go);
				s_instance = go.AddComponent<CoroutineRunner>();
			}
			return s_instance;
		}
	}
}
