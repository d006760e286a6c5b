/*
 * Connects native MFC-style objects to managed .NET objects for the script editor, location setup,
 * rich text views, data navigator, layer list and three form controls (calendar, checkbox, date
 * picker). Many native roots store a GCHandle as a 64-bit IntPtr in their first 8 bytes.
 * InitHandle allocates that handle with a null target, SetHandleTarget attaches the managed
 * object, the getters cast it back, and FreeHandle releases it and zeroes the slot, so calls must
 * follow that order. Layer list calls ignore their native pointer and act on the one control in
 * LayerListGlobals.gUserControl. Create and Clone methods allocate a fixed-size native block, run
 * the type's initializer and release the block if the initializer throws.
 */
using System;
using System.Runtime.InteropServices;

internal unsafe partial class Module1
{
	/// <summary>
	/// Treats the first 8 bytes of the pen as the native GDI+ pen handle and hands that value to
	/// GdipDeletePen; the Pen struct itself is not freed here.
	/// </summary>
	internal static void DestroyPen(Gdiplus.Pen* b)
	{
		GdipDeletePen(*(long*)b);
	}

	/// <summary>
	/// Each DestroyHost overload reinterprets its host as a CWnd and runs the shared window
	/// teardown, so the host must begin with the CWnd layout.
	/// </summary>
	internal static void DestroyHost(Microsoft.VisualC.MFC.ScriptEditorFormHost* b)
	{
		DestroyWnd((CWnd*)b);
	}

	internal static void DestroyHost(Microsoft.VisualC.MFC.ScriptFolderFormHost* b)
	{
		DestroyWnd((CWnd*)b);
	}

	/// <summary>
	/// Maps item type flag bits to an image id by testing bits in a fixed order and returning on
	/// the first match: 64, then 1024, then 512, then 2048 or 4096, then 16, and 1741 when none of
	/// them is set. Because of that order, a value with both 512 and 2048 set (2560) yields 64125,
	/// not 64124, and 0 yields 1741.
	/// </summary>
	internal static int GetScriptItemImageId(BtScriptEditorDialog* b, Seagull.Editors.Script.ScriptDocumentItem.ScriptDocumentItemType itemType)
	{
		int flags = (int)itemType;
		if ((flags & 64) == 64)
		{
			return 64123;
		}
		if ((flags & 1024) == 1024)
		{
			return 64127;
		}
		if ((flags & 512) == 512)
		{
			return 64125;
		}
		// Either of these two bits gives the same id.
		if ((flags & 2048) == 2048 || (flags & 4096) == 4096)
		{
			return 64124;
		}
		return (flags & 16) == 16 ? 64128 : 1741;
	}

	/// <summary>
	/// Reads the 64-bit value stored at the start of the root and rebuilds the GCHandle from it. A
	/// slot of 0 (never initialized or already freed) makes FromIntPtr throw
	/// InvalidOperationException, and a target of another type makes the cast throw. A target still
	/// null from InitHandle comes back as null.
	/// </summary>
	[System.Security.SecuritySafeCritical]
	internal static Seagull.Editors.Script.ScriptDocumentFolder GetScriptFolder(ScriptFolderRoot* b)
	{
		GCHandle handle = GCHandle.FromIntPtr(new IntPtr(*(long*)b));
		return (Seagull.Editors.Script.ScriptDocumentFolder)handle.Target;
	}

	/// <summary>
	/// Same lookup as GetScriptFolder; the two differ only by name.
	/// </summary>
	[System.Security.SecuritySafeCritical]
	internal static Seagull.Editors.Script.ScriptDocumentFolder GetScriptFolderConst(ScriptFolderRoot* b)
	{
		GCHandle handle = GCHandle.FromIntPtr(new IntPtr(*(long*)b));
		return (Seagull.Editors.Script.ScriptDocumentFolder)handle.Target;
	}

	/// <summary>
	/// Same stored-handle lookup as GetScriptFolder, but the target is cast to ScriptEditor, so the
	/// cell must hold a ScriptEditor or null.
	/// </summary>
	[System.Security.SecuritySafeCritical]
	internal static Seagull.Editors.Script.ScriptEditor GetScriptEditor(HandleCell* b)
	{
		GCHandle handle = GCHandle.FromIntPtr(new IntPtr(*(long*)b));
		return (Seagull.Editors.Script.ScriptEditor)handle.Target;
	}

	/// <summary>
	/// Identical to GetScriptEditor.
	/// </summary>
	[System.Security.SecuritySafeCritical]
	internal static Seagull.Editors.Script.ScriptEditor GetScriptEditorConst(HandleCell* b)
	{
		GCHandle handle = GCHandle.FromIntPtr(new IntPtr(*(long*)b));
		return (Seagull.Editors.Script.ScriptEditor)handle.Target;
	}

	/// <summary>
	/// Allocates a normal GCHandle with no target and writes its IntPtr into the first 8 bytes of
	/// the root, overwriting whatever was there. Call it once before SetHandleTarget or any getter,
	/// and pair it with one FreeHandle, or the handle is never released. Returns b so the call can
	/// be chained.
	/// </summary>
	[System.Diagnostics.DebuggerStepThrough]
	[System.Security.SecuritySafeCritical]
	internal static ScriptFolderRoot* InitHandle(ScriptFolderRoot* b)
	{
		IntPtr handle = GCHandle.ToIntPtr(GCHandle.Alloc(null));
		*(long*)b = handle.ToInt64();
		return b;
	}

