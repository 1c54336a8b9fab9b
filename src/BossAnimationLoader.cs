/*
 * Loads one of three boss animation prefabs from Resources without blocking, makes an instance of
 * it as a child of this object, and passes that instance to a callback supplied by the caller.
 * LoadBossAnimation only starts the coroutine, and the coroutine does all the work. The
 * m_currentlyLoading flag turns away overlapping requests by calling their callback with null.
 * Every failure path also passes null and clears the flag. A successful load keeps the instance so
 * that bossAnim returns it afterwards.
 */
using System.Collections;
using System;
using UnityEngine;

public class BossAnimationLoader : MonoBehaviour
{
    public enum Boss
    {
        Gargamel,
        Azrael,
        Monty
    }

    /// <summary>
    /// Set at the start of a load and cleared on every exit path after that, so a request made
    /// while a load is in progress gets null at once instead of waiting.
    /// </summary>
    private bool m_currentlyLoading;
    private BossAnimationController m_bossAnimationController;

	[SerializeField] private string m_gargamelResourcesPath = "BossAnims/Gargamel";
	[SerializeField] private string m_azraelResourcesPath = "BossAnims/Azrael";
	[SerializeField] private string m_montyResourcesPath = "BossAnims/Monty";

    /// <summary>
    /// Null until a load succeeds; each successful load overwrites it with the newest instance.
    /// </summary>
    public BossAnimationController bossAnim { get { return m_bossAnimationController; } }

    public void LoadBossAnimation(Action<BossAnimationController> finishedCallback, Boss bossType)
    {
		StartCoroutine(LoadBossAnimationRoutine(finishedCallback, bossType));
    }

	private IEnumerator LoadBossAnimationRoutine(Action<BossAnimationController> finishedCallback, Boss bossType)
    {
        if(m_currentlyLoading)
        {
			LogIt.Error("BossAnimationLoader", "LoadGargamelAnimationRoutine is already running");
            if(finishedCallback != null)
            {
                finishedCallback(null);
            }
            yield break;
        }

        m_currentlyLoading = true;

        // The default request is always replaced by one of the branches below. Any boss value
        // other than Azrael or Monty, including Gargamel, takes the Gargamel path.
        ResourceRequest animLoadingRequest = new ResourceRequest();
        if (bossType == Boss.Azrael)
        {
            animLoadingRequest = Resources.LoadAsync<BossAnimationController>(m_azraelResourcesPath);
        }
        else if (bossType == Boss.Monty)
        {
            animLoadingRequest = Resources.LoadAsync<BossAnimationController>(m_montyResourcesPath);
        }
        else
        {
            animLoadingRequest = Resources.LoadAsync<BossAnimationController>(m_gargamelResourcesPath);
        }

        if (animLoadingRequest == null)
        {
            LogIt.Error("BossAnimationLoader", "Null animLoadingRequest");
            if (finishedCallback != null)
            {
                finishedCallback(null);
            }
            m_currentlyLoading = false;
            yield break;
        }
        // Yielding a ResourceRequest resumes this coroutine only after the asynchronous load has
        // completed.
        yield return animLoadingRequest;

        // The as-cast gives null both when nothing exists at the path and when the asset is not a
        // BossAnimationController.
        BossAnimationController prefabFromResources = animLoadingRequest.asset as BossAnimationController;
        if (prefabFromResources == null)
        {
            LogIt.Error("BossAnimationLoader", "Null prefabFromResources");
            if (finishedCallback != null)
            {
                finishedCallback(null);
            }
            m_currentlyLoading = false;
            yield break;
        }

        this.m_bossAnimationController = Instantiate(prefabFromResources, transform);
        // Resetting the local transform puts the instance at the parent's origin at unit scale,
        // whatever values the prefab stored.
        m_bossAnimationController.transform.localScale = Vector3.one;
        m_bossAnimationController.transform.localPosition = Vector3.zero;
        // Gives the new instance this object's layer through SetLayerForChildren.
        m_bossAnimationController.gameObject.SetLayerForChildren(gameObject.layer);

        // A missing callback is only logged; the instance is still kept in
        // m_bossAnimationController and the flag is still cleared.
        if(finishedCallback == null)
        {
            LogIt.Error(this, "null finishedCallback");
        }
        else
        {
            finishedCallback(this.m_bossAnimationController);
        }

        m_currentlyLoading = false;
        yield break;
    }
}
