/*
 * Turns a serialized database setup into flags on a native DbConfigurationInfo structure, and
 * offers helpers that read or rewrite record-set metadata. ApplyDatabaseSetup clears every flag it
 * manages, parses the XML, then hands the primary record set, or each child of a multi record set,
 * to ConfigureRecordSet, which can only set flags. Other methods change record-set objects in
 * place: select-command placeholders, quote characters in the last-known schema, and generated
 * text-file field names with their column aliases. The text-file getters all take the same path:
 * document to setup, setup to record set by name, record set to text-file connection, then a
 * connection-string builder.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using ATL;
using Seagull.Data;
using Seagull.Data.Configuration.Model.Transformers;
using Seagull.Data.Core;
using Seagull.Data.Databases;
using Seagull.Data.TextFileClient;
using Seagull.Data.XmlSerialization;
using Seagull.Data.XmlSerialization.XmlSerializationUtility;

unsafe internal partial class Module1
{
/*----------------------------------------------------------------*/
internal static void ConfigureRecordSet(RecordSetData recordSetData, List<DatabaseConnectionData> databaseConnections, DbConfigurationInfo* dbConfigurationInfo)
{
	DatabaseErrorCode databaseErrorCode       = 0;
	string            aliasesAndLinkedServers = "";
	// The same variable is passed as the alias input and receives the out value; only the returned
	// connection is used afterwards.
	DatabaseConnectionData databaseConnectionData = Seagull.Data.XmlSerialization.XmlSerializationUtility.XmlSerializationUtility.GetDatabaseConnectionData(recordSetData.Connection, databaseConnections, aliasesAndLinkedServers, out databaseErrorCode, out aliasesAndLinkedServers);
	
	if (databaseConnectionData != null)
	{
		// Set for any record set whose connection resolves, whatever its type; unresolved
		// connections leave every flag untouched.
		populateShouldExpectSingleRecordOnSelect(dbConfigurationInfo, true);
		
		// Each type turns on exactly one more flag, and flags are never cleared here. Calls for
		// several record sets therefore add up, e.g. a TextFile child and a Jet child set both the
		// localized-names flag and the indirection flag.
		switch (databaseConnectionData.Type)
		{
		case ConnectionType.TextFile :
			populateShouldTreatFieldNamesAsLocalized(dbConfigurationInfo, true);
			break;
		
		case ConnectionType.SqlCD :
			populateShouldUpperCaseFunctionNames(dbConfigurationInfo, true);
			break;
		
		case ConnectionType.Excel :
			populateShouldExecuteStoredProcedure(dbConfigurationInfo, true);
			break;
		
		case ConnectionType.Jet :
			populateShouldUseTextFileIndirection(dbConfigurationInfo, true);
			break;

		default :
			populateShouldConvertSQLPerDatabaseType(dbConfigurationInfo, true);
			break;
		}
		
		if (recordSetData.SelectCommand.Custom)
		{
			populateIsCustomCommand(dbConfigurationInfo, true);
		}
	}
}			
			
