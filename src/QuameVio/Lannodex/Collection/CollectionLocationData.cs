using System;

namespace QuameVio.Lannodex.Collection
{
	/// <summary>A place of the village the player can decorate, open from a level on.</summary>
	[Serializable]
	public struct CollectionLocationData
	{
		public string Id;
		public string NameLocalizationId;
		public int RequiredLevelNumber;
		public string TextureFilename;
		public string ThumbnailFilename;
	}
}
