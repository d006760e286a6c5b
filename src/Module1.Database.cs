// Module1's database-setup functions: the setup XML held by a FormatDoc (with its save flag), record
// set lookup by name, and column-name conversions for headerless text files.
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Serialization;
using Seagull.Data.Core;
using Seagull.Data.TextFileClient;

internal unsafe partial class Module1
{
    /// <summary>
    /// The host's current document, read by the functions that get no document (GetDatabaseFieldNames,
    /// GetNamedDataSourceNames). Set by the host.
    /// </summary>
    internal static FormatDoc* ActiveFormatDoc;

    /// <summary>
    /// Named data sources of each document, keyed by the FormatDoc pointer. Filled by the host.
    /// </summary>
    internal static readonly Dictionary<IntPtr, List<string>> NamedDataSources = new Dictionary<IntPtr, List<string>>();

    /// <summary>
    /// The document's setup parsed from its XML; null when the document holds none.
    /// </summary>
    internal static DatabaseSetupData GetDatabaseSetupData(FormatDoc* pFormatDoc)
    {
        return LoadDatabaseSetupFromXml(&pFormatDoc->DatabaseSetupXml);
    }

    /// <summary>
    /// Writes the setup back into the document as XML (the format DbDataTransformer reads) and stores
    /// bSaveFlag as the document's save flag, the one GetFormatDocSaveFlag returns. A null setup empties it.
    /// </summary>
    internal static void savePtfdataToFormatFile(FormatDoc* pFormatDoc, DatabaseSetupData databaseSetupData, [MarshalAs(UnmanagedType.U1)] bool bSaveFlag)
    {
        string xml = "";
        if (databaseSetupData != null)
        {
            var writer = new StringWriter();
            var namespaces = new XmlSerializerNamespaces();
            namespaces.Add("", "");
            using (var xmlWriter = XmlWriter.Create(writer, new XmlWriterSettings { OmitXmlDeclaration = true, Indent = true }))
            {
                new XmlSerializer(typeof(DatabaseSetupData)).Serialize(xmlWriter, databaseSetupData, namespaces);
            }
            xml = writer.ToString();
        }
        FormatDoc.SetDatabaseSetupXml(pFormatDoc, xml);
        pFormatDoc->SaveFlag = bSaveFlag;
    }

    /// <summary>
    /// The record set with this name: the list's own entries first, then those inside its multi record
    /// sets. Null for no list, an empty name or no match.
    /// </summary>
    internal static RecordSetData GetRecordSetData(List<RecordSetData> recordSets, ATL.MfcString* recordSetName)
    {
        if (recordSets == null || IsStringEmpty((ATL.MfcStringData*)recordSetName))
        {
            return null;
        }
        string name = new string(GetStringBuffer((ATL.MfcStringData*)recordSetName));
        RecordSetData found = recordSets.Find(recordSet => recordSet?.Name == name);
        for (int i = 0; found == null && i < recordSets.Count; i++)
        {
            found = GetRecordSetData((recordSets[i] as MultiRecordSetData)?.RecordSets, recordSetName);
        }
        return found;
    }

    internal static RecordSetData retrieveRecordSetData(FormatDoc* pFormatDoc, ATL.MfcString* recordSetName)
    {
        return GetRecordSetData(GetDatabaseSetupData(pFormatDoc)?.RecordSets, recordSetName);
    }

    /// <summary>
    /// The setup a document has when it holds no setup XML: no connections and no record sets.
    /// </summary>
    internal static DatabaseSetupData GetEmptyDatabaseSetup(FormatDoc* pFormatDoc)
    {
        return new DatabaseSetupData { DatabaseConnections = new List<DatabaseConnectionData>(), RecordSets = new List<RecordSetData>() };
    }

