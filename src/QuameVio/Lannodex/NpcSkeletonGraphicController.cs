/*
 * Supplies the Spine base class with the state and skeleton data of a SkeletonGraphic, reading
 * both on every access. SetSkin switches the skin on the live Skeleton.
 */
using UnityEngine;
using UnityEngine.UI;
using Spine;
using Spine.Unity;

namespace QuameVio.Lannodex
{
    public class NpcSkeletonGraphicController : BaseNpcSpineAnimationController
    {
        [SerializeField]
        SkeletonGraphic m_skeletonGraphic;

        protected override Spine.AnimationState animationState
        {
            get
            {
                return m_skeletonGraphic.AnimationState;
            }
        }

        protected override SkeletonData skeletonData
        {
            get
            {
                return m_skeletonGraphic.SkeletonData;
            }
        }

        public override void SetSkin(string skinName) {
            if (m_skeletonGraphic != null)
            {
                m_skeletonGraphic.Skeleton.SetSkin(skinName);
            }
            
        }
    }
}
