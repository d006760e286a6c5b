/*
 * Static glue, part of Module1, that links native MFC property pages and controls to managed
 * objects. Most methods follow one pattern. A native holder keeps a GCHandle as a 64-bit integer
 * in its first eight bytes. An Alloc method creates an empty handle, a Set method points it at a
 * managed object, Get methods read it back with a cast, and a Free method releases it and zeroes
 * the slot, so calls must come in that order. Other members return per-class message maps, forward
 * a page to a base routine under a cast, or turn page events into the page's own handlers. A few
 * hold real logic: data-type classes, the edition list and warnings, print quantities, and guarded
 * native construction of the fill options page and color picker button.
 */
using ATL;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Security;
using System.Windows.Forms;
using BarTender.Managed;
using BarTender.Managed.DataTypes;
using BarTender.Managed.FillOptions;
using BarTender.Managed.RFID;
using BarTender.Managed.Serialization;
using Seagull.Framework.Utility;
using Seagull.Scales.Configuration;
using Seagull.Text.Symbols;

internal sealed partial class Module1
{
	/// <summary>
	/// Reads the GCHandle value kept as a 64-bit integer at the start of the holder and returns its
	/// target cast to the proxy delegate type. It gives null when no target was set, and a target
	/// of any other type fails the cast.
	/// </summary>
	[SecuritySafeCritical]
	internal static unsafe RecordPickerPage.delegate_proxy_type GetRecordPickerProxy(RecordPickerPageProxyRoot* b)
	{
		GCHandle target = (GCHandle)new IntPtr(*(long*)b);
		return (RecordPickerPage.delegate_proxy_type)target.Target;
	}

	/// <summary>
	/// Same read as GetRecordPickerProxy; both return the same object for the same holder.
	/// </summary>
	[SecuritySafeCritical]
	internal static unsafe RecordPickerPage.delegate_proxy_type GetRecordPickerProxyForHandle(RecordPickerPageProxyRoot* b)
	{
		GCHandle target = (GCHandle)new IntPtr(*(long*)b);
		return (RecordPickerPage.delegate_proxy_type)target.Target;
	}

	/// <summary>
	/// The page pointer is not read; every page of this class gets the one static message map.
	/// </summary>
	internal static unsafe AFX_MSGMAP* GetRfidSecurityPageMessageMap(RFIDSecurityPage* b)
	{
		return GetRfidSecurityPageThisMessageMap();
	}

	/// <summary>
	/// Passes the window, cast to its CWnd base, to the shared base routine.
	/// </summary>
	internal static unsafe void ForwardToRfidSecurityPageWindow(Microsoft.VisualC.MFC.RfidSecurityPageWindow* b)
	{
		CallWindowBase((CWnd*)b);
	}

	/// <summary>
	/// Fills the dialog's choices, named data source names first. GetDatabaseFieldNames fills both
	/// lists through ref parameters that start as null, and both lists go to SetDatabaseFields
	/// together in the order it returns them.
	/// </summary>
	internal static void PopulateRfidPasswordDialog(RFIDPasswordEntryDialog dialog)
	{
		List<string> dataSourceNames = GetNamedDataSourceNames();
		dialog.SetNamedDataSources(dataSourceNames);
		List<string> databaseFieldNames = null;
		List<string> list = null;
		GetDatabaseFieldNames(ref databaseFieldNames, ref list);
		dialog.SetDatabaseFields(databaseFieldNames, list);
	}

	/// <summary>
	/// Creates a normal GCHandle with no target and writes its integer value into the holder's
	/// first eight bytes. It must run before SetRfidSecurityHandleTarget or any getter reads the
	/// slot. It returns the same pointer so the call can be chained.
	/// </summary>
	[SecuritySafeCritical]
	[DebuggerStepThrough]
	internal static unsafe RfidSecurityPropertiesRoot* AllocRfidSecurityHandle(RfidSecurityPropertiesRoot* b)
	{
		*(long*)b = ((IntPtr)GCHandle.Alloc(null)).ToInt64();
		return b;
	}

	/// <summary>
	/// Releases the handle made by AllocRfidSecurityHandle, then writes zero to the slot so no
	/// freed handle value is left behind. It should run once per Alloc, and no getter may read the
	/// slot again until Alloc runs.
	/// </summary>
	[SecurityCritical]
	[DebuggerStepThrough]
	internal static unsafe void FreeRfidSecurityHandle(RfidSecurityPropertiesRoot* b)
	{
		GCHandle gCHandle = (GCHandle)new IntPtr(*(long*)b);
		gCHandle.Free();
		*(long*)b = 0L;
	}

	/// <summary>
	/// Points the existing handle at t without allocating a new one, so the slot value stays the
	/// same when the target is replaced. The old target is no longer held by this handle.
	/// </summary>
	[DebuggerStepThrough]
	[SecurityCritical]
	internal static unsafe RfidSecurityPropertiesRoot* SetRfidSecurityHandleTarget(RfidSecurityPropertiesRoot* b, RFIDSecurityProperties t)
	{
		GCHandle gCHandle = (GCHandle)new IntPtr(*(long*)b);
		gCHandle.Target = t;
		return b;
	}

	/// <summary>
	/// Returns the object last set by SetRfidSecurityHandleTarget, or null if none was set since
	/// Alloc.
	/// </summary>
	[SecuritySafeCritical]
	internal static unsafe RFIDSecurityProperties GetRfidSecurityPropertiesHandleTarget(RfidSecurityPropertiesRoot* b)
	{
		GCHandle gCHandle = (GCHandle)new IntPtr(*(long*)b);
		return (RFIDSecurityProperties)gCHandle.Target;
	}

