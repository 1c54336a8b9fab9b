using UnityEngine;
using QuameVio.Lannodex;

/// <summary>
/// Yield instruction that stays pending until the loader hands back the created animated
/// character, which then becomes available through anim.
/// </summary>
public class AnimationResourceRequest : CustomYieldInstruction
{
	private bool m_keepWaiting;

	public override bool keepWaiting
	{
		get { return m_keepWaiting; }
	}

	public CollectNpcAnimController anim { get; private set; }

	public AnimationResourceRequest(CollectionNpcAnimationLoader loader, string npcId, CollectionNpcAnimationData npcAnimationData)
		: this(loader, npcId, npcAnimationData, null)
	{
	}

	/// <summary>The created character is placed under the given parent.</summary>
	public AnimationResourceRequest(CollectionNpcAnimationLoader loader, string npcId, CollectionNpcAnimationData npcAnimationData, Transform parent)
	{
		// Set before requesting, since the loader may call back at once.
		m_keepWaiting = true;
		loader.GetAnimInstance(npcId, npcAnimationData, HandleAnimLoaded, parent);
	}

	private void HandleAnimLoaded(CollectNpcAnimController instance)
	{
		anim = instance;
		m_keepWaiting = false;
	}
}
