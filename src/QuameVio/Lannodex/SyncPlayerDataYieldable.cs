/*
 * Turns the callback-based SyncPlayerData into a coroutine wait. The sync starts in the
 * constructor, and the coroutine resumes once the callback sets isDone. isSuccessful then reports
 * the result.
 */
using System;
using Random = UnityEngine.Random;

namespace QuameVio.Lannodex
{
	public class SyncPlayerDataYieldable : UnityEngine.CustomYieldInstruction
	{
		public bool isDone { get; private set; }

		public bool isSuccessful { get; private set; }

		public override bool keepWaiting
		{
			get { return !isDone; }
		}

		public SyncPlayerDataYieldable(LannodexSaveService saveService)
		{
			saveService.SyncPlayerData(
				(isSuccessful) =>
				{
					this.isSuccessful = isSuccessful;
					this.isDone = true;
				});
		}
	}
}
