/*
 * Loads an NPC graphic prefab from Resources, instantiates it, copies the idle animation from the
 * NPC data into it and hands it to a callback. GetGraphicInstance checks the callback, the runner
 * and the id, then starts LoadInstantiatedNpcGraphic on the MonoBehaviour from the constructor.
 * Each failure is logged and reported as a null callback, and the GetGraphicInstanceAsync
 * overloads pass this loader, the id, the data and an optional parent to a new
 * GraphicResourceRequest.
 */
using System;
using System.Collections;
using QuameVio.Lannodex;
using UnityEngine;

public class CollectionNpcGraphicLoader
{   
    private const string graphicDatabaseResourcePath = "CollectionAnims/CollectionNpcGraphicDatabase";

    private static ResourceRequest loadingGraphicDatabaseRequest = null;

    /// <summary>
    /// Can hold null because the constructor only logs a null runner; GetGraphicInstance checks it
    /// again and reports null to the callback in that case.
    /// </summary>
    private readonly MonoBehaviour coroutineRunner;

    public CollectionNpcGraphicLoader(MonoBehaviour parentCoroutineRunner)
    {
        if (parentCoroutineRunner == null)
        {
            LogIt.Error("CollectionNpcGraphicLoader", "null parentCoroutineRunner");
        }
        coroutineRunner = parentCoroutineRunner;
    }

    /// <summary>
    /// Returns immediately and delivers the instance later through loadedCallback; a null callback
    /// is only logged, since there is nothing to report to.
    /// </summary>
    public void GetGraphicInstance(string npcId, CollectionNpcAnimationData npcAnimationData, Action<CollectNpcGraphicController> loadedCallback, Transform parent = null)
    {
        if (loadedCallback == null)
        {
            LogIt.Error("CollectionNpcGraphicLoader", "null loadedCallback");
            return;
        }
        if (coroutineRunner == null)
        {
            LogIt.Error("CollectionNpcGraphicLoader", "null coroutineRunner");
            loadedCallback(null);
            return;
        }
        if (String.IsNullOrEmpty(npcId))
        {
            LogIt.Error("CollectionNpcGraphicLoader", "null or empty npcId");
            loadedCallback(null);
            return;
        }

        // The coroutine belongs to coroutineRunner, so deactivating or destroying its GameObject
        // stops the load before any callback.
        coroutineRunner.StartCoroutine(LoadInstantiatedNpcGraphic(npcId, npcAnimationData, loadedCallback, parent));
    }

    public GraphicResourceRequest GetGraphicInstanceAsync(string npcId, CollectionNpcAnimationData npcAnimationData)
    {
        return new GraphicResourceRequest(this, npcId, npcAnimationData);
    }

    public GraphicResourceRequest GetGraphicInstanceAsync(string npcId, CollectionNpcAnimationData npcAnimationData, Transform parent)
    {
        return new GraphicResourceRequest(this, npcId, npcAnimationData, parent);
    }

    /// <summary>
    /// Runs the whole load in one coroutine: it checks the inputs, waits once for the Resources
    /// load, then instantiates and configures the copy.
    /// </summary>
    private IEnumerator LoadInstantiatedNpcGraphic(string npcId, CollectionNpcAnimationData npcAnimationData, Action<CollectNpcGraphicController> loadedCallback, Transform parent = null)
    {
        if (loadedCallback == null)
        {
            LogIt.Error("CollectionNpcGraphicLoader", "LoadNpcAnimRoutine got a null loadedCallback");
            yield break;
        }
        if (String.IsNullOrEmpty(npcId))
        {
            LogIt.Error("CollectionNpcGraphicLoader", "LoadNpcAnimRoutine got a null or empty npcId");
            loadedCallback(null);
            yield break;
        }

        // An empty graphicResourcePath is logged as missing NPC data for npcId, and the caller
        // gets null.
        if (String.IsNullOrEmpty(npcAnimationData.graphicResourcePath))
        {
            LogIt.Error("CollectionNpcGraphicLoader", "Could not find npcAnimData for " + npcId);
            loadedCallback(null);
            yield break;
        }

        string path = npcAnimationData.graphicResourcePath;
        if (String.IsNullOrEmpty(path))
        {
            LogIt.Error("CollectionNpcGraphicLoader", "null or empty path");
            loadedCallback(null);
            yield break;
        }
        ResourceRequest loadGraphicRequest = Resources.LoadAsync<CollectNpcGraphicController>(path);

        // Suspends until Unity finishes the asynchronous load; every step after this runs in a
        // later frame.
        yield return loadGraphicRequest;

        // The cast gives null for a missing asset and for an asset of another type alike, and both
        // cases are logged with npcId.
        CollectNpcGraphicController loadedPrefab = loadGraphicRequest.asset as CollectNpcGraphicController;
        if (loadedPrefab == null)
        {
            LogIt.Error("CollectionNpcGraphicLoader", "null loadedPrefab : " + npcId);
            loadedCallback(null);
            yield break;
        }

        CollectNpcGraphicController graphicInstance = null;
        // A null parent puts the copy at the scene root; otherwise it is created as a child of
        // parent.
        if (parent == null)
        {
            graphicInstance = GameObject.Instantiate<CollectNpcGraphicController>(loadedPrefab);
        }
        else
        {
            graphicInstance = GameObject.Instantiate<CollectNpcGraphicController>(loadedPrefab, parent);
        }

        if (graphicInstance == null)
        {
            LogIt.Error("CollectionNpcAnimationLoader", "null animInstance");
            loadedCallback(null);
            yield break;
        }

        // Only the idle animation is set before handing over, and the callback runs in the same
        // frame as Instantiate; the coroutine then finishes by running off its end.
        graphicInstance.NpcIdleAnim = npcAnimationData.graphicIdleAnim;
        loadedCallback(graphicInstance);
    }
}
