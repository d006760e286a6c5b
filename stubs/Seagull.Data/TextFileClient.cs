// Replacement for the managed library Seagull.Data.TextFileClient: text-file connection settings read
// from the connection-string keys FirstRecordIsHeader, ForceTreatFieldNamesAsLocalized, Delimitation,
// Delimiter, FieldCount (and File, the file path).
using System;
using Seagull.Data.Core;

namespace Seagull.Data.TextFileClient
{
    public enum TextFileDelimitation
    {
        Comma,
        Tab,
        Custom,
        FixedWidth,
    }

    public class TextFileDbConnectionStringBuilder
    {
        private readonly ConnectionStringParts parts;

        public TextFileDbConnectionStringBuilder(string connectionString)
        {
            parts = new ConnectionStringParts(connectionString);
        }

        public bool FirstRecordIsHeader
        {
            get { return Read("FirstRecordIsHeader") == bool.TrueString; }
            set { parts["FirstRecordIsHeader"] = value.ToString(); }
        }

        public string FileName => Read("File");

        public bool ForceTreatFieldNamesAsLocalized => Read("ForceTreatFieldNamesAsLocalized") == bool.TrueString;

        public TextFileDelimitation Delimitation
        {
            get
            {
                TextFileDelimitation value;
                return Enum.TryParse(Read("Delimitation"), true, out value) ? value : TextFileDelimitation.Comma;
            }
        }

        // The Delimiter key, else the character the delimitation implies.
        public char Delimiter
        {
            get
            {
                string value = Read("Delimiter");
                if (!string.IsNullOrEmpty(value))
                {
                    return value[0];
                }
                return Delimitation == TextFileDelimitation.Tab ? '\t' : ',';
            }
        }

        public int FieldCount
        {
            get
            {
                int value;
                return int.TryParse(Read("FieldCount"), out value) ? value : 0;
            }
        }

        // The connection string, keys as written.
        public override string ToString()
        {
            return parts.ToString();
        }

        // Boolean values are compared as "True" whatever their case.
        private string Read(string key)
        {
            string text = parts[key];
            return string.Equals(text, bool.TrueString, StringComparison.OrdinalIgnoreCase) ? bool.TrueString : text;
        }
    }

    // Held by native objects through a GCHandle only.
    public class TextFileDbDataReader
    {
    }
}
