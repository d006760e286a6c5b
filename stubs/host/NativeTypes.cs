// Stand-in for the native host: the designer's native types, which the managed half sees only
// through pointers. Sizes follow the @new(n) blocks the code allocates; fields exist only where the
// managed code or the host stand-in's functions read or write them.
using System.Runtime.InteropServices;

// Objects allocated with @new(n) and built in place (the constructors zero the block).
[StructLayout(LayoutKind.Sequential, Size = 272)]
public unsafe struct BTWinFormsDataNavigator
{
    public class delegate_proxy_type { }
}

// The first 8 bytes hold the GCHandle of the managed FillOptionsForm (read as FillOptionsFormRoot*).
[StructLayout(LayoutKind.Sequential, Size = 312)]
public unsafe struct BtFillOptionsPageManaged
{
    public long FormHandle;
    public FillStyleData FillStyle;
}

[StructLayout(LayoutKind.Sequential, Size = 1720)]
public unsafe struct CalendarControlData { }

[StructLayout(LayoutKind.Sequential, Size = 1744)]
public unsafe struct CheckboxControlData { }

[StructLayout(LayoutKind.Sequential, Size = 616)]
public unsafe struct ColorPickerButton { }

[StructLayout(LayoutKind.Sequential, Size = 72)]
public unsafe struct ColumnInfo { }

[StructLayout(LayoutKind.Sequential, Size = 64)]
public unsafe struct ColumnManager { }

[StructLayout(LayoutKind.Sequential, Size = 736)]
public unsafe struct DataEntryColumnPage
{
    public class delegate_proxy_type { }
}

[StructLayout(LayoutKind.Sequential, Size = 752)]
public unsafe struct DataEntryPage
{
    public class delegate_proxy_type { }
}

[StructLayout(LayoutKind.Sequential, Size = 840)]
public unsafe struct DataSourceDataTypePage
{
    public class delegate_proxy_type { }
}

[StructLayout(LayoutKind.Sequential, Size = 736)]
public unsafe struct DataValuesPage
{
    public class delegate_proxy_type { }
}

[StructLayout(LayoutKind.Sequential, Size = 1736)]
public unsafe struct DatePickerControlData { }

[StructLayout(LayoutKind.Sequential, Size = 912)]
public unsafe struct DfWizardPageSelectGlobalDataField { }

[StructLayout(LayoutKind.Sequential, Size = 232)]
public unsafe struct DocumentMetadataControl { }

[StructLayout(LayoutKind.Sequential, Size = 1840)]
public unsafe struct DropdownRecordPickerControlData { }

[StructLayout(LayoutKind.Sequential, Size = 728)]
public unsafe struct DropdownRecordPickerPage
{
    public class delegate_proxy_type { }
}

[StructLayout(LayoutKind.Sequential, Size = 864)]
public unsafe struct GlobalDataFieldPage { }

[StructLayout(LayoutKind.Sequential, Size = 2480)]
public unsafe struct ImageCapturePage { }

[StructLayout(LayoutKind.Sequential, Size = 304)]
public unsafe struct LayerListCtrl
{
    public bool ActiveLayerLocked;
}

[StructLayout(LayoutKind.Sequential, Size = 304)]
public unsafe struct ListItemData { }

[StructLayout(LayoutKind.Sequential, Size = 744)]
public unsafe struct ModifyRFIDPage { }

[StructLayout(LayoutKind.Sequential, Size = 1736)]
public unsafe struct NumberControlData { }

[StructLayout(LayoutKind.Sequential, Size = 720)]
public unsafe struct RFIDSecurityPage { }

[StructLayout(LayoutKind.Sequential, Size = 2056)]
public unsafe struct RadioButtonControlData { }

[StructLayout(LayoutKind.Sequential, Size = 1840)]
public unsafe struct RecordPickerControlData { }

[StructLayout(LayoutKind.Sequential, Size = 728)]
public unsafe struct RecordPickerPage
{
    public class delegate_proxy_type { }
}

[StructLayout(LayoutKind.Sequential, Size = 3840)]
public unsafe struct ScalePage { }

[StructLayout(LayoutKind.Sequential, Size = 1640)]
public unsafe struct ScriptPage
{
    public class delegate_proxy_type { }
}

[StructLayout(LayoutKind.Sequential, Size = 1728)]
public unsafe struct TimePickerControlData { }

