/*
 * Loads an NPC animation controller and hands it to a callback. It can load a prefab from
 * Resources or work from files that DownloadManager has stored locally. GetAnimInstance checks its
 * inputs and then starts LoadInstantiatedNpcAnim on the MonoBehaviour given to the constructor,
 * and UsePrefab decides which branch the coroutine takes. The prefab branch loads the asset
 * asynchronously and instantiates it, under a parent when one is given. It then configures the
 * instance and keeps it transparent for one frame before passing it on. Each failure is logged and
 * reported by calling the callback with null, and the GetAnimInstanceAsync overloads pass this
 * loader, the id, the data and an optional parent to a new AnimationResourceRequest.
 */
using System;
using System.Collections;
using System.IO;
using QuameVio.ServerService;
using QuameVio.Lannodex;
using UnityEngine;

public class CollectionNpcAnimationLoader
{
    /// <summary>
    /// Host whose StartCoroutine runs every load; it can hold null because the constructor only
    /// logs a null runner, so GetAnimInstance checks it again before use.
    /// </summary>
    private readonly MonoBehaviour coroutineRunner;

    public CollectionNpcAnimationLoader(MonoBehaviour parentCoroutineRunner)
    {
        if (parentCoroutineRunner == null)
        {
            LogIt.Error("CollectionNpcAnimationLoader", "null parentCoroutineRunner");
        }
        coroutineRunner = parentCoroutineRunner;
    }

    /// <summary>
    /// Returns at once; the result comes later through loadedCallback, one or more frames after the
    /// call. A null callback is only logged because there is nothing to report to, while a missing
    /// runner or an empty npcId reports null right away.
    /// </summary>
    public void GetAnimInstance(string npcId, CollectionNpcAnimationData npcAnimationData, Action<CollectNpcAnimController> loadedCallback, Transform parent = null)
    {
        if (loadedCallback == null)
        {
            LogIt.Error("CollecitonNpcAnimationLoader", "null loadedCallback");
            return;
        }
        if (coroutineRunner == null)
        {
            LogIt.Error("CollectionNpcAnimationLoader", "null coroutineRunner");
            loadedCallback(null);
            return;
        }
        if (String.IsNullOrEmpty(npcId))
        {
            LogIt.Error("CollectionNpcAnimationLoader", "null or empty npcId");
            loadedCallback(null);
            return;
        }

        // The load lives on coroutineRunner, so deactivating or destroying that object's
        // GameObject stops the coroutine before the callback fires.
        coroutineRunner.StartCoroutine(LoadInstantiatedNpcAnim(npcId, npcAnimationData, loadedCallback, parent));
    }

    public AnimationResourceRequest GetAnimInstanceAsync(string npcId, CollectionNpcAnimationData npcAnimationData)
    {
        return new AnimationResourceRequest(this, npcId, npcAnimationData);
    }

    public AnimationResourceRequest GetAnimInstanceAsync(string npcId, CollectionNpcAnimationData npcAnimationData, Transform parent)
    {
        return new AnimationResourceRequest(this, npcId, npcAnimationData, parent);
    }

