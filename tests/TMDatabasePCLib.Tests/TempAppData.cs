using System;
using System.IO;
using IXSALIA.Industrial.Timemaster.Common;
using TMDatabasePCLib;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TMDatabasePCLib.Tests
{
    /// <summary>
    /// Points the installed settings folder and the terminal's flash folder at a new temporary
    /// folder, and puts them back (with the connection strings) when disposed.
    /// </summary>
    public sealed class TempAppData : IDisposable
    {
        private readonly string oldAppData = TM6Common.AppDataPath;
        private readonly string oldNandFlash = TM6Common.NandFlashPath;

        public string Folder { get; } = Path.Combine(Path.GetTempPath(), "tmdb-" + Guid.NewGuid().ToString("N"));

        public TempAppData()
        {
            Directory.CreateDirectory(Folder);
            TM6Common.AppDataPath = Folder;
            TM6Common.NandFlashPath = Path.Combine(Folder, "NandFlash");
        }

        public string RegistryFile => Path.Combine(Folder, "tmplus6TerminalIDs.xml");

        public void Dispose()
        {
            TM6Common.AppDataPath = oldAppData;
            TM6Common.NandFlashPath = oldNandFlash;
            DatabasePCConnection.RefreshServerDBSource();
            DeviceTerminalIDClass.LoadNewFromXml();
            Directory.Delete(Folder, true);
        }
    }
}
