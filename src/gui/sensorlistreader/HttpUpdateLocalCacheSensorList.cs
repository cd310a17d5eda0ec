/*
 * Refreshes a local disk cache of the sensor list from a server. GetVersion reads an integer from
 * the remote version file and remembers it. UpdateLocalCacheSensorListFromWeb then uses that
 * number to pick a per-version folder, downloads the localized data files into it, and
 * deserializes the file for the current language. It then fills a shared images folder, copying
 * each image from the application's resources when possible and downloading it from the server
 * otherwise. All of this runs under the cache lock shared with LocalCacheSensorListReader, and the
 * version number is written only at the end. GetVersion must be called first, or the folder is
 * named -1.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Net;
using System.Configuration;
using System.IO;
using System.Xml.Serialization;
using System.Windows;

namespace MKB2.src.gui.sensorlistreader {
    public class HttpUpdateLocalCacheSensorList {
        /// <summary>
        /// Timeout in milliseconds, used both for the connection and for each read or write of the
        /// version request.
        /// </summary>
        private static readonly int TIMEOUT = 5000;
        /// <summary>
        /// The server address, from the appSettings key SensorServerLocation of the program's settings.
        /// </summary>
        private static readonly string LOCATION = ConfigurationManager.AppSettings["SensorServerLocation"] ?? "http://www.cylenix.example/sensors/";
        private static readonly string IMAGESFOLDERNAME = "images/";
        private static readonly string VERSIONFILENAME = "version";
        /// <summary>
        /// Data file names, one per language, filled once by the static constructor; each is
        /// fetched from the server root and stored under the version folder with the same name.
        /// </summary>
        private static readonly List<string> DATAFILENAMES = new List<string>();
        static HttpUpdateLocalCacheSensorList() {
            DATAFILENAMES.Add("data_ch.xml");
            DATAFILENAMES.Add("data_de.xml");
            DATAFILENAMES.Add("data_en.xml");
            DATAFILENAMES.Add("data_fr.xml");
            DATAFILENAMES.Add("data_jp.xml");
        }
        /// <summary>
        /// Set by GetVersion and -1 until it succeeds; it names the version folder that the update
        /// fills.
        /// </summary>
        private int myVersion = -1;


        public int GetVersion() {
            HttpWebRequest requestVersion = (HttpWebRequest) WebRequest.Create(
                    LOCATION + VERSIONFILENAME);
            requestVersion.Timeout = TIMEOUT;
            requestVersion.ReadWriteTimeout = TIMEOUT;
            requestVersion.KeepAlive = false;

            // GetResponse throws on a timeout or a non-success status, and int.Parse throws on a
            // body that is not an integer, so myVersion keeps its old value in both cases.
            HttpWebResponse responseVersion = (HttpWebResponse) requestVersion.GetResponse();
            StreamReader srVersion = new StreamReader(responseVersion.GetResponseStream());
            String value = srVersion.ReadToEnd();
            srVersion.Close();
            responseVersion.Close();
            int version = int.Parse(value);

            myVersion = version;
            return myVersion;
        }


        public void UpdateLocalCacheSensorListFromWeb() {
            // Holding the shared lock keeps LocalCacheSensorListReader from reading the version
            // file or a data file while they are being rewritten.
            lock (SensorListLocalCacheHelper.Instance.SensorListLocalCacheLockObject) {
                // Create the internet cache
                TmpDirHelper.GetTmpDir();

                // Create the version file
                FileStream newFile = new FileStream(SensorListLocalCacheHelper.Instance.GetVersionFile(), FileMode.Create, FileAccess.Write, FileShare.None);
                // The version file was truncated by FileMode.Create before any download, so an
                // update that fails leaves it empty instead of holding the old number.
                StreamWriter srTmp = new StreamWriter(newFile);
                try {
                    String versionFolder = SensorListLocalCacheHelper.Instance.GetVersionFolder(myVersion);
                    String imagesFolder = SensorListLocalCacheHelper.Instance.GetImagesFolder();

                    // Order matters: the data files must be on disk before ReadLocalizedDataFile
                    // opens one, and the images to fetch come from the entries it returns.
                    DownloadDataFiles(versionFolder);

                    SensorList sensorList = ReadLocalizedDataFile(versionFolder);

                    DownloadImagesToLocalCache(sensorList, imagesFolder);

                    // Write data to version file
                    srTmp.Write(myVersion);
                } finally {
                    // Close the writer and the version file, also when a step above throws
                    srTmp.Close();
                    newFile.Close();
                }
            }
        }
        private SensorList ReadLocalizedDataFile(String localCacheFolder) {
            Localization loc = Localization.Instance;
            // The file name comes from the localization document, so only the current language's
            // list is read and its images cached; the other language files are downloaded but not
            // read here.
            String fileName = loc.DataProvider.Document.SelectSingleNode(loc.DataProvider.XPath + "/Properties/SensorsDataFilePath").InnerText;

            SensorList sensorList;
            using (FileStream fsData = new FileStream(Path.Combine(localCacheFolder,fileName), FileMode.Open)) {
                XmlSerializer serializerData = new XmlSerializer(typeof(SensorList));
                sensorList = serializerData.Deserialize(fsData) as SensorList;
            }

            return sensorList;
        }
        private void DownloadDataFiles(String localVersionCacheFolder) {
            // Files already in the version folder are kept, so a rerun for the same version
            // downloads only the files that are missing.
            if(!Directory.Exists(localVersionCacheFolder)) {
                Directory.CreateDirectory(localVersionCacheFolder);
            }

            WebClient myWebClient = new WebClient();
            foreach (string fileName in DATAFILENAMES) {
                string localCacheFile = Path.Combine(localVersionCacheFolder, fileName);
                if (!File.Exists(localCacheFile)) {
                    myWebClient.DownloadFile(LOCATION + fileName, localCacheFile);
                }
            }
        }

        private void DownloadImagesToLocalCache(SensorList sensorList, String localImagesCacheFolder) {
            // Create images folder
            if (!Directory.Exists(localImagesCacheFolder)) {
                Directory.CreateDirectory(localImagesCacheFolder);
            }

            // ImagePath and ExampleImage are rewritten to cache paths on these objects, but the
            // caller neither returns nor saves the list, so only the downloaded image files
            // remain.
            foreach (Sensor sensor in sensorList.Items) {
                // Download image if it is not in resources

                if (!String.IsNullOrEmpty(sensor.ImagePath)) {
                    sensor.ImagePath = DownloadImageToCache(localImagesCacheFolder, sensor.ImagePath);
                }
                if (!String.IsNullOrEmpty(sensor.ExampleImage)) {
                    sensor.ExampleImage = DownloadImageToCache(localImagesCacheFolder, sensor.ExampleImage);
                }

                // just to be sure and ready to refactor in the Localization Editor
                sensor.Name = sensor.Name.Trim();
                // Name and ProductText must not be null here, or Trim throws.
                sensor.ProductText = sensor.ProductText.Trim();
            }
        }

        /// <summary>
        /// Returns the cache path for imageFilename. A file already in the cache is not fetched
        /// again; otherwise the image is copied from the application resource at
        /// SensorsImagesPath/imageFilename, and downloaded from the server's images folder if that
        /// copy fails.
        /// </summary>
        private string DownloadImageToCache(String localImagesCacheFolder, String imageFilename) {
            bool imageCached = false;
            string localImageCacheFile = CombineInsideFolder(localImagesCacheFolder, imageFilename);
            if (File.Exists(localImageCacheFile)) {
                imageCached = true;
            }
            if (!imageCached) {
                Localization loc = Localization.Instance;
                String remoteImagePath = loc.DataProvider.Document.SelectSingleNode(loc.DataProvider.XPath + "/Properties/SensorsImagesPath").InnerText;

                StringBuilder sb = new StringBuilder();
                // The leading slash is dropped so the resource URI stays relative; for example
                // /res/img with a.png becomes res/img/a.png.
                if (remoteImagePath.StartsWith("/")) {
                    remoteImagePath = remoteImagePath.Substring(1, remoteImagePath.Length - 1);
                }
                sb.Append(remoteImagePath);
                sb.Append("/");
                sb.Append(imageFilename);

                try {
                    
                    // If the resource cannot be read, the cast fails or the file cannot be
                    // created, the exception is only shown in a debug box, and the server download
                    // below runs instead.
                    UnmanagedMemoryStream str = (UnmanagedMemoryStream) System.Windows.Application.GetResourceStream(new Uri(sb.ToString(), UriKind.Relative)).Stream;

                    FileStream fs = new FileStream(localImageCacheFile,
                            FileMode.CreateNew);
                    BinaryWriter BW = new BinaryWriter(fs);

                    int tmpByte;
                    // Copies one byte at a time until ReadByte returns -1 at the end of the
                    // stream.
                    while ((tmpByte = str.ReadByte()) != -1) {
                        byte ch = (byte)tmpByte;
                        BW.Write(ch);
                    }

                    str.Close();
                    BW.Close();
                    fs.Close();

                    imageCached = true;
                    Console.WriteLine("Got Image from resources");
                }
                catch (Exception ex) {
                    DebugHelper.ShowDebugMessageBox(ex.Message + " " + ex.StackTrace);
                }
            }

            // Reached only when the image was not cached and the resource copy failed; a download
            // error here is not caught and ends the whole update.
            if (!imageCached) {
                WebClient myWebClient = new WebClient();
                myWebClient.DownloadFile(LOCATION + IMAGESFOLDERNAME + imageFilename, localImageCacheFile);
            }

            return localImageCacheFile;
        }

        /// <summary>
        /// Rejects file names that resolve outside folder, comparing full paths case-insensitively.
        /// For example, with folder C:\t\images, a.png passes, but ..\x.png resolves to C:\t\x.png,
        /// which lacks the prefix C:\t\images\, so it throws. The separator is added to the prefix
        /// so that a sibling such as C:\t\images2 does not match.
        /// </summary>
        private static string CombineInsideFolder(String folder, String fileName) {
            string fullFolder = Path.GetFullPath(String.IsNullOrEmpty(folder) ? "." : folder);
            string fullPath = Path.GetFullPath(Path.Combine(fullFolder, fileName));
            string prefix = fullFolder.EndsWith(Path.DirectorySeparatorChar.ToString())
                    ? fullFolder : fullFolder + Path.DirectorySeparatorChar;
            if (!fullPath.StartsWith(prefix, StringComparison.OrdinalIgnoreCase)) {
                throw new ArgumentException("Image file name leads outside the images folder: " + fileName);
            }
            // Returns the combination built from folder as given, not the resolved full path, so
            // it stays relative if folder was relative.
            return Path.Combine(folder, fileName);
        }
    }
}
