/*
 * Reads the sensor list and its version from resources embedded in the assembly instead of from
 * disk or the network. Both methods build the manifest resource name from the SensorsPath entry of
 * the localization document, so the data and version files must be embedded under that folder.
 * Image properties get the SensorsImagesPath prefix so they can later be found as application
 * resources.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows;
using System.Xml.Serialization;
using System.Reflection;
using System.IO;

namespace MKB2.src.gui.sensorlistreader {
    internal class ResourcesSensorListReader : ISensorListReader {
        public SensorList ReadLocalizedSensorList() {
            Localization loc = Localization.Instance;
            String fileName = loc.DataProvider.Document.SelectSingleNode(loc.DataProvider.XPath + "/Properties/SensorsDataFilePath").InnerText;

            // A missing resource gives a null stream, and the StreamReader constructor then
            // throws.
            StreamReader srData = new StreamReader(Assembly.GetExecutingAssembly().GetManifestResourceStream(GetResourcesSensorPath() + fileName));

            XmlSerializer serializerData = new XmlSerializer(typeof(SensorList));
            SensorList sensorList = serializerData.Deserialize(srData) as SensorList;
            srData.Close();

            // Crete new file path for images
            foreach(Sensor sensor in sensorList.Items) {
                if (!String.IsNullOrEmpty(sensor.ImagePath)) {
                    // The image stays a relative resource path: the prefix, a slash and the name,
                    // so a prefix img with a.png gives img/a.png.
                    sensor.ImagePath = loc.DataProvider.Document.SelectSingleNode(loc.DataProvider.XPath + "/Properties/SensorsImagesPath").InnerText + "/" + sensor.ImagePath;
                }
                if (!String.IsNullOrEmpty(sensor.ExampleImage)) {
                    sensor.ExampleImage = loc.DataProvider.Document.SelectSingleNode(loc.DataProvider.XPath + "/Properties/SensorsImagesPath").InnerText + "/" + sensor.ExampleImage;
                }

                // just to be sure and ready to refactor in the Localization Editor
                sensor.Name = sensor.Name.Trim();
                sensor.ProductText = sensor.ProductText.Trim();
            }

            return sensorList;
        }
        /// <summary>
        /// Turns the folder path into a dotted resource name prefix; for example SensorsPath
        /// /res/sensors becomes MKB2.res.sensors. and a file name is appended after the final dot.
        /// </summary>
        private String GetResourcesSensorPath() {
            String prefixPath = "MKB2";

            Localization loc = Localization.Instance;
            String sensorsPath = loc.DataProvider.Document.SelectSingleNode(loc.DataProvider.XPath + "/Properties/SensorsPath").InnerText;

            StringBuilder sb = new StringBuilder();
            sb.Append(prefixPath);
            sb.Append(sensorsPath.Replace("/", "."));
            sb.Append(".");

            return sb.ToString();
        }

        public int GetVersion() {
            StreamReader srVersion = new StreamReader(Assembly.GetExecutingAssembly().GetManifestResourceStream(GetResourcesSensorPath() + "version"));
            int result = int.Parse(srVersion.ReadToEnd());
            srVersion.Close();
            return result;
        }
    }
}
