using QuameVio.Frameworks.Localization;

namespace QuameVio.ToolTips
{
	/// <summary>A tooltip that says a localised text.</summary>
	public class ToolTipText : ToolTip
	{
		public LocalizedText toolTipText;
	}
}
