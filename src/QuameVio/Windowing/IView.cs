namespace QuameVio.Windowing
{
	/// <summary>A view that is handed its view model.</summary>
	public interface IView<T>
	{
		T ViewModel { set; }
	}
}
