/*
 * Reads the sensor list from the disk cache that HttpUpdateLocalCacheSensorList fills. GetVersion
 * reads the cached version number and stores it. ReadLocalizedSensorList then deserializes the
 * current language's data file from that version's folder and points each image property at the
 * shared images folder. Both file reads hold the cache lock, so they never overlap an update; if
 * GetVersion has not run first, the folder for version -1 is used.
 */
using System;
using System.Linq;
using System.IO;
using System.Xml.Serialization;

namespace MKB2.src.gui.sensorlistreader {
    public class LocalCacheSensorListReader : ISensorListReader {
        private int myVersion = -1;


        public int GetVersion() {
            int version = -1;
            // lock so only one thread can read this until written back to file
            lock (SensorListLocalCacheHelper.Instance.SensorListLocalCacheLockObject) {
                StreamReader srVersion = new StreamReader(SensorListLocalCacheHelper.Instance.GetVersionFile());
                String responseVersion = srVersion.ReadToEnd();
                srVersion.Close();
                // An empty or non-numeric version file makes int.Parse throw, and myVersion keeps
                // its previous value.
                version = int.Parse(responseVersion);

                myVersion = version;
            }
            return version;
        }


        public SensorList ReadLocalizedSensorList() {
            Localization loc = Localization.Instance;
            String fileName = loc.DataProvider.Document.SelectSingleNode(loc.DataProvider.XPath + "/Properties/SensorsDataFilePath").InnerText;

            String versionFolder = SensorListLocalCacheHelper.Instance.GetVersionFolder(myVersion);
            String imagesFolder = SensorListLocalCacheHelper.Instance.GetImagesFolder();

            String filePath = Path.Combine(versionFolder, fileName);
            SensorList sensorList = null;
            lock (SensorListLocalCacheHelper.Instance.SensorListLocalCacheLockObject) {
                // lock so only one thread can read this until get fileremoved from cache
                using (FileStream fsData = new FileStream(filePath, FileMode.Open)) {
                    XmlSerializer serializerData = new XmlSerializer(typeof(SensorList));
                    sensorList = serializerData.Deserialize(fsData) as SensorList;
                }
            }


            // Crete new file path for images
            foreach (Sensor sensor in sensorList.Items) {
                // Relative image names become paths under the images folder, for example a.png
                // becomes the images folder plus a.png; empty names are left as they are.
                if (!String.IsNullOrEmpty(sensor.ImagePath)) {
                    sensor.ImagePath = Path.Combine(imagesFolder, sensor.ImagePath);
                }
                if (!String.IsNullOrEmpty(sensor.ExampleImage)) {
                    sensor.ExampleImage = Path.Combine(imagesFolder, sensor.ExampleImage);
                }

                // just to be sure and ready to refactor in the Localization Editor
                sensor.Name = sensor.Name.Trim();
                sensor.ProductText = sensor.ProductText.Trim();
            }


            return sensorList;
        }
    }
}