// GCHandle holders: the first 8 bytes hold the handle (GCHandle.ToIntPtr as a long).
public unsafe struct CounterDictionaryRoot { public long Handle; }
public unsafe struct DateTimeFormatterRoot { public long Handle; }
public unsafe struct DocumentMetadata { public long Handle; }
public unsafe struct DocumentMetadataRoot { public long Handle; }
public unsafe struct HandleCell { public long Handle; }
public unsafe struct HandleSlot { public long Handle; }
public unsafe struct ImageCaptureSettingsRoot { public long Handle; }
public unsafe struct LanguageSupport { public long Handle; }
public unsafe struct LocationSetupRoot { public long Handle; }
public unsafe struct MutexRoot { public long Handle; }
public unsafe struct NativeModuleHandle { public long Handle; }
public unsafe struct NumericFormatterRoot { public long Handle; }
public unsafe struct DataNavigatorProxyRoot { public long Handle; }
public unsafe struct CharacterFilterFormRoot { public long Handle; }
public unsafe struct NullTargetRoot { public long Handle; }
public unsafe struct FillOptionsFormRoot { public long Handle; }
public unsafe struct LayerPropertiesFormRoot { public long Handle; }
public unsafe struct RfidEncoderPropertiesRoot { public long Handle; }
public unsafe struct RfidSecurityPropertiesRoot { public long Handle; }
public unsafe struct DataEntryColumnPageProxyRoot { public long Handle; }
public unsafe struct DataEntryPageProxyRoot { public long Handle; }
public unsafe struct DataSourceDataTypePageProxyRoot { public long Handle; }
public unsafe struct DataValuesPageProxyRoot { public long Handle; }
public unsafe struct DatabaseConfigurationProxyRoot { public long Handle; }
public unsafe struct PathAwareDropDownProxyRoot { public long Handle; }
public unsafe struct DropdownRecordPickerPageProxyRoot { public long Handle; }
public unsafe struct EventsHelperRoot { public long Handle; }
public unsafe struct RecordPickerPageProxyRoot { public long Handle; }
public unsafe struct PerformanceCounterRoot { public long Handle; }
public unsafe struct ReaderHandle { public long Handle; }
public unsafe struct RecordSetRoot { public long Handle; }
public unsafe struct ScaleModelsDepotHandle { public long Handle; }
public unsafe struct ScaleSettingsHandle { public long Handle; }
public unsafe struct ScalesDepotHandle { public long Handle; }
public unsafe struct ScriptFolderRoot { public long Handle; }
public unsafe struct ScriptItemRoot { public long Handle; }
public unsafe struct ScriptPageHandle { public long Handle; }
public unsafe struct SymbolFormHandle { public long Handle; }
public unsafe struct SymbolDialogProxyRoot { public long Handle; }
public unsafe struct SymbolFormRoot { public long Handle; }
public unsafe struct ScriptRoot { public long Handle; }
public unsafe struct LocationProxyRoot { public long Handle; }
public unsafe struct LocationManagerProxyRoot { public long Handle; }
public unsafe struct UnmanagedClientRoot { public long Handle; }
public unsafe struct LocationResolutionRoot { public long Handle; }
public unsafe struct LocationManagerRoot { public long Handle; }

