using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace SolbeLor.Tools.CommonGUI.Styling
{
	/// <summary>
	/// Base of the line styles: change notification and copying.
	/// </summary>
	public abstract class LineStyleBase : INotifyPropertyChanged
	{
		/// <summary>
		/// Occurs when a property value changes.
		/// </summary>
		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Creates a copy of this style. The copy has no subscribers of its own.
		/// </summary>
		/// <typeparam name="T">The style type of the copy.</typeparam>
		public T Clone<T>() where T : LineStyleBase
		{
			var clone = (LineStyleBase)this.MemberwiseClone();
			clone.PropertyChanged = null;
			clone.OnCloned();
			return (T)clone;
		}

		/// <summary>
		/// Lets a derived style copy what a shallow copy shares with the original.
		/// </summary>
		protected virtual void OnCloned()
		{
		}

		/// <summary>
		/// Raises <see cref="PropertyChanged"/>.
		/// </summary>
		protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
		{
			this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}

		/// <summary>
		/// Sets the field and raises <see cref="PropertyChanged"/> when the value differs.
		/// </summary>
		protected void Set<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
		{
			if (Equals(field, value))
			{
				return;
			}

			field = value;
			this.OnPropertyChanged(propertyName);
		}
	}
}
