/*
 * Implements the reaction calls on a Spine AnimationState that each subclass supplies, always on
 * track 0. Hit, Miss, Super and Win queue the first idle clip to loop after their clip. Lose and
 * PlaySuperMivilinAnim store a clip name and a callback, and HandleAnimEnd runs that callback when
 * the matching clip completes. Separately, each enable starts a coroutine that waits for the state
 * to exist and then hooks HandleComplete. When two or more idle clips are configured,
 * HandleComplete switches to a weighted random idle whenever an idle clip completes. HasClip
 * checks clip names against the skeleton data before they are played.
 */
using UnityEngine;
using System;
using System.Collections;
using Spine;
using Spine.Unity;

namespace QuameVio.Lannodex
{
	public abstract class BaseNpcSpineAnimationController : BaseNpcAnimationController
	{
		/// <summary>
		/// Idle, Hit, Miss, Super and Win read entry 0 by index, so they expect at least one entry.
		/// The name and weight of every entry feed the idle raffle.
		/// </summary>
		[SerializeField] IdleClip[] m_idleClips;
		[SerializeField] string m_superClipName = "Super";
		/// <summary>
		/// Hit plays this clip only when UnityEngine.Random.value is at most chance. A chance of 1
		/// always plays it, and 0.25 plays it on roughly a quarter of calls.
		/// </summary>
		[SerializeField]
		SometimesClip m_hitClip;
		[SerializeField]
		SometimesClip m_missClip;
		[SerializeField] string m_loseClipName = "Lose";
		[SerializeField] string m_winClipName;

		protected abstract Spine.AnimationState animationState { get; }

		protected abstract SkeletonData skeletonData { get; }

		/// <summary>
		/// Lose and PlaySuperMivilinAnim share this name and m_animFinishedCallback, so a later
		/// call replaces the clip and callback of an earlier one that has not finished.
		/// </summary>
		string m_playingAnimClipName;

		Action m_animFinishedCallback;

		/// <summary>
		/// Created in Awake; PlayRandomIdle refills its weights on each use.
		/// </summary>
		Raffle<string> m_idleRaffle;

		void Awake()
		{
			m_idleRaffle = new Raffle<string>();
		}

		public override void Idle()
		{
			LogIt.Warn("Use animator states, not code to change animations!");
			animationState.SetAnimation(0, m_idleClips[0].name, true);
		}

		public override void Lose(Action finishedCallback = null)
		{

			// When the state or clip is missing, the callback runs at once, so a caller waiting on
			// it still continues.
			if (animationState == null || string.IsNullOrEmpty(m_loseClipName) || !HasClip(m_loseClipName))
			{
				LogIt.Error("NpcAnimationController", "Null m_loseClipName or missing m_loseClipName");
				if (finishedCallback != null)
				{
					finishedCallback.Invoke();
				}
				return;
			}

			m_playingAnimClipName = m_loseClipName;
			// Removing before adding keeps a single subscription when Lose is called repeatedly.
			animationState.Complete -= HandleAnimEnd;
			animationState.Complete += HandleAnimEnd;
			m_animFinishedCallback = finishedCallback;
			// The clip does not loop and nothing is queued after it, unlike the other reactions.
			animationState.SetAnimation(0, m_loseClipName, false);
		}
		
		public override void Hit()
		{
		    LogIt.Warn("Use animators not code to switch Spine animation clips!");

            if (animationState == null || string.IsNullOrEmpty(m_hitClip.name) || !HasClip(m_hitClip.name))
                return;

		    if (UnityEngine.Random.value <= m_hitClip.chance)
		    {
		        animationState.SetAnimation(0, m_hitClip.name, false);
		        // A delay of 0 starts the looping idle when the hit clip ends.
		        animationState.AddAnimation(0, m_idleClips[0].name, true, 0);
		    }
		}

		public override void Miss()
		{
            if (animationState == null || string.IsNullOrEmpty(m_missClip.name) || !HasClip(m_missClip.name))
                return;

            if (UnityEngine.Random.value <= m_missClip.chance)
            {
                animationState.SetAnimation(0, m_missClip.name, false);
                animationState.AddAnimation(0, m_idleClips[0].name, true, 0);
            }
		}

		public override void Super()
		{
			LogIt.Warn("Use animators not code to switch Spine animation clips!");
			if (animationState == null || string.IsNullOrEmpty(m_superClipName))
			{
				LogIt.Error("NpcAnimationController", "Null m_skeletonAnimation or missing m_superClipName");
				return;
			}

			// Unlike the null or empty check above, a name missing from the skeleton returns here
			// without logging.
			if (!HasClip(m_superClipName))
				return;

			animationState.SetAnimation(0, m_superClipName, false);
			animationState.AddAnimation(0, m_idleClips[0].name, true, 0);

		}

		public override void Win()
		{
			LogIt.Warn("Use animators not code to switch Spine animation clips!");

	        if (animationState == null || string.IsNullOrEmpty(m_winClipName) || !HasClip(m_winClipName))
	        {
	            LogIt.Error("NpcAnimationController", "Null m_winClipName or missing m_winClipName");
	            return;
	        }

            // ClearTrack drops anything still queued on track 0 before the win clip and its
            // trailing idle are set.
            animationState.ClearTrack(0);
            animationState.SetAnimation(0, m_winClipName, false);
			animationState.AddAnimation(0, m_idleClips[0].name, true, 0);
		}

