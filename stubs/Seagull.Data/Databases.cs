// Replacement for the managed library Seagull.Data (DatabaseInterfaceFactory, RecordSet) and
// Seagull.Data.Databases (DatabaseInterface): edits a connection's string, knows its field quotes.
using Seagull.Data.Core;
using Seagull.Data.Databases;

namespace Seagull.Data
{
    public static class DatabaseInterfaceFactory
    {
        public static DatabaseInterface CreateDatabaseInterface(DatabaseConnectionData connection, RecordSetData recordSet)
        {
            return connection == null ? null : new DatabaseInterface(connection.Type, connection.ConnectionString);
        }
    }

    // Held by native objects through a GCHandle only.
    public class RecordSet
    {
    }
}

namespace Seagull.Data.Databases
{
    public class DatabaseInterface
    {
        private static readonly string[] CredentialKeys = { "User ID", "UID", "Password", "PWD" };
        private readonly ConnectionType type;
        private readonly ConnectionStringParts parts;

        // Unknown connection types and connection strings that do not parse (left as written) set HasError.
        internal DatabaseInterface(ConnectionType type, string connectionString)
        {
            this.type = type;
            parts = new ConnectionStringParts(connectionString);
            HasError = !parts.IsValid || type == ConnectionType.Unknown;
        }

        public bool HasError { get; }

        public string FieldStartQuoteChar => type == ConnectionType.Oracle ? "\"" : "[";

        public string FieldEndQuoteChar => type == ConnectionType.Oracle ? "\"" : "]";

        private bool IsFileBased => (type & (ConnectionType.TextFile | ConnectionType.Excel | ConnectionType.Access | ConnectionType.Jet | ConnectionType.SqlCD)) != 0;

        // Server-based connections only: the "Server" key.
        public string ServerName
        {
            set
            {
                if (!IsFileBased)
                {
                    parts["Server"] = value;
                }
            }
        }

        // File-based connections only: the "File" key.
        public string FileName
        {
            set
            {
                if (IsFileBased)
                {
                    parts["File"] = value;
                }
            }
        }

        public string ConnectionStringWithoutCredentials => RemoveCredentials(parts.ToString());

        internal static string RemoveCredentials(string connectionString)
        {
            var copy = new ConnectionStringParts(connectionString);
            foreach (var key in CredentialKeys)
            {
                copy.Remove(key);
            }
            return copy.ToString();
        }

        // The credential keys of the string as a connection string of their own, or null when it has none.
        internal static string ExtractCredentials(string connectionString)
        {
            var source = new ConnectionStringParts(connectionString);
            var found = new ConnectionStringParts("");
            foreach (var key in CredentialKeys)
            {
                if (source[key] != null)
                {
                    found[key] = source[key];
                }
            }
            return found.IsEmpty ? null : found.ToString();
        }
    }
}
