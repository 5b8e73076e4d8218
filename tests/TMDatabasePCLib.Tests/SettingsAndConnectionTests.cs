/*
 * Checks how DatabasePCConnection builds its connection strings from the SqlServer element of
 * TM6Common.xml in a temporary application-data folder, and how it opens, keeps and closes its
 * server connection. The server name is static state, read again by the constructor or by
 * RefreshServerDBSource.
 */
using System.Data;
using System.Data.SqlClient;
using System.IO;
using Xunit;

namespace TMDatabasePCLib.Tests
{
    public class SettingsAndConnectionTests
    {
        [Fact]
        public void ConnectionStringsTakeTheServerFromTheSettingsFile()
        {
            using (TempAppData appData = new TempAppData())
            {
                File.WriteAllText(Path.Combine(appData.Folder, "TM6Common.xml"),
                    "<TM6Common><SqlServer>srv7\\INST</SqlServer></TM6Common>");

                // the constructor rereads the settings
                new DatabasePCConnection().Dispose();

                Assert.Equal("srv7\\INST", DatabasePCConnection.ServerDBSource);
                // The server string logs in as timemaster to TmwIPTerm, while the master string
                // uses integrated security.
                SqlConnectionStringBuilder server = new SqlConnectionStringBuilder(DatabasePCConnection.ServerConnectionString);
                Assert.Equal("srv7\\INST", server.DataSource);
                Assert.Equal("TmwIPTerm", server.InitialCatalog);
                Assert.Equal("timemaster", server.UserID);
                SqlConnectionStringBuilder master = new SqlConnectionStringBuilder(DatabasePCConnection.MasterDatabaseConnectionString);
                Assert.True(master.IntegratedSecurity);
                Assert.Equal("master", master.InitialCatalog);
            }
        }

        [Fact]
        public void MissingOrCorruptSettingsFileMeansLocalhost()
        {
            using (TempAppData appData = new TempAppData())
            {
                // With no settings file, the server falls back to localhost.
                DatabasePCConnection.RefreshServerDBSource();
                Assert.Equal("localhost", DatabasePCConnection.ServerDBSource);

                // Truncated XML also gives localhost, and no exception reaches the caller.
                File.WriteAllText(Path.Combine(appData.Folder, "TM6Common.xml"), "<TM6Common><SqlServer>");
                DatabasePCConnection.RefreshServerDBSource();
                Assert.Equal("localhost", DatabasePCConnection.ServerDBSource);
            }
        }

        [Fact]
        public void ConnectionIsOpenedKeptAndClosed()
        {
            Server.NewTmwIPTerm();
            DatabasePCConnection connection = new DatabasePCConnection();

            connection.OpenServerConnection();
            // Opening an already open connection is allowed and leaves it open.
            connection.OpenServerConnection();
            Assert.Equal(ConnectionState.Open, connection.ServerConn.State);
            connection.KeepServerConnectionOpen = true;
            Assert.Equal(ConnectionState.Open, connection.ServerConn.State);
            // Setting the flag back to false closes the connection.
            connection.KeepServerConnectionOpen = false;
            Assert.Equal(ConnectionState.Closed, connection.ServerConn.State);

            // a connection opened elsewhere is left open
            connection.ServerConn.Open();
            connection.CloseServerConnection();
            // CloseServerConnection only closes connections that OpenServerConnection opened.
            Assert.Equal(ConnectionState.Open, connection.ServerConn.State);
            connection.OpenServerConnection();
            // Dispose closes the connection whatever opened it.
            connection.Dispose();
            Assert.Equal(ConnectionState.Closed, connection.ServerConn.State);
        }
    }
}
