/*
 * Singleton that gives every cache reader and writer the same lock object and the same paths
 * inside the temporary directory: one folder per version number, one shared images folder and one
 * version file.
 */
using System;
using System.IO;

namespace MKB2.src.gui.sensorlistreader {
    public class SensorListLocalCacheHelper {
        private static SensorListLocalCacheHelper myInstance = new SensorListLocalCacheHelper();
        private object mySensorListLocalCacheLockObj = new Object();

        private readonly String IMAGESFOLDER = "images";
        /// <summary>
        /// Resolved once, when the singleton is built, so every path below shares this root.
        /// </summary>
        private readonly String myTmpDir = TmpDirHelper.GetTmpDir();
        private readonly String VERSIONFILE = "version";

        private SensorListLocalCacheHelper() {

        }
        public static SensorListLocalCacheHelper Instance {
            get { return myInstance; }
        }
        public Object SensorListLocalCacheLockObject {
            get { return mySensorListLocalCacheLockObj; }
        }

        public String GetImagesFolder() {
            return Path.Combine(myTmpDir, IMAGESFOLDER);
        }
        public String GetVersionFolder(int version) {
            return Path.Combine(myTmpDir, version.ToString());
        }
        public String GetVersionFile() {
            return Path.Combine(myTmpDir, VERSIONFILE);
        }
    }
}
