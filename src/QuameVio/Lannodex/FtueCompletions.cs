/*
 * Keeps tutorial completion as a list of names in the player data, creating the list when it is
 * missing and saving after every write.
 */
using System.Collections.Generic;

namespace QuameVio.Lannodex
{
	/// <summary>The tutorials the player has finished, kept by name in the save.</summary>
	public static class FtueCompletions
	{
		public static bool GetComplete(Ftue ftue)
		{
			List<string> completed = LannodexSaveService.Instance.playerData.completedFtues;
			return completed != null && completed.Contains(ftue.name);
		}

		public static void SetComplete(Ftue ftue, bool complete)
		{
			LannodexPlayerData playerData = LannodexSaveService.Instance.playerData;
			if (playerData.completedFtues == null)
			{
				playerData.completedFtues = new List<string>();
			}
			// Removing first keeps each name at most once: setting complete twice adds no
			// duplicate, and setting false clears it.
			playerData.completedFtues.Remove(ftue.name);
			if (complete)
			{
				playerData.completedFtues.Add(ftue.name);
			}
			LannodexSaveService.Instance.Save();
		}
	}
}
