/*
 * Reads a driver settings file into objects, keeping only the model attribute of its options
 * element. It appends a closing driver tag to the file text before XML deserialization. Any read
 * or parse failure is logged and returns null.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using Garranix.Classes;

namespace Garranix.Tools
{
    public class TecOptions
    {
        [XmlAttribute("model")]
        public string Model { get; set; }

        public TecOptions()
        {

        }
    }

    [XmlRoot("driver")]
    public class TecSettings
    {
        [XmlElement("options")]
        public TecOptions Options { get; set; }

        public static TecSettings Load(string sImportFile)
        {
            try
            {
                string xml = File.ReadAllText(sImportFile) + "</driver>";
                using (var reader = new StringReader(xml))
                {
                    var xs = new XmlSerializer(typeof(TecSettings));
                    return (TecSettings)xs.Deserialize(reader);
                }
            }
            catch (Exception ex)
            {
                TheLog.WriteLine("Failed to parse Tec settings: {0}", ex);
                return null;
            }
        }
    }
}
