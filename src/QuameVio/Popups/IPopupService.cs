using UnityEngine;

namespace QuameVio.Popups
{
	/// <summary>
	/// Opens the scene's popups one at a time; the others wait in a queue.
	/// </summary>
	public interface IPopupService
	{
		IPopup activePopup { get; }

		bool isTransitioning { get; }

		Transform attachPoint { get; }

		/// <summary>The popup made from the registered prefab of that name, or null.</summary>
		T GetPopup<T>(string key) where T : class;

		void OpenAndCloseOthers(IPopup popup);

		void OpenAndGoToFrontOfQueue(IPopup popup);

		void ClosePopup(IPopup popup);

		void CloseAllPopups();
	}
}
