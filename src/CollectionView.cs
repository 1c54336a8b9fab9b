/*
 * Shows the collection screen's background image and a full-screen black overlay, acting on
 * requests raised by the bound view model. Start hands the serialized CollectionViewModel to the
 * base ViewModel property. BindToView subscribes three handlers, and each one starts a coroutine
 * and passes on the completion callback it received, so the requester can wait on it. A background
 * change releases the previous texture, waits for Resources.UnloadUnusedAssets, then loads the new
 * texture asynchronously from Resources. The fades animate the overlay's alpha over
 * m_blackoutFadeSeconds, and each exit of these coroutines, error exits included, invokes the
 * callback.
 */
using System;
using System.Collections;
using QuameVio.Frameworks.Localization;
using QuameVio.Lannodex.Collection;
using UnityEngine;
using UnityEngine.UI;
using QuameVio.Events;
using QuameVio.Windowing;
using QuameVio.Cameras;
using QuameVio.StandardAssets.CameraUtilities;

public class CollectionView : BaseView<ICollectionViewModel>
{
    /// <summary>
    /// Handed to the base ViewModel property in Start.
    /// </summary>
    [SerializeField] private CollectionViewModel m_viewModel = null;
    [SerializeField] private RawImage m_backgroundRawImage = null;
    [SerializeField] private Image m_blackoutImage = null;

    /// <summary>
    /// Texture loaded by the most recent successful background change; it is kept so the next
    /// change can detach it before unloading unused assets.
    /// </summary>
    private Texture2D CurrentBackgroundTexture;

    /// <summary>
    /// Length of each fade in scaled game time, since the loops measure it with Time.time.
    /// </summary>
    [SerializeField] private float m_blackoutFadeSeconds = 0.25f;

    // Unity functions
    private void Start()
    {
        ViewModel = m_viewModel;
        // The overlay starts hidden and fully transparent; each fade coroutine also sets its own
        // starting color before enabling it.
        m_blackoutImage.enabled = false;
        m_blackoutImage.color = new Color(0f, 0f, 0f, 0f);
    }

    // ViewModel handling
    protected override void RefreshView()
    {
        LogIt.Garth(this, "Does nothing so far.");
    }

    protected override void RefreshProperty(string key)
    {
        LogIt.Garth(this, "Does nothing so far.");
    }

    protected override void BindToView(ICollectionViewModel viewModel)
    {
        base.BindToView(viewModel);
        if (viewModel != null)
        {
            // Removing before adding keeps a repeat bind of the same view model from subscribing a
            // handler twice, which would start two coroutines per request and invoke the callback
            // twice.
            viewModel.NewBackgroundAction -= HandleNewBackgroundRequest;
            viewModel.NewBackgroundAction += HandleNewBackgroundRequest;
            viewModel.FadeToBlackRequested -= HandleFadeToBlackRequested;
            viewModel.FadeToBlackRequested += HandleFadeToBlackRequested;
            viewModel.FadeFromBlackRequested -= HandleFadeFromBlackRequested;
            viewModel.FadeFromBlackRequested += HandleFadeFromBlackRequested;
        }
    }

    private void HandleFadeFromBlackRequested(Action finishedCallback)
    {
        StartCoroutine(FadeFromBlack(finishedCallback));
    }

    private void HandleFadeToBlackRequested(Action finishedCallback)
    {
        StartCoroutine(FadeToBlack(finishedCallback));
    }

    protected override void UnbindFromView(ICollectionViewModel viewModel)
    {
        if (viewModel != null)
        {
            viewModel.NewBackgroundAction -= HandleNewBackgroundRequest;
            viewModel.FadeToBlackRequested -= HandleFadeToBlackRequested;
            viewModel.FadeFromBlackRequested -= HandleFadeFromBlackRequested;
        }
    }

    // Handling changing backgrounds
    private void HandleNewBackgroundRequest(string newLocationId, Action finishedCallback)
    {
        StartCoroutine(BackgroundChangeRoutine(newLocationId, finishedCallback));
    }

