// Tests of the global data store, document metadata, edition and format jobs.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Threading;
using BarTender.Managed;
using BarTender.Managed.GlobalData;
using Seagull.Data.Formatting;
using Xunit;

/// <summary>
/// Each test calls the module's global data, metadata, edition and formatting entry points with
/// native strings and checks the results. A test that points GlobalDataClient.StoreFileName at a
/// store file sets it back to null at its end, so the other tests see no store.
/// </summary>
public unsafe class DataStoreTests
{
    private const EGlobalDataResult Ok = EGlobalDataResult.Success;
    /// <summary>
    /// A single empty native string, built once for the class and passed wherever a test needs an
    /// empty argument.
    /// </summary>
    private static readonly ATL.MfcString* Empty = S("");

    private static ATL.MfcString* S(string text) => Native.Str(text);

    /// <summary>
    /// The assignment sets StoreFileName to a fixed file in the temp folder and also yields that
    /// path to WriteAllText, so each call replaces the whole store with the given lines.
    /// </summary>
    private static void Store(string lines) => File.WriteAllText(GlobalDataClient.StoreFileName = Path.Combine(Path.GetTempPath(), "global-data-store.txt"), lines);

    [Fact]
    public void StoreFoldersChangeAndTheTrialStartsNoWorker()
    {
        // From these lines the test expects two folders and two fields, with Shelf.btw referring
        // to Sku.
        Store("folder=Labels/Old\nfield=Labels/Price\nfield=Labels/Old/Sku\nreference=Shelf.btw|Sku\n");
        Assert.Equal(Ok, Module1.IsDatastoreAvailable());
        Assert.Equal((2, 2), (Module1.GetFolderCount(), Module1.GetFieldCount()));
        Assert.Equal(Ok, Module1.CreatePath(S("Archive")));
        // The three arguments act as parent, target and folder name: afterwards Labels/Old gives
        // FolderNotFound and only Archive/Old can be renamed.
        Assert.Equal(Ok, Module1.MoveFolder(S("Labels"), S("Archive"), S("Old")));
        Assert.Equal(EGlobalDataResult.FolderNotFound, Module1.RenameFolder(S("Labels/Old"), S("Past")));
        Assert.Equal(Ok, Module1.RenameFolder(S("Archive/Old"), S("Past")));
        Assert.Equal(Ok, Module1.RenameReference(S("Shelf.btw"), S("Rack.btw")));
        Assert.Equal(Ok, Module1.RemoveDeadReferences(S("Rack.btw"), null));
        // Deleting Archive also removes the moved folder and its Sku field, so the counts drop
        // from (2, 2) to (1, 1) while Price stays.
        Assert.Equal(Ok, Module1.DeleteFolderAndContents(S("Archive"), false));
        Assert.False(Module1.FieldExists(S("Sku"), true));
        Assert.True(Module1.FieldExists(S("Price"), true));
        Assert.Equal((1, 1), (Module1.GetFolderCount(), Module1.GetFieldCount()));

        // The trial restricts global data: no refresh callback is wired, no worker connects.
        Module1.StartGlobalDataWorker();
        Assert.Null(GlobalDataClient.Instance.OnCacheRefreshed);
        Assert.False(Module1.WaitUntilConnected(3, 10));
        GlobalDataClient.StoreFileName = null;
    }

