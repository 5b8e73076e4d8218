/*
 * Tests DeviceTerminalIDClass, a registry of device serials with their terminal ids and enable
 * strings, kept as an XML file. File tests run inside TempAppData, which redirects the settings
 * and flash folders to a temporary folder. WriteToXml writes the registry, LoadNewFromXml reads it
 * and caches it for LoadFromXml, and ReadFromXml reads a given path. A missing or corrupt file
 * yields a registry with no entries and customer id 0, and a corrupt file is also deleted.
 */
using System.IO;
using System.Threading;
using IXSALIA.Industrial.Timemaster.Common;
using Xunit;

namespace TMDatabasePCLib.Tests
{
    public class TerminalRegistryXmlTests
    {
        private static DeviceTerminalIDClass TwoTerminals()
        {
            DeviceTerminalIDClass registry = new DeviceTerminalIDClass();
            registry.AddUniqueDeviceId("499001", 67);
            // AddUniqueDeviceId returns the item it added, so the enable string is set on the
            // stored entry itself.
            registry.AddUniqueDeviceId("499002", 83).TerminalEnableString = "not enabled";
            return registry;
        }

        [Fact]
        public void RegistryIsWrittenAndLoadedBack()
        {
            using (TempAppData appData = new TempAppData())
            {
                DeviceTerminalIDClass registry = TwoTerminals();
                // The file lies in the redirected settings folder, so CheckConsistency and the
                // loads below find it.
                Assert.True(registry.WriteToXml(appData.RegistryFile));

                Assert.True(DeviceTerminalIDClass.CheckConsistency());
                DeviceTerminalIDClass loaded = DeviceTerminalIDClass.LoadNewFromXml();
                // Equal compares contents, not instances, while LoadFromXml hands back the very
                // object LoadNewFromXml just cached.
                Assert.Equal(registry, loaded);
                Assert.Same(loaded, DeviceTerminalIDClass.LoadFromXml());
                Assert.Equal(83, loaded.GetUniqueDeviceId("499002").TerminalID);
                // An unknown serial gives null.
                Assert.Null(loaded.GetUniqueDeviceId("499003"));
                Assert.Equal(registry, DeviceTerminalIDClass.ReadFromXml(appData.RegistryFile));

                // Changing one loaded item's TerminalID makes the registries unequal, so equality
                // covers the items' ids.
                loaded.AssignedIds[0].TerminalID = 68;
                Assert.NotEqual(registry, loaded);
            }
        }

        [Fact]
        public void LoadingWhileTheRegistryIsWrittenSeesTheWholeFile()
        {
            using (TempAppData appData = new TempAppData())
            {
                DeviceTerminalIDClass registry = TwoTerminals();
                registry.WriteToXml(appData.RegistryFile);
                Thread writer = new Thread(() =>
                {
                    for (int i = 0; i < 300; i++)
                    {
                        registry.WriteToXml(appData.RegistryFile);
                    }
                });
                writer.Start();
                while (writer.IsAlive)
                {
                    // Every load during the 300 writes must equal the registry; a load that caught
                    // a half-written file would delete it and return defaults, as the corrupt-file
                    // test shows, failing this and the File.Exists check.
                    Assert.Equal(registry, DeviceTerminalIDClass.LoadNewFromXml());
                }
                Assert.True(File.Exists(appData.RegistryFile));
            }
        }

        [Fact]
        public void TerminalFlashFolderComesFirst()
        {
            using (TempAppData appData = new TempAppData())
            {
                TwoTerminals().WriteToXml(appData.RegistryFile);
                Directory.CreateDirectory(TM6Common.NandFlashPath);
                DeviceTerminalIDClass onFlash = new DeviceTerminalIDClass();
                onFlash.AddUniqueDeviceId("700001", 5);
                // The registry in the flash folder is loaded even though one also exists in the
                // settings folder.
                onFlash.WriteToXml(Path.Combine(TM6Common.NandFlashPath, "tmplus6TerminalIDs.xml"));

                Assert.Equal(onFlash, DeviceTerminalIDClass.LoadNewFromXml());
            }
        }

        [Fact]
        public void MissingFileGivesDefaults()
        {
            using (TempAppData appData = new TempAppData())
            {
                // Without a file CheckConsistency is false, the loaded registry has no entries,
                // any entry counts as changed and the customer id is 0, while ReadFromXml returns
                // null instead of defaults.
                Assert.False(DeviceTerminalIDClass.CheckConsistency());
                DeviceTerminalIDClass loaded = DeviceTerminalIDClass.LoadNewFromXml();
                Assert.Null(loaded.AssignedIds);
                Assert.True(DeviceTerminalIDClass.EntryHasChangedForTerminal(new DeviceTerminalIDItem { UniqueDeviceId = "499001" }));
                Assert.Equal(0, loaded.DecryptedCustomerID);
                Assert.Null(DeviceTerminalIDClass.ReadFromXml(appData.RegistryFile));
            }
        }

