using QuameVio.BubbleShooter;
using QuameVio.Lannodex;
using QuameVio.Popups;

namespace QuameVio.ExampleProject
{
	/// <summary>A level played from its file to try it out; a loss plays it again.</summary>
	public class TestGame : Game
	{
		public string levelFileName { get; private set; }

		public virtual void Init(string levelFileNameWithoutExt, ILevelData lData, IPopupService popupService, LannodexGameplayHud hud)
		{
			levelFileName = levelFileNameWithoutExt;
			Init(lData, popupService, hud);
		}
	}
}