    /// <summary>
    /// An iterator body only runs when StartCoroutine first advances it, so these checks run at the
    /// start of the first step.
    /// </summary>
    private IEnumerator LoadInstantiatedNpcAnim(string npcId, CollectionNpcAnimationData npcAnimationData, Action<CollectNpcAnimController> loadedCallback, Transform parent = null)
    {
        if (loadedCallback == null)
        {
            LogIt.Error("CollectionNpcAnimationLoader", "LoadNpcAnimRoutine got a null loadedCallback");
            yield break;
        }
        if (String.IsNullOrEmpty(npcId))
        {
            LogIt.Error("CollectionNpcAnimationLoader", "LoadNpcAnimRoutine got a null or empty npcId");
            loadedCallback(null);
            yield break;
        }
        
        // The downloaded-file branch resolves local paths and reads files, but it calls
        // loadedCallback only when a file is missing.
        if (!npcAnimationData.UsePrefab)
        {
            // One flag collects misses across the atlas, animation and texture lookups, so a
            // single log line and a single null callback cover them all.
            bool missingAtLeastOneFile = false;

            // A null or empty path from GetLocalPath counts as the file not being present locally.
            string animAtlasLocalPath = DownloadManager.Instance.GetLocalPath(npcAnimationData.AtlasFilename);
            if (String.IsNullOrEmpty(animAtlasLocalPath))
            {
                missingAtLeastOneFile = true;
            }

            string animationLocalPath = DownloadManager.Instance.GetLocalPath(npcAnimationData.AtlasFilename);
            if (String.IsNullOrEmpty(animationLocalPath))
            {
                missingAtLeastOneFile = true;
            }


            // Texture paths keep the order of TextureFilenames, and the loop stops at the first
            // miss, leaving later slots null; the flag then ends the routine before those slots
            // are read.
            string[] textureLocalPaths = new string[npcAnimationData.TextureFilenames.Length];
            for(int i = 0; i < npcAnimationData.TextureFilenames.Length; i++)
            {
                textureLocalPaths[i] = DownloadManager.Instance.GetLocalPath(npcAnimationData.TextureFilenames[i]);
                if (String.IsNullOrEmpty(textureLocalPaths[i]))
                {
                    missingAtLeastOneFile = true;
                    break;
                }
            }

            // A missing file is logged and the caller gets no animation.
            if (missingAtLeastOneFile)
            {
                LogIt.Error(this, "missingAtLeastOneFile");
                loadedCallback(null);
                yield break;
            }
            // These reads are synchronous and block the frame in which this coroutine step runs;
            // they are reached only after every lookup gave a path.
            string atlasJson = File.ReadAllText(animAtlasLocalPath);
            byte[] animByteArray = File.ReadAllBytes(animationLocalPath);
            Texture2D[] textures = new Texture2D[textureLocalPaths.Length];
            for(int i = 0; i < textureLocalPaths.Length; i++)
            {
                
            }

            yield break;
        }

        // In practice always true here, since the downloaded-file branch above always ends with
        // yield break.
        if (npcAnimationData.UsePrefab)
        {
            string path = npcAnimationData.animResourcePath;
            if (String.IsNullOrEmpty(path))
            {
                LogIt.Error("CollectionNpcAnimationLoader", "null or empty path for npcId " + npcId);
                loadedCallback(null);
                yield break;
            }
            // Yielding the ResourceRequest suspends the coroutine until Unity has finished loading
            // the asset at path.
            ResourceRequest loadAnimRequest = Resources.LoadAsync<CollectNpcAnimController>(path);

            yield return loadAnimRequest;

            // The as cast gives null both when nothing exists at path and when the asset there is
            // not a CollectNpcAnimController, and both cases end in a null callback.
            CollectNpcAnimController loadedPrefab = loadAnimRequest.asset as CollectNpcAnimController;
            if (loadedPrefab == null)
            {
                LogIt.Error("CollectionNpcAnimationLoader", "null loadedPrefab");
                loadedCallback(null);
                yield break;
            }

            CollectNpcAnimController animInstance = null;
            // Without a parent the copy is placed at the scene root; with one it is created as a
            // child of parent.
            if (parent == null)
            {
                animInstance = GameObject.Instantiate<CollectNpcAnimController>(loadedPrefab);
            }
            else
            {
                animInstance = GameObject.Instantiate<CollectNpcAnimController>(loadedPrefab, parent);
            }

            if (animInstance == null)
            {
                LogIt.Error("CollectionNpcAnimationLoader", "null animInstance");
                loadedCallback(null);
                yield break;
            }

            // The instance is configured while fully transparent and made opaque only after
            // WaitForEndOfFrame. As a result, the frame in which it is created is drawn with alpha
            // 0, and the callback receives an instance that is already visible.
            animInstance.SetAlpha(0f);
            animInstance.SetAnimatorNpcType(npcAnimationData.animatorNpcType);
            animInstance.SetSortingLayer("Default");
            yield return new WaitForEndOfFrame();
            animInstance.SetAlpha(1f);
            loadedCallback(animInstance);
            yield break;
        }
    }
}
