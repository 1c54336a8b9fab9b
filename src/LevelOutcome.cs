/// <summary>How a level ended, as level analytics report it. A win is both WON and VICTORY.</summary>
public enum LevelOutcome
{
	WON,
	VICTORY = WON,
	JUSTQUIT,
	LOSTQUIT,
	CLOSED,
}
