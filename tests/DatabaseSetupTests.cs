// Tests of database setup lookups, server and file change and text-file connection settings.
using Seagull.Data.Core;
using Xunit;

/// <summary>
/// Checks how Module1 loads a database setup, finds a record set's connection, writes server and
/// file changes back into a native document, and reads text-file settings for a named record set.
/// TextFileSetup is shared with the other database tests.
/// </summary>
public unsafe class DatabaseSetupTests
{
    /// <summary>
    /// Orders comes first and uses a headerless, tab-delimited text file of four fields; Stock uses
    /// a SqlServer connection that carries a user and password.
    /// </summary>
    internal const string TextFileSetup =
        "<DatabaseSetup><DatabaseConnections>" +
        "<Connection Name=\"@Orders File\" Type=\"TextFile\" ConnectionString=\"File=orders.txt;FirstRecordIsHeader=False;Delimitation=Tab;FieldCount=4\" />" +
        "<Connection Name=\"@Stock\" Type=\"SqlServer\" ConnectionString=\"Server=old-db;Database=Stock;User ID=clerk;Password=pw\" />" +
        "</DatabaseConnections><RecordSets>" +
        "<RecordSet Name=\"Orders\" Connection=\"@Orders File\" />" +
        "<RecordSet Name=\"Stock\" Connection=\"@Stock\" />" +
        "</RecordSets></DatabaseSetup>";

    [Fact]
    public void SetupLoadsAndTheRecordSetFindsItsConnection()
    {
        DatabaseSetupData setup = Module1.LoadDatabaseSetupFromXml(Native.Str(TextFileSetup));
        // The first record set, Orders, is the primary one.
        Assert.Equal("Orders", Module1.GetPrimaryRecordSet(setup).Name);

        RecordSetData recordSet = null;
        DatabaseConnectionData connection = null;
        // The Unknown type matches the SqlServer connection of Stock.
        Assert.True(Module1.TryGetRecordSetConnection(setup, Native.Str("Stock"), ConnectionType.Unknown, ref recordSet, ref connection, false));
        Assert.Equal("@Stock", connection.Name);
        // A connection of another type than the one asked for does not match.
        Assert.False(Module1.TryGetRecordSetConnection(setup, Native.Str("Stock"), ConnectionType.TextFile, ref recordSet, ref connection, false));
        // An empty XML string loads as null rather than as an empty setup.
        Assert.Null(Module1.LoadDatabaseSetupFromXml(Native.Str("")));

        // A record set with an empty connection is not an unprefixed (shared) one.
        FormatDoc* doc = Native.Doc(TextFileSetup.Replace("<RecordSet Name=\"Stock\" Connection=\"@Stock\" />", "<RecordSet Name=\"Stock\" Connection=\"\" />"));
        // Orders uses @Orders File, which is prefixed.
        Assert.False(Module1.IsUnprefixedConnection(doc, Native.Str("Orders")));
        Assert.False(Module1.IsUnprefixedConnection(doc, Native.Str("Stock")));
        string name = "", shared = "Prices";
        // An empty name does not count as unprefixed, while Prices does.
        Assert.False(Module1.IsUnprefixedName(ref name));
        Assert.True(Module1.IsUnprefixedName(ref shared));
    }

    [Fact]
    public void ServerAndFileChangesAreSavedIntoTheDocumentWithoutCredentials()
    {
        FormatDoc* doc = Native.Doc(TextFileSetup);
        Module1.UpdateDatabaseServer(doc, Native.Str("Stock"), Native.Str("new-db"));

        DatabaseSetupData saved = Module1.GetDatabaseSetupData(doc);
        // Lowercased so the checks below ignore the case of keys in the saved string.
        string connectionString = saved.DatabaseConnections[1].ConnectionString.ToLowerInvariant();
        Assert.Contains("server=new-db", connectionString);
        // The password is removed from the string saved in the document.
        Assert.DoesNotContain("password", connectionString);
        // The credentials follow the new connection string in the cache.
        Assert.NotNull(DatabaseCredentialCacheSingleton.Instance.GetCredentials(saved.DatabaseConnections[1].ConnectionString));

        // A file change reaches only file-based connections.
        Module1.UpdateDatabaseFileName(doc, Native.Str("Orders"), Native.Str("orders-2.txt"));
        // Stock is a SqlServer connection, so this file change is expected to leave it alone.
        Module1.UpdateDatabaseFileName(doc, Native.Str("Stock"), Native.Str("stock.txt"));
        saved = Module1.GetDatabaseSetupData(doc);
        // Only the File value changes; the other settings keep their values and their order.
        Assert.Equal("File=orders-2.txt;FirstRecordIsHeader=False;Delimitation=Tab;FieldCount=4", saved.DatabaseConnections[0].ConnectionString);
        Assert.DoesNotContain("stock.txt", saved.DatabaseConnections[1].ConnectionString);
    }

    [Fact]
    public void TextFileSettingsAreReadFromTheConnection()
    {
        FormatDoc* doc = Native.Doc(TextFileSetup);
        ATL.MfcString* orders = Native.Str("Orders");
        // Delimitation=Tab reads back as 1.
        Assert.Equal(1, Module1.GetTextFileDelimitation(doc, orders));
        // The delimiter comes back as a signed byte holding the tab character.
        Assert.Equal((sbyte)'\t', Module1.GetTextFileDelimiterChar(doc, orders));
        Assert.False(Module1.HasTextFileHeader(doc, orders));
        // FieldCount=4 in the connection string.
        Assert.Equal(4, Module1.GetTextFileFieldCount(doc, orders));
        // A record set whose connection is not a text file gives the zero answers.
        Assert.Equal(0, Module1.GetTextFileFieldCount(doc, Native.Str("Stock")));
        // The delimiter character is also 0 for a connection that is not a text file.
        Assert.Equal(0, Module1.GetTextFileDelimiterChar(doc, Native.Str("Stock")));
    }
}
