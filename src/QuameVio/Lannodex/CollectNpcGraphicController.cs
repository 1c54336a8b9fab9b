using UnityEngine;
using UnityEngine.UI;
using Spine;
using Spine.Unity;

namespace QuameVio.Lannodex
{
    /// <summary>
    /// Spine NPC drawn through a UGUI SkeletonGraphic, as used in the collections window.
    /// </summary>
    public class CollectNpcGraphicController : BaseNpcSpineAnimationController
    {
        [SerializeField] SkeletonGraphic m_skeletonGraphic;

        public override void SetSkin(string skinName)
        {
            // This only sets the initial skin, so it takes effect when the graphic is next
            // initialized rather than immediately.
            m_skeletonGraphic.initialSkinName = skinName;
        }

        protected override Spine.AnimationState animationState
        {
            get
            {
                if (m_skeletonGraphic)
                    return m_skeletonGraphic.AnimationState;
                return null;
            }
        }

        protected override SkeletonData skeletonData
        {
            get
            {
                // Unlike animationState, this is not null-guarded and throws if m_skeletonGraphic
                // is unassigned.
                return m_skeletonGraphic.SkeletonData;
            }
        }

        public string NpcIdleAnim { get; set; }

        public void PlayLoopingAnimation(string animId)
        {
            if (animationState != null)
            {
                animationState.SetAnimation(0, animId, true);
            }
        }

		/// <summary>
		/// Sets the color for NPC background layer in Collections Window.
		/// </summary>
        public void SetColorForNPC(Color _color)
        {
			if (m_skeletonGraphic)
            {
                m_skeletonGraphic.color = _color;
            }
			else if (GetComponentInChildren<Image>())
			{
			    GetComponentInChildren<Image>().color = _color;
			}
        }

        /// <summary>
        /// Player used this to freeze (unfreeze) npc motion animation when deciding from collections window.
        /// This is different from previous, because previous function only change npc background color.
        /// This function freeze npc's idling motion.
        /// </summary>
        public void FreezeNPC(bool shouldFreeze = true)
        {
            if (m_skeletonGraphic)
            {
                m_skeletonGraphic.freeze = shouldFreeze;
            }
        }

	    /// <summary>
	    /// Returns an empty string, never null, when nothing is playing on track 0.
	    /// </summary>
	    public string GetCurrentAnimationName()
	    {
	        var result = string.Empty;
            if (animationState != null)
            {
                var current = animationState.GetCurrent(trackIndex: 0);
                if (current != null)
                {
                    var animation = current.animation;
                    if (animation != null && animation.name != null)
                    {
                        result = animation.name;
                    }
                }
            }

            return result;
        }
    }
}