/*----------------------------------------------------------------*/
internal static void ApplyDatabaseSetup(MfcString *databaseConfiguration, DbConfigurationInfo *dbConfigurationInfo)
{
	List<DatabaseConnectionData> databaseConnections;
	DatabaseSetupData            databaseSetupData;
	String                       xml;
	
	// Every flag is reset first so that an empty string, bad XML or unresolved connections leave
	// all of them false; the later calls only ever set flags to true.
	populateShouldExecuteStoredProcedure(dbConfigurationInfo,           false);
	populateShouldUseTextFileIndirection(dbConfigurationInfo,           false);
	populateShouldTreatFieldNamesAsLocalized(dbConfigurationInfo,       false);
	populateShouldConvertSQLPerDatabaseType(dbConfigurationInfo,        false);
	populateShouldExpectSelectResultToHaveHeaderRow(dbConfigurationInfo, false);
	populateShouldExpectSelectResultToHaveIndexColumn(dbConfigurationInfo, false);
	populateShouldExpectSingleRecordOnSelect(dbConfigurationInfo,        false);
	populateShouldUpperCaseFunctionNames(dbConfigurationInfo,           false);
	populateIsCustomCommand(dbConfigurationInfo,                        false);
	
	if (!IsStringEmpty((MfcStringData*)databaseConfiguration))
	{
		xml           = new String(GetStringBuffer((MfcStringData*)databaseConfiguration));
		databaseSetupData = Seagull.Data.Configuration.Model.Transformers.DbDataTransformer.XmlToDatabaseSetupData(xml);
		
		if (databaseSetupData != null)
		{
			databaseConnections = databaseSetupData.DatabaseConnections;
			
			if (databaseConnections != null)
			{
				
				// A plain record set is configured directly, and a multi record set is configured
				// through its children.
				RecordSetData primaryRecord = databaseSetupData.GetPrimaryRecordSetData();
				
				MultiRecordSetData multiRecordSetData = primaryRecord as MultiRecordSetData;
				
				if (multiRecordSetData == null)
				{
					// The record set is configured only when a shared connection exists, although
					// ConfigureRecordSet resolves the connection again on its own.
					if (primaryRecord != null &&
						FindSharedConnection(primaryRecord, databaseConnections) != null)
					{
						ConfigureRecordSet(primaryRecord, databaseConnections, dbConfigurationInfo);
					}
				}
				else
				{
					// Set as soon as the primary record set is a multi record set, even when none
					// of its children is configured afterwards.
					populateShouldExpectSelectResultToHaveIndexColumn(dbConfigurationInfo, true);
					
					if (multiRecordSetData.RecordSets != null)
					{
						foreach (RecordSetData recordSet in multiRecordSetData.RecordSets)
						{
							String            aliasesAndLinkedServers = "";
							DatabaseErrorCode databaseErrorCode       = 0;
							String            connections             = aliasesAndLinkedServers;

							// A child is configured only when its own connection resolves;
							// children that fail are skipped without affecting the others.
							if (Seagull.Data.XmlSerialization.XmlSerializationUtility.XmlSerializationUtility.GetDatabaseConnectionData(recordSet.Connection, databaseConnections, aliasesAndLinkedServers, out databaseErrorCode, out connections) != null)
							{
								ConfigureRecordSet(recordSet, databaseConnections, dbConfigurationInfo);
							}
						}
					}
				}
			}
		}
	}
}

/*----------------------------------------------------------------*/
/*------------------ CONFIG QUERY STRING TRANSLATOR --------------*/
/*----------------------------------------------------------------*/
internal static Boolean HasNonGroupingBraces(SqlParserComponents  parserComponents)
{
	// A missing parse result counts as having non-grouping braces.
	if (parserComponents == null)
	{
		return true;
	}
	
	foreach (QueryData query in parserComponents.Queries)
	{
		String clause = query.OpenBrace;
		
		// Only '(' counts as a grouping brace. "((" passes the check, while "{(" returns true at
		// its first character. An empty OpenBrace adds nothing.
		for (Int32 charIndex = 0; charIndex < clause.Length; ++charIndex)
		{
			if (clause[charIndex] != '(')
			{
				return true;
			}
		}
	}
	
	return false;
}

/*----------------------------------------------------------------*/
internal static Boolean ShouldUseGeneratedFieldNames(MfcString *recordSetName, DatabaseSetupData databaseSetupData)
{
	DatabaseConnectionData connectionData        = null;
	
	if (databaseSetupData == null)
	{
		return false;
	}
	
	if (databaseSetupData != null)
	{
		connectionData        = null;
		RecordSetData recordSetData = GetRecordSetData(databaseSetupData.RecordSets, recordSetName);
		
		if (recordSetData != null)
		{
			// Looks for a connection of the default type first and falls back to a shared
			// connection; if neither exists the answer is false.
			connectionData = FindMatchingConnection(databaseSetupData, recordSetData, default(ConnectionType));
			
			if (connectionData == null)
			{
				connectionData = FindSharedConnection(recordSetData, databaseSetupData.DatabaseConnections);
				
				if (connectionData == null)
				{
					return false;
				}
			}
		}
	}
	
	// Also reached when no record set with that name exists, since connectionData is still null.
	if (connectionData == null)
	{
		return false;
	}

	if (connectionData.Type == ConnectionType.TextFile)
	{
		TextFileDbConnectionStringBuilder builder = new TextFileDbConnectionStringBuilder(connectionData.ConnectionString);
		
		// Generated names are used for a text file unless it has a header row and localized names
		// are not forced. A headerless file, or a forced one, gives true.
		if (builder.FirstRecordIsHeader && !builder.ForceTreatFieldNamesAsLocalized)
		{
			return false;
		}
		else
		{
			return true;
		}
	}
	
	return false;
}

