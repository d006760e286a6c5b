// Tests of trial filtering, configuration flags and text-file column names, and the rules the database jobs rest on.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Seagull.Data.Configuration.ConnectionDialog.Utility;
using Seagull.Data.Core;
using Xunit;

/// <summary>
/// Runs the database-setup functions of Module1 against XML setups, loaded either into a native
/// document through Native.Doc or straight from a string through Native.Str, and checks what they
/// change or find. The field initializers point SharedConnectionManager at a temporary
/// shared-connections file that defines Prices and Notes, and Dispose points it back and deletes
/// that file. xUnit builds a new instance for each test and disposes it afterwards, so every test
/// sees its own copy of the shared file. MultiSetup mixes document connections (prefixed with @)
/// with those two shared ones, so trial filtering, flag, lookup and rename rules can be tested
/// across both kinds.
/// </summary>
public unsafe class DatabaseRulesTests : IDisposable
{
    // A multi record set over the document's own connections and two shared ones (Prices, Notes).
    private const string MultiSetup =
        "<DatabaseSetup><DatabaseConnections>" +
        "<Connection Name=\"@Items\" Type=\"TextFile\" ConnectionString=\"File=items.txt;FirstRecordIsHeader=False\" />" +
        "<Connection Name=\"@Stock\" Type=\"SqlServer\" ConnectionString=\"Server=old-db\" />" +
        "</DatabaseConnections><RecordSets><MultiRecordSet Name=\"All\"><RecordSets>" +
        "<RecordSet Name=\"Items\" Connection=\"@Items\" />" +
        "<RecordSet Name=\"Stock\" Connection=\"@Stock\"><SelectCommand Custom=\"true\">SELECT 1</SelectCommand></RecordSet>" +
        "<RecordSet Name=\"Prices\" Connection=\"Prices\" /><RecordSet Name=\"Notes\" Connection=\"Notes\" />" +
        "</RecordSets></MultiRecordSet></RecordSets></DatabaseSetup>";

    /// <summary>
    /// Field initializers run in textual order, so this reads the previous shared file before the
    /// next field overwrites it; swapping the two fields would save the temporary path instead and
    /// Dispose would never restore the real one.
    /// </summary>
    private readonly string savedSharedFile = SharedConnectionManager.SharedConnectionsFile;
    /// <summary>
    /// The assignment expression yields the temporary path, which is kept so Dispose can delete it.
    /// Prices is a SqlServer connection and Notes a TextFile one, and MultiSetup's record sets
    /// refer to them without the @ prefix.
    /// </summary>
    private readonly string sharedFile = SharedConnectionManager.SharedConnectionsFile = Native.TempFile("<SharedConnections>" +
        "<Connection Name=\"Prices\" Type=\"SqlServer\" ConnectionString=\"Server=price-db\" />" +
        "<Connection Name=\"Notes\" Type=\"TextFile\" ConnectionString=\"File=notes.txt\" /></SharedConnections>");

    public void Dispose()
    {
        // The setting is put back before the file is deleted, so it never points at a file that is
        // gone.
        SharedConnectionManager.SharedConnectionsFile = savedSharedFile;
        File.Delete(sharedFile);
    }

    [Fact]
    public void TrialRemovesTheRestrictedConnectionsAndTheirRecordSetsOnly()
    {
        // Adds a record set named Blank with an empty connection just before Notes, to check that
        // an empty connection name is left alone by the filter.
        FormatDoc* doc = Native.Doc(MultiSetup.Replace("<RecordSet Name=\"Notes\"", "<RecordSet Name=\"Blank\" Connection=\"\" /><RecordSet Name=\"Notes\""));
        Module1.FilterConnectionsByTrialFeatures(doc);

        DatabaseSetupData setup = Module1.GetDatabaseSetupData(doc);
        // Of the document's own connections only @Items survives; @Stock, the SqlServer one, is
        // removed.
        Assert.Equal(new[] { "@Items" }, setup.DatabaseConnections.Select(c => c.Name));
        // Stock and Prices, the two record sets over SqlServer connections (one document, one
        // shared), are dropped; Blank with its empty connection and Notes over the shared TextFile
        // connection stay, in their original order.
        Assert.Equal(new[] { "Items", "Blank", "Notes" }, ((MultiRecordSetData)setup.RecordSets[0]).RecordSets.Select(r => r.Name));
    }