    /// <summary>
    /// True when the named record set's last known schema has the column. An empty table name matches
    /// any table, and so does a schema field without a table part.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool CheckColumnReferenceInFormat(DatabaseSetupData databaseSetupData, ATL.MfcString* recordSetName, ATL.MfcString* tableName, ATL.MfcString* columnName)
    {
        var recordSetData = GetRecordSetData(databaseSetupData?.RecordSets, recordSetName);
        if (recordSetData?.LastKnownSchemaFieldList == null || IsStringEmpty((ATL.MfcStringData*)columnName))
        {
            return false;
        }
        string column = new string(GetStringBuffer((ATL.MfcStringData*)columnName));
        string table = new string(GetStringBuffer((ATL.MfcStringData*)tableName));
        foreach (var field in recordSetData.LastKnownSchemaFieldList)
        {
            var fieldName = DatabaseParser.ParseBracketedFieldName(field.Name);
            if (fieldName != null && fieldName.ColumnName == column && (table.Length == 0 || fieldName.TableName == null || fieldName.TableName == table))
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Converts the generated column names of a record set (one reading a text file with generated
    /// names, see ShouldUseGeneratedFieldNames) to the given type: its last known schema, its column
    /// alias targets, its select command and the joins naming it. Multi record sets convert each child.
    /// </summary>
    internal static void convertFieldNamesToOrFromLastKnownSchema(DatabaseSetupData databaseSetupData, RecordSetData recordSetData, ClrDatabaseSupport.ColumnNameType type)
    {
        var multiRecordSetData = recordSetData as MultiRecordSetData;
        if (multiRecordSetData != null)
        {
            if (multiRecordSetData.RecordSets != null)
            {
                foreach (var child in multiRecordSetData.RecordSets)
                {
                    convertFieldNamesToOrFromLastKnownSchema(databaseSetupData, child, type);
                }
            }
            return;
        }
        if (recordSetData == null || (type != ClrDatabaseSupport.ColumnNameType.Localized && type != ClrDatabaseSupport.ColumnNameType.Wildcard))
        {
            return;
        }
        var name = default(ATL.MfcString);
        AssignString(&name, recordSetData.Name);
        bool generatedNames = ShouldUseGeneratedFieldNames(&name, databaseSetupData);
        DestroyString(&name);
        if (!generatedNames)
        {
            return;
        }
        // The command and joins go first: the Wildcard direction reads the old prefix from the schema.
        ConvertSetupColumnNames(databaseSetupData, recordSetData.Name, type);
        ConvertFieldNameList(recordSetData.LastKnownSchemaFieldList, type);
        if (recordSetData.AliasList != null)
        {
            foreach (var alias in recordSetData.AliasList)
            {
                if (alias.Type == AliasType.Column)
                {
                    alias.Target = ConvertColumnNameForLocale(alias.Target, type);
                }
            }
        }
    }

    /// <summary>
    /// Converts the column part of each field name to the given type; names that do not parse stay.
    /// </summary>
    internal static void ConvertFieldNameList(List<FieldData> fieldDataList, ClrDatabaseSupport.ColumnNameType type)
    {
        if (fieldDataList == null)
        {
            return;
        }
        foreach (var field in fieldDataList)
        {
            var fieldName = DatabaseParser.ParseBracketedFieldName(field.Name);
            if (fieldName != null)
            {
                fieldName.ColumnName = ConvertColumnNameForLocale(fieldName.ColumnName, type);
                field.Name = fieldName.FullyQualifiedWithQuotesEscaped;
            }
        }
    }

    /// <summary>
    /// Re-reads the record set's schema from its text file: one String field per column of the first
    /// line, named by that line, keeping the table part of the old first field. False when there is no
    /// text-file connection (own or shared), no readable file, or the file is fixed-width.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool ReadTextFileSchema(FormatDoc* pFormatDoc, DatabaseSetupData databaseSetupData, RecordSetData recordSetData)
    {
        if (databaseSetupData == null || recordSetData == null)
        {
            return false;
        }
        var connection = FindMatchingConnection(databaseSetupData, recordSetData, ConnectionType.TextFile) ?? FindSharedConnection(recordSetData, databaseSetupData.DatabaseConnections);
        if (connection == null || connection.Type != ConnectionType.TextFile)
        {
            return false;
        }
        var builder = new TextFileDbConnectionStringBuilder(connection.ConnectionString);
        if (builder.Delimitation == TextFileDelimitation.FixedWidth || !File.Exists(builder.FileName))
        {
            return false;
        }
        string header = File.ReadLines(builder.FileName).FirstOrDefault();
        if (header == null)
        {
            return false;
        }
        var oldFields = recordSetData.LastKnownSchemaFieldList;
        string tableName = oldFields != null && oldFields.Count > 0 ? DatabaseParser.ParseBracketedFieldName(oldFields[0].Name)?.TableName : null;
        var fields = new List<FieldData>();
        foreach (var column in header.Split(builder.Delimiter))
        {
            var fieldName = new FieldName { TableName = tableName, ColumnName = column.Trim().Trim('"') };
            fields.Add(new FieldData { Name = fieldName.FullyQualifiedWithQuotesEscaped, Type = DbType.String });
        }
        recordSetData.LastKnownSchemaFieldList = fields;
        return true;
    }

    /// <summary>
    /// Updates the document's references to the old fields: in the select command of the document's
    /// record set that the old list belonged to (same table part, table aliases applied), each column
    /// written as an old field's name converted to the given type becomes the column at the same
    /// position of the current schema. The setup is saved back when a command changed.
    /// </summary>
    internal static void UpdateFieldReferences(FormatDoc* pFormatDoc, List<FieldData> oldFieldDataList, ClrDatabaseSupport.ColumnNameType type)
    {
        var databaseSetupData = GetDatabaseSetupData(pFormatDoc);
        if (databaseSetupData == null || oldFieldDataList == null || oldFieldDataList.Count == 0)
        {
            return;
        }
        var oldFirst = DatabaseParser.ParseBracketedFieldName(oldFieldDataList[0].Name);
        bool changed = false;
        foreach (var recordSetData in GetFlattenedRecordSets(databaseSetupData) ?? new List<RecordSetData>())
        {
            var newFieldDataList = CloneFieldDataList(recordSetData.LastKnownSchemaFieldList);
            string command = recordSetData.SelectCommand?.Command;
            if (newFieldDataList == null || newFieldDataList.Count == 0 || command == null)
            {
                continue;
            }
            ApplyAliasesToFieldNames(newFieldDataList, recordSetData.AliasList);
            if (DatabaseParser.ParseBracketedFieldName(newFieldDataList[0].Name)?.TableName != oldFirst?.TableName)
            {
                continue;
            }
            var renames = new Dictionary<string, string>();
            for (int i = 0; i < oldFieldDataList.Count && i < newFieldDataList.Count; i++)
            {
                var oldName = DatabaseParser.ParseBracketedFieldName(oldFieldDataList[i].Name);
                var newName = DatabaseParser.ParseBracketedFieldName(newFieldDataList[i].Name);
                if (oldName != null && newName != null)
                {
                    renames[ConvertColumnNameForLocale(oldName.ColumnName, type)] = newName.ColumnName;
                }
            }
            // One pass over the bracketed names, so a new name is never renamed again.
            string renamed = Regex.Replace(command, @"\[((?:[^\]]|\]\])*)\]", m =>
            {
                string newColumn;
                return renames.TryGetValue(m.Groups[1].Value.Replace("]]", "]"), out newColumn) ? "[" + newColumn.Replace("]", "]]") + "]" : m.Value;
            });
            if (renamed != command)
            {
                recordSetData.SelectCommand.Command = renamed;
                changed = true;
            }
        }
        if (changed)
        {
            savePtfdataToFormatFile(pFormatDoc, databaseSetupData, GetFormatDocSaveFlag(pFormatDoc));
        }
    }

    /// <summary>
    /// The last known schema fields of the host's current document (GetFlattenedRecordSets): fieldNames as
    /// shown (table and field aliases applied), storedNames as the setup stores them. Empty lists when
    /// there is no current document or setup.
    /// </summary>
    internal static void GetDatabaseFieldNames(ref List<string> fieldNames, ref List<string> storedNames)
    {
        fieldNames = new List<string>();
        storedNames = new List<string>();
        var recordSets = ActiveFormatDoc == null ? null : GetFlattenedRecordSets(GetDatabaseSetupData(ActiveFormatDoc));
        foreach (var recordSetData in recordSets ?? new List<RecordSetData>())
        {
            foreach (var field in recordSetData.LastKnownSchemaFieldList ?? new List<FieldData>())
            {
                var fieldName = DatabaseParser.ParseBracketedFieldName(field.Name);
                if (fieldName == null)
                {
                    continue;
                }
                string startQuote = "[", endQuote = "]";
                ResolveFieldAliases(recordSetData.AliasList, fieldName, ref startQuote, ref endQuote);
                fieldNames.Add(fieldName.FullyQualifiedWithQuotesEscaped);
                storedNames.Add(field.Name);
            }
        }
    }

    /// <summary>
    /// A copy of the current document's named data sources (see NamedDataSources); empty when none.
    /// </summary>
    internal static List<string> GetNamedDataSourceNames()
    {
        List<string> names;
        if (ActiveFormatDoc != null && NamedDataSources.TryGetValue((IntPtr)ActiveFormatDoc, out names))
        {
            return new List<string>(names);
        }
        return new List<string>();
    }
}
