using System;
using QuameVio.BubbleShooter;
using QuameVio.Lannodex;
using QuameVio.Popups;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace QuameVio.ExampleProject
{
	/// <summary>
	/// A played level: it makes the shooter from its prefab, sets up the HUD, starts the game, and
	/// answers its end (Win or Lose) and the HUD's pause button. Replay reloads the scene; the world
	/// map is the scene the player came from.
	/// </summary>
	public abstract class Game : MonoBehaviour
	{
		[SerializeField]
		protected BubbleShooter.BubbleShooter bubbleShooterPrefab;

		[SerializeField]
		private string m_worldMapSceneName = "Collection";

		protected BubbleShooter.BubbleShooter bubbleShooter;

		protected IPopupService popupService;

		public LannodexGameplayHud hud { get; private set; }

		protected BaseGameplayHUD gameplayHud;

		/// <summary>Raised when the shooter of the level has been made.</summary>
		public event Action<BubbleShooter.BubbleShooter> BubbleShooterInstantiated;

		public void Init(ILevelData lData, IPopupService popupService, LannodexGameplayHud hud)
		{
			this.popupService = popupService;
			this.hud = hud;
			Init(lData);
		}

		/// <summary>Makes the shooter and the HUD, then starts.</summary>
		public virtual void Init(ILevelData lData)
		{
			bubbleShooter = InitializeBubbleShooter(lData);
			gameplayHud = InitializeHUD();
			Bind();
			StartGame();
		}

		protected virtual BubbleShooter.BubbleShooter InitializeBubbleShooter(ILevelData lData)
		{
			BubbleShooter.BubbleShooter shooter = Instantiate(bubbleShooterPrefab);
			AnnounceBubbleShooterInstantiated(shooter);
			shooter.Init();
			shooter.Load(lData, 0);
			return shooter;
		}

		protected void AnnounceBubbleShooterInstantiated(BubbleShooter.BubbleShooter shooter)
		{
			if (BubbleShooterInstantiated != null)
			{
				BubbleShooterInstantiated(shooter);
			}
		}

		protected LannodexGameplayHud InitializeHUD()
		{
			hud.Init(bubbleShooter);
			return hud;
		}

		protected void StartGame()
		{
			hud.Begin();
			bubbleShooter.StartGame();
		}

		protected virtual void Bind()
		{
			bubbleShooter.GameOverEvent -= HandleGameOver;
			bubbleShooter.GameOverEvent += HandleGameOver;
			gameplayHud.PauseClickedEvent -= Pause;
			gameplayHud.PauseClickedEvent += Pause;
		}

		protected virtual void Unbind()
		{
			if (bubbleShooter)
			{
				bubbleShooter.GameOverEvent -= HandleGameOver;
			}
			if (gameplayHud)
			{
				gameplayHud.PauseClickedEvent -= Pause;
			}
		}

		private void HandleGameOver(bool won)
		{
			if (won)
			{
				Win();
			}
			else
			{
				Lose();
			}
		}

		protected virtual void Win()
		{
			GoToWorldMap();
		}

		protected virtual void Lose()
		{
			Replay();
		}

		protected virtual void Pause()
		{
			bubbleShooter.Pause();
		}

		protected virtual void Replay()
		{
			LoadingScreen.LoadLevel(SceneManager.GetActiveScene().name);
		}

		protected virtual void GoToWorldMap()
		{
			LoadingScreen.LoadLevel(m_worldMapSceneName);
		}

		protected virtual void Update()
		{
		}

		/// <summary>Unity's message when the app goes to the background (true) and comes back (false).</summary>
		private void OnApplicationPause(bool paused)
		{
			ApplicationPause(paused);
		}

		protected virtual void ApplicationPause(bool paused)
		{
		}

		protected virtual void OnDestroy()
		{
			Unbind();
		}
	}
}
