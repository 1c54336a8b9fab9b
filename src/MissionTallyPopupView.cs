/*
 * Shows the end-of-level mission summary popup and forwards its button clicks to an
 * IMissionTallyPopupViewModel. Assigning ViewModel fills in the sub-header, picks which button
 * group is visible and sets the alert badge. The level bonus panel is hidden at that point and
 * only revealed and animated later, in OnIntroEnd. Button listeners are added in OnEnable and
 * removed in OnDisable, and the home, collect and close actions all go to GotoCollection.
 */
using DG.Tweening;
using QuameVio.BubbleShooter;
using QuameVio.Frameworks.Localization;
using QuameVio.Lannodex;
using QuameVio.Windowing;
using UnityEngine;
using UnityEngine.UI;

public class MissionTallyPopupView : ClosePopup, IView<IMissionTallyPopupViewModel>
{
	[SerializeField]
	private Text			m_subHeaderText;

	[SerializeField]
	private GameObject		m_regularButtonsParent;

	[SerializeField]
	private GameObject		m_collectButtonParent;

	[SerializeField]
	private Button			m_homeButton;

	[SerializeField]
	private Button			m_collectButton;

	[SerializeField]
	private Button			m_shareButton;

	[SerializeField]
	private Button 			m_playButton;

	[SerializeField]
	private GameObject 		m_alertBadgeObject;

    [SerializeField]
    private RectTransform m_levelBonusObject;
    
    [SerializeField]
    private Image m_levelBonusImage;

    [SerializeField]
    private Text m_levelBonusQty;

	private IMissionTallyPopupViewModel m_viewModel;

	public IMissionTallyPopupViewModel ViewModel
	{
		private get
		{
			return m_viewModel;
		}
		
		set
		{
			m_viewModel = value;
			// Refreshing in the setter makes the labels and buttons match the view model as soon
			// as it is assigned.
			RefreshView();
		}
	}
	
	/// <summary>
	/// Listeners are added on each enable and removed in OnDisable, so re-enabling does not stack
	/// duplicate handlers. The null checks let a prefab leave any of the buttons unassigned.
	/// </summary>
	protected override void OnEnable ()
	{
		base.OnEnable ();

		if( m_homeButton )
		{
			m_homeButton.onClick.AddListener( HandleHomeButtonClick );
		}

		if( m_collectButton )
		{
			m_collectButton.onClick.AddListener( HandleCollectButtonClick );
		}

		if( m_shareButton )
		{
			m_shareButton.onClick.AddListener( HandleShareButtonClick );
		}

		if( m_playButton )
		{
			m_playButton.onClick.AddListener( HandlePlayButtonClick );
		}

	}

	protected override void OnDisable ()
	{
		base.OnDisable ();

		if( m_homeButton )
		{
			m_homeButton.onClick.RemoveListener( HandleHomeButtonClick );
		}
		
		if( m_collectButton )
		{
			m_collectButton.onClick.RemoveListener( HandleCollectButtonClick );
		}
		
		if( m_shareButton )
		{
			m_shareButton.onClick.RemoveListener( HandleShareButtonClick );
		}
		
		if( m_playButton )
		{
			m_playButton.onClick.RemoveListener( HandlePlayButtonClick );
		}
	}

    protected override void OnIntroEnd()
    {
        base.OnIntroEnd();

        // The bonus is shown only when there is reward data with at least one booster and the
        // first booster is non-null. Only that first booster is displayed.
        if ((ViewModel.LevelRewardData != null) &&
            (ViewModel.LevelRewardData.boosters.Count > 0) &&
            (ViewModel.LevelRewardData.boosters[0] != null))
        {
            m_levelBonusObject.gameObject.SetActive(true);
            // Alpha is reset to 1 because the fade below leaves the CanvasGroup at 0 after an
            // earlier showing.
            m_levelBonusObject.GetComponent<CanvasGroup>().alpha = 1.0f;

            m_levelBonusImage.sprite = ViewModel.GetIconForId(ViewModel.LevelRewardData.boosters[0].iconOverride);
            m_levelBonusQty.text = ViewModel.LevelRewardData.boosters[0].quantity.ToString();

            // Timeline: after 0.75 s the panel slides to anchor (0, -140) over 0.5 s with an
            // overshooting ease. After 3 s it fades out over 0.5 s, so it is fully gone about 3.5
            // s after the intro ends.
            m_levelBonusObject.DOAnchorPos(new Vector3(0, -140, 0), 0.5f).SetEase(Ease.OutBack).SetDelay(0.75f);

            m_levelBonusObject.GetComponent<CanvasGroup>().DOFade(0.0f, 0.5f).SetDelay(3.0f);
        }
    }

    protected override void OnCloseClicked()
	{
		base.OnCloseClicked();

		ViewModel.GotoCollection();
	}

	private void HandleHomeButtonClick()
	{
		ViewModel.GotoCollection();
	}

	private void HandleCollectButtonClick()
	{
		ViewModel.GotoCollection();
	}

	private void HandleShareButtonClick()
	{
		ViewModel.HandleShareButtonClick();
	}

	private void HandlePlayButtonClick()
	{
		ViewModel.GotoNextLevel();
	}

	private void RefreshView()
	{
        // Keeps the bonus panel hidden until OnIntroEnd decides whether to show it.
        m_levelBonusObject.gameObject.SetActive(false);

        // Zero or negative values, including the view model's default of -1, use the text without
        // a number; otherwise a value such as 5 is substituted into the format string.
        if ( ViewModel.LevelNumberCompleted <= 0 )
		{
			m_subHeaderText.text = Localization.GetText( "Mission_LevelEnd_Description_Level0" );
		}
		else
		{
			m_subHeaderText.text = string.Format( Localization.GetText( "Mission_LevelEnd_Description" ), ViewModel.LevelNumberCompleted );
		}

		// Exactly one of the two button groups is active: the collect group when IsMivilinUnlocked
		// is true, the regular group otherwise.
		if( ViewModel.IsMivilinUnlocked )
		{
			m_collectButtonParent.SetActive( true );
			m_regularButtonsParent.SetActive( false );
		} //if
		else
		{
			m_regularButtonsParent.SetActive( true );
			m_collectButtonParent.SetActive( false );
		} //if else


		if(ViewModel.DailyGiveActive != null)
		{
			if(ViewModel.DailyGiveActive.Value > 0)
			{
				m_alertBadgeObject.SetActive(true);
			}
		}


		// This final assignment decides the badge. A null DailyGiveActive compares false against
		// 0, so with null and no completed quest the badge is hidden, while a value of 2 or a
		// completed quest shows it.
		m_alertBadgeObject.SetActive(ViewModel.DailyGiveActive > 0 || PapaQuestService.instance.hasCompletedQuest);
	}
}