    [Fact]
    public void FlagsFollowTheConnectionTypesOfThePrimaryRecordSet()
    {
        // ShouldUpperCaseFunctionNames starts true so the next assertion can show that applying a
        // text-file setup clears it rather than leaving it untouched.
        var info = new DbConfigurationInfo { ShouldUpperCaseFunctionNames = true };
        Module1.ApplyDatabaseSetup(Native.Str(DatabaseSetupTests.TextFileSetup), &info);
        // For TextFileSetup the primary record set Orders sits on a headerless text file, which
        // gives localized field names and a single record per select.
        Assert.True(info.ShouldTreatFieldNamesAsLocalized && info.ShouldExpectSingleRecordOnSelect);
        Assert.False(info.ShouldUpperCaseFunctionNames || info.ShouldConvertSqlPerDatabaseType || info.ShouldExpectSelectResultToHaveIndexColumn);

        // The same info struct is reused, so these flags are checked after being rewritten by a
        // second setup. MultiSetup holds a SqlServer record set with a custom select command, and
        // the flags now report an index column, SQL conversion per database type and a custom
        // command.
        Module1.ApplyDatabaseSetup(Native.Str(MultiSetup), &info);
        Assert.True(info.ShouldExpectSelectResultToHaveIndexColumn && info.ShouldTreatFieldNamesAsLocalized && info.ShouldConvertSqlPerDatabaseType && info.IsCustomCommand);
    }

    [Fact]
    public void HeaderRowTurnedOnRenamesTheGeneratedColumnsEverywhere()
    {
        // Tab-separated file whose first line, Id and Name, can serve as column names.
        string file = Native.TempFile("Id\tName\n1\tBob\n");
        // The connection still says FirstRecordIsHeader=False, so the select command and schema
        // use the generated names __field__1 and __field__2, while the alias Key already targets
        // the real column [Orders].[Id].
        FormatDoc* doc = Native.Doc("<DatabaseSetup><DatabaseConnections><Connection Name=\"@F\" Type=\"TextFile\" ConnectionString=\"File=" + file +
            ";FirstRecordIsHeader=False;Delimitation=Tab\" /></DatabaseConnections><RecordSets><RecordSet Name=\"Orders\" Connection=\"@F\">" +
            "<SelectCommand>SELECT [__field__1], [__field__2] FROM [Orders]</SelectCommand><AliasList><Alias Name=\"Key\" Target=\"[Orders].[Id]\" Type=\"Field\" /></AliasList><LastKnownSchemaFieldList>" +
            "<Field Name=\"[Orders].[__field__1]\" /><Field Name=\"[Orders].[__field__2]\" /></LastKnownSchemaFieldList></RecordSet></RecordSets></DatabaseSetup>");
        DatabaseSetupData setup = Module1.GetDatabaseSetupData(doc);

        // The call returns true, meaning the header row was applied to the document.
        Assert.True(Module1.ConfigureHeaderedTextConnection(doc, setup, setup.RecordSets[0], setup.DatabaseConnections[0]));
        // The file is deleted right after configuring, so the assertions below can only pass on
        // what was written back into the document, not on a fresh read of the file.
        File.Delete(file);
        RecordSetData saved = Module1.GetDatabaseSetupData(doc).RecordSets[0];
        // Each generated name is replaced by the header text in position order: __field__1 becomes
        // Id, __field__2 becomes Name.
        Assert.Equal(new[] { "[Orders].[Id]", "[Orders].[Name]" }, saved.LastKnownSchemaFieldList.Select(f => f.Name));
        Assert.Equal("SELECT [Id], [Name] FROM [Orders]", saved.SelectCommand.Command);
        // The alias list keeps Key unchanged, its target already being a header name.
        Assert.Equal(new[] { "Key" }, saved.AliasList.Select(a => a.Name));
        // The connection now reports a header row for Orders.
        Assert.True(Module1.HasTextFileHeader(doc, Native.Str("Orders")));
    }