	/// <summary>
	/// Frees the handle and then zeroes the slot, so a later getter or a second FreeHandle fails in
	/// FromIntPtr instead of using a freed handle. The managed target becomes collectable once
	/// nothing else references it.
	/// </summary>
	[System.Diagnostics.DebuggerStepThrough]
	[System.Security.SecurityCritical]
	internal static void FreeHandle(ScriptFolderRoot* b)
	{
		GCHandle handle = GCHandle.FromIntPtr(new IntPtr(*(long*)b));
		handle.Free();
		*(long*)b = 0L;
	}

	/// <summary>
	/// Replaces the handle's target in place; the stored IntPtr does not change, so native code
	/// keeps the same slot value. Passing null clears the target without freeing the handle.
	/// </summary>
	[System.Security.SecurityCritical]
	[System.Diagnostics.DebuggerStepThrough]
	internal static ScriptFolderRoot* SetHandleTarget(ScriptFolderRoot* b, Seagull.Editors.Script.ScriptDocumentFolder t)
	{
		GCHandle handle = GCHandle.FromIntPtr(new IntPtr(*(long*)b));
		handle.Target = t;
		return b;
	}

	/// <summary>
	/// Passes the wide-character pointers obtained from both strings, with the flag fixed to false.
	/// </summary>
	internal static void RunScriptCommand(ScriptEditorEngine_PCT* b, ATL.MfcString* methodName, ATL.MfcString* scriptCode)
	{
		RunScriptCommand(b, false, GetConstWideCharStr((ATL.MfcStringData*)methodName), GetConstWideCharStr((ATL.MfcStringData*)scriptCode));
	}

	/// <summary>
	/// Same call with both text arguments null and the flag false.
	/// </summary>
	internal static void RunScriptCommand(ScriptEditorEngine_PCT* b)
	{
		RunScriptCommand(b, false, null, null);
	}

	/// <summary>
	/// Same InitHandle, FreeHandle and SetHandleTarget pattern as for ScriptFolderRoot, applied to
	/// item roots whose target is a ScriptDocumentItem.
	/// </summary>
	[System.Security.SecuritySafeCritical]
	[System.Diagnostics.DebuggerStepThrough]
	internal static ScriptItemRoot* InitHandle(ScriptItemRoot* b)
	{
		IntPtr handle = GCHandle.ToIntPtr(GCHandle.Alloc(null));
		*(long*)b = handle.ToInt64();
		return b;
	}

	[System.Diagnostics.DebuggerStepThrough]
	[System.Security.SecurityCritical]
	internal static void FreeHandle(ScriptItemRoot* b)
	{
		GCHandle handle = GCHandle.FromIntPtr(new IntPtr(*(long*)b));
		handle.Free();
		*(long*)b = 0L;
	}

	[System.Security.SecurityCritical]
	[System.Diagnostics.DebuggerStepThrough]
	internal static ScriptItemRoot* SetHandleTarget(ScriptItemRoot* b, Seagull.Editors.Script.ScriptDocumentItem t)
	{
		GCHandle handle = GCHandle.FromIntPtr(new IntPtr(*(long*)b));
		handle.Target = t;
		return b;
	}

	/// <summary>
	/// Casts the stored target to ScriptDocumentItem; returns null while no target has been set.
	/// </summary>
	[System.Security.SecuritySafeCritical]
	internal static Seagull.Editors.Script.ScriptDocumentItem GetScriptItem(ScriptItemRoot* b)
	{
		GCHandle handle = GCHandle.FromIntPtr(new IntPtr(*(long*)b));
		return (Seagull.Editors.Script.ScriptDocumentItem)handle.Target;
	}

	/// <summary>
	/// Forwards to the full overload with null as its fourth argument and the default
	/// DataSourceType value, keeping object name, data source GUID and event name as given.
	/// </summary>
	internal static void SetTextFileCommand(FormatDoc* pFormatDoc, ATL.MfcString* objectName, _GUID dataSourceGuid, ATL.MfcString* eventName)
	{
		SetTextFileCommand(pFormatDoc, objectName, dataSourceGuid, null, eventName, default(BtScriptEditor_AllObjectsBridge.DataSourceType));
	}

	/// <summary>
	/// Registers the message name with Windows and caches the id. RegisterWindowMessageW returns
	/// the same id for the same name across the session, or 0 on failure, so this must run before
	/// ScriptBridgeMessageId is used to send or match messages.
	/// </summary>
	internal static void InitScriptBridgeMessage()
	{
		ScriptBridgeMessageId = RegisterWindowMessageW(ScriptBridgeMessageName);
	}

	/// <summary>
	/// Only setting id 7 triggers a reload of printing features; every other id is ignored, and b
	/// is not used.
	/// </summary>
	internal static void OnLocationSettingChanged(BTLocationManager* b, int settingId)
	{
		if (settingId == 7)
		{
			ReloadPrintingFeatures();
		}
	}

