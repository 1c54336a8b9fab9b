using System;
using QuameVio.Lannodex;
using UnityEngine;

namespace QuameVio.ExampleProject
{
	/// <summary>
	/// The hearts of the player's save. Below the maximum, one heart comes back every
	/// minutesPerHeart, counted from when the last one started to regain. Spending takes extra hearts
	/// first, and nothing while hearts are unlimited (a booster until its end time, or an event).
	/// Callers save.
	/// </summary>
	public class HeartService : MonoBehaviour, IHeartService
	{
		[SerializeField]
		private int m_maxHearts = 5;

		[SerializeField]
		private float m_minutesPerHeart = 30f;

		private static PlayerData playerData
		{
			get { return LannodexSaveService.Instance.playerData; }
		}

		public int maxHearts
		{
			get { return m_maxHearts; }
		}

		public int heartsRemaining
		{
			get
			{
				Regain();
				return playerData.hearts + playerData.extraHearts;
			}
		}

		public TimeSpan? timeUntilNextHeart
		{
			get
			{
				Regain();
				return playerData.hearts >= m_maxHearts ? (TimeSpan?)null : playerData.heartReplenishStartTime + Interval - DateTimeOffset.Now;
			}
		}

		public bool isUnlimitedHeartsBoosterActive
		{
			get { return DateTimeOffset.Now < playerData.unlimitedHeartsBoosterEndTime; }
		}

		public bool isUnlimitedHeartsEventActive
		{
			get
			{
				UnlimitedHeartsEventManager.GetCurrentEvent();
				return DateTimeOffset.Now < playerData.unlimitedHeartsEventEndTime;
			}
		}

		public bool isUnlimitedHeartsActive
		{
			get { return isUnlimitedHeartsBoosterActive || isUnlimitedHeartsEventActive; }
		}

		private TimeSpan Interval
		{
			get { return TimeSpan.FromMinutes(m_minutesPerHeart); }
		}

		public void AddHeart()
		{
			Regain();
			playerData.hearts = Mathf.Min(m_maxHearts, playerData.hearts + 1);
		}

		public bool RemoveHeart()
		{
			Regain();
			if (isUnlimitedHeartsActive)
			{
				return true;
			}
			if (playerData.extraHearts > 0)
			{
				playerData.extraHearts--;
				return true;
			}
			if (playerData.hearts <= 0)
			{
				return false;
			}
			if (playerData.hearts >= m_maxHearts)
			{
				playerData.heartReplenishStartTime = DateTimeOffset.Now;
			}
			playerData.hearts--;
			return true;
		}

		public void FillHearts()
		{
			playerData.hearts = Mathf.Max(playerData.hearts, m_maxHearts);
		}

		public void AddExtraHeart(int count)
		{
			playerData.extraHearts += count;
		}

		/// <summary>Unlimited hearts for the duration, after any still running.</summary>
		public void GrantUnlimitedHeartsBooster(TimeSpan duration)
		{
			DateTimeOffset now = DateTimeOffset.Now;
			DateTimeOffset from = playerData.unlimitedHeartsBoosterEndTime > now ? playerData.unlimitedHeartsBoosterEndTime : now;
			playerData.unlimitedHeartsBoosterEndTime = from + duration;
		}

		/// <summary>Gives back the hearts regained since the last one started to regain.</summary>
		private void Regain()
		{
			if (playerData.hearts >= m_maxHearts)
			{
				return;
			}
			DateTimeOffset now = DateTimeOffset.Now;
			long regained = (now - playerData.heartReplenishStartTime).Ticks / Interval.Ticks;
			if (regained <= 0)
			{
				return;
			}
			playerData.hearts = (int)Math.Min(m_maxHearts, playerData.hearts + regained);
			playerData.heartReplenishStartTime = playerData.hearts >= m_maxHearts ? now : playerData.heartReplenishStartTime + TimeSpan.FromTicks(regained * Interval.Ticks);
		}
	}
}
