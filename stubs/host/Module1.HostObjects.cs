// Stand-in for the native host: constructors, class statics, window/page handlers and the module
// fields the native half owns. Constructors and handlers without another visible effect are
// recorded in HostCalls.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using BarTender.Managed.FillOptions;

internal unsafe partial class Module1
{
    internal static volatile bool isConnected;
    internal static BarTender.Managed.GlobalData.EGlobalDataResult lastGlobalDataResult;
    internal static void* currentCallbackObject;
    internal static int PendingFirstQuantity;
    internal static int PendingSecondQuantity;
    internal static bool PendingQuantityChanged;

    // Native callback addresses; null until the host's part sets them. The refresh notification is
    // only read by StartGlobalDataWorker, which the trial keeps from starting.
    internal static void* refreshCacheNotifyCallback;
    internal static void* ShowColorDropDownPointer;

    internal static _GUID EmptyLayerGuid;
    internal static readonly _GUID GUID_NULL;

    // Registered window messages: the names (NUL-terminated wide strings) start null and are set
    // by the host's part; the ids receive RegisterWindowMessageW's result.
    internal static uint FirstWindowMessage;
    internal static char* FirstWindowMessageName;
    internal static uint SecondWindowMessage;
    internal static char* SecondWindowMessageName;
    internal static uint ThirdWindowMessage;
    internal static char* ThirdWindowMessageName;
    internal static uint SymbolButtonMessage;
    internal static char* SymbolButtonMessageName;
    internal static uint SymbolFormMessage;
    internal static char* SymbolFormMessageName;
    internal static uint ScriptBridgeMessageId;
    internal static char* ScriptBridgeMessageName;
    internal static uint LocationSetupMessageId;
    internal static char* LocationSetupMessageName;
    internal static uint LayerMessageId;
    internal static char* LayerMessageName;
    internal static uint DesignObjectMessageId;
    internal static char* DesignObjectMessageName;
    internal static uint RbeMessage;
    internal static char* RbeMessageName;
    internal static uint RecMessage;
    internal static char* RecMessageName;
    internal static uint DbUpgradeMessage;
    internal static char* DbUpgradeMessageName;
    internal static uint LocationChangedMessage;
    internal static char* LocationChangedMessageName;

    private static readonly Dictionary<string, IntPtr> s_classStatics = new Dictionary<string, IntPtr>();

    /// <summary>
    /// The static native object of type T that belongs to one owner (a class's message map or
    /// runtime class, a singleton): allocated zeroed on first use, then the same address every time.
    /// </summary>
    private static T* ClassStatic<T>(string owner) where T : unmanaged => (T*)KeyedBlock(s_classStatics, typeof(T).Name + ":" + owner, sizeof(T));

    /// <summary>In-place construction: the host objects start out all zero.</summary>
    private static T* Zeroed<T>(T* p) where T : unmanaged
    {
        *p = default;
        return p;
    }

    /// <summary>An in-place constructor: zeroes the block and logs which constructor built it.</summary>
    private static T* Constructed<T>(T* p, string constructor) where T : unmanaged
    {
        HostCalls.Record(p, constructor);
        return Zeroed(p);
    }

