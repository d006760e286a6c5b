// Replacement for the managed library Seagull.Data (DatabaseInterfaceFactory, RecordSet) and
// Seagull.Data.Databases (DatabaseInterface): edits a connection's string, knows its field quotes.
using System;
using System.Data.Common;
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
        private readonly DbConnectionStringBuilder builder = new DbConnectionStringBuilder();

        // Unknown connection types and connection strings that do not parse set HasError.
        internal DatabaseInterface(ConnectionType type, string connectionString)
        {
            this.type = type;
            try
            {
                builder.ConnectionString = connectionString ?? "";
            }
            catch (ArgumentException)
            {
                HasError = true;
            }
            HasError |= type == ConnectionType.Unknown;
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
                    builder["Server"] = value;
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
                    builder["File"] = value;
                }
            }
        }

        public string ConnectionStringWithoutCredentials => RemoveCredentials(builder.ConnectionString);

        internal static string RemoveCredentials(string connectionString)
        {
            var copy = new DbConnectionStringBuilder();
            try
            {
                copy.ConnectionString = connectionString ?? "";
            }
            catch (ArgumentException)
            {
                return connectionString;
            }
            foreach (var key in CredentialKeys)
            {
                copy.Remove(key);
            }
            return copy.ConnectionString;
        }

        // The credential keys of the string as a connection string of their own, or null when it has none.
        internal static string ExtractCredentials(string connectionString)
        {
            var source = new DbConnectionStringBuilder();
            var found = new DbConnectionStringBuilder();
            try
            {
                source.ConnectionString = connectionString ?? "";
            }
            catch (ArgumentException)
            {
                return null;
            }
            foreach (var key in CredentialKeys)
            {
                object value;
                if (source.TryGetValue(key, out value))
                {
                    found[key] = value;
                }
            }
            return found.Count == 0 ? null : found.ConnectionString;
        }
    }
}
