using QuameVio.BubbleShooter;
using QuameVio.Lannodex;
using QuameVio.Popups;

namespace QuameVio.ExampleProject
{
	/// <summary>A level played from its file to try it out; a loss plays it again.</summary>
	public class TestGame : Game
	{
		public string levelFileName { get; private set; }

		private ILevelData m_levelData;

		public virtual void Init(string levelFileNameWithoutExt, ILevelData lData, IPopupService popupService, LannodexGameplayHud hud)
		{
			levelFileName = levelFileNameWithoutExt;
			m_levelData = lData;
			Init(lData, popupService, hud);
		}

		/// <summary>The level is played again in place of the lost one; the scene stays.</summary>
		protected override void Replay()
		{
			Unbind();
			Destroy(bubbleShooter.gameObject);
			Init(m_levelData);
		}
	}
}
