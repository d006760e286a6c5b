// Stand-in for the native host: accessors of the host's data objects, its singletons, and its
// trial, licence, security, unit and path answers.
using System.IO;

internal unsafe partial class Module1
{
    // The first entry of the edition list PrepareEditionList builds: the lowest edition.
    private const int LowestEdition = 1048576;

    /// <summary>The host's publisher, created zeroed on first use.</summary>
    internal static PerformancePublisher* GetPerformancePublisher() => ClassStatic<PerformancePublisher>("Instance");

    internal static void PerformancePublisher_IncrementCounter(PerformancePublisher* p) => p->Counter++;
    internal static void PerformancePublisher_IncrementSeconds(PerformancePublisher* p) => p->Seconds++;
    internal static void PerformancePublisher_IncrementSize(PerformancePublisher* p, int size) => p->Size += size;

    /// <summary>The host's return-print-data collector, created inactive on first use.</summary>
    internal static XMLReturnPrintDataSingleton* GetReturnPrintDataInstance() => ClassStatic<XMLReturnPrintDataSingleton>("Instance");

    internal static bool IsReturnPrintDataActive(XMLReturnPrintDataSingleton* p) => p->Active;

    internal static void SetReturnPrintPages(XMLReturnPrintDataSingleton* p, int index, int pages)
    {
        if (index >= 0 && index < 16)
            p->PagesPrinted[index] = pages;
    }

    internal static void PrintCopiesData_Copy(PrintCopiesData* p, PrintCopiesData* source) => *p = *source;

    internal static bool GetFormatDocSaveFlag(FormatDoc* doc) => doc->SaveFlag;

    internal static void populateIsCustomCommand(DbConfigurationInfo* p, bool value) => p->IsCustomCommand = value;
    internal static void populateShouldConvertSQLPerDatabaseType(DbConfigurationInfo* p, bool value) => p->ShouldConvertSqlPerDatabaseType = value;
    internal static void populateShouldExecuteStoredProcedure(DbConfigurationInfo* p, bool value) => p->ShouldExecuteStoredProcedure = value;
    internal static void populateShouldExpectSelectResultToHaveHeaderRow(DbConfigurationInfo* p, bool value) => p->ShouldExpectSelectResultToHaveHeaderRow = value;
    internal static void populateShouldExpectSelectResultToHaveIndexColumn(DbConfigurationInfo* p, bool value) => p->ShouldExpectSelectResultToHaveIndexColumn = value;
    internal static void populateShouldExpectSingleRecordOnSelect(DbConfigurationInfo* p, bool value) => p->ShouldExpectSingleRecordOnSelect = value;
    internal static void populateShouldTreatFieldNamesAsLocalized(DbConfigurationInfo* p, bool value) => p->ShouldTreatFieldNamesAsLocalized = value;
    internal static void populateShouldUpperCaseFunctionNames(DbConfigurationInfo* p, bool value) => p->ShouldUpperCaseFunctionNames = value;
    internal static void populateShouldUseTextFileIndirection(DbConfigurationInfo* p, bool value) => p->ShouldUseTextFileIndirection = value;

    internal static int GetPictureFormat(PictureFormatData* p) => p->PictureFormat;
    internal static int GetPictureColors(PictureFormatData* p) => p->PictureColors;
    internal static int GetPictureDithering(PictureFormatData* p) => p->PictureDithering;
    internal static int GetPictureJpegQuality(PictureFormatData* p) => p->PictureJpegQuality;
    internal static int GetPictureSizing(PictureFormatData* p) => p->PictureSizing;
    internal static double GetPictureWidth(PictureFormatData* p) => p->Width;
    internal static double GetPictureHeight(PictureFormatData* p) => p->Height;
    internal static bool GetPictureFitToRectangle(PictureFormatData* p) => p->FitToRectangle;
    internal static int GetPicturePercentageOfOriginalSize(PictureFormatData* p) => p->PercentageOfOriginalSize;
    internal static void SetPictureFormat(PictureFormatData* p, int value) => p->PictureFormat = value;
    internal static void SetPictureColors(PictureFormatData* p, int value) => p->PictureColors = value;
    internal static void SetPictureDithering(PictureFormatData* p, int value) => p->PictureDithering = value;
    internal static void SetPictureJpegQuality(PictureFormatData* p, int value) => p->PictureJpegQuality = value;
    internal static void SetPictureSizing(PictureFormatData* p, int value) => p->PictureSizing = value;
    internal static void SetPictureWidth(PictureFormatData* p, double value) => p->Width = value;
    internal static void SetPictureHeight(PictureFormatData* p, double value) => p->Height = value;
    internal static void SetPictureFitToRectangle(PictureFormatData* p, bool value) => p->FitToRectangle = value;
    internal static void SetPicturePercentageOfOriginalSize(PictureFormatData* p, int value) => p->PercentageOfOriginalSize = value;

    internal static double GetOffsetValue(DateTimeOffsetData* p) => p->Value;
    internal static int GetOffsetUnit(DateTimeOffsetData* p) => p->Unit;
    internal static bool HasOffset(DateTimeOffsetData* p) => p->Value != 0.0;

