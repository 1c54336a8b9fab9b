using QuameVio.Frameworks;
using Spine.Unity;
using UnityEngine;
using UnityEngine.UI;

namespace QuameVio.Lannodex
{
	/// <summary>
	/// This is the animation controller for any prefab that has an 
	/// Animator component and is used in the collection window.
	/// </summary>
	public class CollectNpcAnimController : MonoBehaviour
	{
		/// <summary>
		/// This is a link to the SkeletonAnimator.
		/// Depending on the object, this may be NULL.
		/// It depends on if it's a UGUI object or 2D object.
		/// </summary>
		[SerializeField] private SkeletonAnimator m_skeletonAnimator;

		/// <summary>
		/// This is a link to the Animator.
		/// </summary>
		[SerializeField] private Animator m_animator;

		/// <summary>
		/// The the object that triggered clicking.
		/// </summary>
		[SerializeField] private Graphic m_clickTarget;

		/// <summary>
		/// The the movement object that triggered clicking.
		/// </summary>
		public Graphic clickTarget { get { return m_clickTarget; } }

		/// <summary>
		/// This is a flag of the current pickup state.
		/// </summary>
		private bool m_isPickedUp;

		/// <summary>
		/// The name of the animation parameter to decide if the NPC
		/// is picked up or not.
		/// </summary>
		private const string PickedUpParameterName = "PickedUp";

		/// <summary>
		/// Whether or not the NPC is being picked up by the player.
		/// The animation will change to tilting left and right.
		/// </summary>
		public bool pickedUp
		{
			get
			{
				if (this.m_animator)
				{
					return this.m_animator.GetBool(CollectNpcAnimController.PickedUpParameterName);
				}

				// Without an animator, the value the setter cached.
				return m_isPickedUp;
			}

			set
			{
				// The value is cached even when there is no animator to receive it.
				m_isPickedUp = value;
				if (this.m_animator)
				{
					this.m_animator.SetBool(CollectNpcAnimController.PickedUpParameterName, m_isPickedUp);
				}
			}
		}

		/// <summary>
		/// Sets the int value to select the MovementClip animation in the animator.
		/// Note that this call doesn't set the animation, it just sets the value.
		/// In order for the animator to update, a RefreshNpcType trigger must be set.
		/// This is automatically done in this method.
		/// <see cref="NpcType"/>
		/// </summary>
		public void SetAnimatorNpcType(int animatorNpcType)
		{
			if (this.m_animator == null)
			{
				LogIt.Warn("Animator is not set for this object.");
				return;
			}

			this.m_animator.SetInteger("NpcType", animatorNpcType);
			// A random idle offset and a speed in [0.9, 1.1] keep NPCs that share the same
			// animator from moving in lockstep.
			this.m_animator.SetFloat("IdleOffset", Random.value);
			this.m_animator.SetFloat("SpeedMultiplier", Random.Range(0.9f, 1.1f));
			this.m_animator.SetTrigger("RefreshNpcType");
		}

		public virtual void SetSortingLayer(string sortingLayer)
		{
			if (this.m_skeletonAnimator != null)
			{
				var meshRenderer = m_skeletonAnimator.GetComponent<MeshRenderer>();
				//Shouldnt happen because SkeletonAnimator requires MeshRenderer
				if (meshRenderer == null)
				{
					LogIt.Error(this, "Unable to find the MeshRenderer attached to m_skeletonAnimator");
				}
				else
				{
					meshRenderer.sortingLayerName = sortingLayer;
				}
			}
			else
			{
				// Without a skeleton, the sorting layer falls back to the first SpriteRenderer
				// found among the children.
				var spriteRenderer = this.GetComponentInChildren<SpriteRenderer>();
				if (spriteRenderer == null)
				{
					LogIt.Warn(this, "SetSortingLayer is not having any effect.");
				}
				else
				{
					spriteRenderer.sortingLayerName = sortingLayer;
				}

			}
		}

		/// <summary>
		/// Set the alpha value of the skeletonAnimator.
		/// </summary>
		/// <param name="alpha">Alpha.</param>
		public virtual void SetAlpha(float alpha = 1f)
		{
			if (this.m_skeletonAnimator != null)
			{
				m_skeletonAnimator.skeleton.a = alpha;
			}
		}
	}
}