    [Fact]
    public void GlobalData_InvalidParametersAreRejectedBeforeTheStore_AccessFailuresStopChanges()
    {
        GlobalDataClient.StoreFileName = null;
        ATL.MfcString* a = S("A");
        // Every call has an empty required argument, or the same old and new name given as two
        // separate strings. Each must give InvalidParameter without touching the store, because
        // StoreFileName is null.
        var results = new[]
        {
            Module1.DeleteFolderAndContents(Empty, true), Module1.CreatePath(Empty),
            Module1.RenameReference(Empty, a), Module1.RenameReference(a, Empty), Module1.RenameReference(a, S("A")),
            Module1.RemoveDeadReferences(Empty, null),
            Module1.MoveFolder(a, a, Empty), Module1.MoveFolder(Empty, Empty, a),
            Module1.RenameFolder(Empty, a), Module1.RenameFolder(a, Empty),
        };
        Assert.All(results, r => Assert.Equal(EGlobalDataResult.InvalidParameter, r));
        Assert.False(Module1.FieldExists(Empty, false));
        // Valid parameters reach the store, which has no service without its setting.
        Assert.Equal(EGlobalDataResult.ServiceUnavailable, Module1.MoveFolder(Empty, a, a));

        // With access=denied in the store, renaming a folder and removing all references both fail
        // with AccessDenied.
        Store("access=denied\n");
        Assert.Equal(EGlobalDataResult.AccessDenied, Module1.RenameFolder(S("Labels"), S("Tags")));
        Assert.Equal(EGlobalDataResult.AccessDenied, Module1.RemoveAllReferences());
        Store("version=0\n");
        Assert.Equal(EGlobalDataResult.DatabaseVersionNotSupported, Module1.IsSupportedByDatabaseVersion());
        GlobalDataClient.StoreFileName = null;
    }

    [Fact]
    public void GlobalData_WaitsPollTheConnectionAndTheSuspension()
    {
        Module1.isConnected = true;
        // With a first argument of 0 the wait reports false even though isConnected is already
        // true.
        Assert.False(Module1.WaitUntilConnected(0, 10));
        Module1.isConnected = false;
        // Another thread sets the flag after about 30 ms, and the wait called with 200 and 5 still
        // sees it.
        new Thread(() => { Thread.Sleep(30); Module1.isConnected = true; }).Start();
        Assert.True(Module1.WaitUntilConnected(200, 5));
        Module1.isConnected = false;

        // A 20 ms refresh interval keeps WaitForCacheManager short. It is false while client
        // updates are suspended and true once they resume. The interval is then set back to 1000.
        GlobalDataClient.RefreshIntervalMilliseconds = 20;
        Module1.SuspendClientUpdates();
        Assert.False(Module1.WaitForCacheManager());
        Module1.ResumeClientUpdates();
        Assert.True(Module1.WaitForCacheManager());
        GlobalDataClient.RefreshIntervalMilliseconds = 1000;
    }

    [Fact]
    public void GlobalData_ErrorMessageIdsFollowTheFlag()
    {
        var ids = new List<(uint, uint)>();
        // Enum values come in declaration order, each paired as (id for true, id for false). The
        // expected list of eleven pairs fixes both the member count and every id.
        foreach (EGlobalDataResult r in Enum.GetValues(typeof(EGlobalDataResult)))
            ids.Add((Module1.GetErrorMessageId(r, true), Module1.GetErrorMessageId(r, false)));
        Assert.Equal(new List<(uint, uint)> { (2046, 7378), (2046, 7378), (2046, 7378), (16537, 16558), (16539, 16534),
            (16553, 16553), (16554, 16554), (2044, 16547), (16548, 16548), (2043, 16549), (16533, 16534) }, ids);

        // With string 2043 set, the AccessDenied message for a field reaches the host logged as
        // 2648 and that text. The host message box result is passed back, and the string is then
        // cleared again.
        HostStrings.Set(2043, "No access to the field");
        HostCalls.Log.Clear();
        Assert.Equal(HostMessageBox.Result, Module1.GetErrorMessageForField(S("Price"), EGlobalDataResult.AccessDenied));
        Assert.Equal("2648|No access to the field", HostCalls.Log[0].Args);
        HostStrings.Set(2043, "");
    }