	/// <summary>
	/// Stored-handle lookup cast to LocationSetup, with the same failure rules as GetScriptFolder.
	/// </summary>
	[System.Security.SecuritySafeCritical]
	internal static Seagull.Librarian.LocationSetup.LocationSetup GetLocationSetup(LocationSetupRoot* b)
	{
		GCHandle handle = GCHandle.FromIntPtr(new IntPtr(*(long*)b));
		return (Seagull.Librarian.LocationSetup.LocationSetup)handle.Target;
	}

	/// <summary>
	/// Same registration rule as InitScriptBridgeMessage, caching the id in LocationSetupMessageId.
	/// </summary>
	internal static void InitLocationSetupMessage()
	{
		LocationSetupMessageId = RegisterWindowMessageW(LocationSetupMessageName);
	}

	/// <summary>
	/// Retargets the handle already stored in the root; the slot must hold a live handle, or
	/// FromIntPtr throws.
	/// </summary>
	[System.Diagnostics.DebuggerStepThrough]
	[System.Security.SecurityCritical]
	internal static LocationSetupRoot* SetHandleTarget(LocationSetupRoot* b, Seagull.Librarian.LocationSetup.LocationSetup t)
	{
		GCHandle handle = GCHandle.FromIntPtr(new IntPtr(*(long*)b));
		handle.Target = t;
		return b;
	}

	internal static void DestroyHost(Microsoft.VisualC.MFC.LocationSetupFormHost* b)
	{
		DestroyWnd((CWnd*)b);
	}

	/// <summary>
	/// Dispatches to exactly one refresh routine per level; any other UpdateLevel value does
	/// nothing. All goes to its own routine rather than calling the other three in turn.
	/// </summary>
	internal static void UpdateRichTextView(RichTextDotNetView* b, RichTextDotNetView.UpdateLevel level)
	{
		switch (level)
		{
			case RichTextDotNetView.UpdateLevel.Redraw:
				RichTextRedraw(b);
				break;
			case RichTextDotNetView.UpdateLevel.Format:
				RichTextUpdateFormat(b);
				break;
			case RichTextDotNetView.UpdateLevel.Text:
				RichTextUpdateText(b);
				break;
			case RichTextDotNetView.UpdateLevel.All:
				RichTextUpdateAll(b);
				break;
		}
	}

	/// <summary>
	/// Reads b as MFC string data to get the view key, looks up the managed view and copies its
	/// PreferredWidth out. The width is written even when it is not positive, and the result is
	/// true only for a width above 0, so a width of 0 or -1 is written and false is returned.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool GetPreferredWidth(RichTextDotNetView* b, float* width)
	{
		float preferredWidth = BarTender.Managed.RichTextViewManager.GetView(new string(GetConstWideCharStr((ATL.MfcStringData*)b))).PreferredWidth;
		*width = preferredWidth;
		return preferredWidth > 0f;
	}

	/// <summary>
	/// Same view lookup by the string read from b; returns the view info's corrective zoom level
	/// unchanged.
	/// </summary>
	internal static float GetCorrectiveZoomLevel(RichTextDotNetView* b)
	{
		return BarTender.Managed.RichTextViewManager.GetView(new string(GetConstWideCharStr((ATL.MfcStringData*)b))).ViewInfo.CorrectiveZoomLevel;
	}

	/// <summary>
	/// Same view lookup; reports whether the managed view holds images.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool HasImages(RichTextDotNetView* b)
	{
		return BarTender.Managed.RichTextViewManager.GetView(new string(GetConstWideCharStr((ATL.MfcStringData*)b))).HasImages;
	}

	internal static void DestroyHost(Microsoft.VisualC.MFC.DataNavigatorFormHost* b)
	{
		DestroyWnd((CWnd*)b);
	}

	/// <summary>
	/// Allocates 272 bytes for a WinForms data navigator and runs its initializer. If the
	/// initializer throws, the finally block releases the block before the exception leaves. The
	/// resulting pointer, or null if the allocation returned null, is written into the first 8
	/// bytes of b, which is returned.
	/// </summary>
	internal static BTDataNavigator* CreateDataNavigator(BTDataNavigator* b)
	{
		BTWinFormsDataNavigator* memory = (BTWinFormsDataNavigator*)@new(272ul);
		BTWinFormsDataNavigator* navigator = null;
		bool constructed = false;
		try
		{
			if (memory != null)
			{
				navigator = InitWinFormsDataNavigator(memory);
			}
			// Reached only when the initializer returned normally, including when memory was null
			// and nothing was built.
			constructed = true;
		}
		finally
		{
			if (!constructed)
			{
				___CxxCallUnwindDelDtor(&ReleaseNativeBuffer, memory);
			}
		}
		*(long*)b = (long)navigator;
		return b;
	}

	/// <summary>
	/// Returns the managed strip's RequiredWidth unchanged.
	/// </summary>
	internal static int GetDataNavigationStripWidth()
	{
		return BarTender.Managed.DataNavigationStrip.RequiredWidth;
	}

	/// <summary>
	/// A handle slot whose target is never set in this code: InitHandle allocates it with a null
	/// target, and FreeHandle releases it and zeroes the slot.
	/// </summary>
	[System.Security.SecuritySafeCritical]
	[System.Diagnostics.DebuggerStepThrough]
	internal static NullTargetRoot* InitHandle(NullTargetRoot* b)
	{
		IntPtr handle = GCHandle.ToIntPtr(GCHandle.Alloc(null));
		*(long*)b = handle.ToInt64();
		return b;
	}

