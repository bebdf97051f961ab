// Stand-in for Oracle's unmanaged data provider (ODP.NET, Oracle.DataAccess.dll), which is not served
// for .NET Framework by any registry here and needs an Oracle client and server, neither of which can
// run here. Only the members that the code calls. Opening a connection fails as it does when no Oracle
// listener can be reached, so callers take their error path; a command needs an open connection.
using System;
using System.Data;

namespace Oracle.DataAccess.Client
{
    public class OracleConnection
    {
        private readonly string connectionString;

        public OracleConnection(string connectionString)
        {
            this.connectionString = connectionString;
        }

        public ConnectionState State
        {
            get { return ConnectionState.Closed; }
        }

        public void Open()
        {
            throw new DataException("ORA-12541: TNS:no listener (no Oracle server can be reached here: " + connectionString.Split(';')[0] + ")");
        }

        public void Close()
        {
        }

        public OracleCommand CreateCommand()
        {
            return new OracleCommand();
        }
    }

    public class OracleCommand
    {
        public string CommandText { get; set; }

        public OracleDataReader ExecuteReader()
        {
            throw new InvalidOperationException("Connection must be open for this operation");
        }
    }

    public class OracleDataReader
    {
        private OracleDataReader()
        {
        }

        public bool Read()
        {
            throw new InvalidOperationException();
        }

        public string GetString(int i)
        {
            throw new InvalidOperationException();
        }
    }
}
