namespace Sony
{
	/// <summary>Where a rewarded video is offered.</summary>
	public enum AdLocation
	{
		INGAMEBOOSTER,
		OUTOFHEARTS,
		PRELEVELBOOSTER,
		PRERANDOMBOOSTER,
		SECONDCHANCE,
	}
}
