using System;

namespace QuameVio.Lannodex
{
	/// <summary>An unlimited-hearts event of the catalogue: when it runs, how many hours it gives, its message.</summary>
	[Serializable]
	public class UnlimitedHeartsEventData
	{
		public string id;
		public DateTimeOffset start;
		public DateTimeOffset end;
		public int hourDuration;
		public string messageLocalizationId;
	}
}
