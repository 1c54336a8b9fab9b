namespace QuameVio.Lannodex
{
	/// <summary>The player's missions: the current one, accepting and completing it, and the one just ending.</summary>
	public interface IMissionService
	{
		bool missionIsInProgress { get; }

		MissionInfo GetCurrentMissionInfo();

		void AcceptMission(string missionId);

		void CompleteCurrentMission();

		MissionInfo GetMissionJustEnding();
	}
}
