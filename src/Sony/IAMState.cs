namespace Sony
{
	/// <summary>Whether an in-app message is on screen.</summary>
	public enum IAMState
	{
		INACTIVE,
		DISPLAYED,
	}
}