    internal static DataEntryColumnPage* ConstructDataEntryColumnPage(DataEntryColumnPage* p) => Constructed(p, nameof(ConstructDataEntryColumnPage));
    internal static DataEntryPage* ConstructDataEntryPage(DataEntryPage* p) => Constructed(p, nameof(ConstructDataEntryPage));
    internal static DataSourceDataTypePage* ConstructDataSourceDataTypePage(DataSourceDataTypePage* p) => Constructed(p, nameof(ConstructDataSourceDataTypePage));
    internal static DataValuesPage* ConstructDataValuesPage(DataValuesPage* p) => Constructed(p, nameof(ConstructDataValuesPage));
    internal static DocumentMetadataControl* ConstructDocumentMetadataControl(DocumentMetadataControl* p) => Constructed(p, nameof(ConstructDocumentMetadataControl));
    internal static DropdownRecordPickerControlData* ConstructDropdownRecordPickerData(DropdownRecordPickerControlData* p) => Constructed(p, nameof(ConstructDropdownRecordPickerData));
    internal static DropdownRecordPickerPage* ConstructDropdownRecordPickerPage(DropdownRecordPickerPage* p) => Constructed(p, nameof(ConstructDropdownRecordPickerPage));
    internal static GlobalDataFieldPage* ConstructGlobalDataFieldPage(GlobalDataFieldPage* p) => Constructed(p, nameof(ConstructGlobalDataFieldPage));
    internal static ImageCapturePage* ConstructImageCapturePage(ImageCapturePage* p) => Constructed(p, nameof(ConstructImageCapturePage));
    internal static ModifyRFIDPage* ConstructModifyRfidPage(ModifyRFIDPage* p) => Constructed(p, nameof(ConstructModifyRfidPage));
    internal static RecordPickerControlData* ConstructRecordPickerControlData(RecordPickerControlData* p) => Constructed(p, nameof(ConstructRecordPickerControlData));
    internal static RecordPickerPage* ConstructRecordPickerPage(RecordPickerPage* p) => Constructed(p, nameof(ConstructRecordPickerPage));
    internal static RFIDSecurityPage* ConstructRfidSecurityPage(RFIDSecurityPage* p) => Constructed(p, nameof(ConstructRfidSecurityPage));
    internal static ScalePage* ConstructScalePage(ScalePage* p) => Constructed(p, nameof(ConstructScalePage));
    internal static ScriptPage* ConstructScriptPage(ScriptPage* p) => Constructed(p, nameof(ConstructScriptPage));
    internal static DfWizardPageSelectGlobalDataField* ConstructSelectGlobalDataFieldPage(DfWizardPageSelectGlobalDataField* p) => Constructed(p, nameof(ConstructSelectGlobalDataFieldPage));
    internal static CalendarControlData* InitCalendarControlData(CalendarControlData* p) => Constructed(p, nameof(InitCalendarControlData));
    internal static CheckboxControlData* InitCheckboxControlData(CheckboxControlData* p) => Constructed(p, nameof(InitCheckboxControlData));
    internal static DatePickerControlData* InitDatePickerControlData(DatePickerControlData* p) => Constructed(p, nameof(InitDatePickerControlData));
    internal static LayerListCtrl* InitLayerListCtrl(LayerListCtrl* p) => Constructed(p, nameof(InitLayerListCtrl));
    internal static BTWinFormsDataNavigator* InitWinFormsDataNavigator(BTWinFormsDataNavigator* p) => Constructed(p, nameof(InitWinFormsDataNavigator));
    internal static ListItemData* InitListItemData(ListItemData* p) => Constructed(p, nameof(InitListItemData));
    internal static NumberControlData* InitNumberControlData(NumberControlData* p) => Constructed(p, nameof(InitNumberControlData));
    internal static RadioButtonControlData* InitRadioButtonControlData(RadioButtonControlData* p) => Constructed(p, nameof(InitRadioButtonControlData));
    internal static TimePickerControlData* InitTimePickerControlData(TimePickerControlData* p) => Constructed(p, nameof(InitTimePickerControlData));
    internal static ColumnManager* InitColumnManager(ColumnManager* p) => Constructed(p, nameof(InitColumnManager));
    internal static ColumnInfo* InitColumnInfo(ColumnInfo* p) => Constructed(p, nameof(InitColumnInfo));

    internal static ColorPickerButton* ColorPickerButton_Constructor(ColorPickerButton* p, bool flag)
    {
        HostCalls.Record(p, nameof(ColorPickerButton_Constructor), flag.ToString());
        return Zeroed(p);
    }

    internal static void ColorPickerButton_Init(ColorPickerButton* p) => HostCalls.Record(p, nameof(ColorPickerButton_Init));

    /// <summary>The page owns its managed form through the GCHandle in its first 8 bytes.</summary>
    internal static BtFillOptionsPageManaged* BtFillOptionsPageManaged_ctor(BtFillOptionsPageManaged* p)
    {
        Zeroed(p);
        AllocFillOptionsHandle((FillOptionsFormRoot*)p);
        SetFillOptionsFormTarget((FillOptionsFormRoot*)p, new FillOptionsForm());
        return p;
    }

