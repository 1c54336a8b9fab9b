/*
 * Both constructors start the load at once. The second also passes a parent Transform, where the
 * first passes null. When the loader invokes HandleAnimLoaded, the result is stored and
 * keepWaiting becomes false, which releases the coroutine yielding on this object at its next
 * check.
 */
using UnityEngine;
using QuameVio.Lannodex;

/// <summary>
/// Yield instruction that stays pending until the loader hands back the created graphic instance,
/// which then becomes available through npcGraphic.
/// </summary>
public class GraphicResourceRequest : CustomYieldInstruction
{
    #region Instance vars

    /// <summary>
    /// Unity polls this every frame while a coroutine yields on the instance.
    /// </summary>
    public override bool keepWaiting
    {
        get
        {
            return m_keepWaiting;
        }
    }
    
    public CollectNpcGraphicController npcGraphic { get; private set; }

    private CollectionNpcGraphicLoader _graphicLoader;
    private bool m_keepWaiting;

    #endregion

    #region Public

    public GraphicResourceRequest(CollectionNpcGraphicLoader collectionNpcGraphicLoader, string npcId, CollectionNpcAnimationData npcAnimationData)
    {
        m_keepWaiting = true;
        _graphicLoader = collectionNpcGraphicLoader;
        // If the loader invokes the callback synchronously, the flag is already false when the
        // constructor returns, which is why it is set to true before this call.
        _graphicLoader.GetGraphicInstance(npcId, npcAnimationData, HandleAnimLoaded, null);
    }

    public GraphicResourceRequest(CollectionNpcGraphicLoader collectionNpcGraphicLoader, string npcId, CollectionNpcAnimationData npcAnimationData, Transform parent)
    {
        m_keepWaiting = true;
        _graphicLoader = collectionNpcGraphicLoader;
        _graphicLoader.GetGraphicInstance(npcId, npcAnimationData, HandleAnimLoaded, parent);
    }

    #endregion

    #region Callbacks

    private void HandleAnimLoaded(CollectNpcGraphicController instance)
    {
        // npcGraphic is assigned before the flag flips, so it is in place when the waiting
        // coroutine resumes. Whatever instance the loader passes, including null, ends the wait.
        npcGraphic = instance;
        m_keepWaiting = false;
    }

    #endregion
}
