using System.ComponentModel;

namespace MKB2.src
{
	/// <summary>
	/// An angle in degrees. While ReadOnly is set, a write to Value is ignored.
	/// </summary>
	public class Angle : INotifyPropertyChanged
	{
		private double myValue;
		private bool myReadOnly;

		public event PropertyChangedEventHandler PropertyChanged;

		public double Value
		{
			get { return myValue; }
			set
			{
				if (myReadOnly)
				{
					return;
				}
				myValue = value;
				FirePropertyChanged("Value");
			}
		}

		public bool ReadOnly
		{
			get { return myReadOnly; }
			set
			{
				myReadOnly = value;
				FirePropertyChanged("ReadOnly");
			}
		}

		private void FirePropertyChanged(string name)
		{
			if (PropertyChanged != null)
			{
				PropertyChanged(this, new PropertyChangedEventArgs(name));
			}
		}
	}
}