/*----------------------------------------------------------------*/
internal static void NormalizeFieldPlaceholders(DatabaseSetupData databaseSetupData, RecordSetData recordSetData)
{
	if (databaseSetupData != null && recordSetData != null)
	{
		List<DatabaseConnectionData> databaseConnections = databaseSetupData.DatabaseConnections;
		String primaryConnStr = "";
		
		DatabaseErrorCode databaseErrorCode = 0;

		String primarySchema = primaryConnStr;
		
		DatabaseInterface databaseInterface =
			Seagull.Data.DatabaseInterfaceFactory.CreateDatabaseInterface(
				Seagull.Data.XmlSerialization.XmlSerializationUtility.XmlSerializationUtility.GetDatabaseConnectionData(recordSetData.Connection, databaseConnections, primaryConnStr, out databaseErrorCode, out primarySchema),
				recordSetData);
		
		// Rewrites select-command field references that use a localized prefix plus a number so
		// that they use the "__field__" prefix instead.
		if (databaseInterface != null)
		{
			String fieldEndQuoteChar   = databaseInterface.FieldEndQuoteChar;
			String fieldStartQuoteChar = databaseInterface.FieldStartQuoteChar;
			// Default prefix when there is no last-known schema to take it from.
			String prefix              = "Field ";
			
			if (recordSetData.LastKnownSchemaFieldList != null &&
			    recordSetData.LastKnownSchemaFieldList.Count > 0)
			{
				// The prefix comes from the first known field's column name, so the whole schema
				// is assumed to share it.
				prefix = LocalizationUtility.ExtractLocalizedNamePrefix(DatabaseParser.ParseBracketedFieldName(recordSetData.LastKnownSchemaFieldList[0].Name).ColumnName);
				
				// The schema already uses the target prefix, so the command is left as it is.
				if (prefix == "__field__")
				{
					return;
				}
			}
			
			if (recordSetData.SelectCommand.Command != null)
			{
				// Matches start quote, prefix, digits, end quote and then a space or comma. The
				// quotes are escaped, but the prefix is used as given.
				String localizeFieldSource = Regex.Escape(fieldStartQuoteChar) +
				                             prefix +
				                             @"[0-9]+" +
				                             Regex.Escape(fieldEndQuoteChar) +
				                             @"[ ,]";
				
				String selectCommand = recordSetData.SelectCommand.Command;
				
				Match match = Regex.Match(selectCommand, localizeFieldSource);
				
				if (match.Success)
				{
					do
					{
						// The offset of one skips a single-character start quote. With "[" and
						// "]", "[Field 3]," becomes "[__field__3],". Each pass searches again from
						// the start, and it stops once the prefix no longer appears in a matching
						// reference.
						selectCommand = selectCommand.Remove(match.Index + 1, prefix.Length);
						selectCommand = selectCommand.Insert(match.Index + 1, "__field__");
						match         = Regex.Match(selectCommand, localizeFieldSource);
					} while (match.Success);
				}
				
				// Written back even when nothing matched.
				recordSetData.SelectCommand.Command = selectCommand;
			}
		}
	}
}

/*----------------------------------------------------------------*/
internal static void ApplyColumnNameType(DatabaseSetupData databaseSetupData, ClrDatabaseSupport.ColumnNameType type)
{
	if (databaseSetupData != null && databaseSetupData.RecordSets != null)
	{
		foreach (RecordSetData recordSetData in databaseSetupData.RecordSets)
		{
			// Each top-level record set is converted in turn; children of a multi record set are
			// not visited here.
			convertFieldNamesToOrFromLastKnownSchema(databaseSetupData, recordSetData, type);
		}
	}
}

