using System;

namespace QuameVio
{
	/// <summary>The hearts a level costs: they regain over time up to the maximum; extra hearts and unlimited hearts come on top.</summary>
	public interface IHeartService
	{
		int maxHearts { get; }
		/// <summary>The hearts the player can spend now, extra hearts included.</summary>
		int heartsRemaining { get; }
		/// <summary>Null while the hearts are full.</summary>
		TimeSpan? timeUntilNextHeart { get; }
		bool isUnlimitedHeartsActive { get; }
		bool isUnlimitedHeartsBoosterActive { get; }
		bool isUnlimitedHeartsEventActive { get; }

		void AddHeart();
		/// <summary>Spends a heart; false when there was none to spend.</summary>
		bool RemoveHeart();
		void FillHearts();
		void AddExtraHeart(int count);
		void GrantUnlimitedHeartsBooster(TimeSpan duration);
	}
}