    internal static void BtFillOptionsPageManaged_Dispose(BtFillOptionsPageManaged* p)
    {
        GetFillOptionsForm((FillOptionsFormRoot*)p)?.Dispose();
        FreeFillOptionsHandle((FillOptionsFormRoot*)p);
    }

    /// <summary>The page's fill style, with the mode the form currently shows.</summary>
    internal static FillStyleData* BtFillOptionsPageManaged_GetFillStyleData(BtFillOptionsPageManaged* p)
    {
        p->FillStyle.Mode = (int)GetFillOptionsForm((FillOptionsFormRoot*)p).Mode;
        return &p->FillStyle;
    }

    internal static void BtFillOptionsPageManaged_SetFillStyleData(BtFillOptionsPageManaged* p, FillStyleData* data)
    {
        p->FillStyle = *data;
        GetFillOptionsForm((FillOptionsFormRoot*)p).Mode = (FillOptionsForm.FillMode)data->Mode;
    }

    /// <summary>
    /// In MFC a class's message map is static data filled in at build time with its base-map link
    /// and handler entries; this stub hands out zeroed blocks, one per class name, with no entries.
    /// </summary>
    internal static AFX_MSGMAP* GetColorPickerButtonThisMessageMap() => ClassStatic<AFX_MSGMAP>("ColorPickerButton");
    internal static AFX_MSGMAP* GetDataEntryPageThisMessageMap() => ClassStatic<AFX_MSGMAP>("DataEntryPage");
    internal static AFX_MSGMAP* GetDataSourceThisMessageMap() => ClassStatic<AFX_MSGMAP>("DataSourceDataTypePage");
    internal static AFX_MSGMAP* GetDbFieldNamePageThisMessageMap() => ClassStatic<AFX_MSGMAP>("DbFieldNamePage");
    internal static AFX_MSGMAP* GetFormatOptionsThisMessageMap() => ClassStatic<AFX_MSGMAP>("FormatOptionsPage");
    internal static AFX_MSGMAP* GetGlobalDataFieldPageThisMessageMap() => ClassStatic<AFX_MSGMAP>("GlobalDataFieldPage");
    internal static AFX_MSGMAP* GetGlobalDataFieldThisMessageMap() => ClassStatic<AFX_MSGMAP>("DfWizardPageSelectGlobalDataField");
    internal static AFX_MSGMAP* GetImageCapturePageThisMessageMap() => ClassStatic<AFX_MSGMAP>("ImageCapturePage");
    internal static AFX_MSGMAP* GetLabelRevisionLogThisMessageMap() => ClassStatic<AFX_MSGMAP>("LabelFormatRevisionLogDialog");
    internal static AFX_MSGMAP* GetLayerListThisMessageMap() => ClassStatic<AFX_MSGMAP>("LayerListCtrl");
    internal static AFX_MSGMAP* GetModifyRfidThisMessageMap() => ClassStatic<AFX_MSGMAP>("ModifyRFIDPage");
    internal static AFX_MSGMAP* GetNumericRangeDialogThisMessageMap() => ClassStatic<AFX_MSGMAP>("NumericRangeCheckingTransformDialog");
    internal static AFX_MSGMAP* GetPrinterOptionsThisMessageMap() => ClassStatic<AFX_MSGMAP>("PrinterTemplatePrintSystemOptionsPage");
    internal static AFX_MSGMAP* GetRfidSecurityPageThisMessageMap() => ClassStatic<AFX_MSGMAP>("RFIDSecurityPage");
    internal static AFX_MSGMAP* GetScalePageThisMessageMap() => ClassStatic<AFX_MSGMAP>("ScalePage");
    internal static AFX_MSGMAP* GetScreenDataPageThisMessageMap() => ClassStatic<AFX_MSGMAP>("ScreenDataPage");
    internal static AFX_MSGMAP* GetScriptPageThisMessageMap() => ClassStatic<AFX_MSGMAP>("ScriptPage");
    internal static AFX_MSGMAP* GetSymbolButtonThisMessageMap() => ClassStatic<AFX_MSGMAP>("BTSymbolButton");
    internal static AFX_MSGMAP* GetCornersPageThisMessageMap() => ClassStatic<AFX_MSGMAP>("CornersPage");
    internal static AFX_MSGMAP* GetRegistrationInfo1PageThisMessageMap() => ClassStatic<AFX_MSGMAP>("RegistrationInfo1Page");