/*----------------------------------------------------------------*/
internal static void ConvertFieldQuotes(List<DatabaseConnectionData> databaseConnections, List<RecordSetData> recordSets, ClrDatabaseSupport.LastKnownSchemaQuoteType type)
{
	String            aliasesAndLinkedServers = null;
	String            primaryConnStr          = null;
	DatabaseErrorCode databaseConnErrorCode;
	
	foreach (RecordSetData recordSetData in recordSets)
	{
		MultiRecordSetData multiRecordSetData = recordSetData as MultiRecordSetData;
		
		if (multiRecordSetData != null)
		{
			// Multi record sets are handled by recursing into their children, so nesting at any
			// depth is converted.
			ConvertFieldQuotes(databaseConnections, multiRecordSetData.RecordSets, type);
		}
		else if (recordSetData.LastKnownSchemaFieldList != null)
		{
			primaryConnStr = "";
			aliasesAndLinkedServers = primaryConnStr;
			DatabaseConnectionData databaseConnectionData = Seagull.Data.XmlSerialization.XmlSerializationUtility.XmlSerializationUtility.GetDatabaseConnectionData(recordSetData.Connection, databaseConnections, primaryConnStr, out databaseConnErrorCode, out aliasesAndLinkedServers);
			
			if (databaseConnectionData == null)
			{
				// A record set whose connection does not resolve keeps its current quotes; the
				// record sets that follow are still converted.
				continue;
			}
			
			DatabaseInterface databaseInterface =
				Seagull.Data.DatabaseInterfaceFactory.CreateDatabaseInterface(databaseConnectionData, recordSetData);
			
			// If the database interface reports an error, the whole last-known schema is dropped
			// rather than left with quotes in the wrong style.
			if (databaseInterface.HasError)
			{
				recordSetData.LastKnownSchemaFieldList = null;
				continue;
			}
			
			String originalStartQuote;
			String originalEndQuote;
			String newStartQuote;
			String newEndQuote;
			
			// ToSerlibQuotes converts the database's own quote characters to square brackets; any
			// other value converts square brackets back to the database's quotes.
			if (type == ClrDatabaseSupport.LastKnownSchemaQuoteType.ToSerlibQuotes)
			{
				originalStartQuote = databaseInterface.FieldStartQuoteChar;
				originalEndQuote   = databaseInterface.FieldEndQuoteChar;
				newStartQuote      = "[";
				newEndQuote        = "]";
			}
			else
			{
				originalStartQuote = "[";
				originalEndQuote   = "]";
				newStartQuote      = databaseInterface.FieldStartQuoteChar;
				newEndQuote        = databaseInterface.FieldEndQuoteChar;
			}
			
			// Nothing to do when the database already quotes with "[" and "]".
			if (originalStartQuote != newStartQuote ||
			    originalEndQuote   != newEndQuote)
			{
				foreach (FieldData fieldData in recordSetData.LastKnownSchemaFieldList)
				{
					FieldName fieldName = DatabaseParser.ParseFieldName(fieldData.Name, originalStartQuote, originalEndQuote);
					
					// Names that do not parse with the original quotes keep their current text.
					if (fieldName != null)
					{
						fieldName.FieldStartQuoteChar = newStartQuote;
						fieldName.FieldEndQuoteChar   = newEndQuote;
						fieldData.Name                = fieldName.FullyQualifiedWithQuotesEscaped;
					}
				}
			}
		}
	}
}

