// Replacement for the managed library Seagull.Data.Core: field names, join conditions and the
// generated (wildcard "__field__N") / localized ("Field N") column names of headerless text files.
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;

namespace Seagull.Data.Core
{
    public enum DbOperator
    {
        Equal,
        NotEqual,
        LessThan,
        LessThanOrEqual,
        GreaterThan,
        GreaterThanOrEqual,
    }

    public static class DatabaseSupport
    {
        // Indexed by (int)DbOperator.
        public static string[] DbOperatorStrings = { "=", "<>", "<", "<=", ">", ">=" };
    }

    // A column name with optional table and record set parts: [RecordSet].[Table].[Column].
    public class FieldName
    {
        public string RecordSetName { get; set; }
        public string TableName { get; set; }
        public string ColumnName { get; set; }
        public string FieldStartQuoteChar { get; set; } = "[";
        public string FieldEndQuoteChar { get; set; } = "]";

        public string Name => ColumnName;

        // Every present part quoted; an end quote inside a part is doubled.
        public string FullyQualifiedWithQuotesEscaped
        {
            get
            {
                var parts = new List<string>();
                foreach (var part in new[] { RecordSetName, TableName, ColumnName })
                {
                    if (!string.IsNullOrEmpty(part))
                    {
                        string escaped = string.IsNullOrEmpty(FieldEndQuoteChar) ? part : part.Replace(FieldEndQuoteChar, FieldEndQuoteChar + FieldEndQuoteChar);
                        parts.Add(FieldStartQuoteChar + escaped + FieldEndQuoteChar);
                    }
                }
                return string.Join(".", parts);
            }
        }

        public FieldName ShallowCopy()
        {
            return (FieldName)MemberwiseClone();
        }

        public static string GenerateLocalizableColumnName(int index)
        {
            return LocalizationUtility.WildcardPrefix + index;
        }
    }

    public static class DatabaseParser
    {
        public static FieldName ParseBracketedFieldName(string text)
        {
            return ParseFieldName(text, "[", "]");
        }

        public static bool ParseFieldName(string text, string startQuote, string endQuote, out FieldName fieldName)
        {
            fieldName = ParseFieldName(text, startQuote, endQuote);
            return fieldName != null;
        }

        // One to three dot-separated parts, each quoted or plain; null when the text does not parse.
        public static FieldName ParseFieldName(string text, string startQuote, string endQuote)
        {
            if (string.IsNullOrEmpty(text))
            {
                return null;
            }
            var parts = new List<string>();
            int i = 0;
            while (true)
            {
                i = SkipSpaces(text, i);
                if (!string.IsNullOrEmpty(startQuote) && string.CompareOrdinal(text, i, startQuote, 0, startQuote.Length) == 0)
                {
                    var part = new StringBuilder();
                    i += startQuote.Length;
                    while (true)
                    {
                        int end = text.IndexOf(endQuote, i, System.StringComparison.Ordinal);
                        if (end < 0)
                        {
                            return null;
                        }
                        part.Append(text, i, end - i);
                        i = end + endQuote.Length;
                        if (text.Length - i >= endQuote.Length && string.CompareOrdinal(text, i, endQuote, 0, endQuote.Length) == 0)
                        {
                            part.Append(endQuote);
                            i += endQuote.Length;
                        }
                        else
                        {
                            break;
                        }
                    }
                    parts.Add(part.ToString());
                }
                else
                {
                    int end = text.IndexOf('.', i);
                    if (end < 0)
                    {
                        end = text.Length;
                    }
                    string part = text.Substring(i, end - i).Trim();
                    if (part.Length == 0)
                    {
                        return null;
                    }
                    parts.Add(part);
                    i = end;
                }
                i = SkipSpaces(text, i);
                if (i == text.Length)
                {
                    break;
                }
                if (text[i] != '.')
                {
                    return null;
                }
                i++;
            }
            if (parts.Count > 3)
            {
                return null;
            }
            var name = new FieldName { FieldStartQuoteChar = startQuote, FieldEndQuoteChar = endQuote, ColumnName = parts[parts.Count - 1] };
            if (parts.Count > 1)
            {
                name.TableName = parts[parts.Count - 2];
            }
            if (parts.Count > 2)
            {
                name.RecordSetName = parts[0];
            }
            return name;
        }