// Native types used only through pointers.
public unsafe struct AppData { }
public unsafe struct BTLocationManager { }
public unsafe struct BtScriptEditorDialog { }
public unsafe struct BTSymbolButton { }
public unsafe struct BtwVersion { }
public unsafe struct ClipArtBrowser { }
public unsafe struct CopiesData { }
public unsafe struct DbFieldData { }
public unsafe struct DbFieldName { }
public unsafe struct DbFieldNamePage { }
public unsafe struct DbTableData { }
public unsafe struct DialogView { }
public unsafe struct DotNetDfWizardPage { }
public unsafe struct ConfigSettings { }
public unsafe struct FontRecord { }
public unsafe struct FormatOptionsGeneralPage { }
public unsafe struct FormatOptionsMetadataPage { }
public unsafe struct GeoNamesDataBridge { }
public unsafe struct GridCell { }
public unsafe struct HeaderView { }
public unsafe struct LabelFormatRevisionLogDialog { }
public unsafe struct ListItemInfo { }
public unsafe struct MenuEntry { }
public unsafe struct NumericRangeCheckingTransformDialog { }
public unsafe struct ObjectDataList { }
public unsafe struct ObjectView { }
public unsafe struct PaletteSlot { }
public unsafe struct PathItemInfo { }
public unsafe struct PerformanceSeagullPTFData { }
public unsafe struct PrinterTemplatePrintSystemOptionsPage { }
public unsafe struct PrintRange { }
public unsafe struct RegistrationInfo1Page { }
public unsafe struct RibbonGroup { }
public unsafe struct WindowHolder { }
public unsafe struct SBitmapButton { }
public unsafe struct SCheckBox { }
public unsafe struct ScreenDataPage { }
public unsafe struct ScriptEditorEngine { }
public unsafe struct ScriptEditorEngine_PCT { }
public unsafe struct SDbUpgradeAdvisorHelper { }
public unsafe struct SDecimal { }
public unsafe struct SEdit { }
public unsafe struct SelectionList { }
public unsafe struct SerializedCopiesData { }
public unsafe struct SImage { }
public unsafe struct SIntEdit { }
public unsafe struct SPropertyPage { }
public unsafe struct SRadioButton { }
public unsafe struct SRichEdit { }
public unsafe struct SRichEditPad { }
public unsafe struct SSplash { }
public unsafe struct UnitPoint { }
public unsafe struct WinFormsDataEntryControl { }
[StructLayout(LayoutKind.Sequential, Size = 56)] public unsafe struct ObjectListHolder { }
[StructLayout(LayoutKind.Sequential, Size = 56)] public unsafe struct PointerListHolder { }
[StructLayout(LayoutKind.Sequential, Size = 56)] public unsafe struct PointerListOwner { }

// Objects whose first 8 bytes hold a pointer.
public unsafe struct BarcodeBrowser { public CWnd* ParentWnd; }
public unsafe struct BTDataNavigator { public BTWinFormsDataNavigator* Navigator; }
public unsafe struct BtFillOptionsForm { public BtFillOptionsPageManaged* Page; }
public unsafe struct NativeByteBuffer { public sbyte* Data; }
public unsafe struct NativeCharBuffer { public char* Data; }
public unsafe struct XmlStringHolder { public SXmlString* Xml; }

// Objects that start with a native string.
public unsafe struct SStringW { public ATL.MfcString Text; }
public unsafe struct SXmlString { public ATL.MfcString Xml; }

public unsafe struct RichTextDotNetView
{
    public ATL.MfcString ViewName;

    public enum UpdateLevel { Redraw, Format, Text, All }
}

public unsafe struct NameMap
{
    public struct CAssoc { public ATL.MfcString Text; }
}

public unsafe struct AssociationMap
{
    public struct CAssoc { public ATL.MfcString Text; }
}

// The document: bytes 0..7 hold its database setup as XML (empty = no setup), byte 8 its save flag.
[StructLayout(LayoutKind.Sequential, Size = 16)]
public unsafe struct FormatDoc
{
    public ATL.MfcString DatabaseSetupXml;
    public bool SaveFlag;

    /// <summary>Host API: replaces the document's database setup XML (null or "" = no setup).</summary>
    public static void SetDatabaseSetupXml(FormatDoc* doc, string xml) => Module1.AssignString(&doc->DatabaseSetupXml, xml);
}

// Native classes whose managed proxies live in GCHandles.
public unsafe struct DatabaseConfigurationProxy { public class delegate_proxy_type { } }
public unsafe struct DotNetPathAwareDropDown { public class delegate_proxy_type { } }
public unsafe struct ScriptEditorDialog { public class delegate_proxy_type { } }
public unsafe struct SLocationManager { public class delegate_proxy_type { } }
public unsafe struct SSymbolDialog { public class delegate_proxy_type { } }

// Design objects: the display name is a string id, 0 while the default name is used.
public unsafe struct ObjectData
{
    public int DisplayNameId;

    public enum SizeSupport { Resizable, SupportsWidth, SupportsAll }
    public enum SizeMode { Default, Stretch }
    public enum BackgroundMode { }
}

public unsafe struct ObjectDisplayProperties { public int DisplayNameId; }

// Base of the record pickers. AllowedEditions holds the edition ids (bits) whose licence covers the
// control's features, 0 meaning every edition.
public unsafe struct PromptEntryControlData
{
    public ObjectData Object;
    public bool Locked;
    public uint AllowedEditions;
    public _GUID DataSourceGuid;
    public int DataSourceIndex;
}

