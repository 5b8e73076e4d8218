/*
 * Keeps a list of device serial numbers, each paired with a terminal ID and an encrypted enable
 * string, and stores it both as an XML file and in the server's tTerminal table. LoadFromXml()
 * reads the file once through XmlSerializer and caches the result in a static field, and
 * LoadNewFromXml clears that cache first. A file that cannot be parsed is logged, deleted and
 * replaced by an empty instance. Callers change the list with AddUniqueDeviceId; WriteToXml() then
 * serializes it and calls SaveToDb, which copies the list into the database inside one
 * transaction. Enable strings are built from the serial number, a fixed module number and the
 * decrypted customer ID, and FreigabePruefen compares their encrypted form with the stored value.
 */
using System;
using System.Data.SqlClient;
using System.Collections.Generic;
using System.Text;
using System.Data;
using System.IO;
using System.Xml.Serialization;
using System.Xml;

using IXSALIA.Logging;
using System.Security.Principal;
using System.Security.AccessControl;


using TMDatabasePCLib;


namespace IXSALIA.Industrial.Timemaster.Common
{
    /// <summary>
    /// Klasse für die Verwaltung der TMplus6-Seriennummern.
    /// Es kann zu einer Seriennummer eine Geräte-ID gespeichert werden.
    /// 
    /// Format in der XML-Datei:
    /// 
    /// &lt;assignedIds&gt;
    /// &lt;item&gt;
    ///     &lt;uniqueDeviceId&gt;499001&lt;/uniqueDeviceId&gt;
    ///     &lt;terminalID&gt;67&lt;/terminalID&gt;
    /// &lt;/item&gt;
    /// &lt;item&gt;
    ///     &lt;uniqueDeviceId&gt;499002&lt;/uniqueDeviceId&gt;
    ///     &lt;terminalID&gt;83&lt;/terminalID&gt;
    /// &lt;/item&gt;
    /// &lt;/assignedIds&gt;
    /// </summary>
    public class DeviceTerminalIDClass
    {

        /// <summary>
        /// These four public file names are fixed strings, and no code in this class reads them;
        /// the class's own XML path comes from GetTerminalIDsXMLFilePath.
        /// </summary>
        public static string TerminalAuthenticationFileDebug
        {
            get { return "TerminalAuthDebug.xml"; }
        }

        public static string TerminalAuthenticationFileFirmware
        {
            get { return "TerminalAuthFirmware.xml"; }
        }

        public static string TerminalAuthenticationFileOld
        {
            get { return "tmplus6authentication.xml"; }
        }

        public static string TerminalAuthenticationFileSynchronization
        {
            get { return "TerminalAuthSync.xml"; }
        }

        internal static string TmPlus6ElvBackdoorFile
        {
            get { return "ED9CA180-4345-4834-8A83-1DD87A877D00.ELV"; }
        }

        /// <summary>
        /// LoadNewFromXml, LoadFromXml(string) and both WriteToXml overloads take this lock, so
        /// those methods never run at the same time. The monitor is reentrant, so LoadNewFromXml
        /// can call LoadFromXml while it already holds the lock.
        /// </summary>
        private static object lockobj = new object();

        /// <summary>
        /// The cache is filled by the first call to LoadFromXml() and reused until LoadNewFromXml
        /// clears it. The overload that takes a path never writes this field, because its local
        /// variable of the same name hides it.
        /// </summary>
        private static DeviceTerminalIDClass valuesFromXml = null;
        /// <summary>
        /// Each read goes through LoadFromXml(), so all callers share the cached instance rather
        /// than getting a copy. Changes made to it are seen by later readers until the cache is
        /// reloaded.
        /// </summary>
        public static DeviceTerminalIDClass ValuesFromXml
        {
            get { return LoadFromXml(); }
        }

        /// <summary>
        /// This stays null until a file supplies items or AddUniqueDeviceId creates the array.
        /// Every method here that reads it treats null as an empty list.
        /// </summary>
        private DeviceTerminalIDItem[] assignedIds = null;
        public DeviceTerminalIDItem[] AssignedIds
        {
            set { assignedIds = value; }
            get { return assignedIds; }
        }

