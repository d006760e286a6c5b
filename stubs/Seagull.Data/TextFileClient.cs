// Replacement for the managed library Seagull.Data.TextFileClient: text-file connection settings read
// from the connection-string keys FirstRecordIsHeader, ForceTreatFieldNamesAsLocalized, Delimitation,
// Delimiter, FieldCount (and File, the file path).
using System;
using System.Data.Common;

namespace Seagull.Data.TextFileClient
{
    public enum TextFileDelimitation
    {
        Comma,
        Tab,
        Custom,
        FixedWidth,
    }

    public class TextFileDbConnectionStringBuilder : DbConnectionStringBuilder
    {
        public TextFileDbConnectionStringBuilder(string connectionString)
        {
            ConnectionString = connectionString ?? "";
        }

        public bool FirstRecordIsHeader
        {
            get { return Read("FirstRecordIsHeader") == bool.TrueString; }
            set { this["FirstRecordIsHeader"] = value.ToString(); }
        }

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

        // Boolean values are compared as "True" whatever their case.
        private string Read(string key)
        {
            object value;
            if (!TryGetValue(key, out value))
            {
                return null;
            }
            string text = Convert.ToString(value);
            return string.Equals(text, bool.TrueString, StringComparison.OrdinalIgnoreCase) ? bool.TrueString : text;
        }
    }

    // Held by native objects through a GCHandle only.
    public class TextFileDbDataReader
    {
    }
}