    /// <summary>
    /// In MFC a class's runtime class is static data filled in at build time with its name, size
    /// and base class; this stub hands out zeroed blocks, one per class name.
    /// </summary>
    internal static CRuntimeClass* GetSettingsClassInfo() => ClassStatic<CRuntimeClass>("Settings");
    internal static CRuntimeClass* GetListBaseClassInfo() => ClassStatic<CRuntimeClass>("ListBase");
    internal static CRuntimeClass* GetObjectDataRuntimeClass() => ClassStatic<CRuntimeClass>("ObjectData");
    internal static CRuntimeClass* GetColorPickerButtonClassInfo() => ClassStatic<CRuntimeClass>("ColorPickerButton");
    internal static CRuntimeClass* GetDocumentMetadataControlThisClass() => ClassStatic<CRuntimeClass>("DocumentMetadataControl");
    internal static CRuntimeClass* GetDropdownRecordPickerDataThisClass() => ClassStatic<CRuntimeClass>("DropdownRecordPickerControlData");
    internal static CRuntimeClass* GetRecordPickerClassInfo() => ClassStatic<CRuntimeClass>("RecordPickerControlData");

    internal static void ApplyLayerNotification(LayerListCtrl* p, int code) => HostCalls.Record(p, nameof(ApplyLayerNotification), code.ToString());

    /// <summary>The active layer (layer null) can be renamed unless it is locked.</summary>
    internal static bool CanRenameLayer(LayerListCtrl* p, void* layer) => !p->ActiveLayerLocked;

    internal static void DataSourceDataTypePage_OnDataTypeChanged(DataSourceDataTypePage* p) => HostCalls.Record(p, nameof(DataSourceDataTypePage_OnDataTypeChanged));
    internal static void DbFieldNamePage_Dispose(DbFieldNamePage* p) => HostCalls.Record(p, nameof(DbFieldNamePage_Dispose));
    internal static void DbFieldNamePage_OnInitDialog(DbFieldNamePage* p) => HostCalls.Record(p, nameof(DbFieldNamePage_OnInitDialog));
    internal static void DbFieldNamePage_OnWizardNext(DbFieldNamePage* p) => HostCalls.Record(p, nameof(DbFieldNamePage_OnWizardNext));
    internal static void PrepareDataEntryPage(DataEntryPage* p) => HostCalls.Record(p, nameof(PrepareDataEntryPage));
    internal static void DataEntryColumnPage_Prepare(DataEntryColumnPage* p) => HostCalls.Record(p, nameof(DataEntryColumnPage_Prepare));
    internal static void ScalePage_EnableAllCtrls(ScalePage* p) => HostCalls.Record(p, nameof(ScalePage_EnableAllCtrls));
    internal static void ScalePage_OnInitDialog(ScalePage* p) => HostCalls.Record(p, nameof(ScalePage_OnInitDialog));
    internal static void ScreenDataPage_OnWizardNext(ScreenDataPage* p) => HostCalls.Record(p, nameof(ScreenDataPage_OnWizardNext));
    internal static void SPropertyPage_OnApply(SPropertyPage* p) => HostCalls.Record(p, nameof(SPropertyPage_OnApply));
    internal static void HandleHeaderViewRequest(HeaderView* p) => HostCalls.Record(p, nameof(HandleHeaderViewRequest));
    internal static void ForwardRichEditBase(SRichEdit* p) => HostCalls.Record(p, nameof(ForwardRichEditBase));
    internal static void ForwardBitmapButtonMouse(SBitmapButton* p, uint flags, CPoint point) => HostCalls.Record(p, nameof(ForwardBitmapButtonMouse), flags.ToString());
    internal static void PerformClick(BTSymbolButton* p) => HostCalls.Record(p, nameof(PerformClick));
    internal static void ObjectViewOnRubberBand(ObjectView* p, CPoint* start, CPoint* current) => HostCalls.Record(p, nameof(ObjectViewOnRubberBand));
    internal static void RichTextRedraw(RichTextDotNetView* p) => HostCalls.Record(p, nameof(RichTextRedraw));
    internal static void RichTextUpdateFormat(RichTextDotNetView* p) => HostCalls.Record(p, nameof(RichTextUpdateFormat));
    internal static void RichTextUpdateText(RichTextDotNetView* p) => HostCalls.Record(p, nameof(RichTextUpdateText));
    internal static void RichTextUpdateAll(RichTextDotNetView* p) => HostCalls.Record(p, nameof(RichTextUpdateAll));
    internal static void DestroySObject(SObject* p) => HostCalls.Record(p, nameof(DestroySObject));
    internal static void DestructEdit(SEdit* p) => HostCalls.Record(p, nameof(DestructEdit));
    internal static void DestructImage(SImage* p) => HostCalls.Record(p, nameof(DestructImage));
    internal static void DestroyXmlString(SXmlString* p) => DestroyString(&p->Xml);
    internal static void AssignSObject(SObject* p, SObject* source) => *p = *source;

