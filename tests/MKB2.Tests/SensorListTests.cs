/*
 * Tests reading the sensor list version from an HTTP server and from the local cache, and
 * deserializing the XML sensor lists embedded in the assembly. The HTTP test runs a one-request
 * loopback server that answers a body of 5 to GET /version and 404 to anything else. The cache
 * test writes the shared version file and puts back its earlier content afterwards.
 */
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using System.Xml.Serialization;
using MKB2.src;
using MKB2.src.gui.sensorlistreader;
using Xunit;

namespace MKB2.Tests {
    public class SensorListTests {

        [Fact]
        public async Task HttpUpdateReadsTheVersionFromTheServerInTheSettings() {
            // App.config of the tests points SensorServerLocation at this port.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 18765);
            listener.Start();
            try {
                // The server runs on another task because the client call on the test thread
                // blocks until a response arrives.
                Task server = Task.Run(() => {
                    using (TcpClient client = listener.AcceptTcpClient())
                    using (NetworkStream stream = client.GetStream()) {
                        StreamReader reader = new StreamReader(stream);
                        bool asksForVersion = reader.ReadLine().StartsWith("GET /version ");
                        // Reads up to the blank line that ends the request headers before
                        // answering.
                        while (reader.ReadLine() != "") { }
                        byte[] response = Encoding.ASCII.GetBytes(asksForVersion
                                ? "HTTP/1.0 200 OK\r\nContent-Length: 1\r\n\r\n5"
                                : "HTTP/1.0 404 Not Found\r\nContent-Length: 0\r\n\r\n");
                        stream.Write(response, 0, response.Length);
                    }
                });
                Assert.Equal(5, new HttpUpdateLocalCacheSensorList().GetVersion());
                // Awaiting the task rethrows any exception raised on the server side and so fails
                // the test.
                await server;
            } finally {
                // Stopping the listener frees the fixed port for later runs, even if the assertion
                // fails.
                listener.Stop();
            }
        }

        [Fact]
        public void LocalCacheReaderReadsTheVersionBackFromTheCache() {
            string versionFile = SensorListLocalCacheHelper.Instance.GetVersionFile();
            // null records that no version file existed, so cleanup deletes it instead of
            // restoring text.
            string before = File.Exists(versionFile) ? File.ReadAllText(versionFile) : null;
            try {
                // A web update that fails (nothing listens on the settings' port) leaves the
                // version file closed, so it can be written again.
                Assert.Throws<WebException>(() => new HttpUpdateLocalCacheSensorList().UpdateLocalCacheSensorListFromWeb());
                Directory.Delete(SensorListLocalCacheHelper.Instance.GetVersionFolder(-1), true);
                File.WriteAllText(versionFile, "7");
                Assert.Equal(7, new LocalCacheSensorListReader().GetVersion());
            } finally {
                if (before == null) {
                    File.Delete(versionFile);
                } else {
                    File.WriteAllText(versionFile, before);
                }
            }
        }

        [Fact]
        public void EachShippedDataFileReadsAsSensorList() {
            foreach (string language in new[] { "en", "de", "fr", "jp", "ch" }) {
                // Resource names are built from the language code, for example
                // MKB2.resources.sensors.data_de.xml.
                Stream data = typeof(SensorList).Assembly.GetManifestResourceStream("MKB2.resources.sensors.data_" + language + ".xml");
                SensorList sensorList = (SensorList) new XmlSerializer(typeof(SensorList)).Deserialize(data);
                Assert.NotEmpty(sensorList.Items);
            }
        }
    }
}
