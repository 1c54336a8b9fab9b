using UnityEngine;

namespace QuameVio.Lannodex
{
	/// <summary>The new location popup's view model: the location's name and thumbnail.</summary>
	public interface INewLocationPopupViewModel
	{
		string LocalizedPrettyName { get; }

		Sprite LocationThumbnailSprite { get; }
	}
}