	[System.Security.SecurityCritical]
	[System.Diagnostics.DebuggerStepThrough]
	internal static void FreeHandle(NullTargetRoot* b)
	{
		GCHandle handle = GCHandle.FromIntPtr(new IntPtr(*(long*)b));
		handle.Free();
		*(long*)b = 0L;
	}

	/// <summary>
	/// Same handle pattern as for ScriptFolderRoot. SetHandleTarget stores the navigator's delegate
	/// proxy, and the two getters cast it back.
	/// </summary>
	[System.Diagnostics.DebuggerStepThrough]
	[System.Security.SecuritySafeCritical]
	internal static DataNavigatorProxyRoot* InitHandle(DataNavigatorProxyRoot* b)
	{
		IntPtr handle = GCHandle.ToIntPtr(GCHandle.Alloc(null));
		*(long*)b = handle.ToInt64();
		return b;
	}

	[System.Security.SecurityCritical]
	[System.Diagnostics.DebuggerStepThrough]
	internal static void FreeHandle(DataNavigatorProxyRoot* b)
	{
		GCHandle handle = GCHandle.FromIntPtr(new IntPtr(*(long*)b));
		handle.Free();
		*(long*)b = 0L;
	}

	[System.Diagnostics.DebuggerStepThrough]
	[System.Security.SecurityCritical]
	internal static DataNavigatorProxyRoot* SetHandleTarget(DataNavigatorProxyRoot* b, BTWinFormsDataNavigator.delegate_proxy_type t)
	{
		GCHandle handle = GCHandle.FromIntPtr(new IntPtr(*(long*)b));
		handle.Target = t;
		return b;
	}

	/// <summary>
	/// Both proxy getters read the same handle and are identical; a non-proxy target makes the cast
	/// throw.
	/// </summary>
	[System.Security.SecuritySafeCritical]
	internal static BTWinFormsDataNavigator.delegate_proxy_type GetNavigatorProxy(DataNavigatorProxyRoot* b)
	{
		GCHandle handle = GCHandle.FromIntPtr(new IntPtr(*(long*)b));
		return (BTWinFormsDataNavigator.delegate_proxy_type)handle.Target;
	}

	[System.Security.SecuritySafeCritical]
	internal static BTWinFormsDataNavigator.delegate_proxy_type GetNavigatorProxyConst(DataNavigatorProxyRoot* b)
	{
		GCHandle handle = GCHandle.FromIntPtr(new IntPtr(*(long*)b));
		return (BTWinFormsDataNavigator.delegate_proxy_type)handle.Target;
	}

	/// <summary>
	/// Delegates to GetWndRuntimeClass, the same base class that GetLayerListBaseClass reports.
	/// </summary>
	internal static CRuntimeClass* GetLayerPropertiesBaseClass()
	{
		return GetWndRuntimeClass();
	}

	/// <summary>
	/// Sets the shared EmptyLayerGuid to GUID_NULL; this must run before EmptyLayerGuid is compared
	/// against.
	/// </summary>
	internal static void InitEmptyLayerGuid()
	{
		EmptyLayerGuid = GUID_NULL;
	}

	/// <summary>
	/// Same handle pattern, holding the managed LayerPropertiesForm for a native root.
	/// </summary>
	[System.Diagnostics.DebuggerStepThrough]
	[System.Security.SecuritySafeCritical]
	internal static LayerPropertiesFormRoot* InitHandle(LayerPropertiesFormRoot* b)
	{
		IntPtr handle = GCHandle.ToIntPtr(GCHandle.Alloc(null));
		*(long*)b = handle.ToInt64();
		return b;
	}

	[System.Security.SecurityCritical]
	[System.Diagnostics.DebuggerStepThrough]
	internal static void FreeHandle(LayerPropertiesFormRoot* b)
	{
		GCHandle handle = GCHandle.FromIntPtr(new IntPtr(*(long*)b));
		handle.Free();
		*(long*)b = 0L;
	}

	[System.Security.SecurityCritical]
	[System.Diagnostics.DebuggerStepThrough]
	internal static LayerPropertiesFormRoot* SetHandleTarget(LayerPropertiesFormRoot* b, BarTender.Managed.Layers.LayerPropertiesForm t)
	{
		GCHandle handle = GCHandle.FromIntPtr(new IntPtr(*(long*)b));
		handle.Target = t;
		return b;
	}

	/// <summary>
	/// This getter and its Const twin read the same handle and cast the target to
	/// LayerPropertiesForm.
	/// </summary>
	[System.Security.SecuritySafeCritical]
	internal static BarTender.Managed.Layers.LayerPropertiesForm GetLayerPropertiesForm(LayerPropertiesFormRoot* b)
	{
		GCHandle handle = GCHandle.FromIntPtr(new IntPtr(*(long*)b));
		return (BarTender.Managed.Layers.LayerPropertiesForm)handle.Target;
	}

	[System.Security.SecuritySafeCritical]
	internal static BarTender.Managed.Layers.LayerPropertiesForm GetLayerPropertiesFormConst(LayerPropertiesFormRoot* b)
	{
		GCHandle handle = GCHandle.FromIntPtr(new IntPtr(*(long*)b));
		return (BarTender.Managed.Layers.LayerPropertiesForm)handle.Target;
	}

