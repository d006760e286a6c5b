/*
 * Removes record sets and connections whose database types are restricted by trial features, and
 * converts column names between localized and wildcard forms when a text database switches between
 * headerless and headered. It also wraps native helpers for lists, maps, strings, the corners page
 * and the column pages. FilterConnectionsByTrialFeatures builds a flag mask from the trial checks
 * and removes matching connections and their record sets, descending into MultiRecordSetData
 * containers. It then drops record sets that name restricted shared connections and saves the
 * setup back to the document. Several helpers store a GCHandle as a 64-bit value in the first
 * eight bytes of a native root struct; a handle must be allocated before Set or Get, and Free
 * zeroes the slot.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Security;

using BarTender.Managed;
using Seagull.Data.Core;
using Seagull.Data.TextFileClient;
using Seagull.Data.XmlSerialization;
using Seagull.Data.XmlSerialization.XmlSerializationUtility;

internal partial class Module1
{
  /// <summary>
  /// Single connection-type flags that FilterConnectionsByTrialFeatures ORs into a mask, one for
  /// each restricted trial feature.
  /// </summary>
  const Seagull.Data.Core.ConnectionType ExcelConnectionType = (Seagull.Data.Core.ConnectionType)2;
  const Seagull.Data.Core.ConnectionType SqlServerConnectionType = (Seagull.Data.Core.ConnectionType)4;
  const Seagull.Data.Core.ConnectionType OracleConnectionType = (Seagull.Data.Core.ConnectionType)32;
  const Seagull.Data.Core.ConnectionType AccessConnectionType = (Seagull.Data.Core.ConnectionType)64;
  /// <summary>
  /// Mask tested with HasFlag when the professional SQL Server feature is restricted. A connection
  /// matches only when every bit of its Type is set in this mask.
  /// </summary>
  const Seagull.Data.Core.ConnectionType PremiumConnectionTypes = (Seagull.Data.Core.ConnectionType)4121;

  /// <summary>
  /// Alias kinds compared against AliasData.Type: ConvertAliasListColumns filters options aliases,
  /// and ApplyAliasesToFieldNames applies record-set aliases.
  /// </summary>
  const AliasType OptionsAliasType = (AliasType)0;
  const AliasType RecordSetAliasType = (AliasType)1;

  /// <summary>
  /// Removes, at every nesting depth, each plain record set whose Connection equals connectionName
  /// by exact, case-sensitive string comparison. MultiRecordSetData containers are searched
  /// recursively but are never removed themselves, even when they end up empty. A null list is
  /// ignored.
  /// </summary>
  internal static void RemoveRecordSetsByConnection(List<RecordSetData> recordSets, string connectionName)
  {
    if (recordSets != null)
    {
      // Matches are collected first because removing from a List inside its own foreach throws
      // InvalidOperationException.
      var toRemove = new List<RecordSetData>();

      foreach (var recordSet in recordSets)
      {

        var multiRecordSetData = recordSet as MultiRecordSetData;

        if (multiRecordSetData != null)
        {

          RemoveRecordSetsByConnection(multiRecordSetData.RecordSets, connectionName);

        }
        else if (recordSet.Connection == connectionName)
        {

          toRemove.Add(recordSet);

        }
      }


      foreach (var recordSet in toRemove)
      {

        recordSets.Remove(recordSet);

      }
    }
  }

  /// <summary>
  /// Removes record sets whose Connection names a shared connection of a restricted type, using the
  /// same type test as FilterConnectionsByTrialFeatures. Connection names that are empty or start
  /// with '@' are skipped. If several shared connections share a name, a record set can be queued
  /// more than once; the extra Remove calls find nothing and return false.
  /// </summary>
  internal static void RemoveSharedConnectionRecordSets(List<RecordSetData> recordSets, List<DatabaseConnectionData> sharedConnections, Seagull.Data.Core.ConnectionType databaseFlags, [MarshalAs(UnmanagedType.U1)]bool removePremium)
  {
    if (recordSets != null)
    {
      // Matches are removed after the loop, as in RemoveRecordSetsByConnection.
      var toRemove = new List<RecordSetData>();

      foreach (var recordSet in recordSets)
      {

        var multiRecordSetData = recordSet as MultiRecordSetData;

        if (multiRecordSetData != null)
        {

          RemoveSharedConnectionRecordSets(multiRecordSetData.RecordSets, sharedConnections, databaseFlags, removePremium);

        }
        else if (!string.IsNullOrEmpty(recordSet.Connection) && recordSet.Connection[0] != '@')
        {
          foreach (var sharedConnection in sharedConnections)
          {

            // HasFlag is true when all bits of the shared connection's Type are in the mask. A
            // Type of zero satisfies it for any mask.
            if (databaseFlags.HasFlag(sharedConnection.Type) || (removePremium && PremiumConnectionTypes.HasFlag(sharedConnection.Type)))
            {

              if (recordSet.Connection == sharedConnection.Name)
              {

                toRemove.Add(recordSet);
              }

            }
          }

        }
      }

      foreach (var recordSetToRemove in toRemove)
      {

        recordSets.Remove(recordSetToRemove);

      }
    }
  }

  /// <summary>
  /// Trial restrictions decide which connection types are dropped. Direct connections are removed
  /// first, together with their record sets. Shared-connection record sets are removed next, and
  /// the setup is saved only when the connection list exists.
  /// </summary>
  internal unsafe static void FilterConnectionsByTrialFeatures(FormatDoc* pFormatDoc)
  {

    var databaseSetupData = GetDatabaseSetupData(pFormatDoc);

    if (databaseSetupData != null)
    {

      var databaseFlags = default(Seagull.Data.Core.ConnectionType);

      // Each restricted feature adds its type bit. With only Excel and Oracle restricted,
      // databaseFlags is ExcelConnectionType | OracleConnectionType, and a connection whose Type
      // is SqlServerConnectionType is kept.
      if (IsTrialFeatureRestricted(TrialFeaturesManager.FeatureId.FeatureDatabaseMicrosoftExcel, uint.MaxValue))
        databaseFlags |= ExcelConnectionType;
      if (IsTrialFeatureRestricted(TrialFeaturesManager.FeatureId.FeatureDatabaseMicrosoftSqlServer, uint.MaxValue))
        databaseFlags |= SqlServerConnectionType;
      if (IsTrialFeatureRestricted(TrialFeaturesManager.FeatureId.FeatureDatabaseOracle, uint.MaxValue))
        databaseFlags |= OracleConnectionType;
      if (IsTrialFeatureRestricted(TrialFeaturesManager.FeatureId.FeatureDatabaseMicrosoftAccess, uint.MaxValue))
        databaseFlags |= AccessConnectionType;

      var removePremium = IsTrialFeatureRestricted(TrialFeaturesManager.FeatureId.FeatureDatabaseMicrosoftSqlServerProfessional, uint.MaxValue);


      var connections = databaseSetupData.DatabaseConnections;

      if (connections != null)
      {

        var toRemove = new List<DatabaseConnectionData>();

        foreach (var connData in connections)
        {
          if (databaseFlags.HasFlag(connData.Type) || (removePremium && PremiumConnectionTypes.HasFlag(connData.Type)))
          {

            var recordSets = databaseSetupData.RecordSets;

            // When the setup has no record-set list, the matching connection is not added to
            // toRemove and stays in the connection list.
            if (recordSets == null)
              continue;

            RemoveRecordSetsByConnection(recordSets, connData.Name);
            toRemove.Add(connData);
          }
        }

        foreach (var connData in toRemove)
        {
          connections.Remove(connData);
        }


        List<DatabaseConnectionData> sharedConnections = null;

        // The shared list starts null and is filled through the ref parameter before it is passed
        // on.
        Seagull.Data.Configuration.ConnectionDialog.Utility.SharedConnectionManager.ReadSharedConnections(ref sharedConnections);
        RemoveSharedConnectionRecordSets(databaseSetupData.RecordSets, sharedConnections, databaseFlags, removePremium);

        // The save flag is read from the document instead of being fixed, unlike the save in
        // ConfigureHeaderedTextConnection.
        savePtfdataToFormatFile(pFormatDoc, databaseSetupData, GetFormatDocSaveFlag(pFormatDoc));
      }
    }
  }

  [return: MarshalAs(UnmanagedType.U1)]
  internal unsafe static bool CheckColumnReferenceInFormat(FormatDoc* pFormatDoc, ATL.MfcString* recordSetName, ATL.MfcString* tableName, ATL.MfcString* columnName)
  {
    // The setup data from the document is used when present. Otherwise the check runs against the
    // value GetEmptyDatabaseSetup returns for the same document.
    DatabaseSetupData recordSet = GetDatabaseSetupData(pFormatDoc);
    if (recordSet != null)
    {
      return CheckColumnReferenceInFormat(recordSet, recordSetName, tableName, columnName);
    }
    else
    {
      return CheckColumnReferenceInFormat(GetEmptyDatabaseSetup(pFormatDoc), recordSetName, tableName, columnName);
    }
  }

  [return: MarshalAs(UnmanagedType.U1)]
  internal unsafe static bool BStringEquals(ATL.MfcString* str1, ATL.MfcString* str2)
  {
    // CompareString returns 0 for equal strings; str2 is compared through its raw character
    // buffer.
    return CompareString(str1, GetStringBuffer((ATL.MfcStringData*)str2)) == 0;
  }

  internal unsafe static __POSITION* AddFieldNameToList(FontRecord* pthis, DbFieldName* newElement)
  {
    // The list pointer is treated as a CPtrList, and the element is appended at its tail. The
    // returned position identifies the new node. The two helpers below do the same for other
    // element types.
    return AddPointerToTail((CPtrList*)pthis, (void*)newElement);
  }

  internal unsafe static __POSITION* AddFieldDataToList(MenuEntry* pthis, DbFieldData* newElement)
  {
    return AddPointerToTail((CPtrList*)pthis, (void*)newElement);
  }

  internal unsafe static __POSITION* AddTableDataToList(RibbonGroup* pthis, DbTableData* newElement)
  {
    return AddPointerToTail((CPtrList*)pthis, (void*)newElement);
  }

  [SecurityCritical]
  [DebuggerStepThrough]
  internal unsafe static void FreeReaderHandle(ReaderHandle* pthis)
  {
    // The first eight bytes of the native struct hold the GCHandle value. Casting that value back
    // to GCHandle throws InvalidOperationException if the slot is zero.
    var handle = new IntPtr(*(long*)pthis);

    var gcHandle = (GCHandle)handle;

    // The slot is zeroed after Free, so a later Get or Free on the same struct throws instead of
    // using a released handle.
    gcHandle.Free();
    *(long*)pthis = 0L;

  }

  [DebuggerStepThrough]
  [SecurityCritical]
  internal unsafe static ReaderHandle* SetReaderHandleTarget(ReaderHandle* pthis, TextFileDbDataReader dataReader)
  {
    var handle = new IntPtr(*(long*)pthis);

    var gcHandle = (GCHandle)handle;

    // Replaces the handle's target without allocating; the handle must already exist in the slot.
    gcHandle.Target = dataReader;

    return pthis;
  }

  [SecuritySafeCritical]
  internal unsafe static TextFileDbDataReader GetReaderFromHandle(ReaderHandle* pthis)
  {
    var handle = new IntPtr(*(long*)pthis);

    var gcHandle = (GCHandle)handle;

    return (TextFileDbDataReader)gcHandle.Target;
  }

  [SecuritySafeCritical]
  internal unsafe static TextFileDbDataReader ReadReaderFromHandle(ReaderHandle* pthis)
  {
    // Same lookup as GetReaderFromHandle. The cast throws InvalidCastException if the target is
    // neither null nor a TextFileDbDataReader.
    GCHandle gcHandle = (GCHandle)new IntPtr(*(long*)pthis);

    return (TextFileDbDataReader)gcHandle.Target;
  }

  [DebuggerStepThrough]
  [SecurityCritical]
  internal unsafe static void FreeProxyHandle(DatabaseConfigurationProxyRoot* pthis)
  {
    var handle = new IntPtr(*(long*)pthis);
    var gcHandle = (GCHandle)handle;

    gcHandle.Free();
    *(long*)pthis = 0L;
  }

  [SecuritySafeCritical]
  internal unsafe static DatabaseConfigurationProxy.delegate_proxy_type GetProxyFromHandle(DatabaseConfigurationProxyRoot* pthis)
  {
    var handle = new IntPtr(*(long*)pthis);
    var gcHandle = (GCHandle)handle;

    return (DatabaseConfigurationProxy.delegate_proxy_type)gcHandle.Target;
  }

  [SecuritySafeCritical]
  internal unsafe static DatabaseConfigurationProxy.delegate_proxy_type ReadProxyFromHandle(DatabaseConfigurationProxyRoot* pthis)
  {
    var handle = new IntPtr(*(long*)pthis);
    var gcHandle = (GCHandle)handle;

    return (DatabaseConfigurationProxy.delegate_proxy_type)gcHandle.Target;
  }

  internal unsafe static void SetStringMapValue(CMapStringToString* pthis, char* key, char* newValue)
  {
    // GetStringMapSlot returns the map's value slot for key, and newValue is written into it.
    AssignString(GetStringMapSlot(pthis, key), newValue);
  }

  [return: MarshalAs(UnmanagedType.U1)]
  internal unsafe static bool BStringsAreEqual(ATL.MfcString* str1, ATL.MfcString* str2)
  {
    // Same comparison as BStringEquals: true only when CompareString reports 0.
    return CompareString(str1, GetStringBuffer((ATL.MfcStringData*)str2)) == 0;
  }

  [return: MarshalAs(UnmanagedType.U1)]
  internal unsafe static bool ShowDuplicateObjectsDialog(HWND__* parent, DuplicateObjectsData* duplicateObjectsData, [MarshalAs(UnmanagedType.U1)] bool isFrontBackDesign, [MarshalAs(UnmanagedType.U1)] bool isDuplicatingFromBack, [MarshalAs(UnmanagedType.U1)] bool isPageTemplate)
  {

    // No dialog is shown without an owner window, and the data is left unchanged.
    if (parent == null)
      return false;

    // The form is filled from the native duplicate data. DuplicateToOneSideOnly is the negation of
    // the both-sides flag, and page templates cannot duplicate to later templates. The using
    // declaration disposes the form when the method returns.
    using var duplicateObjectsForm = new DuplicateObjectsForm
    {
      Mode = GetDuplicateMode(duplicateObjectsData),
      Copies = GetDuplicateCopies(duplicateObjectsData),
      Columns = GetDuplicateColumns(duplicateObjectsData),
      Rows = GetDuplicateRows(duplicateObjectsData),
      HorizontalOffset = GetDuplicateHorizontalOffset(duplicateObjectsData),
      VerticalOffset = GetDuplicateVerticalOffset(duplicateObjectsData),
      DuplicateToOneSideOnly = !GetDuplicateBothSides(duplicateObjectsData),
      CloneDataSourceValues = GetCloneDataSourceValues(duplicateObjectsData),
      IsFrontBackDesign = isFrontBackDesign,
      IsDuplicatingFromBack = isDuplicatingFromBack,
      AllowDuplicateToNextTemplates = !isPageTemplate
    };

    var units = GetUnits();
    // Decimal places are always set. Units is set only for unit values 0 to 2; for any other value
    // the form keeps its own default.
    duplicateObjectsForm.DecimalPlaces = (int)GetDecimalPlaces(units);
    switch (units)
    {
      case 0:
      case 1:
      case 2:
        duplicateObjectsForm.Units = (BarTender.Managed.Units)units;
        break;
    }

    var parentHandle = new IntPtr((void*)parent);
    var win32 = new Seagull.Framework.Utility.WindowWrapper(parentHandle);
    // Only an OK result writes the form's values back and returns true. Any other result leaves
    // duplicateObjectsData untouched and returns false.
    if (duplicateObjectsForm.ShowDialog(win32) == System.Windows.Forms.DialogResult.OK)
    {
      SetDuplicateMode(duplicateObjectsData, duplicateObjectsForm.Mode);
      SetDuplicateCopies(duplicateObjectsData, duplicateObjectsForm.Copies);
      SetDuplicateColumns(duplicateObjectsData, duplicateObjectsForm.Columns);
      SetDuplicateRows(duplicateObjectsData, duplicateObjectsForm.Rows);
      SetDuplicateHorizontalOffset(duplicateObjectsData, duplicateObjectsForm.HorizontalOffset);
      SetDuplicateVerticalOffset(duplicateObjectsData, duplicateObjectsForm.VerticalOffset);
      SetDuplicateBothSides(duplicateObjectsData, !duplicateObjectsForm.DuplicateToOneSideOnly);
      SetCloneDataSourceValues(duplicateObjectsData, duplicateObjectsForm.CloneDataSourceValues);
      return true;
    }

    return false;
  }

  /// <summary>
  /// Localized turns wildcard names into localized ones, and Wildcard does the reverse. Neutral,
  /// and any value not listed in the switch, returns the name unchanged.
  /// </summary>
  internal static string ConvertColumnNameForLocale(string name, ClrDatabaseSupport.ColumnNameType convertToType)
  {
    if (convertToType != ClrDatabaseSupport.ColumnNameType.Neutral)
    {
      switch (convertToType)
      {
        case ClrDatabaseSupport.ColumnNameType.Localized:
          return LocalizationUtility.ConvertWildcardNamesToLocalized(name);
        case ClrDatabaseSupport.ColumnNameType.Wildcard:
          return LocalizationUtility.ConvertLocalizedColumnNameToWildcardName(name);
      }
    }
    return name;
  }

  /// <summary>
  /// Parses a bracketed join condition and converts the column names on whichever side belongs to
  /// recordSetNameForceConvert. If neither side matches, or parsing fails, the original string is
  /// returned. Example: for "[A].[x] = [B].[y]" with record set A, only the left field is
  /// converted, and the result is rebuilt as left, operator text and right, separated by single
  /// spaces.
  /// </summary>
  internal static string ConvertJoinConditionNames(string joinCondition, string recordSetNameForceConvert, ClrDatabaseSupport.ColumnNameType convertToType)
  {
    FieldName conditionLeft = null, conditionRight = null;
    if (convertToType != ClrDatabaseSupport.ColumnNameType.Neutral)
    {
      bool done = false;
      DbOperator op = default(DbOperator);

      if (DatabaseParser.ParseJoinCondition(joinCondition, '[', ']', out conditionLeft, out conditionRight, ref op))
      {
        if (recordSetNameForceConvert == conditionLeft.RecordSetName)
        {
          // FieldName is a reference type, since it can be null, so setting ColumnName here
          // changes conditionLeft itself.
          FieldName fieldName = conditionLeft;
          fieldName.ColumnName = ConvertColumnNameForLocale(fieldName.ColumnName, convertToType);
          done = true;
        }
        if (recordSetNameForceConvert == conditionRight.RecordSetName)
        {
          FieldName fieldName = conditionRight;
          fieldName.ColumnName = ConvertColumnNameForLocale(fieldName.ColumnName, convertToType);
        }
        else if (!done)
        {
          return joinCondition;
        }
        // The condition is rebuilt from its parsed parts, so its spacing and quoting may differ
        // from the input even for a side that was not converted.
        return conditionLeft.FullyQualifiedWithQuotesEscaped + " " + DatabaseSupport.DbOperatorStrings[(int)op] + " " + conditionRight.FullyQualifiedWithQuotesEscaped;
      }
    }
    return joinCondition;
  }

  /// <summary>
  /// Converts, for one record set, both the join conditions of the primary multi record set and the
  /// SELECT text. Localized rewrites the command text directly; Wildcard delegates to
  /// NormalizeFieldPlaceholders. Neutral changes nothing.
  /// </summary>
  internal static void ConvertSetupColumnNames(DatabaseSetupData databaseSetupData, string recordSetName, ClrDatabaseSupport.ColumnNameType convertToType)
  {
    if (convertToType != ClrDatabaseSupport.ColumnNameType.Neutral)
    {

      if (databaseSetupData != null && databaseSetupData.RecordSets != null)
      {

        // Only the primary record set's joins are converted; other nested containers keep their
        // conditions.
        MultiRecordSetData multiRecordSetData = GetPrimaryRecordSet(databaseSetupData) as MultiRecordSetData;

        if (multiRecordSetData != null)
        {
          List<JoinData> joinList = multiRecordSetData.GetJoinDatas();

          if (joinList != null)
          {
            foreach (JoinData joinData in joinList)
            {
              joinData.Condition = ConvertJoinConditionNames(joinData.Condition, recordSetName, convertToType);
            }
          }
        }


        // Every record set at every nesting level is checked by name, so record sets with the same
        // name are all converted.
        foreach (RecordSetData recordSetData in GetFlattenedRecordSets(databaseSetupData))
        {
          if (recordSetData.Name == recordSetName && recordSetData.SelectCommand != null)
          {
            switch (convertToType)
            {
              case ClrDatabaseSupport.ColumnNameType.Localized:
                recordSetData.SelectCommand.Command = LocalizationUtility.ConvertWildcardNamesToLocalized(recordSetData.SelectCommand.Command);
                break;
              case ClrDatabaseSupport.ColumnNameType.Wildcard:
                NormalizeFieldPlaceholders(databaseSetupData, recordSetData);
                break;
            }
          }
        }
      }
    }
  }

  /// <summary>
  /// Headerless to headered gives Localized, and headered to headerless gives Wildcard. Unchanged
  /// header state, in either case, gives Neutral.
  /// </summary>
  internal static ClrDatabaseSupport.ColumnNameType DetermineColumnNameConversion([MarshalAs(UnmanagedType.U1)] bool oldDatabaseIsHeaderless, [MarshalAs(UnmanagedType.U1)] bool newDatabaseIsHeaderless)
  {
    if (oldDatabaseIsHeaderless)
    {
      if (!newDatabaseIsHeaderless)
      {
        return ClrDatabaseSupport.ColumnNameType.Localized;
      }
    }
    else if (newDatabaseIsHeaderless)
    {
      return ClrDatabaseSupport.ColumnNameType.Wildcard;
    }
    return ClrDatabaseSupport.ColumnNameType.Neutral;
  }

  /// <summary>
  /// Rebuilds AliasList. Aliases of any type other than options are always kept. An options alias
  /// is kept only if its target column matches a schema field before a field whose column equals
  /// the alias name. Targets are converted first unless the type is Unset. Nothing is changed when
  /// either list is null.
  /// </summary>
  internal static void ConvertAliasListColumns(RecordSetData recordSetData, ClrDatabaseSupport.ColumnNameType wildcardConversionType)
  {
    if (recordSetData != null)
    {
      if (recordSetData.LastKnownSchemaFieldList != null && recordSetData.AliasList != null)
      {
        var tempAliasList = new List<AliasData>();
        var aliasList = recordSetData.AliasList;

        foreach (AliasData alias in aliasList)
        {
          if (alias.Type != OptionsAliasType)
          {
            tempAliasList.Add(alias);
          }

          // A converted alias already added above is the same object, so the new Target also
          // applies to the kept entry.
          if (wildcardConversionType != ClrDatabaseSupport.ColumnNameType.Unset)
          {
            alias.Target = ConvertColumnNameForLocale(alias.Target, wildcardConversionType);
          }


          var name = DatabaseParser.ParseBracketedFieldName(alias.Name);
          var target = DatabaseParser.ParseBracketedFieldName(alias.Target);

          foreach (FieldData field in recordSetData.LastKnownSchemaFieldList)
          {
            var fieldName = DatabaseParser.ParseBracketedFieldName(field.Name);

            if (target.ColumnName == fieldName.ColumnName)
            {
              // This check stops a non-options alias, already added at the top of the loop, from
              // being added a second time.
              if (!tempAliasList.Contains(alias))
              {
                tempAliasList.Add(alias);
              }
              break;
            }

            // Reaching the field that carries the alias's own name ends the search, and an options
            // alias not matched by then is dropped.
            if (name.Name == fieldName.ColumnName)
            {
              break;
            }
          }
        }

        recordSetData.AliasList = tempAliasList;
      }
    }
  }

  /// <summary>
  /// Copies only Name and Type into new FieldData objects, so the copies keep their values when the
  /// source entries are converted later. A null input returns null, and an empty list returns an
  /// empty list.
  /// </summary>
  internal static List<FieldData> CloneFieldDataList(List<FieldData> oldList)
  {
    List<FieldData> newList;

    if (oldList == null)
    {
      return null;
    }

    newList = new List<FieldData>();

    foreach (FieldData oldField in oldList)
    {
      FieldData newField;

      newField = new FieldData();
      newField.Name = oldField.Name;
      newField.Type = oldField.Type;

      newList.Add(newField);
    }

    return newList;
  }

  /// <summary>
  /// For each field, the table part of its bracketed name is replaced by the name of every
  /// record-set alias whose Target matches it. Aliases are applied in list order against the
  /// updated name, so T→A followed by A→B leaves the field on table B.
  /// </summary>
  internal static void ApplyAliasesToFieldNames(List<FieldData> fieldDataList, List<AliasData> aliasList)
  {
    if (fieldDataList != null && aliasList != null)
    {
      foreach (FieldData field in fieldDataList)
      {
        var bracketedName = DatabaseParser.ParseBracketedFieldName(field.Name);

        if (bracketedName != null)
        {
          foreach (AliasData alias in aliasList)
          {
            if (alias.Type == RecordSetAliasType && bracketedName.TableName == alias.Target)
            {
              bracketedName.TableName = alias.Name;

              field.Name = bracketedName.FullyQualifiedWithQuotesEscaped;
            }
          }
        }
      }
    }
  }

  [return: MarshalAs(UnmanagedType.U1)]
  internal unsafe static bool ConfigureHeaderedTextConnection(FormatDoc* pFormatDoc, DatabaseSetupData databaseSetupData, RecordSetData recordSetData, DatabaseConnectionData databaseConnectionData)
  {
    // The old names are cloned before the conversions below, so UpdateFieldReferences can match
    // references that still use them.
    var savedOldLastKnownFieldList = CloneFieldDataList(recordSetData.LastKnownSchemaFieldList);
    var textFileDbConnectionStringBuilder = new TextFileDbConnectionStringBuilder(databaseConnectionData.ConnectionString);

    // The connection is switched to treat the first record as a header, and the rewritten string
    // replaces the stored one before the schema is reread.
    textFileDbConnectionStringBuilder.FirstRecordIsHeader = true;
    databaseConnectionData.ConnectionString = textFileDbConnectionStringBuilder.ToString();

    ConvertSetupColumnNames(databaseSetupData, recordSetData.Name, ClrDatabaseSupport.ColumnNameType.Localized);
    ConvertFieldNameList(recordSetData.LastKnownSchemaFieldList, ClrDatabaseSupport.ColumnNameType.Localized);

    // If ReadTextFileSchema returns false, the method returns false. The connection string and column
    // names changed above are not restored.
    if (!ReadTextFileSchema(pFormatDoc, databaseSetupData, recordSetData))
    {
      return false;
    }

    ConvertAliasListColumns(recordSetData, ClrDatabaseSupport.ColumnNameType.Localized);

    // This save passes false as the save flag, while FilterConnectionsByTrialFeatures reads its
    // flag from the document.
    savePtfdataToFormatFile(pFormatDoc, databaseSetupData, false);

    // Aliases are applied to the saved old names so they can be matched against the document's
    // references in UpdateFieldReferences.
    ApplyAliasesToFieldNames(savedOldLastKnownFieldList, recordSetData.AliasList);

    UpdateFieldReferences(pFormatDoc, savedOldLastKnownFieldList, ClrDatabaseSupport.ColumnNameType.Localized);

    return true;
  }

  internal unsafe static Seagull.Data.Configuration.QueryPromptInfo FindQueryPromptByName(DatabaseConfigurationProxy* pthis, ATL.MfcString* name, List<Seagull.Data.Configuration.QueryPromptInfo> promptList)
  {
    // A null list or an empty name returns null without searching.
    if (promptList == null || IsStringEmpty((ATL.MfcStringData*)name))
      return null;

    var enUsQueryName = new string(GetStringBuffer((ATL.MfcStringData*)name));

    foreach (var promptInfo in promptList)
    {
      // The first prompt whose BtName equals the name, using ordinal and case-sensitive
      // comparison, is returned.
      if (enUsQueryName == promptInfo.BtName)
      {
        return promptInfo;
      }
    }
    return null;
  }

  [DebuggerStepThrough]
  [SecuritySafeCritical]
  internal unsafe static DatabaseConfigurationProxyRoot* AllocProxyHandle(DatabaseConfigurationProxyRoot* pthis)
  {
    // A normal handle with a null target is allocated, and its value is stored in the struct's
    // first eight bytes. SetProxyHandleTarget fills the target later, and FreeProxyHandle releases
    // it.
    var handle = GCHandle.Alloc(null);
    *(long*)pthis = ((IntPtr)handle).ToInt64();
    return pthis;
  }

  [DebuggerStepThrough]
  [SecurityCritical]
  internal unsafe static DatabaseConfigurationProxyRoot* SetProxyHandleTarget(DatabaseConfigurationProxyRoot* pthis, DatabaseConfigurationProxy.delegate_proxy_type pApp)
  {
    var handle = new IntPtr(*(long*)pthis);
    var gcHandle = (GCHandle)handle;

    gcHandle.Target = pApp;

    return pthis;
  }

  internal unsafe static CObject* CreateColumnManager()
  {
    // The flag is set only after InitColumnManager returns. If initialization throws, the finally
    // block releases the allocated block through the unwind helper. If allocation returns null,
    // null is returned without releasing anything.
    var pColumnManager = (ColumnManager*)@new(64ul);
    var isCreatedWithCurrentCtor = false;
    ColumnManager* result;
    try
    {
      if (pColumnManager != null)
      {
        result = InitColumnManager(pColumnManager);
        isCreatedWithCurrentCtor = true;
      }
      else
      {
        result = null;
        isCreatedWithCurrentCtor = true;
      }
    }
    finally
    {
      if (!isCreatedWithCurrentCtor)
      {
        ___CxxCallUnwindDelDtor(&ReleaseNativeBuffer, pColumnManager);
      }
    }
    return (CObject*)result;
  }

  /// <summary>
  /// Both column classes report the runtime class that GetListBaseClassInfo returns.
  /// </summary>
  internal unsafe static CRuntimeClass* GetColumnManagerRuntimeClass()
  {
    return GetListBaseClassInfo();
  }

  internal unsafe static CObject* CreateColumnInfo()
  {
    // Same allocate, initialize and release-on-throw pattern as CreateColumnManager, using a
    // larger block.
    var pColumnInfo = (ColumnInfo*)@new(72ul);
    var isCreatedWithCurrentCtor = false;
    ColumnInfo* result;
    try
    {
      if (pColumnInfo != null)
      {
        result = InitColumnInfo(pColumnInfo);
        isCreatedWithCurrentCtor = true;
      }
      else
      {
        result = null;
        isCreatedWithCurrentCtor = true;
      }
    }
    finally
    {
      if (!isCreatedWithCurrentCtor)
      {
        ___CxxCallUnwindDelDtor(&ReleaseNativeBuffer, pColumnInfo);
      }
    }
    return (CObject*)result;
  }

  internal unsafe static CRuntimeClass* GetColumnInfoRuntimeClass()
  {
    return GetListBaseClassInfo();
  }

  internal unsafe static CArchive* ReadArchiveValue(CArchive* pthis, int* i)
  {
    // Reads one int from the archive into *i and returns what ReadArchiveInt returns.
    return ReadArchiveInt(pthis, i);
  }

  internal unsafe static AFX_MSGMAP* GetCornersPageMessageMap(CornersPage* pthis)
  {
    return GetCornersPageThisMessageMap();
  }

  internal unsafe static void CopyToManagedCornerInfo(CornerInfo* src, BarTender.Managed.CornerOptions.CornerInfo dest)
  {
    // The native corner type is cast directly to the managed enum, so both must use the same
    // numeric values.
    dest.CornerType = (BarTender.Managed.CornerOptions.CornerType)GetCornerType(src);
    dest.WidthEqualsHeight = GetWidthEqualsHeight(src);
    dest.Width = GetCornerWidth(src);
    dest.Height = GetCornerHeight(src);

  }

  internal unsafe static void ApplyCornersPageChanges(CornersPage* pthis)
  {
    // The success result of CornersPage_ApplyChanges is discarded here; HandleCornersPageMessage
    // passes it on as 1 or 0.
    CornersPage_ApplyChanges(pthis);
  }

  internal unsafe static long HandleCornersPageMessage(CornersPage* pthis, ulong wParam, long lParam)
  {
    // Returns 1 when CornersPage_ApplyChanges reports success, otherwise 0. wParam and lParam are not
    // used.
    return CornersPage_ApplyChanges(pthis) ? 1 : 0;
  }

  internal unsafe static void DestroyPageWindow(Microsoft.VisualC.MFC.WindowObject* pWindow)
  {
    // The page window is passed to DestroyWnd as a CWnd.
    DestroyWnd((CWnd*)pWindow);
  }

  internal unsafe static void DoDataEntryColumnExchange(DataEntryColumnPage* pthis, CDataExchange* pDX)
  {
  }

  internal unsafe static int PrepareDataEntryColumnPage(DataEntryColumnPage* pthis)
  {
    // DataEntryColumnPage_Prepare runs before InitPropertyPage, the page preparation step whose result
    // is returned.
    DataEntryColumnPage_Prepare(pthis);
    return InitPropertyPage((SPropertyPage*)pthis);
  }

  [SecuritySafeCritical]
  internal unsafe static Microsoft.VisualC.MFC.CWinFormsEventsHelper GetEventsHelperFromHandle(EventsHelperRoot* pthis)
  {
    var handle = new IntPtr(*(long*)pthis);
    var gcHandle = (GCHandle)handle;

    // The handle target is cast to CWinFormsEventsHelper, and the cast throws if the target holds
    // another type.
    return (Microsoft.VisualC.MFC.CWinFormsEventsHelper)gcHandle.Target;
  }

  [SecuritySafeCritical]
  internal unsafe static Microsoft.VisualC.MFC.CWinFormsEventsHelper ReadEventsHelperFromHandle(EventsHelperRoot* pthis)
  {
    var handle = new IntPtr(*(long*)pthis);
    var gcHandle = (GCHandle)handle;

    return (Microsoft.VisualC.MFC.CWinFormsEventsHelper)gcHandle.Target;
  }

  [SecuritySafeCritical]
  [DebuggerStepThrough]
  internal unsafe static DataEntryColumnPageProxyRoot* AllocDelegateHandle(DataEntryColumnPageProxyRoot* pthis)
  {
    // Allocates an empty handle for the data-entry column page proxy, like AllocProxyHandle.
    // SetDelegateHandleTarget fills it, and FreeDelegateHandle releases it.
    var handle = GCHandle.Alloc(null);
    *(long*)pthis = ((IntPtr)handle).ToInt64();
    return pthis;
  }

  [DebuggerStepThrough]
  [SecurityCritical]
  internal unsafe static void FreeDelegateHandle(DataEntryColumnPageProxyRoot* pthis)
  {
    var handle = new IntPtr(*(long*)pthis);
    var gcHandle = (GCHandle)handle;

    // The slot is zeroed after Free so that later lookups fail instead of reaching a released
    // handle.
    gcHandle.Free();
    *(long*)pthis = 0L;
  }

  [DebuggerStepThrough]
  [SecurityCritical]
  internal unsafe static DataEntryColumnPageProxyRoot* SetDelegateHandleTarget(DataEntryColumnPageProxyRoot* pthis, DataEntryColumnPage.delegate_proxy_type t)
  {
    var handle = new IntPtr(*(long*)pthis);
    var gcHandle = (GCHandle)handle;

    // The target is replaced in the existing handle, and the same struct pointer is returned so
    // calls can be chained.
    gcHandle.Target = t;

    return pthis;
  }
}
