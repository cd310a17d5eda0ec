/*
 * Declares a contract for reading a versioned, localized SensorList.
 */
using System.Xml.Serialization;
using System.Windows.Controls;

namespace MKB2.src
{
	public interface ISensorListReader
	{
		int GetVersion();

		SensorList ReadLocalizedSensorList();
	}
}
