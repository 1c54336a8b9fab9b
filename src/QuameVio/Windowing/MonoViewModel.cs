using System.ComponentModel;
using UnityEngine;

namespace QuameVio.Windowing
{
	/// <summary>
	/// A view model that lives in the scene, telling its views which property changed.
	/// </summary>
	public class MonoViewModel : MonoBehaviour, INotifyPropertyChanged
	{
		public event PropertyChangedEventHandler PropertyChanged;
	}
}