        private string customerID;
        /// <summary>
        /// Gibt die verschlüsselte Kunden-ID zurück bzw. setzt sie.
        /// </summary>
        public string CustomerID
        {
            get { return customerID; }
            // XmlSerializer assigns this property on load, so the decrypted value is derived here
            // rather than read from the file; DecryptedCustomerID has no setter and so is not
            // serialized. An empty decryption result gives 0. A non-numeric result makes
            // Int32.Parse throw, and during LoadFromXml that ends in its catch block, which
            // deletes the file.
            set
            {
                customerID = value;
                string decr_cusromerID = CryptMethods.LicCryptString(customerID);
                if (String.IsNullOrEmpty(decr_cusromerID))
                {
                    decryptedCustomerID = 0;
                }
                else
                {
                    decryptedCustomerID = Int32.Parse(decr_cusromerID);
                }
            }
        }

        /// <summary>
        /// This value is the final XOR operand in GetTerminalFreigabeNr and the only customer field
        /// that Equals compares.
        /// </summary>
        private int decryptedCustomerID = 0;
        public int DecryptedCustomerID
        {
            get { return decryptedCustomerID; }
        }

        /// <summary>
        /// This field must stay above terminalModulStr4. Static fields initialize in textual order
        /// and GetTerminalModulStr reads this value, so reordering the two would build the suffix
        /// from 0 instead of 218.
        /// </summary>
        private static int terminalModul = 218;
        /// <summary>
        /// This four-character suffix is appended in GetTerminalFreigabeStr.
        /// </summary>
        private static string terminalModulStr4 = DeviceTerminalIDClass.GetTerminalModulStr();

        public static DeviceTerminalIDClass LoadNewFromXml()
        {
            // Clearing and reloading under the same lock stops another thread's
            // LoadFromXml(string) from running between the reset and the reload.
            lock (lockobj)
            {
                valuesFromXml = null;
                return LoadFromXml();
            }
        }

        /// <summary>
        /// Tries a full deserialization of the current XML file. A missing file, an unreadable
        /// stream or malformed XML all give false. Unlike LoadFromXml, this method neither caches
        /// the result nor deletes a bad file.
        /// </summary>
        public static bool CheckConsistency()
        {
            string filename = GetTerminalIDsXMLFilePath();
            XmlSerializer serializer = new XmlSerializer(typeof(DeviceTerminalIDClass));

            try
            {
                using (Stream reader = new FileStream(filename, FileMode.Open, FileAccess.Read))
                {
                    serializer.Deserialize(reader);
                    return true;
                }
            }
            catch
            {
                return false;
            }
        }


        /// <summary>
        /// Compares the given item with the cached entry that has the same serial, so writes made
        /// since the cache was filled are not seen unless LoadNewFromXml ran. It returns true when
        /// the terminal ID or enable string differs, and also when no entry has that serial. Only
        /// the first matching entry is checked.
        /// </summary>
        public static bool EntryHasChangedForTerminal(DeviceTerminalIDItem terminalItem)
        {
            DeviceTerminalIDClass origClass = DeviceTerminalIDClass.LoadFromXml();
            DeviceTerminalIDItem[] origItems = origClass.AssignedIds ?? new DeviceTerminalIDItem[0];
            foreach(DeviceTerminalIDItem origItem in origItems)
            {
                if(origItem.UniqueDeviceId.Equals(terminalItem.UniqueDeviceId))
                {
                    if (origItem.TerminalID != terminalItem.TerminalID ||
                        !origItem.TerminalEnableString.Equals(terminalItem.TerminalEnableString))
                        return true;
                    else
                        return false;
                }
            }
            return true;
        }


        /// <summary>
        /// Liest die gespeicherten Geräte-ID-Zuordnungen ein.
        /// </summary>
        /// <returns></returns>
        public static DeviceTerminalIDClass LoadFromXml()
        {
            // A failed or missing file also caches an instance, an empty one, so the file is not
            // read again until LoadNewFromXml clears the cache.
            if (valuesFromXml == null)
            {
                valuesFromXml = LoadFromXml(DeviceTerminalIDClass.GetTerminalIDsXMLFilePath());
            }
            return valuesFromXml;
        }