	/// <summary>
	/// Registers LayerMessageName and caches the id in LayerMessageId, under the same rules as
	/// InitScriptBridgeMessage.
	/// </summary>
	internal static void InitLayerMessage()
	{
		LayerMessageId = RegisterWindowMessageW(LayerMessageName);
	}

	/// <summary>
	/// Allocates 304 bytes, runs InitLayerListCtrl and returns the result as a CObject. A throw
	/// during initialization releases the block, and a null allocation returns null.
	/// </summary>
	internal static CObject* CreateLayerListCtrl()
	{
		LayerListCtrl* memory = (LayerListCtrl*)@new(304ul);
		LayerListCtrl* control = null;
		bool constructed = false;
		try
		{
			if (memory != null)
			{
				control = InitLayerListCtrl(memory);
			}
			constructed = true;
		}
		finally
		{
			if (!constructed)
			{
				___CxxCallUnwindDelDtor(&ReleaseNativeBuffer, memory);
			}
		}
		return (CObject*)control;
	}

	internal static CRuntimeClass* GetLayerListBaseClass()
	{
		return GetWndRuntimeClass();
	}

	/// <summary>
	/// Ignores b; every layer list control gets the same message map.
	/// </summary>
	internal static AFX_MSGMAP* GetMessageMap(LayerListCtrl* b)
	{
		return GetLayerListThisMessageMap();
	}

	/// <summary>
	/// Converts the native GUID to a System.Guid and looks it up in the shared control's layers.
	/// When the lookup yields null, the active index is left unchanged; otherwise it becomes that
	/// layer's position from IndexOf.
	/// </summary>
	internal static void SetActiveLayer(LayerListCtrl* b, _GUID* id)
	{
		System.Guid layerId = ToManagedGuid(*id);
		BarTender.Managed.Layers.LayerListItemCollection layers = LayerListGlobals.gUserControl.Layers;
		BarTender.Managed.Layers.LayerListItem layer = layers[layerId];
		if (layer != null)
		{
			LayerListGlobals.gUserControl.ActiveLayerIndex = layers.IndexOf(layer);
		}
	}

	/// <summary>
	/// Passes the index straight to the control's ActiveLayerIndex setter, with no check here.
	/// </summary>
	internal static void SetActiveLayer(LayerListCtrl* b, int index)
	{
		LayerListGlobals.gUserControl.ActiveLayerIndex = index;
	}

	/// <summary>
	/// Copies the control's current active layer into the native DesignLayerData through
	/// CopyLayerItem.
	/// </summary>
	internal static void GetActiveLayer(LayerListCtrl* b, DesignLayerData* pActiveLayer)
	{
		BarTender.Managed.Layers.LayerListItem activeLayer = LayerListGlobals.gUserControl.ActiveLayer;
		CopyLayerItem(pActiveLayer, activeLayer);
	}

	/// <summary>
	/// Truncates wParam to int and uses it as the notification code, ignores lParam and always
	/// returns 1.
	/// </summary>
	internal static long OnLayerNotify(LayerListCtrl* b, ulong wParam, long lParam)
	{
		ApplyLayerNotification(b, (int)wParam);
		return 1L;
	}

	/// <summary>
	/// Treats the selection list as a CObList and runs its list teardown.
	/// </summary>
	internal static void DestroySelectionList(SelectionList* b)
	{
		DestroyObList((CObList*)b);
	}

	internal static void RefreshToolbar(LayerListCtrl* b)
	{
		LayerListGlobals.gUserControl.RefreshToolbar();
	}

	internal static void DispatcherInvoke(LayerListCtrl* b)
	{
		LayerListGlobals.gUserControl.DispatcherInvoke();
	}

	internal static int GetLayerCount(LayerListCtrl* b)
	{
		return LayerListGlobals.gUserControl.LayerCount;
	}

	/// <summary>
	/// Enters rename mode only when CanRenameLayer, asked with null as its second argument,
	/// approves; otherwise nothing happens.
	/// </summary>
	internal static void BeginRenameLayer(LayerListCtrl* b)
	{
		if (CanRenameLayer(b, null))
		{
			LayerListGlobals.gUserControl.BeginRenameMode();
		}
	}

	internal static void ScrollLayerIntoView(LayerListCtrl* b, int index)
	{
		LayerListGlobals.gUserControl.ScrollIntoView(index);
	}

	internal static void UpdateLayerHeadersShown(LayerListCtrl* b)
	{
		LayerListGlobals.gUserControl.UpdateLayerHeadersShown();
	}

	/// <summary>
	/// Hands the shared control, not b, to ThemeApplicator.ApplyTheme.
	/// </summary>
	internal static void ApplyTheme(LayerListCtrl* b)
	{
		Seagull.Wpf.ThemeApplicator.ApplyTheme(LayerListGlobals.gUserControl);
	}

	/// <summary>
	/// Destroys the association by treating it as an MFC string, so the string must sit at its
	/// start.
	/// </summary>
	internal static void DestroyAssoc(NameMap.CAssoc* b)
	{
		DestroyString((ATL.MfcString*)b);
	}

