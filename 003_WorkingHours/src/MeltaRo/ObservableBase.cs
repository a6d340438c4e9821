using System.ComponentModel;

namespace MeltaRo;

public abstract class ObservableBase : INotifyPropertyChanged
{
	public event PropertyChangedEventHandler? PropertyChanged;

	/// <summary>
	/// An empty name stands for all properties.
	/// </summary>
	public void RaisePropertyChanged(string name = "") => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
}
