/*
 * Holds the SQL Server connection settings and one SqlConnection per instance, with a flag-driven
 * scheme for opening and closing it. The static connection strings are built from ServerDBSource,
 * which is read through TM6Common.LoadNewFromXml, and RefreshServerDBSource rebuilds them all.
 * Each instance tracks whether it opened its connection itself: OpenServerConnection opens only
 * when that flag is clear, and CloseServerConnection closes only when it is set. Turning
 * KeepServerConnectionOpen off closes the connection at once, and Dispose closes it once.
 */
namespace TMDatabasePCLib
{
    #region Using Directives

    using System;
    using System.Data;
    using System.Data.SqlClient;

    #endregion Using Directives

    public class DatabasePCConnection
    {
        public static string ServerDatabaseName = "TmwIPTerm";
        public static string ServerSchemaName = "TimeMaster";
        /// <summary>
        /// This is evaluated once, when the type is first used; picking up a later change requires
        /// RefreshServerDBSource.
        /// </summary>
        public static string ServerDBSource = IXSALIA.Industrial.Timemaster.Common.TM6Common.LoadNewFromXml().SqlServer;
        public static string ServerLoginUsername = "timemaster";

        /// <summary>
        /// These strings are concatenated from the values above when the type is initialized, so
        /// changing ServerDBSource alone does not update them.
        /// </summary>
        public static string CreateDatabaseConnectionString = "Data Source=" + ServerDBSource + "; Integrated Security=True";
        public static string MasterDatabaseConnectionString = "Data Source=" + ServerDBSource + "; Integrated Security=True; Initial Catalog=master";
        public static string TmwIPTermDatabaseConnectionString = "Data Source=" + ServerDBSource + "; Integrated Security=True; Initial Catalog=" + ServerDatabaseName;
        public static string MasterDatabaseAsTimemasterUserConnectionString = "Data Source=" + ServerDBSource + "; Initial Catalog=master; User ID = " + ServerLoginUsername +"; Password = YOUR_PASSWORD";
        public static string ServerConnectionString = "Data Source=" + ServerDBSource + "; Initial Catalog=" + ServerDatabaseName + "; User ID = " + ServerLoginUsername + "; Password = YOUR_PASSWORD";
        public static string ServerConnectionStringWithoutInitialCatalog = "Data Source=" + ServerDBSource + "; User ID = " + ServerLoginUsername + "; Password = YOUR_PASSWORD";

        /// <summary>
        /// Re-reads the server source and rebuilds all six strings in the same form as their
        /// initializers; the default constructor calls it.
        /// </summary>
        public static void RefreshServerDBSource()
        {
            ServerDBSource = IXSALIA.Industrial.Timemaster.Common.TM6Common.LoadNewFromXml().SqlServer;
            CreateDatabaseConnectionString = "Data Source=" + ServerDBSource + "; Integrated Security=True";
            MasterDatabaseConnectionString = "Data Source=" + ServerDBSource + "; Integrated Security=True; Initial Catalog=master";
            TmwIPTermDatabaseConnectionString = "Data Source=" + ServerDBSource + "; Integrated Security=True; Initial Catalog=" + ServerDatabaseName;
            MasterDatabaseAsTimemasterUserConnectionString = "Data Source=" + ServerDBSource + "; Initial Catalog=master; User ID = " + ServerLoginUsername + "; Password = YOUR_PASSWORD";
            ServerConnectionString = "Data Source=" + ServerDBSource + "; Initial Catalog=" + ServerDatabaseName + "; User ID = " + ServerLoginUsername + "; Password = YOUR_PASSWORD";
            ServerConnectionStringWithoutInitialCatalog = "Data Source=" + ServerDBSource + "; User ID = " + ServerLoginUsername + "; Password = YOUR_PASSWORD";
        }


        public SqlConnection ServerConn
        {
            get
            {
                return serverConn;
            }
            set
            {
                serverConn = value;
            }
        }
        public bool KeepServerConnectionOpen
        {
            get
            {
                return keepServerConnectionOpen;
            }
            set
            {
                keepServerConnectionOpen = value;
                // Setting the flag to true opens nothing; only clearing it has a side effect.
                if (!keepServerConnectionOpen)
                {
                    CloseServerConnection();
                }
            }
        }

        public void OpenServerConnection()
        {
            if (!serverConnectionOpen)
            {
                // The state check avoids calling Open on a connection that is already open, which
                // SqlConnection rejects; the flag is set either way, so CloseServerConnection will
                // close it.
                if (serverConn.State != ConnectionState.Open)
                {
                    serverConn.Open();
                }
                serverConnectionOpen = true;
            }
        }
        public void CloseServerConnection()
        {
            // A connection opened outside OpenServerConnection leaves this flag false and is not
            // closed here.
            if (serverConnectionOpen)
            {
                serverConn.Close();
                serverConnectionOpen = false;
            }
        }


        #region Objects
        private SqlConnection serverConn = new SqlConnection(ServerConnectionString);
        #endregion
        #region Variables

        private bool serverConnectionOpen = false;
        private bool keepServerConnectionOpen = false;
        /// <summary>
        /// Makes repeated Dispose calls do nothing.
        /// </summary>
        private bool disposed = false;

        #endregion
        public DatabasePCConnection() { RefreshServerDBSource(); }

        /// <summary>
        /// Replaces the connection built by the field initializer; the static strings and
        /// ServerDBSource are left unchanged.
        /// </summary>
        public DatabasePCConnection(string databaseName, string schemaName, string dbSource)
        {
            ServerConn = new SqlConnection("Data Source=" + dbSource + "; Initial Catalog=" + databaseName + "; User ID = " + ServerLoginUsername + "; Password = YOUR_PASSWORD");
        }

        public DatabasePCConnection(string server, string port)
        {
            // For server "host1" and port "1433" the data source becomes "host1\SQLEXPRESS,1433",
            // the SQLEXPRESS named instance at an explicit TCP port.
            ServerConn = new SqlConnection("Data Source= " + server + "\\SQLEXPRESS," + port + ";Initial Catalog=" + ServerDatabaseName + ";User ID = " + ServerLoginUsername + "; Password = YOUR_PASSWORD");
        }
        /// <summary>
        /// The finalizer passes false, so it only marks the instance disposed and does not touch
        /// the SqlConnection, which may already have been finalized.
        /// </summary>
        ~DatabasePCConnection()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            //no need to finalize anything cause all are already cleaned up
            GC.SuppressFinalize(this);
        }
        private void Dispose(Boolean disposing)
        {
            if (!this.disposed)
            {
                if (disposing)
                {
                    //Close the Database connection.
                    CloseServerConnection();
                }
                this.disposed = true;
            }
        }

    }
}