        /// <summary>
        /// Liest die gespeicherten Geräte-ID-Zuordnungen ein.
        /// </summary>
        /// <returns></returns>
        public static DeviceTerminalIDClass LoadFromXml(string filePath)
        {


            DeviceTerminalIDClass valuesFromXml;

            lock (lockobj)
            {
                // A missing file returns a new empty instance and logs no error; only existing
                // files go through the deserialize-or-delete path.
                if (File.Exists(filePath))
                {
                    try
                    {
                        XmlSerializer serializer = new XmlSerializer(typeof(DeviceTerminalIDClass));
                        // FileShare.Read lets other readers open the file at the same time but
                        // refuses opens for writing until this stream is closed.
                        using (FileStream fileStream = new FileStream(filePath,
                            FileMode.Open, FileAccess.Read, FileShare.Read))
                        {
                            using (TextReader reader = new StreamReader(fileStream))
                            {

                                valuesFromXml = (DeviceTerminalIDClass)serializer.Deserialize(reader);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Logger.AddExceptionToLog(ex);
                        Logger.AddErrorToLog(String.Format("DeviceTerminalIDClass.LoadFromXml: {0} kann nicht gelesen werden. " +
                            "Standardwerte werden verwendet.", filePath));
                        // Any failure, including a parse error or a non-numeric decrypted customer
                        // ID, replaces the result with defaults: no items and a decrypted customer
                        // ID of 0.
                        valuesFromXml = new DeviceTerminalIDClass();


                        // The file is deleted so that the next load takes the missing-file branch.
                        // If the delete fails, that is only logged and the defaults are still
                        // returned.
                        if (File.Exists(filePath))
                        {
                            Logger.AddErrorToLog(String.Format("Koruppte Datei {0} wird gelöscht.", filePath));
                            try
                            {
                                File.Delete(filePath);
                            }
                            catch (Exception ex2)
                            {
                                Logger.AddExceptionToLog(ex2, true, false);
                            }
                        }

                    }
                    return valuesFromXml;
                }
                else
                {
                    Logger.AddToLog(filePath + " existierte noch nicht. Standardwerte werden verwendet.");
                    return new DeviceTerminalIDClass();
                }
            }
        }

        /// <summary>
        /// Reads the given file directly, bypassing the cache and leaving a bad file in place.
        /// Unlike LoadFromXml, it returns null on any failure, so callers must check the result.
        /// </summary>
        public static DeviceTerminalIDClass ReadFromXml(string filename)
        {
            DeviceTerminalIDClass deviceTerminalIDClass = null;
            try
            {
                XmlSerializer serializer = new XmlSerializer(typeof(DeviceTerminalIDClass));
                using (TextReader reader = new StreamReader(filename))
                {

                    deviceTerminalIDClass = (DeviceTerminalIDClass)serializer.Deserialize(reader);

                }
            }
            catch
            {
                Logger.AddErrorToLog(String.Format("DeviceTerminalIDClass.ReadFromXml: {0} kann nicht gelesen werden.", filename));
            }

            return deviceTerminalIDClass;
        }


        /// <summary>
        /// Findet für eine gegebene Seriennummer die zugeordnete Geräte-ID.
        /// 
        /// </summary>
        /// <param name="seriennummer">Zu suchende Seriennummer</param>
        /// <returns>Null, falls die Seriennummer nicht vorhanden ist, sonst
        /// das Element, das der Seriennummer entspricht.
        /// </returns>
        public DeviceTerminalIDItem GetUniqueDeviceId(
            string seriennummer)
        {
            // A linear scan with ordinal string equality, so "0499001" and "499001" count as
            // different serials. If the list holds duplicates, the first match wins.
            DeviceTerminalIDItem deviceTerminalIDItem = null;

            if (assignedIds != null)
            {
                foreach (DeviceTerminalIDItem idx in assignedIds)
                {
                    if (idx.UniqueDeviceId.Equals(seriennummer))
                    {
                        deviceTerminalIDItem = idx;
                        break;
                    }
                }
            }

            return deviceTerminalIDItem;
        }

        /// <summary>
        /// Fügt der Liste eine Seriennummer/Geräte-ID-Zuordnung
        /// oder ändert die Geräte-ID, falls es die Zuordnung bereits gab.
        /// </summary>
        /// <param name="seriennummer">Seriennummer des Gerätes</param>
        /// <param name="deviceID">Geräte-ID des Modells</param>
        /// <returns>Das neue oder geänderte Terminal</returns>
        public DeviceTerminalIDItem AddUniqueDeviceId(
            string seriennummer, int deviceID)
        {
            // The old array is kept so that a new entry can be appended by copying it into an
            // array one element longer. The list therefore stays in insertion order, which Equals
            // depends on.
            DeviceTerminalIDItem[] tmpItems = assignedIds;

            // An existing entry is updated in place and keeps its enable string. A new entry
            // starts with String.Empty as its enable string. Nothing is written to disk here.
            DeviceTerminalIDItem newItem = GetUniqueDeviceId(seriennummer);
            if (newItem == null)
            {
                // gab es noch nicht
                newItem = new DeviceTerminalIDItem();
                newItem.UniqueDeviceId = seriennummer;
                newItem.TerminalID = deviceID;

                // Example: with three existing items the new array has length 4 and the new item
                // goes to index 3; with no items it becomes the only element, at index 0.
                int insertIndex = 0;
                if (tmpItems != null)
                {
                    assignedIds = new DeviceTerminalIDItem[tmpItems.Length + 1];
                    tmpItems.CopyTo(assignedIds, 0);
                    insertIndex = tmpItems.Length;
                }
                else
                {
                    assignedIds = new DeviceTerminalIDItem[1];
                    insertIndex = 0;
                }

                assignedIds[insertIndex] = newItem;
            }
            else
            {
                //gab es schon, also die Geräte-ID korrigieren
                newItem.TerminalID = deviceID;
            }

            return newItem;
        }


        /// <summary>
        /// Berechnet den korrekten Wert für die Freischaltung anhand
        /// der Seriennummer
        /// </summary>
        /// <param name="uniqueDeviceID">Die Seriennummer</param>
        /// <returns>Die Freischaltung als String</returns>
        public string CalculateCorrectTerminalEnableString(int uniqueDeviceID)
        {
            // Returns the plain enable string. Stored TerminalEnableString values are only
            // compared after CryptMethods.CryptString, as FreigabePruefen shows.
            int terminalFreigabeNummer = GetTerminalFreigabeNr(uniqueDeviceID);
            return GetTerminalFreigabeStr(terminalFreigabeNummer);
        }


        /// <summary>
        /// Prüft, ob die Freigabe-Datenzeile passend zur Seriennummer ist
        /// </summary>
        /// <returns></returns>
        public bool FreigabePruefen(DeviceTerminalIDItem item)
        {
            int terminalUniqueDeviceID;
            try
            {
                // A serial that is not a valid Int32, including an empty or null one, is checked
                // as serial 0 instead of failing.
                terminalUniqueDeviceID = Int32.Parse(item.UniqueDeviceId);
            }
            catch
            {
                terminalUniqueDeviceID = 0;
            }

            int terminalFreigabeNummer = GetTerminalFreigabeNr(terminalUniqueDeviceID);
            string terminalEnableString = GetTerminalFreigabeStr(terminalFreigabeNummer);

            // The stored enable string is kept in encrypted form, so the computed value is
            // encrypted before the ordinal comparison. The result also depends on
            // decryptedCustomerID, so assigning a different CustomerID changes which items pass.
            string encryptedEnableStr = CryptMethods.CryptString(terminalEnableString);
            return encryptedEnableStr.Equals(item.TerminalEnableString);
        }


        /// <summary>
        /// Schreibt die Geräte-ID-Zuordnungen als XML.
        /// </summary>
        /// <returns>Null, falls es einen Xml-Fehler bzw. E/A Fehler gab, sonst der Pfad.</returns>
        public string WriteToXml()
        {
            lock (lockobj)
            {
                try
                {
                    // Uses the flash path only when the file already exists there; otherwise the
                    // file is created or overwritten under AppDataPath.
                    string filePath = GetTerminalIDsXMLFilePath();

                    using (TextWriter writer = new StreamWriter(filePath))
                    {
                        XmlSerializer serializer = new XmlSerializer(typeof(DeviceTerminalIDClass));
                        serializer.Serialize(writer, this);
                        // SaveToDb runs while the writer is still open. If it throws, the
                        // exception is logged and null is returned, but disposing the writer still
                        // flushes the XML to the file. The static cache is not updated here.
                        SaveToDb();
                    }
                    return filePath;

                }
                catch (Exception ex)
                {
                    Logger.AddExceptionToLog(ex);
                    return null;
                }
            }
        }

        /// <summary>
        /// Schreibt die Geräte-ID-Zuordnungen als XML.
        /// </summary>
        /// <returns>False, falls es einen Xml-Fehler bzw. E/A Fehler gab, sonst true.</returns>
        public bool WriteToXml(string filePath)
        {
            lock (lockobj)
            {
                try
                {
                    // Same serialization as WriteToXml(), but to a path the caller chooses and
                    // without updating the database. StreamWriter truncates an existing file.
                    using (TextWriter writer = new StreamWriter(filePath))
                    {
                        XmlSerializer serializer = new XmlSerializer(typeof(DeviceTerminalIDClass));
                        serializer.Serialize(writer, this);
                    }
                    return true;
                }
                catch (Exception ex)
                {
                    Logger.AddExceptionToLog(ex);
                    return false;
                }
            }
        }

        /// <summary>
        /// Equality uses the decrypted customer ID and compares the item lists element by element
        /// in order, so the same items in a different order are unequal. The encrypted CustomerID
        /// text itself is not compared. Objects of another type fall back to reference equality.
        /// </summary>
        public override bool Equals(object obj)
        {

            DeviceTerminalIDClass other = obj as DeviceTerminalIDClass;

            if (other == null)
            {
                return base.Equals(obj);
            }


            if (this.decryptedCustomerID != other.decryptedCustomerID)
                return false;

            if (this.assignedIds == null && other.assignedIds != null)
                return false;

            if (this.assignedIds != null && other.assignedIds == null)
                return false;

            // Reaching this line means both lists are null, since the mixed-null cases returned
            // above.
            if (this.assignedIds == null)
                return true;

            if (this.assignedIds.Length != other.assignedIds.Length)
                return false;

            for (int i = 0; i < this.assignedIds.Length; i++)
            {
                if (!this.assignedIds[i].Equals(other.assignedIds[i]))
                    return false;
            }

            return true;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        /// <summary>
        /// Copies assignedIds into tTerminal. Rows whose serial matches no item with a valid enable
        /// string are deleted. Then every item with a non-empty serial updates its row, or inserts
        /// a new one with UpdateID 0. All changes run in one transaction, which is rolled back and
        /// the exception rethrown on failure; the connection is closed and disposed in every case.
        /// </summary>
        public void SaveToDb()
        {
            // Datenbankverbindung aufbauen:
            DatabasePCConnection con = new DatabasePCConnection();


            try
            {

                con.OpenServerConnection();

                // Transaktion beginnen:
                using (SqlTransaction dbTransaction = con.ServerConn.BeginTransaction())
                {

                    try
                    {
                        using (SqlCommand dbCommand = con.ServerConn.CreateCommand())
                        {
                            dbCommand.Transaction = dbTransaction;

                            // Datenmenge und DataAdapter Erstellung:
                            dbCommand.CommandText =
                                "SELECT uniqueDeviceID, TerminalID, TerminalEnableString, UpdateID FROM " + DatabasePCConnection.ServerSchemaName + ".tTerminal";

                            // SqlCommandBuilder derives the UPDATE, INSERT and DELETE statements
                            // from the SELECT, which works only if the selected columns include a
                            // primary key or unique column of the table.
                            SqlDataAdapter da = new SqlDataAdapter(dbCommand);
                            SqlCommandBuilder cb = new SqlCommandBuilder(da);
                            da.UpdateCommand = cb.GetUpdateCommand();
                            da.InsertCommand = cb.GetInsertCommand();
                            da.DeleteCommand = cb.GetDeleteCommand();

                            DataSet ds = new DataSet();
                            // FillSchema loads column types and key information before Fill loads
                            // the rows.
                            da.FillSchema(ds, SchemaType.Source);

                            da.Fill(ds, "tTerminal");

                            DataTable table = ds.Tables["tTerminal"];


                            // Setting the key on uniqueDeviceID is what lets Rows.Find look up a
                            // row by serial in the second pass.
                            table.PrimaryKey = new DataColumn[] { ds.Tables["tTerminal"].Columns["uniqueDeviceID"] };
                            DeviceTerminalIDItem[] savedIds = assignedIds ?? new DeviceTerminalIDItem[0];

                            // Rows loaded by Fill are Unchanged, so Delete only marks them and the
                            // collection is not modified during this loop. The flag deleted
                            // becomes true when some item passing FreigabePruefen has the same
                            // numeric serial as the row; only rows where it stays false are
                            // deleted.
                            foreach (DataRow row in table.Rows)
                            {
                                bool deleted = false;
                                foreach (DeviceTerminalIDItem item in savedIds)
                                {
                                    if (FreigabePruefen(item))
                                    {
                                        // Serials are compared as numbers, so a stored "0499001"
                                        // matches row 499001. The cast expects the column to hold
                                        // an int.
                                        if ((int)row["uniqueDeviceID"] == Int32.Parse(item.UniqueDeviceId))
                                        {
                                            deleted = true;
                                        }
                                            
                                    }
                                }

                                if (!deleted)
                                {
                                    row.Delete();
                                }
                            }

                            // This second pass does not call FreigabePruefen: every item with a
                            // non-empty serial is written, whether or not its enable string checks
                            // out.
                            foreach (DeviceTerminalIDItem item in savedIds)
                            {
                                if (!String.IsNullOrEmpty(item.UniqueDeviceId))
                                {
                                    // Int32.Parse throws on a non-numeric serial, which aborts the
                                    // whole save through the rollback below.
                                    DataRow row = table.Rows.Find(Int32.Parse(item.UniqueDeviceId));
                                    if (row != null)
                                    {
                                        row["TerminalID"] = item.TerminalID;
                                        row["TerminalEnableString"] = item.TerminalEnableString;
                                    }
                                    else
                                    {
                                        DataRow rn = table.NewRow();
                                        rn["uniqueDeviceID"] = Int32.Parse(item.UniqueDeviceId);
                                        rn["TerminalID"] = item.TerminalID;
                                        rn["TerminalEnableString"] = item.TerminalEnableString;
                                        // New rows start with UpdateID 0; rows that already exist
                                        // keep their UpdateID.
                                        rn["UpdateID"] = 0;
                                        table.Rows.Add(rn);
                                    }
                                }
                            }
                            // Update sends the deletes, updates and inserts in one call and
                            // returns the number of rows affected.
                            int updated = da.Update(table);
                            Logger.AddToLog("Updated Terminal-Einträge: " + updated.ToString());

                        }

                        dbTransaction.Commit();
                    }
                    catch (Exception e)
                    {
                        Logger.AddExceptionToLog(e);
                        // Rolls back, then rethrows so that WriteToXml() sees the failure; the
                        // finally block below still closes the connection.
                        dbTransaction.Rollback();
                        throw;
                    }
                }
            }
            finally
            {
                con.CloseServerConnection();
                con.Dispose();
            }


        }



        /// <summary>
        /// Example: 218 ^ 937 = 883, which gives "0883". The prefix adds only one character, so the
        /// result has four characters only because the XOR result has three digits.
        /// </summary>
        private static string GetTerminalModulStr()
        {
            // Modul ID ^ Xor Key & 0Char
            // XOR Key = 937 ( Built-In )
            int convertedTerminalModul = terminalModul ^ 937;
            // 0Char + Number as String => make String up to 4 length
            return '0' + convertedTerminalModul.ToString();
        }

        /// <summary>
        /// Pfad zu einer Datei mit Seriennummern / IDs von TMplus6-Terminals.
        /// Format der Datei siehe Klasse DeviceTerminalIDClass.
        /// </summary>
        private static string GetTerminalIDsXMLFilePath()
        {

            // Prefers the file on the flash path when it exists there. Otherwise the AppData path
            // is returned whether or not a file exists, so new files are created there.
            string xfile = Path.Combine(TM6Common.NandFlashPath, "tmplus6TerminalIDs.xml");
            if (!File.Exists(xfile))
            {
                xfile = Path.Combine(TM6Common.AppDataPath, "tmplus6TerminalIDs.xml");
            } 

            return xfile;
        }


        public int GetTerminalFreigabeNr(int terminalSeriennummer)
        {
            // The module term is 218 << 8 = 55808. The arithmetic is int; in the default unchecked
            // mode, a sum above Int32.MaxValue wraps to a negative number, which
            // GetTerminalFreigabeStr then formats with a minus sign.
            int uniqueDevice = terminalSeriennummer ^ 647837;
            uniqueDevice = (uniqueDevice + (terminalModul << 8)) ^ decryptedCustomerID;
            return uniqueDevice;
        }

        private string GetTerminalFreigabeStr(int freigabeNummer)
        {
            // Pads to eight characters and appends the four-character module string, giving twelve
            // characters that are then reordered. Example: 12345 becomes "000123450883" and then
            // "80BG23P5C803".
            string strFreigabeNummer = freigabeNummer.ToString();
            while (strFreigabeNummer.Length < 8)
            {
                strFreigabeNummer = '0' + strFreigabeNummer;
            }

            strFreigabeNummer = strFreigabeNummer + terminalModulStr4;
            StringBuilder sbFreigabeNummer = new StringBuilder();
            // Positions 0 and 10 trade places. The characters at 2, 3, 6 and 8 are shifted by 18,
            // 22, 28 and 19, so a digit 0 to 9 becomes a letter in B-K, F-O, L-U or C-L. The
            // output always has twelve characters. A negative number keeps its minus sign inside
            // the padded text, and a number longer than eight characters is not cut, so these
            // fixed positions then pick different characters.
            sbFreigabeNummer.Append(strFreigabeNummer[10]);
            sbFreigabeNummer.Append(strFreigabeNummer[1]);
            sbFreigabeNummer.Append((char)(((byte)strFreigabeNummer[2]) + 18));
            sbFreigabeNummer.Append((char)(((byte)strFreigabeNummer[3]) + 22));
            sbFreigabeNummer.Append(strFreigabeNummer[4]).Append(strFreigabeNummer[5]);
            sbFreigabeNummer.Append((char)(((byte)strFreigabeNummer[6]) + 28));
            sbFreigabeNummer.Append(strFreigabeNummer[7]);
            sbFreigabeNummer.Append((char)(((byte)strFreigabeNummer[8]) + 19));
            sbFreigabeNummer.Append(strFreigabeNummer[9]);
            sbFreigabeNummer.Append(strFreigabeNummer[0]);
            sbFreigabeNummer.Append(strFreigabeNummer[11]);

            return sbFreigabeNummer.ToString();


        }

    }

    /// <summary>
    /// Item für ein Seriennummer/TerminalID-Paar
    /// Wird nur für DeviceTerminalIDClass benutzt!
    /// </summary>
    public class DeviceTerminalIDItem
    {
        /// <summary>
        /// Holds the encrypted enable string as read from XML. Like uniqueDeviceId it starts as
        /// String.Empty, so Equals has a non-null string to call on unless a setter stores null.
        /// </summary>
        private string terminalEnableString = String.Empty;

        private int terminalID = 0;
        public int TerminalID
        {
            get { return terminalID; }
            set { terminalID = value; }
        }

        private string uniqueDeviceId = String.Empty;
        public string UniqueDeviceId
        {
            get { return uniqueDeviceId; }
            set { uniqueDeviceId = value; }
        }

        public string TerminalEnableString
        {
            get { return terminalEnableString; }
            set { terminalEnableString = value; }
        }

        /// <summary>
        /// Compares all three fields with ordinal string equality; an argument of another type
        /// falls back to reference equality. DeviceTerminalIDClass.Equals uses this for its
        /// element-by-element list check.
        /// </summary>
        public override bool Equals(object obj)
        {

            DeviceTerminalIDItem other = obj as DeviceTerminalIDItem;

            if (other == null)
            {
                return base.Equals(obj);
            }

            return this.terminalID == other.terminalID &&
                    this.uniqueDeviceId.Equals(other.uniqueDeviceId) &&
                   this.terminalEnableString.Equals(other.terminalEnableString);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        /// <summary>
        /// The enable string is left out of this text.
        /// </summary>
        public override string ToString()
        {
            return "ID: " + terminalID + ", Seriennummer: " + uniqueDeviceId;
        }

    }


}