    [Fact]
    public void MetadataIsReadFromXmlAndSet()
    {
        DocumentMetadata* metadata = (DocumentMetadata*)Module1.@new((ulong)sizeof(DocumentMetadata));
        Module1.CreateDocumentMetadata(metadata);
        // Stale is missing from the final values, so loading the XML replaces whatever was set
        // before.
        Module1.SetMetadataValue(metadata, S("Stale"), "x");
        Module1.LoadDocumentMetadataXml(metadata, S("<Metadata><Item Name=\"Author\">Ann</Item></Metadata>"));
        Assert.True(Module1.SetMetadataValue(metadata, S("Title"), S("Shelf label")));
        // Setting Author after the load overrides the loaded value Ann.
        Module1.SetMetadataValue(metadata, S("Author"), "Bob");
        var values = Module1.GetManagedMetadata((DocumentMetadataRoot*)metadata);
        Assert.Equal(new Dictionary<string, string> { ["Author"] = "Bob", ["Title"] = "Shelf label" }, values);
        Module1.DestroyDocumentMetadata(metadata);
        // Destroying the metadata zeroes its Handle.
        Assert.Equal(0L, metadata->Handle);

        Module1.RetreiveUserInfoAsync();
        Assert.Equal(Environment.UserName, Seagull.Editors.Metadata.DocumentMetadataUtility.UserInfo.Result);
    }

    [Fact]
    public void EditionListOffersOnlyTheLicensedLowestEdition()
    {
        var list = new List<EditionInfo> { new EditionInfo(9, 9, true, true) };
        // The single entry passed in is replaced by four levels in a fixed id order. Only the
        // first level is available and selected.
        Module1.PrepareEditionList(null, list, true);
        Assert.Equal(new[] { 1048576, 256, 1, 2 }, list.ConvertAll(e => e.Id));
        Assert.Equal(new[] { true, false, false, false }, list.ConvertAll(e => e.IsAvailable));
        Assert.Equal(new[] { true, false, false, false }, list.ConvertAll(e => e.IsSelected));
    }

    [Fact]
    public void UltraLiteWarnings_PutFormatsBeforeOthers()
    {
        var levels = new List<EditionInfo>();
        Module1.PrepareEditionList(null, levels, true);
        EditionInfo lowest = levels[0], second = levels[1], top = levels[3];
        int format = 1;
        // A format level that followed the running edition follows the selected one.
        Assert.Equal(EditionWarnings.AffectingOthers, Module1.GetUltraLiteWarnings(lowest, second, ref format, 3));
        // The format level that followed the running edition (1) now follows the selected one (2).
        Assert.Equal(2, format);
        format = 3;
        Assert.Equal(EditionWarnings.AffectingFormats, Module1.GetUltraLiteWarnings(top, second, ref format, 4));
        Assert.Equal(3, format);
        format = 0;
        Assert.Equal(EditionWarnings.Ok, Module1.GetUltraLiteWarnings(lowest, top, ref format, 4));
        // A format level of 0 ends up as 4 with no warnings.
        Assert.Equal(4, format);
    }

    [Fact]
    public void FormatsNumbersOffsetsAndPictures()
    {
        // The first two d characters are unquoted, so the specifier is found even though the
        // quoted d is hidden.
        Assert.True(Module1.ContainsFormatSpecifier(S("dd'd'"), S("d")));
        // With locale id 1031 the comma is read as the decimal separator, giving 1.5.
        Assert.Equal(1.5, Module1.ParseDouble(S("1,5"), 1031));
        // A lone M becomes %M because .NET reads a one-character format string as a standard
        // format, not a custom one.
        Assert.Equal(("D", "%M", "MMM"), (Module1.dateTimeConvert("@D"), Module1.dateTimeConvert("M"), Module1.dateTimeConvert("MMM")));
        var offset = new DateTimeOffsetData { Value = 1.5, Unit = 1 };
        // Unit 1 counts weeks here: 1.5 × 7 = 10.5 days, so 1 Jan 00:00 becomes 11 Jan 12:00.
        Assert.Equal(new DateTime(2024, 1, 11, 12, 0, 0), Module1.ApplyDateTimeOffset(new DateTime(2024, 1, 1), &offset, false));
        Assert.True(Module1.IsTextDataType(19) && !Module1.IsNonTextDataType(25));

        var settings = new PictureTypeFormatterSettings { PictureFormat = 3, PictureColors = 2, PictureDithering = 1, PictureJPEGQuality = 80,
            PictureSizing = 2, Width = 1.5, Height = 2.25, PictureFitToRectangle = true, PicturePercentageOfOriginalSize = 50 };
        PictureFormatData data;
        // All nine picture settings must survive the trip through PictureFormatData unchanged.
        Module1.StorePictureSettings(&data, settings);
        var back = new PictureTypeFormatterSettings();
        Module1.LoadPictureSettings(back, &data);
        Assert.Equal((3, 2, 1, 80, 2, 1.5, 2.25, true, 50), (back.PictureFormat, back.PictureColors, back.PictureDithering,
            back.PictureJPEGQuality, back.PictureSizing, back.Width, back.Height, back.PictureFitToRectangle, back.PicturePercentageOfOriginalSize));
    }