	[SecuritySafeCritical]
	internal static unsafe RFIDSecurityProperties GetRfidSecurityPropertiesFromHandle(RfidSecurityPropertiesRoot* b)
	{
		GCHandle gCHandle = (GCHandle)new IntPtr(*(long*)b);
		return (RFIDSecurityProperties)gCHandle.Target;
	}

	/// <summary>
	/// Releases through the shared base cleanup by casting the holder to its base type.
	/// </summary>
	internal static unsafe void ForwardTr1HandleCleanup(std.tr1.SharedHandleHolder* b)
	{
		ReleaseSharedHandleBase((std.tr1.SharedHandleBase*)b);
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool IsNonTextDataType(int dataType)
	{
		// Returns false for 23 through 27 and for 29 and 30, and true for everything else. For
		// example, 25 and 30 give false, while 22, 28 and 31 give true, because the strict test
		// above 28 leaves 28 out.
		if (dataType >= 23 && (dataType <= 27 || (dataType > 28 && dataType <= 30)))
		{
			return false;
		}
		return true;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool IsTextDataType(int dataType)
	{
		// Accepts 3 through 16, plus 19 and 28. For example, 10 and 19 give true, while 2, 17 and
		// 23 give false.
		return dataType >= 3 && (dataType <= 16 || dataType == 19 || dataType == 28);
	}

	internal static unsafe AFX_MSGMAP* GetScreenDataPageMessageMap(ScreenDataPage* b)
	{
		return GetScreenDataPageThisMessageMap();
	}

	internal static unsafe void ForwardToRichEdit(SRichEditPad* b)
	{
		ForwardRichEditBase((SRichEdit*)b);
	}

	/// <summary>
	/// Both this method and ForwardDbFieldNameOk go through the screen data kill-active handler,
	/// casting the page to its ModifyPropertyPage base. The onOK flag is passed on and the
	/// handler's result is returned unchanged.
	/// </summary>
	internal static unsafe int ForwardScreenDataOk(ScreenDataPage* b, [MarshalAs(UnmanagedType.U1)] bool onOK)
	{
		return ScreenDataPage_OnKillActive((ModifyPropertyPage*)b, onOK);
	}

	/// <summary>
	/// wParam and lParam are ignored. The command always runs the wizard Next handler and reports 0
	/// as the message result.
	/// </summary>
	internal static unsafe long HandleScreenDataCommand(ScreenDataPage* b, ulong wParam, long lParam)
	{
		ScreenDataPage_OnWizardNext(b);
		return 0L;
	}

	internal static unsafe void UpdateScreenDataCommandUi(ScreenDataPage* b, CCmdUI* pCmdUI)
	{
	}

	internal static unsafe AFX_MSGMAP* GetScriptPageMessageMap(ScriptPage* b)
	{
		return GetScriptPageThisMessageMap();
	}

	internal static unsafe void ForwardToScriptPageWindow(Microsoft.VisualC.MFC.ScriptPageWindow* b)
	{
		CallWindowBase((CWnd*)b);
	}

	internal static unsafe void OnScriptPageEmpty(ScriptPage* b)
	{
	}

	internal static unsafe void EnableScriptPage(ScriptPage* b, int enable)
	{
	}

	/// <summary>
	/// Same slot order as the other holders: Alloc, then Set, then reads, then one Free.
	/// </summary>
	[DebuggerStepThrough]
	[SecuritySafeCritical]
	internal static unsafe ScriptPageHandle* AllocScriptPageHandle(ScriptPageHandle* b)
	{
		*(long*)b = ((IntPtr)GCHandle.Alloc(null)).ToInt64();
		return b;
	}

	[DebuggerStepThrough]
	[SecurityCritical]
	internal static unsafe void FreeScriptPageHandle(ScriptPageHandle* b)
	{
		GCHandle gCHandle = (GCHandle)new IntPtr(*(long*)b);
		gCHandle.Free();
		*(long*)b = 0L;
	}

	/// <summary>
	/// Replaces the target in place; the handle value written by AllocScriptPageHandle stays valid.
	/// </summary>
	[DebuggerStepThrough]
	[SecurityCritical]
	internal static unsafe ScriptPageHandle* SetScriptPageHandleTarget(ScriptPageHandle* b, ScriptPage.delegate_proxy_type t)
	{
		GCHandle gCHandle = (GCHandle)new IntPtr(*(long*)b);
		gCHandle.Target = t;
		return b;
	}

	[SecuritySafeCritical]
	internal static unsafe ScriptPage.delegate_proxy_type GetScriptPageProxy(ScriptPageHandle* b)
	{
		GCHandle gCHandle = (GCHandle)new IntPtr(*(long*)b);
		return (ScriptPage.delegate_proxy_type)gCHandle.Target;
	}

	[SecuritySafeCritical]
	internal static unsafe ScriptPage.delegate_proxy_type GetScriptPageProxyFromHandle(ScriptPageHandle* b)
	{
		GCHandle gCHandle = (GCHandle)new IntPtr(*(long*)b);
		return (ScriptPage.delegate_proxy_type)gCHandle.Target;
	}

	/// <summary>
	/// For message 135 the hook marks the message handled and answers 137. For any other message it
	/// returns zero and leaves handled as the caller set it, so other handlers still get the
	/// message.
	/// </summary>
	internal static IntPtr WPFKeyInputHook(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
	{
		if (msg == 135)
		{
			handled = true;
			return new IntPtr(137);
		}
		return new IntPtr(0);
	}

	/// <summary>
	/// Wraps memmove_s, which checks the length _N against the destination size _S1max. Results 0
	/// and 80 return normally, and 12 raises the memory exception. Any other nonzero code raises
	/// the invalid-argument exception, so callers never get an error code back.
	/// </summary>
	internal static unsafe void CopyMemorySecure(void* _S1, ulong _S1max, void* _S2, ulong _N)
	{
		int num = memmove_s(_S1, _S1max, _S2, _N);
		switch (num)
		{
		case 0:
		case 80:
			return;
		case 12:
			AfxThrowMemoryException();
			return;
		default:
			AfxThrowInvalidArgException();
			return;
		}
	}

	/// <summary>
	/// Rebuilds the list from empty: four fixed edition ids in a set order, then the licensed
	/// edition only if it is not one of them. LicensedEdition is read twice, without and with the
	/// build flag, and both values go to every PrepareEditionInfo call. For example, a licensed id
	/// of 2 matches the fourth entry and the list ends with four items; an id outside the four adds
	/// a fifth.
	/// </summary>
	internal static unsafe void PrepareEditionList(BtwVersion* pBtwVersion, List<EditionInfo> editionList, [MarshalAs(UnmanagedType.U1)] bool forStartup)
	{
		editionList.Clear();
		int edition = LicensedEdition(pBtwVersion, false);
		int buildEdition = LicensedEdition(pBtwVersion, true);
		editionList.Add(PrepareEditionInfo(pBtwVersion, 1048576, buildEdition, edition, forStartup));
		editionList.Add(PrepareEditionInfo(pBtwVersion, 256, buildEdition, edition, forStartup));
		editionList.Add(PrepareEditionInfo(pBtwVersion, 1, buildEdition, edition, forStartup));
		editionList.Add(PrepareEditionInfo(pBtwVersion, 2, buildEdition, edition, forStartup));
		// A match returns early, so the licensed edition is never listed twice.
		foreach (EditionInfo edition2 in editionList)
		{
			if (edition2.Id == edition)
			{
				return;
			}
		}
		editionList.Add(PrepareEditionInfo(pBtwVersion, edition, buildEdition, edition, forStartup));
	}

	/// <summary>
	/// Works out the format level for moving from the current to the selected edition, gives it
	/// back to the caller through formatLevel, and then grades the move.
	/// </summary>
	internal static unsafe EditionWarnings GetUltraLiteWarnings(EditionInfo currentEdition, EditionInfo selectedEdition, ref int formatLevel, int globalLevel)
	{
		EditionLevel currentLevel = (EditionLevel)currentEdition.Level;
		EditionLevel selectedLevel = (EditionLevel)selectedEdition.Level;
		EditionLevel formatLvl = (EditionLevel)formatLevel;
		EditionLevel newFormatLvl = GetNewFormatLevel(0L, currentLevel, selectedLevel, formatLvl);
		formatLevel = (int)newFormatLvl;
		// This check comes first, so a selection below the new format level reports
		// AffectingFormats even when it is also below globalLevel. For example, selected 2, format
		// 3 and global 4 give AffectingFormats. Selected 3, format 3 and global 4 give
		// AffectingOthers. Selected 4 with both others at 4 or lower gives Ok.
		if (selectedLevel < newFormatLvl)
		{
			return EditionWarnings.AffectingFormats;
		}
		if ((int)selectedLevel < globalLevel)
		{
			return EditionWarnings.AffectingOthers;
		}
		return EditionWarnings.Ok;
	}

	internal static unsafe AFX_MSGMAP* GetDbFieldNamePageMessageMap(DbFieldNamePage* b)
	{
		return GetDbFieldNamePageThisMessageMap();
	}

	internal static unsafe void OnDbFieldNameChanged(DbFieldNamePage* b)
	{
		DbFieldNamePage_Dispose(b);
	}

	/// <summary>
	/// Passes 1 as the show command to the shared window show routine.
	/// </summary>
	internal static unsafe void ShowDbFieldNameWindow(DbFieldNamePage* b)
	{
		ShowMfcWindow((CWnd*)b, 1);
	}

	/// <summary>
	/// Runs the dialog initialisation first and the dispose routine after it, in that order.
	/// </summary>
	internal static unsafe void ResetDbFieldName(DbFieldNamePage* b)
	{
		DbFieldNamePage_OnInitDialog(b);
		DbFieldNamePage_Dispose(b);
	}

	/// <summary>
	/// Runs only the initialisation, without the dispose step that ResetDbFieldName adds.
	/// </summary>
	internal static unsafe void ClearDbFieldNameState(DbFieldNamePage* b)
	{
		DbFieldNamePage_OnInitDialog(b);
	}

	internal static unsafe int ForwardDbFieldNameOk(DbFieldNamePage* b, [MarshalAs(UnmanagedType.U1)] bool onOK)
	{
		return ScreenDataPage_OnKillActive((ModifyPropertyPage*)b, onOK);
	}

	internal static unsafe long HandleDbFieldNameCommand(DbFieldNamePage* b, ulong wParam, long lParam)
	{
		DbFieldNamePage_OnWizardNext(b);
		return 0L;
	}

	internal static unsafe AFX_MSGMAP* GetGlobalDataFieldMessageMap(DfWizardPageSelectGlobalDataField* b)
	{
		return GetGlobalDataFieldThisMessageMap();
	}

	internal static unsafe void ForwardToRadioButton(SRadioButton* b)
	{
		ForwardButtonBase((CButton*)b);
	}

	internal static unsafe AFX_MSGMAP* GetPrinterOptionsMessageMap(PrinterTemplatePrintSystemOptionsPage* b)
	{
		return GetPrinterOptionsThisMessageMap();
	}

	/// <summary>
	/// Registers AtExitCleanup on the managed exit list so it runs when the module shuts down.
	/// </summary>
	internal static unsafe void RegisterAtExitHandler()
	{
		_atexit_m((delegate*<void>)(&AtExitCleanup));
	}

	/// <summary>
	/// RegisterWindowMessageW returns the same id for the same name across the session, so every
	/// window that registers this name shares it. The id is kept in a static field, and a failed
	/// call stores zero.
	/// </summary>
	internal static unsafe void RegisterFirstWindowMessage()
	{
		FirstWindowMessage = RegisterWindowMessageW(FirstWindowMessageName);
	}

	internal static unsafe void RegisterSecondWindowMessage()
	{
		SecondWindowMessage = RegisterWindowMessageW(SecondWindowMessageName);
	}

	internal static unsafe AFX_MSGMAP* GetSymbolButtonMessageMap(BTSymbolButton* b)
	{
		return GetSymbolButtonThisMessageMap();
	}

	/// <summary>
	/// The bitmap button base handles the press first, then a click is raised on this button.
	/// </summary>
	internal static unsafe void HandleSymbolButtonLButtonDown(BTSymbolButton* b, uint nFlags, CPoint point)
	{
		ForwardBitmapButtonMouse((SBitmapButton*)b, nFlags, point);
		PerformClick(b);
	}

	/// <summary>
	/// Default key handling runs for every key; key code 32 alone then also raises a click.
	/// </summary>
	internal static unsafe void HandleSymbolButtonKeyDown(BTSymbolButton* b, uint nChar, uint nRepCnt, uint nFlags)
	{
		CallDefaultWindowProc((CWnd*)b);
		if (nChar == 32)
		{
			PerformClick(b);
		}
	}

	internal static unsafe void RegisterSymbolButtonMessage()
	{
		SymbolButtonMessage = RegisterWindowMessageW(SymbolButtonMessageName);
	}

	/// <summary>
	/// Returns the SymbolForm the holder's handle points to, or null when it has no target.
	/// </summary>
	[SecuritySafeCritical]
	internal static unsafe SymbolForm GetSymbolFormFromHandle(SymbolFormHandle* b)
	{
		GCHandle target = (GCHandle)new IntPtr(*(long*)b);
		return (SymbolForm)target.Target;
	}

	internal static unsafe void RegisterSymbolFormMessage()
	{
		SymbolFormMessage = RegisterWindowMessageW(SymbolFormMessageName);
	}

	internal static unsafe void RegisterThirdWindowMessage()
	{
		ThirdWindowMessage = RegisterWindowMessageW(ThirdWindowMessageName);
	}

	internal static unsafe AFX_MSGMAP* GetNumericRangeDialogMessageMap(NumericRangeCheckingTransformDialog* b)
	{
		return GetNumericRangeDialogThisMessageMap();
	}

	/// <summary>
	/// Shows message messageID with the text of string resource objectID and every other argument
	/// zero. An answer of 3564 ends the dialog and returns 2; any other answer leaves the dialog
	/// open and returns 3.
	/// </summary>
	internal static unsafe int SendNumericRangeMessage(NumericRangeCheckingTransformDialog* b, int messageID, int objectID)
	{
		if (SeagullMessage((uint)messageID, (CWnd*)b, GetStringBuffer((MfcStringData*)GetString((uint)objectID)), 0L, 0L, 0L, 0L, 0L, 0L, 0L, 0L, 0L, 0L, 0L, 0L, 0L, 0L, 0L) == 3564)
		{
			EndWindowDialog((CWnd*)b);
			return 2;
		}
		return 3;
	}

	/// <summary>
	/// Copies d into b through the shared print-copies routine, treating both as PrintCopiesData,
	/// and returns b for chaining.
	/// </summary>
	internal static unsafe CopiesData* CopyCopiesData(CopiesData* b, CopiesData* d)
	{
		PrintCopiesData_Copy((PrintCopiesData*)b, (PrintCopiesData*)d);
		return b;
	}

	internal static unsafe SerializedCopiesData* CopySerializedCopiesData(SerializedCopiesData* b, SerializedCopiesData* d)
	{
		PrintCopiesData_Copy((PrintCopiesData*)b, (PrintCopiesData*)d);
		return b;
	}

	/// <summary>
	/// Empties the list that the print range holds, through its CPtrList base.
	/// </summary>
	internal static unsafe void ClearPointerList(PrintRange* b)
	{
		RemoveAllPointers((CPtrList*)b);
	}

	internal static unsafe void ClearPointerListOwner(PointerListOwner* b)
	{
		RemoveAllPointers((CPtrList*)b);
	}

	/// <summary>
	/// Applies a quantity only when type is 0, 1 or 2, newValue is at least 1, and a first
	/// serialization form exists; otherwise nothing changes.
	/// </summary>
	internal static unsafe void SetPrintQuantity(HWND__* parent, int type, int newValue)
	{
		int num = 0;
		// The unsigned cast also rejects negative types: -1 becomes 4294967295, which is above 2.
		if ((uint)type <= 2u)
		{
			num = 1;
		}
		if ((byte)num != 0)
		{
			int num2 = 0;
			if (newValue >= 1)
			{
				num2 = 1;
			}
			if ((byte)num2 != 0)
			{
				SerializationForm firstSerializationForm = SerializationForm.FirstSerializationForm;
				if (firstSerializationForm != null)
				{
					// Type 0 stores the first pending quantity and type 1 the second, and both
					// mark a pending change. Type 2 stores nothing but still pushes the current
					// values to the form.
					switch (type)
					{
					case 2:
						break;
					case 0:
						PendingFirstQuantity = newValue;
						PendingQuantityChanged = true;
						break;
					default:
						PendingSecondQuantity = newValue;
						PendingQuantityChanged = true;
						break;
					}
					SetPrintQuantityValues(firstSerializationForm);
				}
			}
		}
	}

	/// <summary>
	/// Appends the element pointer at the tail and returns its list position.
	/// </summary>
	internal static unsafe __POSITION* AddToPointerList(PrintRange* b, ObjectData* newElement)
	{
		return AddPointerToTail((CPtrList*)b, (void*)newElement);
	}

	internal static unsafe void ForwardTr1FirstSharedCleanup(std.tr1.FirstSharedHolder* b)
	{
		ReleaseFirstSharedBase((std.tr1.FirstSharedBase*)b);
	}

	internal static unsafe void ForwardTr1SecondSharedCleanup(std.tr1.SecondSharedHolder* b)
	{
		ReleaseSecondSharedBase((std.tr1.SecondSharedBase*)b);
	}

	internal static unsafe AFX_MSGMAP* GetFormatOptionsMessageMap(FormatOptionsGeneralPage* b)
	{
		return GetFormatOptionsThisMessageMap();
	}

	internal static unsafe void DoFormatOptionsDataExchange(FormatOptionsGeneralPage* b, CDataExchange* pDX)
	{
	}

	/// <summary>
	/// The result of the base apply is ignored, and the page always reports 1.
	/// </summary>
	internal static unsafe int ApplyFormatOptionsPage(FormatOptionsGeneralPage* b)
	{
		SPropertyPage_OnApply((SPropertyPage*)b);
		return 1;
	}

	internal static unsafe AFX_MSGMAP* GetDataSourceMessageMap(DataSourceDataTypePage* b)
	{
		return GetDataSourceThisMessageMap();
	}

	internal static unsafe void ForwardToDataSourcePageWindow(Microsoft.VisualC.MFC.DataSourcePageWindow* b)
	{
		CallWindowBase((CWnd*)b);
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool ValidateDataSourceObject(DataSourceDataTypePage* b, ObjectData* pObjectData)
	{
		// Every object is reported as not valid, whatever pObjectData holds.
		return false;
	}

	internal static unsafe void DoDataSourceDataExchange(DataSourceDataTypePage* b, CDataExchange* pDX)
	{
	}

	/// <summary>
	/// Every command id goes to the data type change handler.
	/// </summary>
	internal static unsafe void HandleDataSourceCommand(DataSourceDataTypePage* b, ulong nId)
	{
		DataSourceDataTypePage_OnDataTypeChanged(b);
	}

	/// <summary>
	/// Same slot order as the other holders: Alloc before Set or any read, and one Free at the end.
	/// </summary>
	[SecuritySafeCritical]
	[DebuggerStepThrough]
	internal static unsafe DataSourceDataTypePageProxyRoot* AllocDataSourceHandle(DataSourceDataTypePageProxyRoot* b)
	{
		*(long*)b = ((IntPtr)GCHandle.Alloc(null)).ToInt64();
		return b;
	}

	[DebuggerStepThrough]
	[SecurityCritical]
	internal static unsafe void FreeDataSourceHandle(DataSourceDataTypePageProxyRoot* b)
	{
		GCHandle gCHandle = (GCHandle)new IntPtr(*(long*)b);
		gCHandle.Free();
		*(long*)b = 0L;
	}

	[DebuggerStepThrough]
	[SecurityCritical]
	internal static unsafe DataSourceDataTypePageProxyRoot* SetDataSourceHandleTarget(DataSourceDataTypePageProxyRoot* b, DataSourceDataTypePage.delegate_proxy_type t)
	{
		GCHandle gCHandle = (GCHandle)new IntPtr(*(long*)b);
		gCHandle.Target = t;
		return b;
	}

	[SecuritySafeCritical]
	internal static unsafe DataSourceDataTypePage.delegate_proxy_type GetDataSourceProxy(DataSourceDataTypePageProxyRoot* b)
	{
		GCHandle gCHandle = (GCHandle)new IntPtr(*(long*)b);
		return (DataSourceDataTypePage.delegate_proxy_type)gCHandle.Target;
	}

	[SecuritySafeCritical]
	internal static unsafe DataSourceDataTypePage.delegate_proxy_type GetDataSourceProxyFromHandle(DataSourceDataTypePageProxyRoot* b)
	{
		GCHandle gCHandle = (GCHandle)new IntPtr(*(long*)b);
		return (DataSourceDataTypePage.delegate_proxy_type)gCHandle.Target;
	}

	internal static unsafe DataTypePropertiesPage GetDataTypePropertiesPage(Microsoft.VisualC.MFC.DataSourcePageWindow* b)
	{
		return GetDataTypePropertiesPageCore(b);
	}

	/// <summary>
	/// Wraps the native handle so the managed form can use it as its parent control.
	/// </summary>
	internal static unsafe void SetFillOptionsParentControl(BtFillOptionsPageManaged* b, HWND__* parentControl)
	{
		IntPtr handle = new IntPtr(parentControl);
		GetFillOptionsForm((FillOptionsFormRoot*)b).ParentControl = new WindowWrapper(handle);
	}

	/// <summary>
	/// Shows the form modally over the wrapped parent. It returns true only when the form closes
	/// with DialogResult.OK; Cancel or any other result gives false.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool ShowFillOptionsDialog(BtFillOptionsPageManaged* b, HWND__* parent)
	{
		IntPtr handle = new IntPtr(parent);
		return GetFillOptionsForm((FillOptionsFormRoot*)b).ShowDialog(new WindowWrapper(handle)) == DialogResult.OK;
	}

	internal static unsafe void SetFillOptionsColorDropDownCallback(BtFillOptionsPageManaged* b, DelegateShowColorDropDown callback)
	{
		GetFillOptionsForm((FillOptionsFormRoot*)b).ShowColorDropDownCallback = callback;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool IsFillOptionsSolidMode(BtFillOptionsPageManaged* b)
	{
		// True only when the form's fill mode is Solid; every other mode gives false.
		return GetFillOptionsForm((FillOptionsFormRoot*)b).Mode == FillOptionsForm.FillMode.Solid;
	}

	/// <summary>
	/// The fill options handle has to be allocated and targeted before GetFillOptionsForm, which
	/// every fill options wrapper calls, can read it.
	/// </summary>
	[SecuritySafeCritical]
	[DebuggerStepThrough]
	internal static unsafe FillOptionsFormRoot* AllocFillOptionsHandle(FillOptionsFormRoot* b)
	{
		*(long*)b = ((IntPtr)GCHandle.Alloc(null)).ToInt64();
		return b;
	}

	[DebuggerStepThrough]
	[SecurityCritical]
	internal static unsafe void FreeFillOptionsHandle(FillOptionsFormRoot* b)
	{
		GCHandle gCHandle = (GCHandle)new IntPtr(*(long*)b);
		gCHandle.Free();
		*(long*)b = 0L;
	}

	[DebuggerStepThrough]
	[SecurityCritical]
	internal static unsafe FillOptionsFormRoot* SetFillOptionsFormTarget(FillOptionsFormRoot* b, FillOptionsForm t)
	{
		GCHandle gCHandle = (GCHandle)new IntPtr(*(long*)b);
		gCHandle.Target = t;
		return b;
	}

	/// <summary>
	/// Every fill options wrapper above reaches the form through this read.
	/// </summary>
	[SecuritySafeCritical]
	internal static unsafe FillOptionsForm GetFillOptionsForm(FillOptionsFormRoot* b)
	{
		GCHandle gCHandle = (GCHandle)new IntPtr(*(long*)b);
		return (FillOptionsForm)gCHandle.Target;
	}

	internal static unsafe AFX_MSGMAP* GetModifyRfidMessageMap(ModifyRFIDPage* b)
	{
		return GetModifyRfidThisMessageMap();
	}

	internal static unsafe void ForwardToModifyRfidPageWindow(Microsoft.VisualC.MFC.ModifyRfidPageWindow* b)
	{
		CallWindowBase((CWnd*)b);
	}

	/// <summary>
	/// Same slot order for the RFID encoder properties: Alloc, Set, reads, then one Free.
	/// </summary>
	[SecuritySafeCritical]
	[DebuggerStepThrough]
	internal static unsafe RfidEncoderPropertiesRoot* AllocRfidEncoderHandle(RfidEncoderPropertiesRoot* b)
	{
		*(long*)b = ((IntPtr)GCHandle.Alloc(null)).ToInt64();
		return b;
	}

	[DebuggerStepThrough]
	[SecurityCritical]
	internal static unsafe void FreeRfidEncoderHandle(RfidEncoderPropertiesRoot* b)
	{
		GCHandle gCHandle = (GCHandle)new IntPtr(*(long*)b);
		gCHandle.Free();
		*(long*)b = 0L;
	}

	[SecurityCritical]
	[DebuggerStepThrough]
	internal static unsafe RfidEncoderPropertiesRoot* SetRfidEncoderHandleTarget(RfidEncoderPropertiesRoot* b, RFIDEncoderProperties t)
	{
		GCHandle gCHandle = (GCHandle)new IntPtr(*(long*)b);
		gCHandle.Target = t;
		return b;
	}

	[SecuritySafeCritical]
	internal static unsafe RFIDEncoderProperties GetRfidEncoderProperties(RfidEncoderPropertiesRoot* b)
	{
		GCHandle gCHandle = (GCHandle)new IntPtr(*(long*)b);
		return (RFIDEncoderProperties)gCHandle.Target;
	}

	[SecuritySafeCritical]
	internal static unsafe RFIDEncoderProperties GetRfidEncoderPropertiesFromHandle(RfidEncoderPropertiesRoot* b)
	{
		GCHandle gCHandle = (GCHandle)new IntPtr(*(long*)b);
		return (RFIDEncoderProperties)gCHandle.Target;
	}

	internal static unsafe AFX_MSGMAP* GetScalePageMessageMap(ScalePage* b)
	{
		return GetScalePageThisMessageMap();
	}

	internal static unsafe void ForwardToScalePageWindow(Microsoft.VisualC.MFC.ScalePageWindow* b)
	{
		CallWindowBase((CWnd*)b);
	}

	/// <summary>
	/// bShow and nStatus are ignored. Each call runs the page initialisation again and then enables
	/// all controls, in that order.
	/// </summary>
	internal static unsafe void OnScalePageShow(ScalePage* b, int bShow, uint nStatus)
	{
		ScalePage_OnInitDialog(b);
		ScalePage_EnableAllCtrls(b);
	}

	/// <summary>
	/// Scale settings, scales depot and scale models depot each have their own holder with the same
	/// Alloc, Set, Get and Free order.
	/// </summary>
	[SecuritySafeCritical]
	[DebuggerStepThrough]
	internal static unsafe ScaleSettingsHandle* AllocScaleSettingsHandle(ScaleSettingsHandle* b)
	{
		*(long*)b = ((IntPtr)GCHandle.Alloc(null)).ToInt64();
		return b;
	}

	[DebuggerStepThrough]
	[SecurityCritical]
	internal static unsafe void FreeScaleSettingsHandle(ScaleSettingsHandle* b)
	{
		GCHandle gCHandle = (GCHandle)new IntPtr(*(long*)b);
		gCHandle.Free();
		*(long*)b = 0L;
	}

	[SecurityCritical]
	[DebuggerStepThrough]
	internal static unsafe ScaleSettingsHandle* SetScaleSettingsHandleTarget(ScaleSettingsHandle* b, ScaleSettings t)
	{
		GCHandle gCHandle = (GCHandle)new IntPtr(*(long*)b);
		gCHandle.Target = t;
		return b;
	}

	[SecuritySafeCritical]
	internal static unsafe ScaleSettings GetScaleSettings(ScaleSettingsHandle* b)
	{
		GCHandle gCHandle = (GCHandle)new IntPtr(*(long*)b);
		return (ScaleSettings)gCHandle.Target;
	}

	[SecuritySafeCritical]
	[DebuggerStepThrough]
	internal static unsafe ScalesDepotHandle* AllocScalesDepotHandle(ScalesDepotHandle* b)
	{
		*(long*)b = ((IntPtr)GCHandle.Alloc(null)).ToInt64();
		return b;
	}

	[DebuggerStepThrough]
	[SecurityCritical]
	internal static unsafe void FreeScalesDepotHandle(ScalesDepotHandle* b)
	{
		GCHandle gCHandle = (GCHandle)new IntPtr(*(long*)b);
		gCHandle.Free();
		*(long*)b = 0L;
	}

	[DebuggerStepThrough]
	[SecurityCritical]
	internal static unsafe ScalesDepotHandle* SetScalesDepotHandleTarget(ScalesDepotHandle* b, ScalesDepot t)
	{
		GCHandle gCHandle = (GCHandle)new IntPtr(*(long*)b);
		gCHandle.Target = t;
		return b;
	}

	[SecuritySafeCritical]
	internal static unsafe ScalesDepot GetScalesDepot(ScalesDepotHandle* b)
	{
		GCHandle gCHandle = (GCHandle)new IntPtr(*(long*)b);
		return (ScalesDepot)gCHandle.Target;
	}

	[SecuritySafeCritical]
	internal static unsafe ScalesDepot GetScalesDepotFromHandle(ScalesDepotHandle* b)
	{
		GCHandle gCHandle = (GCHandle)new IntPtr(*(long*)b);
		return (ScalesDepot)gCHandle.Target;
	}

	[SecuritySafeCritical]
	[DebuggerStepThrough]
	internal static unsafe ScaleModelsDepotHandle* AllocScaleModelsDepotHandle(ScaleModelsDepotHandle* b)
	{
		*(long*)b = ((IntPtr)GCHandle.Alloc(null)).ToInt64();
		return b;
	}

	[DebuggerStepThrough]
	[SecurityCritical]
	internal static unsafe void FreeScaleModelsDepotHandle(ScaleModelsDepotHandle* b)
	{
		GCHandle gCHandle = (GCHandle)new IntPtr(*(long*)b);
		gCHandle.Free();
		*(long*)b = 0L;
	}

	[DebuggerStepThrough]
	[SecurityCritical]
	internal static unsafe ScaleModelsDepotHandle* SetScaleModelsDepotHandleTarget(ScaleModelsDepotHandle* b, ScaleModelsDepot t)
	{
		GCHandle gCHandle = (GCHandle)new IntPtr(*(long*)b);
		gCHandle.Target = t;
		return b;
	}

	[SecuritySafeCritical]
	internal static unsafe ScaleModelsDepot GetScaleModelsDepot(ScaleModelsDepotHandle* b)
	{
		GCHandle gCHandle = (GCHandle)new IntPtr(*(long*)b);
		return (ScaleModelsDepot)gCHandle.Target;
	}

	[SecuritySafeCritical]
	internal static unsafe ScaleModelsDepot GetScaleModelsDepotFromHandle(ScaleModelsDepotHandle* b)
	{
		GCHandle gCHandle = (GCHandle)new IntPtr(*(long*)b);
		return (ScaleModelsDepot)gCHandle.Target;
	}

	internal static unsafe ScaleControl GetScaleControl(Microsoft.VisualC.MFC.ScalePageWindow* b)
	{
		return GetScaleControlCore(b);
	}

	internal static unsafe BtImageBox GetBtImageBox(Microsoft.VisualC.MFC.ImageBoxWindow* b)
	{
		return GetBtImageBoxCore(b);
	}

	/// <summary>
	/// Creates the hosted control as a BtImageBox with the given style, rectangle, parent and id,
	/// and returns the result of the create routine.
	/// </summary>
	internal static unsafe int CreateBtImageBox(Microsoft.VisualC.MFC.ImageBoxWindow* b, uint dwStyle, tagRECT* rect, CWnd* pParentWnd, int nID)
	{
		return CreateControlOfType(b, typeof(BtImageBox), dwStyle, rect, pParentWnd, nID);
	}

	internal static unsafe void ForwardToImageBoxWindow(Microsoft.VisualC.MFC.ImageBoxWindow* b)
	{
		CallWindowBase((CWnd*)b);
	}

	internal static unsafe BtFillOptionsForm* CreateFillOptionsPage(BtFillOptionsForm* b)
	{
		// Allocates a 312-byte native block for the page; the constructor then runs on that block.
		BtFillOptionsPageManaged* ptr = (BtFillOptionsPageManaged*)@new(312uL);
		bool flag = false;
		BtFillOptionsPageManaged* result;
		try
		{
			// When allocation gives null, the constructor is skipped and null is stored in b.
			if (ptr != null)
			{
				result = BtFillOptionsPageManaged_ctor(ptr);
				flag = true;
			}
			else
			{
				result = null;
				flag = true;
			}
		}
		finally
		{
			// flag stays false only when the constructor throws. The raw block is then freed here
			// and the exception goes on, so b is not written.
			if (!flag)
			{
				delete((void*)ptr);
			}
		}
		*(long*)b = (long)result;
		return b;
	}

	/// <summary>
	/// Reads the pointer stored by CreateFillOptionsPage and, if it is not null, disposes the page
	/// before freeing its memory.
	/// </summary>
	internal static unsafe void DestroyFillOptionsPage(BtFillOptionsForm* b)
	{
		BtFillOptionsPageManaged* ptr = (BtFillOptionsPageManaged*)(*(long*)b);
		if (ptr != null)
		{
			BtFillOptionsPageManaged_Dispose(ptr);
			delete((void*)ptr);
		}
	}

	/// <summary>
	/// Sets the fill style data first. It then turns the native function pointer
	/// ShowColorDropDownPointer into a DelegateShowColorDropDown and gives it to the form as its
	/// callback.
	/// </summary>
	internal static unsafe void ApplyFillStyleData(BtFillOptionsForm* b, FillStyleData* fillStyleData)
	{
		BtFillOptionsPageManaged_SetFillStyleData((BtFillOptionsPageManaged*)(*(long*)b), fillStyleData);
		Delegate obj = Marshal.GetDelegateForFunctionPointer(new IntPtr((void*)ShowColorDropDownPointer), typeof(DelegateShowColorDropDown));
		SetFillOptionsColorDropDownCallback((BtFillOptionsPageManaged*)(*(long*)b), (DelegateShowColorDropDown)obj);
	}

	/// <summary>
	/// This wrapper and those after it read the page pointer from b, so they need a non-null page
	/// stored by CreateFillOptionsPage.
	/// </summary>
	internal static unsafe void SetFillOptionsFormParent(BtFillOptionsForm* b, HWND__* parentControl)
	{
		SetFillOptionsParentControl((BtFillOptionsPageManaged*)(*(long*)b), parentControl);
	}

	internal static unsafe FillStyleData* GetFillStyleData(BtFillOptionsForm* b)
	{
		return BtFillOptionsPageManaged_GetFillStyleData((BtFillOptionsPageManaged*)(*(long*)b));
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool ShowFillOptionsForm(BtFillOptionsForm* b, HWND__* parent)
	{
		return ShowFillOptionsDialog((BtFillOptionsPageManaged*)(*(long*)b), parent);
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool IsFillOptionsFormSolid(BtFillOptionsForm* b)
	{
		return IsFillOptionsSolidMode((BtFillOptionsPageManaged*)(*(long*)b));
	}

	/// <summary>
	/// Same guarded construction as CreateFillOptionsPage, with a 616-byte block and false passed
	/// to the constructor. The button comes back as a CObject pointer, or null when allocation
	/// fails.
	/// </summary>
	internal static unsafe CObject* CreateColorPickerButton()
	{
		ColorPickerButton* ptr = (ColorPickerButton*)@new(616uL);
		bool flag = false;
		ColorPickerButton* result;
		try
		{
			if (ptr != null)
			{
				result = ColorPickerButton_Constructor(ptr, false);
				flag = true;
			}
			else
			{
				result = null;
				flag = true;
			}
		}
		finally
		{
			// If the constructor throws, the block is released through the unwind helper with
			// ReleaseNativeBuffer before the exception goes on.
			if (!flag)
			{
				___CxxCallUnwindDelDtor(&ReleaseNativeBuffer, ptr);
			}
		}
		return (CObject*)result;
	}

	internal static unsafe CRuntimeClass* GetColorPickerButtonRuntimeClass()
	{
		return GetColorPickerButtonClassInfo();
	}

	internal static unsafe AFX_MSGMAP* GetColorPickerButtonMessageMap(ColorPickerButton* b)
	{
		return GetColorPickerButtonThisMessageMap();
	}

	/// <summary>
	/// Default window processing runs first. If it gives -1, creation stops and the button is not
	/// initialised; otherwise the button is initialised and 0 lets creation continue.
	/// </summary>
	internal static unsafe int OnColorPickerButtonCreate(ColorPickerButton* b, tagCREATESTRUCTW* lpCreateStruct)
	{
		if (CallDefaultWindowProc((CWnd*)b) == -1)
		{
			return -1;
		}
		ColorPickerButton_Init(b);
		return 0;
	}

	/// <summary>
	/// Changes the window state and repaints before the button is initialised, so initialisation
	/// comes last.
	/// </summary>
	internal static unsafe void InitializeColorPickerButton(ColorPickerButton* b)
	{
		SetWindowState((CWnd*)b, 0u, 11u, 0u);
		RefreshMfcWindow((CWnd*)b);
		ColorPickerButton_Init(b);
	}

	/// <summary>
	/// Resources are detached while the window still exists, and the window is destroyed after
	/// that.
	/// </summary>
	internal static unsafe void DestroyColorPickerButton(ColorPickerButton* b)
	{
		DetachWindowResources((CWnd*)b);
		DestroyMfcWindow((CWnd*)b);
	}
}
