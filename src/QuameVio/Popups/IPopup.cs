using System;

namespace QuameVio.Popups
{
	/// <summary>
	/// A popup: it is on from the start of its intro until the start of its outro.
	/// </summary>
	public interface IPopup
	{
		bool isOn { get; set; }

		bool isTransitioning { get; }

		bool gameObjectActive { get; set; }

		event Action<IPopup> OutroEndEvent;
	}
}
