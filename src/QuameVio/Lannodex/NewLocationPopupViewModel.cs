/*
 * Builds the view model for a new-location popup by resolving the location's localized name and
 * loading its thumbnail sprite once, in the constructor.
 */
using QuameVio.Frameworks.Localization;
using QuameVio.Lannodex.Collection;
using QuameVio.Windowing;
using UnityEngine;

namespace QuameVio.Lannodex
{
    public class NewLocationPopupViewModel : BaseViewModel, INewLocationPopupViewModel
    {
        private string _mLocalizedPrettyName;

        public NewLocationPopupViewModel(CollectionLocationData newLocation)
        {
            LocalizedPrettyName = Localization.GetText(newLocation.NameLocalizationId);
            // Loads from a Resources path: for example, a ThumbnailFilename of "Beach" gives
            // "CollectionBackgrounds_Thumbs/Beach". Unity returns null when no sprite exists at
            // that path.
            LocationThumbnailSprite = Resources.Load<Sprite>("CollectionBackgrounds_Thumbs/" + newLocation.ThumbnailFilename);
        }

        public string LocalizedPrettyName
        {
            get { return _mLocalizedPrettyName; }
            private set { SetProperty(ref _mLocalizedPrettyName, value, "LocalizedPrettyName"); }
        }

        public Sprite LocationThumbnailSprite { get; set; }
    }
}
