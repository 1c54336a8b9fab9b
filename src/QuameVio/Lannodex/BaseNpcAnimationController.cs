/*
 * Abstract contract for NPC animation drivers: choosing a skin, playing reaction clips, and
 * looping or playing named clips. Lose and PlaySuperMivilinAnim take a callback to report
 * completion.
 */
using System;
using UnityEngine;

namespace QuameVio.Lannodex
{
	public abstract class BaseNpcAnimationController : MonoBehaviour
	{
		public abstract void SetSkin(string skinName);

		public abstract void Idle();

		public abstract void Hit();

		public abstract void Miss();

		public abstract void Super();

		public abstract void Win();

		public abstract void Lose(Action finishedCallback = null);

		public abstract void LoopSuperMivilinAnim(string animClipName);

		public abstract void PlaySuperMivilinAnim(string animClipName, Action finishedCallback);
	}
}
