using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace QuameVio.BubbleShooter
{
	/// <summary>
	/// Loads a scene in the background; isLoading holds from the request until the scene is in.
	/// </summary>
	public static class LoadingScreen
	{
		public static bool isLoading { get; set; }

		public static void LoadLevel(string sceneName)
		{
			isLoading = true;
			CoroutineRunner.Instance.StartCoroutine(Load(sceneName));
		}

		private static IEnumerator Load(string sceneName)
		{
			yield return SceneManager.LoadSceneAsync(sceneName);
			isLoading = false;
		}
	}
}