    /// <summary>
    /// Runs over several frames: validate, release the old texture, load the new one, then report
    /// completion. The old texture is detached first because UnloadUnusedAssets only frees assets
    /// that nothing still references.
    /// </summary>
    private IEnumerator BackgroundChangeRoutine(string newLocationId, Action finishedCallback)
    {
        if (m_backgroundRawImage == null)
        {
            LogIt.Error(this, "null m_backgroundRawImage");
            finishedCallback.Dispatch();
            yield break;
        }

        // No value means the id is unknown, and the current background is left untouched because
        // this check runs before any unloading.
        CollectionLocationData? locationData = CollectionLocationDatabase.Instance.GetLocationData(newLocationId);

        if (!locationData.HasValue)
        {
            LogIt.Error(this, "Cannot find CollectionLocationData for newLocationId " + newLocationId);
            finishedCallback.Dispatch();
            yield break;
        }

        // The old texture is unloaded only when both CurrentBackgroundTexture and the RawImage
        // hold a texture; if either is null the unload step is skipped.
        CollectionLocationData lData = locationData.Value;

        // Unload the old background image
        if (CurrentBackgroundTexture != null && m_backgroundRawImage.texture != null)
        {
            // We expect the visible texture to be CurrentBackgroundTexture, if they don't match throw an error
            if (m_backgroundRawImage.texture != CurrentBackgroundTexture) { LogIt.Error(this, "How are we showing a background texture that isn't CurrentBackgroundTexture?"); }

            // Remove the visible background
            m_backgroundRawImage.texture = null;

            LogIt.Garth(this, "Destroying CurrentBackgroundTexture. Did this unload memory?");
            // Clearing both the RawImage and this field drops the references held here, so the
            // unload below can release the texture.
            CurrentBackgroundTexture = null;

            // Make Unity finally try to unload everything
            AsyncOperation unloadOperation = Resources.UnloadUnusedAssets();
            // Waiting on the operation means the new load starts only after the unload has
            // finished.
            yield return unloadOperation;
        }

        // Load a new background texture
        string textureFilename = lData.TextureFilename;
        // This check runs after the old texture is gone, so a missing filename leaves the
        // background empty.
        if (string.IsNullOrEmpty(textureFilename))
        {
            LogIt.Error(this, "null or empty textureFilename");
            finishedCallback.Dispatch();
            yield break;
        }

        // The path is relative to a Resources folder; for example, a TextureFilename of "X" loads
        // "CollectionBackgrounds/X".
        ResourceRequest textureRequest = Resources.LoadAsync<Texture2D>("CollectionBackgrounds/" + textureFilename);
        yield return textureRequest;
        // If nothing of type Texture2D exists at that path the result is null, and the RawImage is
        // not given a texture.
        CurrentBackgroundTexture = textureRequest.asset as Texture2D;

        if (CurrentBackgroundTexture == null) { LogIt.Error(this, "null CurrentBackgroundTexture"); }
        else { m_backgroundRawImage.texture = CurrentBackgroundTexture; }

        finishedCallback.Dispatch();
    }

    /// <summary>
    /// Raises the overlay alpha from 0 toward 1 through Interpolate.EaseInOutSine. The first frame
    /// shows an enabled but transparent overlay, and the overlay stays enabled and opaque afterward
    /// until FadeFromBlack runs.
    /// </summary>
    public IEnumerator FadeToBlack(Action finishedCallback)
    {
        float alpha = 0f;
        m_blackoutImage.color = new Color(0f, 0f, 0f, alpha);
        m_blackoutImage.enabled = true;
        yield return null;

        float startTime = Time.time;
        while (Time.time < startTime + m_blackoutFadeSeconds)
        {
            float elapsedTime = Time.time - startTime;
            alpha = Interpolate.EaseInOutSine(0f, 1f, elapsedTime, m_blackoutFadeSeconds);

            m_blackoutImage.color = new Color(0f, 0f, 0f, alpha);
            yield return null;
        }

        // The loop ends on time rather than on alpha, so the last eased value can fall short of 1;
        // it is pinned to fully opaque here.
        alpha = 1f;
        m_blackoutImage.color = new Color(0f, 0f, 0f, alpha);
        yield return null;

        finishedCallback.Dispatch();
    }

    /// <summary>
    /// Mirror of FadeToBlack: the ease starts at 1 with a change of -1, so alpha moves toward
    /// transparent. At the end the overlay is disabled so it no longer draws or blocks raycasts.
    /// </summary>
    public IEnumerator FadeFromBlack(Action finishedCallback)
    {
        float alpha = 1f;
        m_blackoutImage.color = new Color(0f, 0f, 0f, alpha);
        m_blackoutImage.enabled = true;
        yield return null;

        float startTime = Time.time;
        while (Time.time < startTime + m_blackoutFadeSeconds)
        {
            float elapsedTime = Time.time - startTime;
            alpha = Interpolate.EaseInOutSine(1f, -1f, elapsedTime, m_blackoutFadeSeconds);

            m_blackoutImage.color = new Color(0f, 0f, 0f, alpha);
            yield return null;
        }

        alpha = 0f;
        m_blackoutImage.color = new Color(0f, 0f, 0f, alpha);
        m_blackoutImage.enabled = false;
        yield return null;

        finishedCallback.Dispatch();
    }
}
