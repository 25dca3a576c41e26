using System.Collections.Generic;
using System.ComponentModel;

namespace PrisaDex.TorralixGroupEditor
{
	/// <summary>
	/// One bindable value. Equals and ToString go by Value, so a group name equals the plain string of
	/// its text and is written out as that text.
	/// </summary>
	public sealed class ObservableValue<T> : INotifyPropertyChanged
	{
		private T value;

		public ObservableValue(T value = default(T))
		{
			this.value = value;
		}

		public event PropertyChangedEventHandler PropertyChanged;

		public T Value
		{
			get { return this.value; }
			set
			{
				if (EqualityComparer<T>.Default.Equals(this.value, value))
				{
					return;
				}

				this.value = value;
				this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(this.Value)));
			}
		}

		public override bool Equals(object obj)
		{
			return Equals(this.value, obj is ObservableValue<T> other ? other.value : obj);
		}

		public override int GetHashCode()
		{
			return this.value?.GetHashCode() ?? 0;
		}

		public override string ToString()
		{
			return this.value?.ToString();
		}
	}
}