		public override void LoopSuperMivilinAnim(string animClipName)
		{
			LogIt.Warn("Use animators not code to switch Spine animation clips!");
			if (animationState == null)
				return;

            var found = HasClip(animClipName);
            if (!found)
            {
                LogIt.Error("MivilinBoard", "Unable to find " + animClipName);
                return;
            }

            // Loops until another call sets a different animation on track 0.
            animationState.SetAnimation(0, animClipName, true);
		}

	    /// <summary>
	    /// Returns false when skeletonData is null, so every caller treats a missing skeleton the
	    /// same as a missing clip.
	    /// </summary>
	    bool HasClip(string animClipName)
	    {
            if (skeletonData == null)
                return false;

            var result = skeletonData.FindAnimation(animClipName);
            return result != null;
	    }

		//does not loop
		public override void PlaySuperMivilinAnim(string animClipName, Action finishedCallback)
		{
			LogIt.Warn("Use animators not code to switch Spine animation clips!");

			// These are stored before the null check, so even the early-callback paths replace any
			// pending clip and callback.
			m_playingAnimClipName = animClipName;
			m_animFinishedCallback = finishedCallback;

			if (animationState == null)
			{
				if (finishedCallback != null)
				{
					finishedCallback.Invoke();
				}

				return;
			}

		    if (HasClip(animClipName))
		    {
		        // HandleAnimEnd unsubscribes itself only when the matching clip completes, so it
		        // stays subscribed until that happens; a repeated call keeps one subscription.
		        animationState.Complete -= HandleAnimEnd;
		        animationState.Complete += HandleAnimEnd;
		        animationState.ClearTrack(0);
		        animationState.SetAnimation(0, m_playingAnimClipName, false);
		    }
		    else
		    {
		        if (finishedCallback != null)
		        {
		            finishedCallback.Invoke();
		        }

		        LogIt.Error("BaseNpcSpineAnimationController", "PlaySuperMivilinAnim(" + animClipName + ", Action) cannot find clip " + animClipName);
		        return;
		    }
		}



		void OnEnable()
		{
			// Binding waits in a coroutine because the subclass may expose no state yet when the
			// component is enabled.
			StartCoroutine(Bind());

		}

		IEnumerator Bind()
		{
			// Polls once per frame until animationState is non-null.
			while (animationState == null)
				yield return null;

			animationState.Complete += HandleComplete;

		}

		void OnDisable()
		{
		    if (animationState == null)
		        return;
			animationState.Complete -= HandleComplete;
		}

		void HandleComplete(TrackEntry trackEntry)
		{
			// With fewer than two idle clips there is nothing to rotate to, so the current idle
			// keeps looping.
			if (m_idleClips != null &&
				 m_idleClips.Length >= 2 &&
				 IsIdleClip(trackEntry))
			{
				PlayRandomIdle();
			}
		}

		void PlayRandomIdle()
		{
			if (m_idleClips == null || m_idleRaffle == null)
			{
				LogIt.Warn("BaseNpcSpineAnimationController", "null m_idleClips or m_idleRaffle");
				return;
			}

			// Weights are rebuilt from the serialized array on every pick, so edits to m_idleClips
			// take effect on the next completion.
			m_idleRaffle.ClearAllWeights();
			for (var i = 0; i < m_idleClips.Length; i++)
				m_idleRaffle.SetWeight(m_idleClips[i].name, m_idleClips[i].weight);
			var winner = m_idleRaffle.PickWinner();


			// Don't allow the same name twice in a row.
			if (animationState.GetCurrent(0).animation.name == winner)
				return;

			// A looping entry raises Complete at the end of every loop, so HandleComplete rolls
			// again each cycle. When the winner repeats, the early return above leaves the current
			// clip running.
			animationState.SetAnimation(0, winner, true);
		}

		bool IsIdleClip(TrackEntry trackEntry)
		{
			if (m_idleClips == null)
			{
				LogIt.Warn("BaseNpcSpineAnimationController", "null m_idleClips");
				return false;
			}

			// Idle clips are recognised only by matching their name.
			var animationName = trackEntry.animation.name;
			if (string.IsNullOrEmpty(animationName))
				return false;

			for (var i = 0; i < m_idleClips.Length; i++)
			{
				if (animationName == m_idleClips[i].name)
					return true;
			}
			return false;

			
		}

		/// <summary>
		/// Complete fires for every entry on the state. Only the stored clip name runs the callback
		/// and unsubscribes, while any other completion is logged and leaves the handler attached.
		/// </summary>
		private void HandleAnimEnd(TrackEntry trackEntry)
		{
			
			if (trackEntry.Animation.name == this.m_playingAnimClipName)
			{
				animationState.Complete -= HandleAnimEnd;

				if (this.m_animFinishedCallback != null)
				{
					this.m_animFinishedCallback.Invoke();
				}
			}
			else
			{
				LogIt.Log("Got the end of " + trackEntry.Animation.name);
			}
		}
	}
}