        // "left op right": the operator is the first of = < > ! found outside quoted parts.
        public static bool ParseJoinCondition(string condition, char startQuote, char endQuote, out FieldName left, out FieldName right, ref DbOperator op)
        {
            left = right = null;
            if (condition == null)
            {
                return false;
            }
            int i = 0;
            while (i < condition.Length && "=<>!".IndexOf(condition[i]) < 0)
            {
                if (condition[i] == startQuote)
                {
                    i = condition.IndexOf(endQuote, i + 1);
                    while (i >= 0 && i + 1 < condition.Length && condition[i + 1] == endQuote)
                    {
                        i = condition.IndexOf(endQuote, i + 2);
                    }
                    if (i < 0)
                    {
                        return false;
                    }
                }
                i++;
            }
            if (i >= condition.Length)
            {
                return false;
            }
            char next = i + 1 < condition.Length ? condition[i + 1] : '\0';
            DbOperator found;
            int length = 2;
            switch (condition[i])
            {
                case '<':
                    found = next == '>' ? DbOperator.NotEqual : next == '=' ? DbOperator.LessThanOrEqual : DbOperator.LessThan;
                    length = next == '>' || next == '=' ? 2 : 1;
                    break;
                case '>':
                    found = next == '=' ? DbOperator.GreaterThanOrEqual : DbOperator.GreaterThan;
                    length = next == '=' ? 2 : 1;
                    break;
                case '!':
                    if (next != '=')
                    {
                        return false;
                    }
                    found = DbOperator.NotEqual;
                    break;
                default:
                    found = DbOperator.Equal;
                    length = 1;
                    break;
            }
            left = ParseFieldName(condition.Substring(0, i), startQuote.ToString(), endQuote.ToString());
            right = ParseFieldName(condition.Substring(i + length), startQuote.ToString(), endQuote.ToString());
            if (left == null || right == null)
            {
                return false;
            }
            op = found;
            return true;
        }

        private static int SkipSpaces(string text, int i)
        {
            while (i < text.Length && char.IsWhiteSpace(text[i]))
            {
                i++;
            }
            return i;
        }
    }

    public static class LocalizationUtility
    {
        internal const string WildcardPrefix = "__field__";
        // The localized prefix the src callers assume ("Field ").
        internal const string LocalizedPrefix = "Field ";

        // Every "__field__N" in the text (a name or a whole command) becomes "Field N".
        public static string ConvertWildcardNamesToLocalized(string text)
        {
            return text == null ? null : Regex.Replace(text, WildcardPrefix + @"(\d+)", LocalizedPrefix + "$1");
        }

        // "Field N" as a whole name, or as a quoted/dotted part of one, becomes "__field__N".
        public static string ConvertLocalizedColumnNameToWildcardName(string name)
        {
            return name == null ? null : Regex.Replace(name, @"(?<=^|[\[\.""])" + LocalizedPrefix + @"(\d+)(?=$|[\]\.""])", WildcardPrefix + "$1");
        }

        // The name without its trailing digits: "Field 12" gives "Field ".
        public static string ExtractLocalizedNamePrefix(string name)
        {
            return name == null ? null : name.Substring(0, name.Length - ExtractNumericSuffix(name).Length);
        }

        // The trailing digits of the name: "Field 12" gives "12", "Name" gives "".
        public static string ExtractNumericSuffix(string name)
        {
            if (name == null)
            {
                return "";
            }
            int start = name.Length;
            while (start > 0 && char.IsDigit(name[start - 1]))
            {
                start--;
            }
            return name.Substring(start);
        }
    }
}
