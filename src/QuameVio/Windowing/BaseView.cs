using System.ComponentModel;
using UnityEngine;

namespace QuameVio.Windowing
{
	/// <summary>
	/// A view bound to one view model at a time: a new view model is bound and shown in full, and
	/// each announced property change refreshes that property.
	/// </summary>
	public abstract class BaseView<T> : MonoBehaviour, IView<T> where T : class
	{
		private T m_viewModel;

		public T ViewModel
		{
			get { return m_viewModel; }
			set
			{
				if (m_viewModel != null)
				{
					UnbindFromView(m_viewModel);
					INotifyPropertyChanged old = m_viewModel as INotifyPropertyChanged;
					if (old != null)
					{
						old.PropertyChanged -= HandlePropertyChanged;
					}
				}
				m_viewModel = value;
				if (m_viewModel != null)
				{
					BindToView(m_viewModel);
					RefreshView();
				}
			}
		}

		protected virtual void BindToView(T viewModel)
		{
			INotifyPropertyChanged notifier = viewModel as INotifyPropertyChanged;
			if (notifier != null)
			{
				notifier.PropertyChanged += HandlePropertyChanged;
			}
		}

		protected abstract void UnbindFromView(T viewModel);

		protected abstract void RefreshView();

		protected abstract void RefreshProperty(string key);

		private void HandlePropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			RefreshProperty(e.PropertyName);
		}
	}
}