    [Fact]
    public void Aliases_FirstTableAliasAndLastFieldAliasWin()
    {
        // Two table aliases share the target T and two field aliases share the target [T].[c], so
        // the test can show which one of each pair is picked.
        var aliases = new List<AliasData>
        {
            new AliasData { Name = "T1", Target = "T", Type = AliasType.Table },
            new AliasData { Name = "T2", Target = "T", Type = AliasType.Table },
            new AliasData { Name = "c1", Target = "[T].[c]", Type = AliasType.Field },
            new AliasData { Name = "c2", Target = "[T].[c]", Type = AliasType.Field },
        };
        FieldName name = DatabaseParser.ParseBracketedFieldName("[T].[c]");
        string start = "[", end = "]", table = null, column = null;
        // start and end are the quote strings passed by reference.
        Module1.ResolveFieldAliases(aliases, name, ref start, ref end);
        // The table part takes the first matching table alias (T1) and the column part the last
        // matching field alias (c2), giving [T1].[c2].
        Assert.Equal("[T1].[c2]", name.FullyQualifiedWithQuotesEscaped);

        // The reverse direction maps alias names back to their targets: table alias T2 gives T and
        // field alias c1 gives c.
        Assert.True(Module1.TryResolveAlias(aliases, "T2", "c1", ref table, ref column, ref start, ref end));
        Assert.Equal("T.c", table + "." + column);
        // An unknown table alias makes the lookup fail even though c1 is a known field alias.
        Assert.False(Module1.TryResolveAlias(aliases, "X", "c1", ref table, ref column, ref start, ref end));
    }

    [Fact]
    public void Lookup_UnknownMatchesAnyTypeAndASharedConnectionMustFitTheType()
    {
        // Loads from an XML string, not from a document, so no native document is involved.
        DatabaseSetupData setup = Module1.LoadDatabaseSetupFromXml(Native.Str(MultiSetup));
        RecordSetData recordSet = null;
        DatabaseConnectionData connection = null;
        // With ConnectionType.Unknown the first record set of the multi set, Items, is taken
        // whatever its type.
        Assert.True(Module1.TryFindPrimaryConnection(setup, ConnectionType.Unknown, ref recordSet, ref connection));
        Assert.Equal("Items", recordSet.Name);
        // Asking for SqlServer skips Items, a text file, and lands on Stock.
        Assert.True(Module1.TryFindPrimaryConnection(setup, ConnectionType.SqlServer, ref recordSet, ref connection));
        Assert.Equal("Stock", recordSet.Name);

        ATL.MfcString* prices = Native.Str("Prices");
        // Prices resolves through the shared file to a SqlServer connection, so asking for
        // TextFile fails with the last argument true.
        Assert.False(Module1.TryGetRecordSetConnection(setup, prices, ConnectionType.TextFile, ref recordSet, ref connection, true));
        // On that failure connection is left null rather than holding the mismatched shared entry.
        Assert.Null(connection);
        // With the matching type the shared connection is returned and its connection string comes
        // from the temporary shared file.
        Assert.True(Module1.TryGetRecordSetConnection(setup, prices, ConnectionType.SqlServer, ref recordSet, ref connection, true));
        Assert.Equal("Server=price-db", connection.ConnectionString);
    }