/*----------------------------------------------------------------*/
internal static void RenameTextFileFields(RecordSetData recordSetData, DatabaseConnectionData databaseConnectionData)
{
	// Only text-file connections without a header row get generated field names; all other
	// connections are left as they are.
	if (databaseConnectionData.Type == ConnectionType.TextFile)
	{
		TextFileDbConnectionStringBuilder builder = new TextFileDbConnectionStringBuilder(databaseConnectionData.ConnectionString);
		if (!builder.FirstRecordIsHeader)
		{
			if (recordSetData.LastKnownSchemaFieldList == null || recordSetData.LastKnownSchemaFieldList.Count < 1)
			{
				return;
			}
			
			// Checks whether the schema already holds names like "Field 1", "Field 2", "Field 3":
			// the numeric suffixes count up from 1 and every name shares one prefix.
			Int32 fieldNameRelativeIndex = 1;
			FieldName fieldName = null;
			FieldName originalFieldName = null;
			String prefix = null;
			Boolean namesAreSequential = true;
			
			foreach (FieldData fieldData in recordSetData.LastKnownSchemaFieldList)
			{
				fieldName = DatabaseParser.ParseBracketedFieldName(fieldData.Name);
				String suffix = LocalizationUtility.ExtractNumericSuffix(fieldName.ColumnName);
				
				if (String.IsNullOrWhiteSpace(suffix))
				{
					namesAreSequential = false;
					break;
				}
				
				Int32 fieldNameAbsoluteIndex;
				
				// A failed parse leaves 0, which never equals the expected index (starting at 1),
				// so it also marks the names as non-sequential.
				Int32.TryParse(suffix, out fieldNameAbsoluteIndex);
				
				// The expected number goes up even on success, so "Field 2" followed by "Field 3"
				// fails at the first field.
				if (fieldNameAbsoluteIndex != fieldNameRelativeIndex++)
				{
					namesAreSequential = false;
					break;
				}
				
				String incomingPrefix = LocalizationUtility.ExtractLocalizedNamePrefix(fieldName.ColumnName);
				
				if (prefix == null)
				{
					prefix = incomingPrefix;
				}
				else if (prefix != incomingPrefix)
				{
					namesAreSequential = false;
					break;
				}
			}

			// Already sequential with a common prefix, so the names are kept.
			if (namesAreSequential)
			{
				return;
			}

			Int32 fieldIndex = 0;
			if (0 < recordSetData.LastKnownSchemaFieldList.Count) {
				do {
					FieldName currentFieldName = DatabaseParser.ParseBracketedFieldName(recordSetData.LastKnownSchemaFieldList[fieldIndex].Name);
					FieldName localizedFieldName = currentFieldName.ShallowCopy();
					// Every field is renamed by its position, 1-based, whatever its old name was,
					// so "Name" and "Age" become the first and second generated names.
					localizedFieldName.ColumnName = FieldName.GenerateLocalizableColumnName(fieldIndex + 1);
					Boolean aliasUpdated = false;

					if (recordSetData.AliasList != null) {
						foreach (AliasData aliasData in recordSetData.AliasList) {
							// Column alias targets are parsed with square brackets and must match
							// the old field on both column and table. The first match is
							// retargeted to the new name.
							if (aliasData.Type == AliasType.Column && DatabaseParser.ParseFieldName(aliasData.Target, "[", "]", out originalFieldName) && currentFieldName.ColumnName == originalFieldName.ColumnName && currentFieldName.TableName == originalFieldName.TableName) {
								originalFieldName.ColumnName = localizedFieldName.ColumnName;
								aliasData.Target = originalFieldName.FullyQualifiedWithQuotesEscaped;
								aliasUpdated = true;
								break;
							}
						}
					} else {
						// A missing alias list is created so that the new alias can be added
						// below.
						recordSetData.AliasList = new List<AliasData>();
					}
					if (!aliasUpdated) {
						AliasData newAlias = new AliasData();
						// No existing alias pointed at this field, so one is added from the old
						// column name to the new field, keeping the old name usable.
						newAlias.Name = currentFieldName.ColumnName;
						newAlias.Type = AliasType.Column;
						newAlias.Target = localizedFieldName.FullyQualifiedWithQuotesEscaped;
						recordSetData.AliasList.Add(newAlias);
					}
					// The schema entry is renamed only after its alias has been updated or added.
					recordSetData.LastKnownSchemaFieldList[fieldIndex].Name = localizedFieldName.FullyQualifiedWithQuotesEscaped;
				} while (++fieldIndex < recordSetData.LastKnownSchemaFieldList.Count);
			}
		}
	}
}

/*----------------------------------------------------------------*/
internal static void ClearPaletteSlotList(PaletteSlot *slots)
{
    // The slot list is reinterpreted as a CPtrList and emptied in place.
    RemoveAllPointers((CPtrList*)slots);
}

