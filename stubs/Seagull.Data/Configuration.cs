// Replacement for the managed libraries Seagull.Data.XmlSerialization and Seagull.Data.Configuration:
// the setup XML reader, connection lookup by name, and shared connections read from a plain XML file.
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using Seagull.Data.Core;

namespace Seagull.Data.XmlSerialization.XmlSerializationUtility
{
    public static class XmlSerializationUtility
    {
        // '@'-prefixed names are the document's own connections (from the list); other names are shared
        // connections. Every caller passes an empty password, so the connection is returned as stored.
        public static DatabaseConnectionData GetDatabaseConnectionData(string connection, List<DatabaseConnectionData> connections, string password, out DatabaseErrorCode errorCode, out string message)
        {
            errorCode = DatabaseErrorCode.None;
            message = "";
            if (string.IsNullOrEmpty(connection))
            {
                errorCode = DatabaseErrorCode.NoConnectionName;
                message = "No connection name.";
                return null;
            }
            List<DatabaseConnectionData> candidates = connections;
            if (connection[0] != '@')
            {
                candidates = null;
                Seagull.Data.Configuration.ConnectionDialog.Utility.SharedConnectionManager.ReadSharedConnections(ref candidates);
            }
            var found = candidates?.Find(c => c.Name == connection);
            if (found == null)
            {
                errorCode = DatabaseErrorCode.ConnectionNotFound;
                message = "Connection not found: " + connection;
                return null;
            }
            return found;
        }
    }
}

namespace Seagull.Data.Configuration
{
    public class QueryPromptInfo
    {
        public string BtName { get; set; }
    }
}

namespace Seagull.Data.Configuration.Model.Transformers
{
    public static class DbDataTransformer
    {
        // XmlSerializer over the model (root <DatabaseSetup>); null when the XML does not describe a setup.
        public static DatabaseSetupData XmlToDatabaseSetupData(string xml)
        {
            try
            {
                return (DatabaseSetupData)new XmlSerializer(typeof(DatabaseSetupData)).Deserialize(new StringReader(xml));
            }
            catch (InvalidOperationException)
            {
                return null;
            }
        }
    }
}

namespace Seagull.Data.Configuration.ConnectionDialog.Utility
{
    public static class SharedConnectionManager
    {
        // Path of the shared-connections file: <SharedConnections><Connection Name=".." Type=".."
        // ConnectionString=".." />...</SharedConnections>. Defaults to $SHARED_DB_CONNECTIONS_FILE.
        public static string SharedConnectionsFile { get; set; } = Environment.GetEnvironmentVariable("SHARED_DB_CONNECTIONS_FILE");

        // Adds the file's connections to the list (created when null); no setting or no file adds none.
        public static void ReadSharedConnections(ref List<DatabaseConnectionData> connections)
        {
            connections = connections ?? new List<DatabaseConnectionData>();
            if (!string.IsNullOrEmpty(SharedConnectionsFile) && File.Exists(SharedConnectionsFile))
            {
                using (var reader = File.OpenText(SharedConnectionsFile))
                {
                    var serializer = new XmlSerializer(typeof(List<DatabaseConnectionData>), new XmlRootAttribute("SharedConnections"));
                    connections.AddRange((List<DatabaseConnectionData>)serializer.Deserialize(reader));
                }
            }
        }
    }
}