    [Fact]
    public void HeaderlessColumnNames_ConvertBothWays()
    {
        // The three argument pairs map to Localized, Wildcard and Neutral in turn.
        Assert.Equal(ClrDatabaseSupport.ColumnNameType.Localized, Module1.DetermineColumnNameConversion(true, false));
        Assert.Equal(ClrDatabaseSupport.ColumnNameType.Wildcard, Module1.DetermineColumnNameConversion(false, true));
        Assert.Equal(ClrDatabaseSupport.ColumnNameType.Neutral, Module1.DetermineColumnNameConversion(true, true));

        DatabaseSetupData setup = Module1.LoadDatabaseSetupFromXml(Native.Str(MultiSetup));
        var all = (MultiRecordSetData)setup.RecordSets[0];
        // The join mentions __field__1 on an Items table and on a Stock table, so the test shows
        // which side of a join is rewritten.
        all.Joins.Add(new JoinData { Condition = "[Items].[T].[__field__1]=[Stock].[S].[__field__1]" });
        RecordSetData items = all.RecordSets[0];
        items.SelectCommand.Command = "SELECT [__field__1], [__field__2] FROM [T]";
        // A schema field in the generated form, to be renamed along with the select command.
        items.LastKnownSchemaFieldList.Add(new FieldData { Name = "[T].[__field__1]" });

        // Localized turns each __field__N into Field N, so __field__2 becomes Field 2.
        Module1.ApplyColumnNameType(setup, ClrDatabaseSupport.ColumnNameType.Localized);
        Assert.Equal("SELECT [Field 1], [Field 2] FROM [T]", items.SelectCommand.Command);
        Assert.Equal("[T].[Field 1]", items.LastKnownSchemaFieldList[0].Name);
        // Only the Items side of the join is renamed, since Stock is a SqlServer record set, and
        // the condition comes back with spaces around the equals sign.
        Assert.Equal("[Items].[T].[Field 1] = [Stock].[S].[__field__1]", all.Joins[0].Condition);

        // Wildcard undoes the Localized rename in the select command, the schema and the join, and
        // the join keeps its added spacing.
        Module1.ApplyColumnNameType(setup, ClrDatabaseSupport.ColumnNameType.Wildcard);
        Assert.Equal("SELECT [__field__1], [__field__2] FROM [T]", items.SelectCommand.Command);
        Assert.Equal("[T].[__field__1]", items.LastKnownSchemaFieldList[0].Name);
        Assert.Equal("[Items].[T].[__field__1] = [Stock].[S].[__field__1]", all.Joins[0].Condition);
    }

    [Fact]
    public void NormalizeFieldPlaceholders_RewritesThePrefixTheSchemaUses()
    {
        DatabaseSetupData setup = Module1.LoadDatabaseSetupFromXml(Native.Str(MultiSetup));
        RecordSetData items = ((MultiRecordSetData)setup.RecordSets[0]).RecordSets[0];
        // The schema field [T].[Col 1] gives the prefix Col that the command rewrite will look
        // for.
        items.LastKnownSchemaFieldList.Add(new FieldData { Name = "[T].[Col 1]" });
        // Both Col 1 and Col 12 carry that prefix, while Field 1 carries another one.
        items.SelectCommand.Command = "SELECT [Col 1], [Col 12] FROM [T] WHERE [Field 1] = 1";
        Module1.NormalizeFieldPlaceholders(setup, items);
        // Col 1 becomes __field__1 and Col 12 becomes __field__12, keeping the whole number, and
        // Field 1 is left as it was because its prefix is not the one the schema uses.
        Assert.Equal("SELECT [__field__1], [__field__12] FROM [T] WHERE [Field 1] = 1", items.SelectCommand.Command);
    }