        [Fact]
        public void CorruptFileIsDeletedAndDefaultsUsed()
        {
            using (TempAppData appData = new TempAppData())
            {
                // The XML stops after the opening tags, so it cannot be parsed.
                File.WriteAllText(appData.RegistryFile, "<DeviceTerminalIDClass><AssignedIds>");
                Assert.False(DeviceTerminalIDClass.CheckConsistency());

                DeviceTerminalIDClass loaded = DeviceTerminalIDClass.LoadNewFromXml();

                Assert.Null(loaded.AssignedIds);
                // The unreadable file is deleted during the load.
                Assert.False(File.Exists(appData.RegistryFile));
            }
        }

        [Fact]
        public void AddingAKnownSerialChangesItsId()
        {
            DeviceTerminalIDClass registry = TwoTerminals();

            // Re-adding a known serial updates that entry in place: still two entries, the same
            // object, the new id, the old enable string.
            DeviceTerminalIDItem item = registry.AddUniqueDeviceId("499002", 90);

            Assert.Equal(2, registry.AssignedIds.Length);
            Assert.Same(registry.AssignedIds[1], item);
            Assert.Equal(90, item.TerminalID);
            Assert.Equal("not enabled", item.TerminalEnableString);
        }

        [Fact]
        public void EntryHasChangedComparesWithTheFile()
        {
            using (TempAppData appData = new TempAppData())
            {
                TwoTerminals().WriteToXml(appData.RegistryFile);
                DeviceTerminalIDClass.LoadNewFromXml();

                // Only an entry matching the written one in serial, id and enable string counts as
                // unchanged; a different id, a different enable string or an unknown serial each
                // count as changed.
                Assert.False(DeviceTerminalIDClass.EntryHasChangedForTerminal(
                    new DeviceTerminalIDItem { UniqueDeviceId = "499001", TerminalID = 67 }));
                Assert.True(DeviceTerminalIDClass.EntryHasChangedForTerminal(
                    new DeviceTerminalIDItem { UniqueDeviceId = "499001", TerminalID = 68 }));
                Assert.True(DeviceTerminalIDClass.EntryHasChangedForTerminal(
                    new DeviceTerminalIDItem { UniqueDeviceId = "499002", TerminalID = 83, TerminalEnableString = "other" }));
                Assert.True(DeviceTerminalIDClass.EntryHasChangedForTerminal(
                    new DeviceTerminalIDItem { UniqueDeviceId = "499009", TerminalID = 67 }));
            }
        }

        [Fact]
        public void WrongEnableStringIsRejected()
        {
            DeviceTerminalIDClass registry = new DeviceTerminalIDClass();
            // CustomerID holds the output of LicCryptString, not the plain number.
            registry.CustomerID = CryptMethods.LicCryptString("4711");

            // FreigabePruefen returns false for a non-matching enable string, for none at all, and
            // for a serial that is not a number.
            Assert.False(registry.FreigabePruefen(new DeviceTerminalIDItem { UniqueDeviceId = "499001", TerminalEnableString = "12345678ABCD" }));
            Assert.False(registry.FreigabePruefen(new DeviceTerminalIDItem { UniqueDeviceId = "499001" }));
            Assert.False(registry.FreigabePruefen(new DeviceTerminalIDItem { UniqueDeviceId = "no number", TerminalEnableString = "x" }));
        }

        [Fact]
        public void CustomerIdIsStoredEncrypted()
        {
            using (TempAppData appData = new TempAppData())
            {
                DeviceTerminalIDClass registry = new DeviceTerminalIDClass();
                registry.CustomerID = CryptMethods.LicCryptString("4711");
                Assert.Equal(4711, registry.DecryptedCustomerID);
                // The plain number appears neither in the property nor in the written file, yet
                // loading decrypts it back.
                Assert.DoesNotContain("4711", registry.CustomerID);

                registry.WriteToXml(appData.RegistryFile);
                Assert.Equal(4711, DeviceTerminalIDClass.LoadNewFromXml().DecryptedCustomerID);
                Assert.DoesNotContain("4711", File.ReadAllText(appData.RegistryFile));

                // An empty CustomerID reads as 0, as with a missing file.
                registry.CustomerID = string.Empty;
                Assert.Equal(0, registry.DecryptedCustomerID);
            }
        }
    }
}