/*----------------------------------------------------------------*/
internal static void ClearPointerListHolder(PointerListHolder *records)
{
    // Handled the same way as the palette slot list: reinterpreted as a CPtrList and emptied.
    RemoveAllPointers((CPtrList*)records);
}

/*-------------------------------------------------*/
internal static Boolean TryResolveAlias(List<AliasData> aliases,
                                                 String tableName,
                                                 String fieldName,
                                                 ref String realTableName,
                                                 ref String realFieldName,
                                                 ref String fieldStartQuoteChar,
                                                 ref String fieldEndQuoteChar)
{
	Boolean      matchedTable = false;
	
	// The first table alias named tableName supplies the real table; any later ones are ignored.
	foreach (AliasData alias in aliases)
	{
		if (alias.Type == AliasType.Table && alias.Name == tableName)
		{
			realTableName = alias.Target;
			matchedTable  = true;
			break;
		}
	}
	
	FieldName parsedFieldName = null;
	
	// A column alias counts only if its target parses with the given quotes and names either the
	// aliased real table or the table name as passed in. For example, table alias "T" to "Orders"
	// and a column alias "Amt" whose target parses to table Orders and column Total give Orders
	// and Total.
	foreach (AliasData alias in aliases)
	{
		if (    alias.Type   == AliasType.Column &&
		        fieldName    == alias.Name       &&
		        DatabaseParser.ParseFieldName(alias.Target, fieldStartQuoteChar, fieldEndQuoteChar, out parsedFieldName) &&
			    ((matchedTable && realTableName == parsedFieldName.TableName) ||
			     (tableName     == parsedFieldName.TableName)))
		{
			if (matchedTable && realTableName == parsedFieldName.TableName)
			{
				realFieldName = parsedFieldName.ColumnName;
				return true;
			}
			
			if (tableName == parsedFieldName.TableName)
			{
				realTableName = parsedFieldName.TableName;
				realFieldName = parsedFieldName.ColumnName;
				return true;
			}
		}
	}
	
	// With only a table alias, the field name passes through unchanged. When false is returned,
	// none of the ref arguments has been changed.
	if (matchedTable)
	{
		realFieldName = fieldName;
		return true;
	}
	else
	{
		return false;
	}
}

/*----------------------------------------------------------------*/
internal static Int32 GetTextFileDelimitation(FormatDoc *pFormatDoc, MfcString *recordSetName)
{
	DatabaseSetupData databaseSetupData = GetDatabaseSetupData(pFormatDoc);
	
	if (databaseSetupData == null)
	{
		return 0;
	}
	
	if (databaseSetupData != null)
	{
		// Every text-file getter returns 0 or false if the setup, the named record set or a
		// TextFile connection is missing.
		RecordSetData recordSetData = GetRecordSetData(databaseSetupData.RecordSets, recordSetName);
		
		if (recordSetData != null)
		{
			DatabaseConnectionData databaseConnectionData = FindMatchingConnection(databaseSetupData, recordSetData, ConnectionType.TextFile);
			
			if (databaseConnectionData != null)
			{
				TextFileDbConnectionStringBuilder builder = new TextFileDbConnectionStringBuilder(databaseConnectionData.ConnectionString);
				// The builder's delimitation value is returned as its integer value.
				return (Int32)builder.Delimitation;
			}
		}
	}
	return 0;
}

/*----------------------------------------------------------------*/
internal static sbyte GetTextFileDelimiterChar(FormatDoc* pFormatDoc, MfcString *recordSetName)
{
	DatabaseSetupData databaseSetupData = GetDatabaseSetupData(pFormatDoc);
	
	if (databaseSetupData == null)
	{
		return 0;
	}
	
	if (databaseSetupData != null)
	{
		RecordSetData recordSetData = GetRecordSetData(databaseSetupData.RecordSets, recordSetName);
		
		if (recordSetData != null)
		{
			DatabaseConnectionData databaseConnectionData = FindMatchingConnection(databaseSetupData, recordSetData, ConnectionType.TextFile);
			
			if (databaseConnectionData != null)
			{
				TextFileDbConnectionStringBuilder builder = new TextFileDbConnectionStringBuilder(databaseConnectionData.ConnectionString);
				// The delimiter is narrowed to a signed byte for the return value.
				return (SByte)builder.Delimiter;
			}
		}
	}
	return 0;
}