	/// <summary>
	/// Reads exactly 8 bytes, the size of a POINT's two 32-bit coordinates, straight into point. A
	/// short read throws an archive exception, so point is only valid when the method returns
	/// normally. Returning ar allows chained reads.
	/// </summary>
	internal static CArchive* ReadPoint(CArchive* ar, tagPOINT* point)
	{
		if (ReadArchive(ar, point, 8u) != 8u)
		{
			AfxThrowArchiveException(3, null);
		}
		return ar;
	}

	/// <summary>
	/// Same registration rule as above, caching the id in DesignObjectMessageId.
	/// </summary>
	internal static void InitDesignObjectMessage()
	{
		DesignObjectMessageId = RegisterWindowMessageW(DesignObjectMessageName);
	}

	/// <summary>
	/// Appends the object data to the cell viewed as a CObList and returns the new position from
	/// ObListAddTail.
	/// </summary>
	internal static __POSITION* AddTail(GridCell* b, ObjectData* newElement)
	{
		return ObListAddTail((CObList*)b, (CObject*)newElement);
	}

	/// <summary>
	/// IsFormControl is true for the calendar, checkbox and date picker types alike.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool IsFormControl(CalendarControlData* b)
	{
		return true;
	}

	/// <summary>
	/// Allocates a 1720-byte block and runs InitCalendarControlData. A throw during initialization
	/// frees the block, and a null allocation returns null.
	/// </summary>
	internal static CObject* CreateCalendarControlData()
	{
		CalendarControlData* memory = (CalendarControlData*)@new(1720ul);
		CalendarControlData* data = null;
		bool constructed = false;
		try
		{
			if (memory != null)
			{
				data = InitCalendarControlData(memory);
			}
			constructed = true;
		}
		finally
		{
			if (!constructed)
			{
				___CxxCallUnwindDelDtor(&ReleaseNativeBuffer, memory);
			}
		}
		return (CObject*)data;
	}

	internal static CRuntimeClass* GetCalendarBaseClass()
	{
		return GetObjectDataRuntimeClass();
	}

	/// <summary>
	/// Builds a new instance exactly as CreateCalendarControlData does, through
	/// InitCalendarControlData on a fresh 1720-byte block, and returns it as ObjectData.
	/// </summary>
	internal static ObjectData* Clone(CalendarControlData* b)
	{
		CalendarControlData* memory = (CalendarControlData*)@new(1720ul);
		CalendarControlData* data = null;
		bool constructed = false;
		try
		{
			if (memory != null)
			{
				data = InitCalendarControlData(memory);
			}
			constructed = true;
		}
		finally
		{
			if (!constructed)
			{
				___CxxCallUnwindDelDtor(&ReleaseNativeBuffer, memory);
			}
		}
		return (ObjectData*)data;
	}

	/// <summary>
	/// Fills the base object's display properties first, then swaps in name id 33221 only when
	/// those properties still use the default display name, so a custom name is kept.
	/// </summary>
	internal static void GetDisplayProperties(CalendarControlData* b, ObjectDisplayProperties* displayProperties)
	{
		GetObjectDisplayProperties((ObjectData*)b, displayProperties);
		if (UsesDefaultDisplayName(displayProperties))
		{
			SetDisplayNameId(displayProperties, 33221);
		}
	}

	internal static void CreateControlWindow(CalendarControlData* b, CWnd* pParent)
	{
	}