// BothSides is what the dialog shows negated as "duplicate to one side only".
public unsafe struct DuplicateObjectsData
{
    public int Mode, Copies, Columns, Rows;
    public double HorizontalOffset, VerticalOffset;
    public bool BothSides, CloneDataSourceValues;
}

public unsafe struct CornerInfo
{
    public int CornerType;
    public bool WidthEqualsHeight;
    public double Width, Height;
}

// The corners page edits a copy of the object's corner info and applies it to Target.
public unsafe struct CornersPage
{
    public CornerInfo* Target;
    public CornerInfo Edited;
}

public unsafe struct PictureFormatData
{
    public int PictureFormat, PictureColors, PictureDithering, PictureJpegQuality, PictureSizing;
    public double Width, Height;
    public bool FitToRectangle;
    public int PercentageOfOriginalSize;
}

// Unit is the offset unit code passed on to ApplyDateTimeOffset; a zero Value means no offset.
public unsafe struct DateTimeOffsetData
{
    public double Value;
    public int Unit;
}

public unsafe struct DbConfigurationInfo
{
    public bool IsCustomCommand, ShouldConvertSqlPerDatabaseType, ShouldExecuteStoredProcedure;
    public bool ShouldExpectSelectResultToHaveHeaderRow, ShouldExpectSelectResultToHaveIndexColumn;
    public bool ShouldExpectSingleRecordOnSelect, ShouldTreatFieldNamesAsLocalized;
    public bool ShouldUpperCaseFunctionNames, ShouldUseTextFileIndirection;
}

public unsafe struct PrintCopiesData { public int Copies; }

public unsafe struct PerformancePublisher
{
    public int Counter, Seconds;
    public long Size;
}

// Collects the pages printed per job index while Active.
public unsafe struct XMLReturnPrintDataSingleton
{
    public bool Active;
    public fixed int PagesPrinted[16];
}

// The host's answer for a data entry run: whether forms were shown and whether the user cancelled.
public unsafe struct DataEntryEngine
{
    public bool ShowsForms, Cancelled;
}

// Property page whose data exchange failed validation (OnKillActive then keeps the page active).
public unsafe struct ModifyPropertyPage { public bool DataInvalid; }

public unsafe struct DesignLayerData
{
    public _GUID Id;
    public ATL.MfcString Name;
}

public unsafe struct FillStyleData { public int Mode; }

public unsafe struct SObject { public long Data; }
public unsafe struct SMsgTargetDataServices { public SObject Object; }

// A window hosting a managed control: the first 8 bytes hold the control's GCHandle (0 = none).
public unsafe struct ControlHostWindow { public long ControlHandle; }

namespace MFCMIFC80
{
    public unsafe struct CharacterFilterTransformForm { }
}

namespace Microsoft.VisualC.MFC
{
    // MFC windows hosting a managed control: the first 8 bytes hold the control's GCHandle (0 = none).
    public unsafe struct DataEntryPropertyPageHost { public long ControlHandle; }
    public unsafe struct DataNavigatorFormHost { public long ControlHandle; }
    public unsafe struct DataSourcePageWindow { public long ControlHandle; }
    public unsafe struct DataValuesFormHost { public long ControlHandle; }
    public unsafe struct ImageBoxWindow { public long ControlHandle; }
    public unsafe struct LocationSetupFormHost { public long ControlHandle; }
    public unsafe struct ModifyRfidPageWindow { public long ControlHandle; }
    public unsafe struct PathAwareDropDownHost { public long ControlHandle; }
    public unsafe struct RecordPickerPageHost { public long ControlHandle; }
    public unsafe struct RevisionLogControlHost { public long ControlHandle; }
    public unsafe struct RfidSecurityPageWindow { public long ControlHandle; }
    public unsafe struct ScalePageWindow { public long ControlHandle; }
    public unsafe struct ScriptEditorFormHost { public long ControlHandle; }
    public unsafe struct ScriptFolderFormHost { public long ControlHandle; }
    public unsafe struct ScriptPageWindow { public long ControlHandle; }
    public unsafe struct WindowObject { public long ControlHandle; }

    // The designer's native security scope; Begin/EndVaultTransaction only pass it through.
    public unsafe struct ScopedSecurityContext { }

    public class CWinFormsEventsHelper { }
}
