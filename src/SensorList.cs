/*
 * XmlSerializer shape: the Sensor elements sit directly under the root, with no wrapping list
 * element.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace MKB2.src
{
	public class SensorList
	{
		[XmlElement("Sensor")]
		public List<Sensor> Items { get; set; }
	}
}
