/*
 * Keeps a challenge's id and a count, adding one each time the challenge given to the constructor
 * accepts a pop, a super activation or a win.
 */
using QuameVio.BubbleShooter;

namespace QuameVio.Lannodex
{
	/// <summary>The player's challenge and its progress; play advances it as its goal says.</summary>
	public class ActiveChallengeData
	{
		private readonly ChallengeData m_challenge;

		public string challengeId;
		public int progress;

		/// <summary>
		/// The challenge must not be null, since its id is read here.
		/// </summary>
		public ActiveChallengeData(ChallengeData challenge, int progress)
		{
			m_challenge = challenge;
			challengeId = challenge.challengeId;
			this.progress = progress;
		}

		public void BubblePopped(IBubble bubble)
		{
			if (m_challenge.CountsPop(bubble))
			{
				progress++;
			}
		}

		public void SuperActivated(string superType)
		{
			if (m_challenge.CountsSuper(superType))
			{
				progress++;
			}
		}

		public void WinLevel(string superType)
		{
			if (m_challenge.CountsWin(superType))
			{
				progress++;
			}
		}
	}
}
