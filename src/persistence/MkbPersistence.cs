/*
 * Saves and restores an Mkb's settings as XML. Serialize copies the Mkb into the flat
 * MkbPersistence object, turning enumerations into their names, and writes it with XmlSerializer.
 * Deserialize reads that object back and copies it into an existing Mkb, parsing the names back
 * into enumerations in the order the setters need. RegisterFileExtension associates the mkb
 * extension with the running executable.
 */
using System;

using System.Diagnostics; // Debug.WriteLine
using System.Windows;
using System.IO;
using System.Xml.Serialization;
using System.Xml;
using MKB2.src.Utils;
using System.Reflection;

namespace MKB2.src.persistence
{
    /// <summary>
    /// A flat, XML-serializable copy of an Mkb: every property is public with get and set, so
    /// XmlSerializer writes each one as an element, and enumerations are held as strings. Busbox is
    /// nullable, so a file without it can still be read.
    /// </summary>
    public class MkbPersistence
    {
        public double IncomingAngle { get; set; }
        public double? Busbox { get; set; }
        public double OutgoingAngle { get; set; }
        public double MeasureAngle { get; set; }
        public String MeasureDirectionType { get; set; }
        public double Tension { get; set; }
        public double RollWeight { get; set; }
        public String RollWeightType { get; set; }
        public String Storage { get; set; }
        public String BlockPosition { get; set; }
        public double SensorFactor { get; set; }
        public double SensorNominalPower { get; set; }
        public double GainVoltage { get; set; }
    }

    public class PersistenceHelper
    {
        public static string FILEEXTENSION = "mkb";

        /// <summary>
        /// Runs the Windows assoc command to tie .mkb to a file type name, then ftype to make that
        /// type open this assembly's location, with the chosen file passed as %1.
        /// </summary>
        public static void RegisterFileExtension()
        {
            string ftype_ext = "mkb.cylenix.exe";
            string executable = Assembly.GetExecutingAssembly().Location;
            CmdHelper.RunCmdCommand("assoc ." + FILEEXTENSION + "=" + ftype_ext);
            CmdHelper.RunCmdCommand("ftype " + ftype_ext + "=\"" + executable + "\" \"%1\"");
        }

        public void Serialize(string filename, Mkb mkb)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(MkbPersistence));
            MkbPersistence mkbPersistence = new MkbPersistence();

            ConvertMkbToMkbPersistence(mkb, mkbPersistence);

            // FileMode.Create overwrites any existing file of that name.
            FileStream outputFile = new FileStream(filename, FileMode.Create);

            serializer.Serialize(outputFile, mkbPersistence);

            outputFile.Close();
        }

        public void Deserialize(string filename, Mkb mkb)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(MkbPersistence));
            using (FileStream inputFile = new FileStream(filename, FileMode.Open))
            {
                // The reader rejects DTDs and has no resolver, so external entities and resources
                // named in the file are not loaded.
                XmlReader reader = XmlReader.Create(inputFile, new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null });
                MkbPersistence mkbPersistence = (MkbPersistence)serializer.Deserialize(reader);
                // Values are copied into the caller's Mkb rather than into a new one.
                ConvertMkbPersistenceToMkb(mkbPersistence, mkb);
            }
        }

        private void ConvertMkbToMkbPersistence(Mkb mkb, MkbPersistence mkbPersistence)
        {
            // The angles are stored as their plain values, not as the objects that wrap them.
            mkbPersistence.IncomingAngle = mkb.IncomingAngle.Value;
            mkbPersistence.OutgoingAngle = mkb.OutgoingAngle.Value;
            mkbPersistence.MeasureAngle = mkb.MeasureAngle.Value;
            mkbPersistence.MeasureDirectionType = mkb.MeasureDirectionType.ToString();
            mkbPersistence.Tension = mkb.Tension;
            mkbPersistence.RollWeight = mkb.RollWeight;
            mkbPersistence.RollWeightType = mkb.RollWeightType.ToString();
            mkbPersistence.Storage = mkb.Storage.ToString();
            mkbPersistence.BlockPosition = mkb.BlockPosition.ToString();
            mkbPersistence.SensorFactor = mkb.SensorFactor;
            mkbPersistence.SensorNominalPower = mkb.SensorNominalPower;
            mkbPersistence.GainVoltage = mkb.GainVoltage;
            mkbPersistence.Busbox = mkb.Busbox;
        }

        private void ConvertMkbPersistenceToMkb(MkbPersistence mkbPersistence, Mkb mkb)
        {
            // Enum.Parse below is case-sensitive and throws if a stored name no longer matches a
            // member.
            mkb.IncomingAngle.Value = mkbPersistence.IncomingAngle;
            mkb.OutgoingAngle.Value = mkbPersistence.OutgoingAngle;
            // The block position goes first, since it may forbid the saved direction; the
            // direction then goes before the angle, since a fixed direction keeps the angle
            // read-only and only Custom lets the saved angle in.
            mkb.BlockPosition = (BlockPosition)Enum.Parse(typeof(BlockPosition), mkbPersistence.BlockPosition);
            mkb.MeasureDirectionType = (MeasureDirectionType)Enum.Parse(typeof(MeasureDirectionType), mkbPersistence.MeasureDirectionType);
            mkb.MeasureAngle.Value = mkbPersistence.MeasureAngle;
            mkb.Tension = mkbPersistence.Tension;
            mkb.RollWeight = mkbPersistence.RollWeight;
            mkb.RollWeightType = (RollWeightType)Enum.Parse(typeof(RollWeightType), mkbPersistence.RollWeightType);
            mkb.Storage = (Storage)Enum.Parse(typeof(Storage), mkbPersistence.Storage);
            mkb.SensorFactor = mkbPersistence.SensorFactor;
            mkb.SensorNominalPower = mkbPersistence.SensorNominalPower;
            mkb.GainVoltage = mkbPersistence.GainVoltage;

            // A file without a Busbox element leaves the Mkb's current Busbox unchanged.
            if (mkbPersistence.Busbox.HasValue)
            {
                mkb.Busbox = mkbPersistence.Busbox.Value;
            }
        }
    }
}
