namespace MKB2.src.gui.converter
{
	/// <summary>
	/// Shows result values with at most two digits after the point.
	/// </summary>
	public class ResultStringConverter : LocalizedStringDoubleConverter
	{
		public ResultStringConverter()
			: base(2) { }
	}
}
