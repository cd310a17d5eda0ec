namespace MKB2.src
{
	/// <summary>
	/// One sensor of the sensor list; MinForcePerSensor and MaxForcePerSensor are in N.
	/// </summary>
	public class Sensor
	{
		public int Id { get; set; }
		public string Name { get; set; }
		public string ProductText { get; set; }
		public string ImagePath { get; set; }
		public string ExampleImage { get; set; }
		public double MinForcePerSensor { get; set; }
		public double MaxForcePerSensor { get; set; }
		public bool SingleSided { get; set; }
		public bool DualSided { get; set; }
		/// <summary>
		/// The sensor's web page.
		/// </summary>
		public string Url { get; set; }
	}
}
