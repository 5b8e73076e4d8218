using System;
using System.IO;
using System.Xml.Serialization;

using IXSALIA.Logging;

namespace IXSALIA.Industrial.Timemaster.Common
{
    /// <summary>
    /// Die bei der Installation gespeicherten Einstellungen.
    /// 
    /// Format der Datei TM6Common.xml im Ordner AppDataPath:
    /// 
    /// &lt;TM6Common&gt;
    ///     &lt;SqlServer&gt;localhost&lt;/SqlServer&gt;
    /// &lt;/TM6Common&gt;
    /// </summary>
    public class TM6Common
    {
        /// <summary>
        /// Ordner der installierten Einstellungen (und der Terminal-IDs des PCs).
        /// </summary>
        public static string AppDataPath = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "IXSALIA", "Timemaster");

        /// <summary>
        /// Ordner im Flash-Speicher eines Terminals; wird vor AppDataPath durchsucht.
        /// </summary>
        public static string NandFlashPath = Path.DirectorySeparatorChar + "NandFlash";

        public static string SettingsFileName
        {
            get { return "TM6Common.xml"; }
        }

        private string sqlServer = "localhost";
        /// <summary>
        /// Der SQL-Server, wie er als Data Source im Verbindungsstring steht (z.B. "localhost" oder "server\SQLEXPRESS").
        /// </summary>
        public string SqlServer
        {
            get { return sqlServer; }
            set { sqlServer = value; }
        }

        /// <summary>
        /// Liest die Einstellungen neu aus der Datei. Fehlt sie oder ist sie nicht lesbar, werden Standardwerte verwendet.
        /// </summary>
        public static TM6Common LoadNewFromXml()
        {
            string filePath = Path.Combine(AppDataPath, SettingsFileName);
            if (!File.Exists(filePath))
            {
                return new TM6Common();
            }

            try
            {
                XmlSerializer serializer = new XmlSerializer(typeof(TM6Common));
                using (TextReader reader = new StreamReader(filePath))
                {
                    return (TM6Common)serializer.Deserialize(reader);
                }
            }
            catch (Exception ex)
            {
                Logger.AddExceptionToLog(ex);
                Logger.AddErrorToLog(String.Format("TM6Common.LoadNewFromXml: {0} kann nicht gelesen werden. " +
                    "Standardwerte werden verwendet.", filePath));
                return new TM6Common();
            }
        }
    }
}
