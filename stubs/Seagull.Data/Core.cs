// Replacement for the managed library Seagull.Data.Core: the database setup model (connections, record sets,
// multi record sets with joins, aliases, last-known schema fields, select command) in a plain XML form.
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text.RegularExpressions;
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

        // Called by XmlSerializer: defaults and empty lists are not written (reading gives them back).
        public bool ShouldSerializeSelectCommand() => SelectCommand != null && (SelectCommand.Custom || SelectCommand.Command != null);

        public bool ShouldSerializeAliasList() => AliasList?.Count > 0;

        public bool ShouldSerializeLastKnownSchemaFieldList() => LastKnownSchemaFieldList?.Count > 0;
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

    // A connection string as "key=value" parts, keys kept as written and matched in any case; values
    // holding ';' or quotes are double-quoted. Unchanged (or malformed) it gives back the string as written.
    internal sealed class ConnectionStringParts
    {
        private static readonly Regex Pattern = new Regex(@"^(?:[\s;]*(?<key>[^=;\s][^=;]*?)\s*=\s*(?<value>""(?:[^""]|"""")*""|'(?:[^']|'')*'|[^;""'][^;]*?|)\s*(?:;|$))*[\s;]*$");
        private readonly List<KeyValuePair<string, string>> parts = new List<KeyValuePair<string, string>>();
        private string written;

        public ConnectionStringParts(string connectionString)
        {
            written = connectionString ?? "";
            Match match = Pattern.Match(written);
            IsValid = match.Success;
            for (int i = 0; IsValid && i < match.Groups["key"].Captures.Count; i++)
            {
                string value = match.Groups["value"].Captures[i].Value;
                if (value.Length > 1 && (value[0] == '"' || value[0] == '\''))
                {
                    value = value.Substring(1, value.Length - 2).Replace(new string(value[0], 2), value[0].ToString());
                }
                parts.Add(new KeyValuePair<string, string>(match.Groups["key"].Captures[i].Value, value));
            }
        }

        public bool IsValid { get; }

        public bool IsEmpty => parts.Count == 0;

        // Null for a missing key; setting a new key appends it. A malformed string is left as it is.
        public string this[string key]
        {
            get
            {
                int i = IndexOf(key);
                return i < 0 ? null : parts[i].Value;
            }
            set
            {
                int i = IndexOf(key);
                if (IsValid && (i < 0 || parts[i].Value != value))
                {
                    var part = new KeyValuePair<string, string>(i < 0 ? key : parts[i].Key, value);
                    if (i < 0)
                    {
                        parts.Add(part);
                    }
                    else
                    {
                        parts[i] = part;
                    }
                    written = null;
                }
            }
        }

        public void Remove(string key)
        {
            int i = IndexOf(key);
            if (i >= 0)
            {
                parts.RemoveAt(i);
                written = null;
            }
        }

        public override string ToString()
        {
            return written ?? string.Join(";", parts.Select(p => p.Key + "=" + (Regex.IsMatch(p.Value, @"^[\s""']|[;""]|\s$") ? "\"" + p.Value.Replace("\"", "\"\"") + "\"" : p.Value)));
        }

        private int IndexOf(string key)
        {
            return parts.FindIndex(p => string.Equals(p.Key, key, System.StringComparison.OrdinalIgnoreCase));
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
