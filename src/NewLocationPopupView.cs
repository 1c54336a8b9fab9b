/*
 * Displays a newly reached location's localized name and thumbnail from an
 * INewLocationPopupViewModel, filling both as soon as ViewModel is assigned.
 */
using QuameVio.Lannodex;
using QuameVio.Windowing;
using UnityEngine;
using UnityEngine.UI;

public class NewLocationPopupView : ExtraClosePopup, IView<INewLocationPopupViewModel>
{
    [SerializeField]
    private Text m_locationPrettyNameText = null;
    [SerializeField]
    private Image m_locationThumbnailImage = null;

    private INewLocationPopupViewModel m_viewModel;
    public INewLocationPopupViewModel ViewModel
    {
        private get
        {
            return m_viewModel;
        }

        set
        {
            m_viewModel = value;
            RefreshView();
        }
    }

    private void RefreshView()
    {
        // A missing serialized reference is logged rather than thrown, so the other field is still
        // filled.
        if (m_locationPrettyNameText == null)
        {
            LogIt.Error(this, "null m_locationPrettyNameText");
        }
        else
        {
            // Reads through the private getter; the setter assigns the view model before calling
            // RefreshView, so it is already set here.
            m_locationPrettyNameText.text = ViewModel.LocalizedPrettyName;
        }

        if (m_locationThumbnailImage == null)
        {
            LogIt.Error(this, "null m_locationThumbnailImage");
        }
        else
        {
            m_locationThumbnailImage.sprite = ViewModel.LocationThumbnailSprite;
        }
    }
}