    [Fact]
    public void Formats_QuotesHideSpecifiers_BadNumbersGiveZero_DataTypeRanges()
    {
        ATL.MfcString* d = S("d");
        // Quotes and backslash escapes hide d, and an empty format never contains it. In \'d' the
        // backslash escapes only the quote, so d stays visible.
        Assert.Equal(new[] { false, false, true, true, false },
            Array.ConvertAll(new[] { "'d'", "\\d", "'a\\'d", "\\'d'", "" }, f => Module1.ContainsFormatSpecifier(S(f), d)));

        CultureInfo culture = CultureInfo.CurrentCulture;
        // Fixing the thread culture to en-US makes comma grouping and the dot decimal in these
        // inputs predictable. The finally block restores the previous culture.
        Thread.CurrentThread.CurrentCulture = new CultureInfo("en-US");
        try
        {
            Assert.Equal(new[] { true, false }, Array.ConvertAll(new[] { "(1,234.50)", "12abc" }, s => Module1.IsValidNumber(S(s))));
            // Unparsable text gives 0. With locale 0 and en-US as the culture, "2.5" reads as 2.5.
            Assert.Equal((0.0, 2.5), (Module1.ParseDouble(S("abc"), 1033), Module1.ParseDouble(S("2.5"), 0)));
        }
        finally
        {
            Thread.CurrentThread.CurrentCulture = culture;
        }
        // These inputs probe the edges of the text data type ranges: 3 and 16 are text, 2 and 17
        // are not, and 19 and 28 are text while 29 is not.
        Assert.Equal(new[] { false, true, true, false, true, true, false }, Array.ConvertAll(new[] { 2, 3, 16, 17, 19, 28, 29 }, Module1.IsTextDataType));
        // 28 counts as both text and non-text, since it also passes IsTextDataType above.
        Assert.Equal(new[] { true, false, false, true, false, false, true }, Array.ConvertAll(new[] { 22, 23, 27, 28, 29, 30, 31 }, Module1.IsNonTextDataType));
    }

    [Fact]
    public void DateTimeOffsets_NegativeSubtract_NoOffsetKeepsTheDate()
    {
        var monthBack = new DateTimeOffsetData { Value = 1, Unit = 2 };
        // Subtracting one month from 31 March clamps to the last day of February, which is the
        // 29th in 2024.
        Assert.Equal(new DateTime(2024, 2, 29), Module1.ApplyDateTimeOffset(new DateTime(2024, 3, 31), &monthBack, true));
        var minusTwoDays = new DateTimeOffsetData { Value = -2, Unit = 0 };
        // Subtracting a negative value adds it: -2 days moves 1 January to 3 January.
        Assert.Equal(new DateTime(2024, 1, 3), Module1.ApplyDateTimeOffset(new DateTime(2024, 1, 1), &minusTwoDays, true));
        var none = new DateTimeOffsetData { Unit = 3 };
        Assert.Equal(new DateTime(2024, 1, 1), Module1.ApplyDateTimeOffset(new DateTime(2024, 1, 1), &none, true));
        var time = new _SYSTEMTIME { wYear = 2024, wMonth = 1, wDay = 1, wHour = 1 };
        // Unit 5 is minutes here: 01:00 minus 90 minutes is 23:30 on 31 December 2023. That day is
        // a Sunday, so wDayOfWeek is 0.
        _SYSTEMTIME back = Module1.ApplyDateTimeOffset(&time, 90, 5, true);
        Assert.Equal("2023-12-31 23:30 day 0", $"{back.wYear}-{back.wMonth}-{back.wDay} {back.wHour}:{back.wMinute} day {back.wDayOfWeek}");
    }
}