    /// <summary>A stand-in page has no controls, so OnInitDialog leaves the focus to the system (TRUE).</summary>
    internal static int InitPropertyPage(SPropertyPage* p)
    {
        HostCalls.Record(p, nameof(InitPropertyPage));
        return 1;
    }

    /// <summary>The page may be left (1) unless its data failed validation.</summary>
    internal static int ScreenDataPage_OnKillActive(ModifyPropertyPage* p, bool onOK)
    {
        HostCalls.Record(p, nameof(ScreenDataPage_OnKillActive), onOK.ToString());
        return p->DataInvalid ? 0 : 1;
    }

    /// <summary>Applies the edited corner info to the object's; fails when there is none.</summary>
    internal static bool CornersPage_ApplyChanges(CornersPage* p)
    {
        if (p->Target == null)
            return false;
        *p->Target = p->Edited;
        return true;
    }

    /// <summary>Tab key-down messages are taken by the tab-order handling.</summary>
    internal static bool PreTranslateMessageInTabOrder(tagMSG* msg)
    {
        const uint WM_KEYDOWN = 0x100;
        const ulong VK_TAB = 9;
        return msg->message == WM_KEYDOWN && msg->wParam == VK_TAB;
    }

    internal static bool RunDataEntry(DataEntryEngine* engine, FormatDoc* doc, long parent, bool* showedForms)
    {
        HostCalls.Record(engine, nameof(RunDataEntry), parent.ToString());
        if (showedForms != null)
            *showedForms = engine->ShowsForms;
        return !engine->Cancelled;
    }

    // new string((char*)null) is "", so null texts are recorded empty.
    internal static void RunScriptCommand(ScriptEditorEngine_PCT* engine, bool flag, char* method, char* code) =>
        HostCalls.Record(engine, nameof(RunScriptCommand), new string(method) + "|" + new string(code));

    internal static void SetTextFileCommand(FormatDoc* doc, ATL.MfcString* objectName, _GUID dataSourceGuid, void* reserved, ATL.MfcString* eventName, BtScriptEditor_AllObjectsBridge.DataSourceType type)
    {
        string args = new string(GetStringBuffer((ATL.MfcStringData*)objectName)) + "|" + ToManagedGuid(dataSourceGuid) + "|" + new string(GetStringBuffer((ATL.MfcStringData*)eventName)) + "|" + type;
        HostCalls.Record(doc, nameof(SetTextFileCommand), args);
    }

    /// <summary>The host's message box: the text is recorded, the answer is HostMessageBox.Result.</summary>
    internal static int SeagullMessage(uint id, CWnd* parent, char* text, long a1, long a2, long a3, long a4, long a5, long a6, long a7, long a8, long a9, long a10, long a11, long a12, long a13, long a14, long a15)
    {
        HostCalls.Record(parent, nameof(SeagullMessage), id + "|" + new string(text));
        return HostMessageBox.Result;
    }

    internal static ATL.MfcString* GetString(uint id) => HostStrings.Get(id);
}
