/*
 * Supplies the Spine base class with the state and skeleton data of a SkeletonAnimation. The
 * skeleton data is cached in Start, so before Start runs HasClip reports every clip as missing and
 * the clip-playing methods do nothing.
 */
using Spine;
using Spine.Unity;
using UnityEngine;

namespace QuameVio.Lannodex
{
	public class NpcSkeletonAnimationController : BaseNpcSpineAnimationController
    {
		[SerializeField]
		SkeletonAnimation m_skeletonAnimation;

	    SkeletonData m_skelData;

		protected override Spine.AnimationState animationState
		{
			get
			{
				return m_skeletonAnimation.AnimationState;
			}
		}

	    protected override SkeletonData skeletonData
	    {
            get { return m_skelData; }
	    }


	    void Start()
	    {
	        if (m_skeletonAnimation != null)
	        {
	            // quiet: true is passed to GetSkeletonData.
	            m_skelData = m_skeletonAnimation.skeletonDataAsset.GetSkeletonData(quiet: true);
	        }
	    }

		public override void SetSkin(string skinName)
		{
			if (m_skeletonAnimation)
				m_skeletonAnimation.skeleton.SetSkin(skinName);
		}
	}
}