	internal static int GetObjectTypeId(CalendarControlData* b)
	{
		return 52;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool SupportsDataSource(CalendarControlData* b)
	{
		return true;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool SupportsRotation(CalendarControlData* b)
	{
		return false;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool IsPrintable(CalendarControlData* b)
	{
		return true;
	}

	internal static int GetHelpId(CalendarControlData* b, int mode)
	{
		return 16042;
	}

	internal static int GetNameResourceId(CalendarControlData* b)
	{
		return 5808;
	}

	/// <summary>
	/// 524291 is 524288 with the low bits 1 and 2 added. The checkbox returns 524288 alone, and the
	/// date picker returns 524288 plus 1.
	/// </summary>
	internal static int GetObjectFlags(CalendarControlData* b)
	{
		return 524291;
	}

	internal static int GetPropertiesHelpId(CalendarControlData* b)
	{
		return 16041;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool SupportsBorder(CalendarControlData* b)
	{
		return false;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool SupportsFill(CalendarControlData* b)
	{
		return false;
	}

	internal static ObjectData.BackgroundMode GetBackgroundMode(CalendarControlData* b)
	{
		return default(ObjectData.BackgroundMode);
	}

	/// <summary>
	/// The lock-check flag is ignored; the edit mode is always 2.
	/// </summary>
	internal static int GetEditMode(CalendarControlData* b, [MarshalAs(UnmanagedType.U1)] bool bCheckLock)
	{
		return 2;
	}

	/// <summary>
	/// Same page mask as the date picker (88616); the checkbox uses 88300.
	/// </summary>
	internal static int GetPropertyPageMask(CalendarControlData* b)
	{
		return 88616;
	}

	internal static ObjectData.SizeSupport GetSizeSupport(CalendarControlData* b)
	{
		return ObjectData.SizeSupport.Resizable;
	}

	internal static ObjectData.SizeMode GetSizeMode(CalendarControlData* b)
	{
		return ObjectData.SizeMode.Stretch;
	}

	/// <summary>
	/// The calendar uses style 256, and the date picker uses 267, which is 256 plus 11.
	/// </summary>
	internal static uint GetControlStyle(CalendarControlData* b)
	{
		return 256u;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool IsFormControl(CheckboxControlData* b)
	{
		return true;
	}

	/// <summary>
	/// Same create pattern with a 1744-byte block and InitCheckboxControlData.
	/// </summary>
	internal static CObject* CreateCheckboxControlData()
	{
		CheckboxControlData* memory = (CheckboxControlData*)@new(1744ul);
		CheckboxControlData* data = null;
		bool constructed = false;
		try
		{
			if (memory != null)
			{
				data = InitCheckboxControlData(memory);
			}
			constructed = true;
		}
		finally
		{
			if (!constructed)
			{
				___CxxCallUnwindDelDtor(&ReleaseNativeBuffer, memory);
			}
		}
		return (CObject*)data;
	}

	internal static CRuntimeClass* GetCheckboxBaseClass()
	{
		return GetObjectDataRuntimeClass();
	}

	/// <summary>
	/// Returns a fresh 1744-byte instance built the same way as CreateCheckboxControlData.
	/// </summary>
	internal static ObjectData* Clone(CheckboxControlData* b)
	{
		CheckboxControlData* memory = (CheckboxControlData*)@new(1744ul);
		CheckboxControlData* data = null;
		bool constructed = false;
		try
		{
			if (memory != null)
			{
				data = InitCheckboxControlData(memory);
			}
			constructed = true;
		}
		finally
		{
			if (!constructed)
			{
				___CxxCallUnwindDelDtor(&ReleaseNativeBuffer, memory);
			}
		}
		return (ObjectData*)data;
	}

	/// <summary>
	/// Same display-name rule as the calendar, with id 33211.
	/// </summary>
	internal static void GetDisplayProperties(CheckboxControlData* b, ObjectDisplayProperties* displayProperties)
	{
		GetObjectDisplayProperties((ObjectData*)b, displayProperties);
		if (UsesDefaultDisplayName(displayProperties))
		{
			SetDisplayNameId(displayProperties, 33211);
		}
	}

	internal static int GetObjectTypeId(CheckboxControlData* b)
	{
		return 7;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool SupportsRotation(CheckboxControlData* b)
	{
		return false;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool SupportsBorder(CheckboxControlData* b)
	{
		return false;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool IsPrintable(CheckboxControlData* b)
	{
		return true;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool SupportsFill(CheckboxControlData* b)
	{
		return false;
	}

	internal static int GetHelpId(CheckboxControlData* b, int mode)
	{
		return 16018;
	}

	internal static int GetNameResourceId(CheckboxControlData* b)
	{
		return 5799;
	}

	internal static int GetObjectFlags(CheckboxControlData* b)
	{
		return 524288;
	}

	internal static int GetPropertiesHelpId(CheckboxControlData* b)
	{
		return 16031;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool SupportsDataSource(CheckboxControlData* b)
	{
		return true;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool HasCaption(CheckboxControlData* b)
	{
		return true;
	}

	internal static int GetEditMode(CheckboxControlData* b, [MarshalAs(UnmanagedType.U1)] bool bCheckLock)
	{
		return 2;
	}

	internal static int GetPropertyPageMask(CheckboxControlData* b)
	{
		return 88300;
	}

	internal static ObjectData.SizeSupport GetSizeSupport(CheckboxControlData* b)
	{
		return ObjectData.SizeSupport.Resizable;
	}

	/// <summary>
	/// The checkbox reports both HasCaption and AutoSizesToText as true.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool AutoSizesToText(CheckboxControlData* b)
	{
		return true;
	}

	internal static void DestroyHost(Microsoft.VisualC.MFC.DataValuesFormHost* b)
	{
		DestroyWnd((CWnd*)b);
	}

	internal static void ResetDataValuesPage(DataValuesPage* b)
	{
	}

	/// <summary>
	/// Same handle pattern again, storing the data values page's delegate proxy.
	/// </summary>
	[System.Security.SecuritySafeCritical]
	[System.Diagnostics.DebuggerStepThrough]
	internal static DataValuesPageProxyRoot* InitHandle(DataValuesPageProxyRoot* b)
	{
		IntPtr handle = GCHandle.ToIntPtr(GCHandle.Alloc(null));
		*(long*)b = handle.ToInt64();
		return b;
	}

	[System.Diagnostics.DebuggerStepThrough]
	[System.Security.SecurityCritical]
	internal static void FreeHandle(DataValuesPageProxyRoot* b)
	{
		GCHandle handle = GCHandle.FromIntPtr(new IntPtr(*(long*)b));
		handle.Free();
		*(long*)b = 0L;
	}

	[System.Security.SecurityCritical]
	[System.Diagnostics.DebuggerStepThrough]
	internal static DataValuesPageProxyRoot* SetHandleTarget(DataValuesPageProxyRoot* b, DataValuesPage.delegate_proxy_type t)
	{
		GCHandle handle = GCHandle.FromIntPtr(new IntPtr(*(long*)b));
		handle.Target = t;
		return b;
	}

	/// <summary>
	/// Both proxy getters read the same handle; a target of another type makes the cast throw.
	/// </summary>
	[System.Security.SecuritySafeCritical]
	internal static DataValuesPage.delegate_proxy_type GetDataValuesProxy(DataValuesPageProxyRoot* b)
	{
		GCHandle handle = GCHandle.FromIntPtr(new IntPtr(*(long*)b));
		return (DataValuesPage.delegate_proxy_type)handle.Target;
	}

	[System.Security.SecuritySafeCritical]
	internal static DataValuesPage.delegate_proxy_type GetDataValuesProxyConst(DataValuesPageProxyRoot* b)
	{
		GCHandle handle = GCHandle.FromIntPtr(new IntPtr(*(long*)b));
		return (DataValuesPage.delegate_proxy_type)handle.Target;
	}

	/// <summary>
	/// Returns whatever GetManagedControl yields for this host, typed as the values property page.
	/// </summary>
	internal static BarTender.Managed.DataEntryItemValuesPropertyPage GetDataValuesPropertyPage(Microsoft.VisualC.MFC.DataValuesFormHost* b)
	{
		return GetManagedControl(b);
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool IsFormControl(DatePickerControlData* b)
	{
		return true;
	}

	/// <summary>
	/// Same create pattern with a 1736-byte block and InitDatePickerControlData.
	/// </summary>
	internal static CObject* CreateDatePickerControlData()
	{
		DatePickerControlData* memory = (DatePickerControlData*)@new(1736ul);
		DatePickerControlData* data = null;
		bool constructed = false;
		try
		{
			if (memory != null)
			{
				data = InitDatePickerControlData(memory);
			}
			constructed = true;
		}
		finally
		{
			if (!constructed)
			{
				___CxxCallUnwindDelDtor(&ReleaseNativeBuffer, memory);
			}
		}
		return (CObject*)data;
	}

	internal static CRuntimeClass* GetDatePickerBaseClass()
	{
		return GetObjectDataRuntimeClass();
	}

	/// <summary>
	/// Returns a fresh 1736-byte instance built the same way as CreateDatePickerControlData.
	/// </summary>
	internal static ObjectData* Clone(DatePickerControlData* b)
	{
		DatePickerControlData* memory = (DatePickerControlData*)@new(1736ul);
		DatePickerControlData* data = null;
		bool constructed = false;
		try
		{
			if (memory != null)
			{
				data = InitDatePickerControlData(memory);
			}
			constructed = true;
		}
		finally
		{
			if (!constructed)
			{
				___CxxCallUnwindDelDtor(&ReleaseNativeBuffer, memory);
			}
		}
		return (ObjectData*)data;
	}

	/// <summary>
	/// Same display-name rule again, with id 33218.
	/// </summary>
	internal static void GetDisplayProperties(DatePickerControlData* b, ObjectDisplayProperties* displayProperties)
	{
		GetObjectDisplayProperties((ObjectData*)b, displayProperties);
		if (UsesDefaultDisplayName(displayProperties))
		{
			SetDisplayNameId(displayProperties, 33218);
		}
	}

	internal static void CreateControlWindow(DatePickerControlData* b, CWnd* pParent)
	{
	}

	internal static int GetObjectTypeId(DatePickerControlData* b)
	{
		return 50;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool SupportsDataSource(DatePickerControlData* b)
	{
		return true;
	}

	internal static int GetDataFormatType(DatePickerControlData* b)
	{
		return 3;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool IsPrintable(DatePickerControlData* b)
	{
		return true;
	}

	internal static int GetHelpId(DatePickerControlData* b, int mode)
	{
		return 16040;
	}

	internal static int GetNameResourceId(DatePickerControlData* b)
	{
		return 5807;
	}

	internal static int GetObjectFlags(DatePickerControlData* b)
	{
		return 524289;
	}

	internal static int GetPropertiesHelpId(DatePickerControlData* b)
	{
		return 16039;
	}

	/// <summary>
	/// Unlike the calendar and checkbox, the date picker reports support for both border and fill.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool SupportsBorder(DatePickerControlData* b)
	{
		return true;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool SupportsFill(DatePickerControlData* b)
	{
		return true;
	}

	internal static int GetEditMode(DatePickerControlData* b, [MarshalAs(UnmanagedType.U1)] bool bCheckLock)
	{
		return 2;
	}

	internal static int GetPropertyPageMask(DatePickerControlData* b)
	{
		return 88616;
	}

	internal static ObjectData.SizeSupport GetSizeSupport(DatePickerControlData* b)
	{
		return ObjectData.SizeSupport.Resizable;
	}

	internal static uint GetControlStyle(DatePickerControlData* b)
	{
		return 267u;
	}

	/// <summary>
	/// Hands rubber-band dragging to the base ObjectView handler with the same start and current
	/// points.
	/// </summary>
	internal static void OnRubberBand(DialogView* b, CPoint* startPos, CPoint* currPos)
	{
		ObjectViewOnRubberBand((ObjectView*)b, startPos, currPos);
	}

	/// <summary>
	/// Calls AfxGetModuleState and discards its result, then sets a predefined system cursor loaded
	/// with a null module handle. The return value is the previous cursor reported by SetCursor,
	/// and pt is not used.
	/// </summary>
	internal static HICON__* SetRubberBandCursor(DialogView* b, UnitPoint* pt)
	{
		AfxGetModuleState();
		return SetCursor(LoadCursorW(0L, 32512L));
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool IsRubberBandScrollEnabled(DialogView* b)
	{
		return false;
	}
}
