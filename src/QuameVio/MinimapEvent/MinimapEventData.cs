using System;

namespace QuameVio.MinimapEvent
{
	/// <summary>A mini-map event of the catalogue: when it runs, how many levels it has, its reward and share texts.</summary>
	[Serializable]
	public class MinimapEventData
	{
		public string ID;
		public DateTimeOffset start;
		public DateTimeOffset end;
		public int levels;
		public string rewardId;
		public string rewardIcon;
		public string facebookWinShare_id;
		public string facebookWinImage_id;
	}
}
