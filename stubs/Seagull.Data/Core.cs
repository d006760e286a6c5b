// Replacement for the managed library Seagull.Data.Core: the database setup model (connections, record sets,
// multi record sets with joins, aliases, last-known schema fields, select command) in a plain XML form.
using System.Collections.Generic;
using System.Data;
using System.Xml.Serialization;

namespace Seagull.Data.Core
{
    // Raw values fixed by src: Excel 2, SqlServer 4, Oracle 32, Access 64, premium mask 4121 (bits 1, 8, 16, 4096).
    [System.Flags]
    public enum ConnectionType
    {
        Unknown = 0,
        Excel = 2,
        SqlServer = 4,
        SqlCD = 8,
        Oracle = 32,
        Access = 64,
        TextFile = 128,
        Jet = 256,
    }

    // Table aliases rename a table, Field/Column aliases (same role) rename a column; 0 marks option entries.
    public enum AliasType
    {
        Options = 0,
        Table = 1,
        Field = 2,
        Column = 2,
    }

    public enum DatabaseErrorCode
    {
        None = 0,
        NoConnectionName,
        ConnectionNotFound,
    }

    [XmlType("Alias")]
    public class AliasData
    {
        [XmlAttribute] public string Name { get; set; }
        [XmlAttribute] public string Target { get; set; }
        [XmlAttribute] public AliasType Type { get; set; }
    }

    [XmlType("Connection")]
    public class DatabaseConnectionData
    {
        [XmlAttribute] public string Name { get; set; }
        [XmlAttribute] public ConnectionType Type { get; set; }
        [XmlAttribute] public string ConnectionString { get; set; }
    }

    [XmlType("Field")]
    public class FieldData
    {
        [XmlAttribute] public string Name { get; set; }
        [XmlAttribute] public DbType Type { get; set; }
    }

    [XmlType("Join")]
    public class JoinData
    {
        [XmlAttribute] public string Condition { get; set; }
    }

    public class SelectCommandData
    {
        [XmlAttribute] public bool Custom { get; set; }
        [XmlText] public string Command { get; set; }
    }

    [XmlType("RecordSet")]
    public class RecordSetData
    {
        [XmlAttribute] public string Name { get; set; }
        [XmlAttribute] public string Connection { get; set; }
        public SelectCommandData SelectCommand { get; set; } = new SelectCommandData();
        public List<AliasData> AliasList { get; set; }
        public List<FieldData> LastKnownSchemaFieldList { get; set; }
    }

    [XmlType("MultiRecordSet")]
    public class MultiRecordSetData : RecordSetData
    {
        [XmlArrayItem(typeof(RecordSetData)), XmlArrayItem(typeof(MultiRecordSetData))]
        public List<RecordSetData> RecordSets { get; set; }
        public List<JoinData> Joins { get; set; }

        public List<JoinData> GetJoinDatas()
        {
            return Joins;
        }
    }

    [XmlRoot("DatabaseSetup")]
    public class DatabaseSetupData
    {
        public List<DatabaseConnectionData> DatabaseConnections { get; set; }
        [XmlArrayItem(typeof(RecordSetData)), XmlArrayItem(typeof(MultiRecordSetData))]
        public List<RecordSetData> RecordSets { get; set; }
    }

    public static class DatabaseSetupDataExtension
    {
        // The primary record set is the first one of the setup.
        public static RecordSetData GetPrimaryRecordSetData(this DatabaseSetupData setup)
        {
            var recordSets = setup?.RecordSets;
            return recordSets != null && recordSets.Count > 0 ? recordSets[0] : null;
        }
    }

    public class QueryData
    {
        public string OpenBrace { get; set; }
    }

    public class SqlParserComponents
    {
        public List<QueryData> Queries { get; } = new List<QueryData>();
    }

    // Credentials kept in memory, keyed by the connection string without its credentials.
    public class DatabaseCredentialCacheSingleton
    {
        public static DatabaseCredentialCacheSingleton Instance { get; } = new DatabaseCredentialCacheSingleton();

        private readonly Dictionary<string, string> credentials = new Dictionary<string, string>();

        // Credentials carried by 'from' itself, else those cached for it, are stored for 'to'.
        public void CopyCredentials(string from, string to)
        {
            string found = Seagull.Data.Databases.DatabaseInterface.ExtractCredentials(from);
            if (found != null || credentials.TryGetValue(Seagull.Data.Databases.DatabaseInterface.RemoveCredentials(from), out found))
            {
                credentials[Seagull.Data.Databases.DatabaseInterface.RemoveCredentials(to)] = found;
            }
        }

        // Read access for tests and the example ("User ID=..;Password=.." or null).
        internal string GetCredentials(string connectionString)
        {
            string found;
            return credentials.TryGetValue(Seagull.Data.Databases.DatabaseInterface.RemoveCredentials(connectionString), out found) ? found : null;
        }
    }
}