/*----------------------------------------------------------------*/
internal static Boolean HasTextFileHeader(FormatDoc* pFormatDoc, MfcString *recordSetName)
{
	DatabaseSetupData databaseSetupData = GetDatabaseSetupData(pFormatDoc);
	
	if (databaseSetupData == null)
	{
		return false;
	}
	
	if (databaseSetupData != null)
	{
		RecordSetData recordSetData = GetRecordSetData(databaseSetupData.RecordSets, recordSetName);
		
		if (recordSetData != null)
		{
			DatabaseConnectionData databaseConnectionData = FindMatchingConnection(databaseSetupData, recordSetData, ConnectionType.TextFile);
			
			if (databaseConnectionData != null)
			{
				TextFileDbConnectionStringBuilder builder = new TextFileDbConnectionStringBuilder(databaseConnectionData.ConnectionString);
				// Reports whether the text file's first record is a header row.
				return builder.FirstRecordIsHeader;
			}
		}
	}
	return false;
}

/*----------------------------------------------------------------*/
internal static Int32 GetTextFileFieldCount(FormatDoc* pFormatDoc, MfcString *recordSetName)
{
	DatabaseSetupData databaseSetupData = GetDatabaseSetupData(pFormatDoc);

	if (databaseSetupData == null)
	{
		return 0;
	}
	
	if (databaseSetupData != null)
	{
		RecordSetData recordSetData = GetRecordSetData(databaseSetupData.RecordSets, recordSetName);
		
		if (recordSetData != null)
		{
			DatabaseConnectionData databaseConnectionData = FindMatchingConnection(databaseSetupData, recordSetData, ConnectionType.TextFile);
			
			if (databaseConnectionData != null)
			{
				TextFileDbConnectionStringBuilder builder = new TextFileDbConnectionStringBuilder(databaseConnectionData.ConnectionString);
				// Returns the field count read from the text-file connection string.
				return builder.FieldCount;
			}
		}
	}
	return 0;
}

/*----------------------------------------------------------------*/
internal static List<RecordSetData> GetFlattenedRecordSets(DatabaseSetupData databaseSetupData)
{
	if (databaseSetupData == null)
	{
		// Returns null when there is no setup, and also when a multi record set has no child list.
		return null;
	}
	RecordSetData recordSetData = databaseSetupData.GetPrimaryRecordSetData();

	MultiRecordSetData multiRecordSetData = recordSetData as MultiRecordSetData;

	List<RecordSetData> recordSets = new List<RecordSetData>();
	if (multiRecordSetData == null)
	{
		if (recordSetData != null)
		{
			// A setup without a primary record set gives an empty list rather than null.
			recordSets.Add(recordSetData);
		}
	}
	else
	{
		if (multiRecordSetData.RecordSets == null)
		{
			return null;
		}
		// Only one level is flattened: children that are themselves multi record sets are added as
		// they are.
		foreach (RecordSetData childRecordSet in multiRecordSetData.RecordSets)
		{
			recordSets.Add(childRecordSet);
		}
	}
	return recordSets;
}

/*----------------------------------------------------------------*/
internal static Boolean IsUnprefixedName(ref String name)
{
	// Null or empty counts as prefixed, so false is returned; otherwise only a leading '@' marks a
	// prefixed name. The ref argument is not changed.
	if (String.IsNullOrEmpty(name))
	{
		return false;
	}
	
	return name[0] != '@';
}

/*----------------------------------------------------------------*/
internal static Boolean IsUnprefixedConnection(FormatDoc *pFormatDoc, MfcString *recordSetName)
{
	// Same '@' test applied to the record set's connection; false when the record set is not found
	// or has no connection.
	RecordSetData recordSetData = retrieveRecordSetData(pFormatDoc, recordSetName);

	if (recordSetData != null)
	{
		String connectionString = recordSetData.Connection;
		
		if (!String.IsNullOrEmpty(connectionString))
		{
			return connectionString[0] != '@';
		}
	}
	
	return false;
}
}
