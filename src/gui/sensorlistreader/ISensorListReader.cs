/*
 * Adds reading the localized sensor list and its version to a base reader.
 */
using System.Xml.Serialization;

namespace MKB2.src.gui.sensorlistreader {
    public interface ISensorListReader : MKB2.src.ISensorListReader {
        SensorList ReadLocalizedSensorList();
        int GetVersion();
    }
}
