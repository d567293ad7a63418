// Stands in for Microsoft.SqlServer.ConnectionInfo.dll of SQL Server Management Objects (SMO):
// only the members saDDL's DDLLoader reaches (016_SytaFen/src/SytaFen/DDLLoader.cs).
using System;

namespace Microsoft.SqlServer.Management.Common
{
    public class ServerConnection
    {
        public ServerConnection(string serverInstance, string userName, string password)
        {
            ServerInstance = serverInstance;
        }

        public string ServerInstance { get; private set; }
    }

    public class ConnectionException : Exception
    {
        public ConnectionException(string message) : base(message) { }
    }

    public class ConnectionFailureException : ConnectionException
    {
        public ConnectionFailureException(string message) : base(message) { }
    }
}