    internal static int GetDuplicateMode(DuplicateObjectsData* p) => p->Mode;
    internal static int GetDuplicateCopies(DuplicateObjectsData* p) => p->Copies;
    internal static int GetDuplicateColumns(DuplicateObjectsData* p) => p->Columns;
    internal static int GetDuplicateRows(DuplicateObjectsData* p) => p->Rows;
    internal static double GetDuplicateHorizontalOffset(DuplicateObjectsData* p) => p->HorizontalOffset;
    internal static double GetDuplicateVerticalOffset(DuplicateObjectsData* p) => p->VerticalOffset;
    internal static bool GetDuplicateBothSides(DuplicateObjectsData* p) => p->BothSides;
    internal static bool GetCloneDataSourceValues(DuplicateObjectsData* p) => p->CloneDataSourceValues;
    internal static void SetDuplicateMode(DuplicateObjectsData* p, int value) => p->Mode = value;
    internal static void SetDuplicateCopies(DuplicateObjectsData* p, int value) => p->Copies = value;
    internal static void SetDuplicateColumns(DuplicateObjectsData* p, int value) => p->Columns = value;
    internal static void SetDuplicateRows(DuplicateObjectsData* p, int value) => p->Rows = value;
    internal static void SetDuplicateHorizontalOffset(DuplicateObjectsData* p, double value) => p->HorizontalOffset = value;
    internal static void SetDuplicateVerticalOffset(DuplicateObjectsData* p, double value) => p->VerticalOffset = value;
    internal static void SetDuplicateBothSides(DuplicateObjectsData* p, bool value) => p->BothSides = value;
    internal static void SetCloneDataSourceValues(DuplicateObjectsData* p, bool value) => p->CloneDataSourceValues = value;

    internal static int GetCornerType(CornerInfo* p) => p->CornerType;
    internal static bool GetWidthEqualsHeight(CornerInfo* p) => p->WidthEqualsHeight;
    internal static double GetCornerWidth(CornerInfo* p) => p->Width;
    internal static double GetCornerHeight(CornerInfo* p) => p->Height;

    internal static void GetObjectDisplayProperties(ObjectData* p, ObjectDisplayProperties* properties) => properties->DisplayNameId = p->DisplayNameId;
    internal static bool UsesDefaultDisplayName(ObjectDisplayProperties* properties) => properties->DisplayNameId == 0;
    internal static void SetDisplayNameId(ObjectDisplayProperties* properties, int id) => properties->DisplayNameId = id;

    internal static bool PromptEntryCanUseFeatures(PromptEntryControlData* p) => !p->Locked;

    /// <summary>
    /// True when the control's features are not covered by the edition tested (uint.MaxValue = the
    /// licensed edition).
    /// </summary>
    internal static bool PromptEntryUsesRestrictedFeature(PromptEntryControlData* p, uint testEdition)
    {
        uint edition = testEdition == uint.MaxValue ? (uint)LicensedEdition(null, false) : testEdition;
        return p->AllowedEditions != 0 && (p->AllowedEditions & edition) == 0;
    }

    internal static void PromptEntrySetGuid(PromptEntryControlData* p, _GUID* guid, int index)
    {
        p->DataSourceGuid = *guid;
        p->DataSourceIndex = index;
    }

    // The trial and licence stand-in: every trial feature is restricted, and nothing changes that; the
    // licence (and build) is the lowest edition.
    internal static bool IsTrialFeatureRestricted(TrialFeaturesManager.FeatureId feature, uint testEdition = uint.MaxValue) => true;
    internal static int LicensedEdition(BtwVersion* version, bool buildEdition) => LowestEdition;

    /// <summary>With no security configured every point is allowed; otherwise the types listed in SecurityPoints.</summary>
    internal static bool CheckSecurityPoint(bool interactive, SSecurityCenterSupport.InteractiveType type, bool showMessage) =>
        !HostSettings.IsOn("SecurityEnabled") || HostSettings.GetList("SecurityPoints").Contains(type.ToString());

    /// <summary>Brings the security settings up to date before a permission query.</summary>
    internal static void RefreshSecuritySettings() => HostSettings.Reload();

    internal static SRepositorySupport.PathType GetRepositoryPathType(char* path)
    {
        string s = new string(path);
        if (Directory.Exists(s))
            return SRepositorySupport.PathType.PT_Directory;
        return File.Exists(s) ? SRepositorySupport.PathType.PT_File : SRepositorySupport.PathType.PT_Missing;
    }

    /// <summary>The designer's measurement unit: 0 inches, 1 centimeters, 2 millimeters (setting Units).</summary>
    internal static int GetUnits() => int.TryParse(HostSettings.Get("Units"), out int units) ? units : 0;

    /// <summary>Enough places to show about a thousandth of an inch: inches 3, centimeters 2, millimeters 1.</summary>
    internal static int GetDecimalPlaces(int units) => units == 0 ? 3 : units == 2 ? 1 : 2;
}