    [Fact]
    public void RenameTextFileFields_KeepsSequentialNamesAndAliasesOthers()
    {
        // A text-file connection without a header row, the case in which the renaming applies.
        var connection = new DatabaseConnectionData { Type = ConnectionType.TextFile, ConnectionString = "FirstRecordIsHeader=False" };
        var recordSet = new RecordSetData { LastKnownSchemaFieldList = new List<FieldData> { new FieldData { Name = "[T].[Field 1]" }, new FieldData { Name = "[T].[Field 2]" } } };
        Module1.RenameTextFileFields(recordSet, connection);
        // Field 1 and Field 2 run in sequence from 1, so the names stay and no alias list is
        // created.
        Assert.Equal("[T].[Field 2]", recordSet.LastKnownSchemaFieldList[1].Name);
        Assert.Null(recordSet.AliasList);

        // Renaming the second field to Field 3 breaks the sequence.
        recordSet.LastKnownSchemaFieldList[1].Name = "[T].[Field 3]";
        Module1.RenameTextFileFields(recordSet, connection);
        // Now every field gets a generated name by its position: the second field becomes
        // __field__2, not __field__3.
        Assert.Equal(new[] { "[T].[__field__1]", "[T].[__field__2]" }, recordSet.LastKnownSchemaFieldList.Select(f => f.Name));
        // Each old name becomes an alias of the generated name at the same position, so Field 3
        // points at [T].[__field__2].
        Assert.Equal(new[] { "Field 1=[T].[__field__1]", "Field 3=[T].[__field__2]" }, recordSet.AliasList.Select(a => a.Name + "=" + a.Target));
    }

    [Fact]
    public void ConvertFieldQuotes_BothWaysAndDropsTheSchemaOfAConnectionItCannotHandle()
    {
        // An Oracle connection, and a SqlServer one whose connection string has an unclosed quote.
        var connections = new List<DatabaseConnectionData>
        {
            new DatabaseConnectionData { Name = "@Ora", Type = ConnectionType.Oracle, ConnectionString = "Server=ora" },
            new DatabaseConnectionData { Name = "@Bad", Type = ConnectionType.SqlServer, ConnectionString = "Server=\"unclosed" },
        };
        Func<string, string, RecordSetData> recordSet = (connection, field) =>
            new RecordSetData { Connection = connection, LastKnownSchemaFieldList = new List<FieldData> { new FieldData { Name = field } } };
        // The first field name holds a doubled quote inside a quoted part; @None matches no
        // connection in the list.
        var recordSets = new List<RecordSetData> { recordSet("@Ora", "\"T\".\"a\"\"b\""), recordSet("@Bad", "[T].[c]"), recordSet("@None", "[T].[d]"), recordSet("@Ora", "\"T\".\"e\"") };

        Module1.ConvertFieldQuotes(connections, recordSets, ClrDatabaseSupport.LastKnownSchemaQuoteType.ToSerlibQuotes);
        // Double quotes become brackets and the doubled inner quote becomes a single one.
        Assert.Equal("[T].[a\"b]", recordSets[0].LastKnownSchemaFieldList[0].Name);
        // The record set over the connection whose string has the unclosed quote loses its whole
        // schema list.
        Assert.Null(recordSets[1].LastKnownSchemaFieldList);
        // A record set whose connection is missing keeps its quotes; the one after it is still converted.
        Assert.Equal("[T].[d]", recordSets[2].LastKnownSchemaFieldList[0].Name);
        // The second Oracle record set is converted like the first, so a record set with no
        // connection does not stop the pass.
        Assert.Equal("[T].[e]", recordSets[3].LastKnownSchemaFieldList[0].Name);

        // Only the first record set is converted back, and the original quoting, with the inner
        // quote doubled again, returns.
        Module1.ConvertFieldQuotes(connections, recordSets.Take(1).ToList(), ClrDatabaseSupport.LastKnownSchemaQuoteType.FromSerlibQuotes);
        Assert.Equal("\"T\".\"a\"\"b\"", recordSets[0].LastKnownSchemaFieldList[0].Name);
    }
}
