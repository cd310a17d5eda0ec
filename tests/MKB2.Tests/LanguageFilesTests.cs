/*
 * Checks that every element path in the English language file also exists in each of the German,
 * French, Japanese and Chinese files. The files are read from resources/langs beside the test
 * binary, and a missing path fails the test with that path and the file name.
 */
using System;
using System.IO;
using System.Xml;
using Xunit;

namespace MKB2.Tests {
    public class LanguageFilesTests {

        [Fact]
        public void EachLanguageFileHoldsEveryKeyOfTheEnglishFile() {
            XmlDocument english = Load("en");
            foreach (string language in new[] { "de", "fr", "jp", "ch" }) {
                XmlDocument other = Load(language);
                foreach (XmlElement element in english.SelectNodes("//*")) {
                    string path = "";
                    // Walks from the element up to the document node, so an element file under
                    // menu under root gives "/root/menu/file". Same-named siblings share one path,
                    // so only one match is needed, and attributes and text are not compared.
                    for (XmlNode node = element; node is XmlElement; node = node.ParentNode) {
                        path = "/" + node.Name + path;
                    }
                    Assert.True(other.SelectSingleNode(path) != null, path + " is missing in mkb_" + language + ".xml");
                }
            }
        }

        private static XmlDocument Load(string language) {
            XmlDocument document = new XmlDocument();
            document.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "resources", "langs", "mkb_" + language + ".xml"));
            return document;
        }
    }
}
