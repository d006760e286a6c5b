/*
 * Connects native MFC-side objects to managed services through static helpers on the partial
 * Module1 class. The global data wrappers copy MFC strings into managed strings and answer
 * InvalidParameter for empty arguments. Most of the calls that change data then ask
 * GetLastAccessResult, which stores the client's last access result in a shared field, before
 * forwarding to the GlobalDataClient singleton. Several Alloc/Set/Get/Free groups let a native
 * struct hold a managed object by keeping a GCHandle's IntPtr in the struct's first pointer-sized
 * slot; the expected order is Alloc, then Set, any number of Gets, then one Free. The picker
 * sections answer control queries with constants or defer to prompt-entry helpers, and the other
 * helpers wrap BSTR, GDI+ path, message map and performance counter plumbing.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Security;
using System.Threading;
using BarTender.Managed;
using BarTender.Managed.GlobalData;
using Seagull.Forms.Controls;

internal partial class Module1
{
    #region Dropdown record picker

    /// <summary>
    /// The dropdown getters from here through IsDropdownReadOnly never dereference data and return
    /// the same constant for every dropdown picker, so changing a value here changes it for all of
    /// them.
    /// </summary>
    internal static unsafe int GetDropdownResourceIdA(DropdownRecordPickerControlData* data)
    {
        return 1031;
    }

    internal static unsafe int GetDropdownResourceIdB(DropdownRecordPickerControlData* data)
    {
        return 16049;
    }

    internal static unsafe bool IsDropdownEnabled(DropdownRecordPickerControlData* data)
    {
        return true;
    }

    internal static unsafe bool IsDropdownVisible(DropdownRecordPickerControlData* data)
    {
        return true;
    }

    /// <summary>
    /// bCheckLock is ignored: the result is 2 whether or not the lock is checked.
    /// </summary>
    internal static unsafe int GetDropdownStateFlags(DropdownRecordPickerControlData* data, bool bCheckLock)
    {
        return 2;
    }

    internal static unsafe int GetDropdownHelpId(DropdownRecordPickerControlData* data)
    {
        return 88724;
    }

    /// <summary>
    /// Dropdowns report width-only sizing, while GetRecordPickerSizeSupport reports SupportsAll for
    /// the plain record picker.
    /// </summary>
    internal static unsafe ObjectData.SizeSupport GetDropdownSizeSupport(DropdownRecordPickerControlData* data)
    {
        return ObjectData.SizeSupport.SupportsWidth;
    }

    internal static unsafe uint GetDropdownFlags(DropdownRecordPickerControlData* data)
    {
        return 257u;
    }

    internal static unsafe bool IsDropdownReadOnly(DropdownRecordPickerControlData* data)
    {
        return false;
    }

    /// <summary>
    /// The host pointer is reinterpreted as a CWnd pointer without conversion before going to the
    /// shared NotifyWindowChanged, so the host must begin with its window object.
    /// </summary>
    internal static unsafe void NotifyDropdownWindowChanged(Microsoft.VisualC.MFC.RecordPickerPageHost* host)
    {
        NotifyWindowChanged((CWnd*)host);
    }

    internal static unsafe void OnDropdownPageInitialized(DropdownRecordPickerPage* page)
    {
    }

    /// <summary>
    /// Allocates a normal GCHandle with no target and writes its IntPtr into the first
    /// pointer-sized slot of the native root. Until SetDelegateHandleTarget runs, the Get methods
    /// return null. Each Alloc needs exactly one FreeDelegateHandle, or the handle and whatever it
    /// later targets stay alive.
    /// </summary>
    [DebuggerStepThrough]
    [SecuritySafeCritical]
    internal static unsafe DropdownRecordPickerPageProxyRoot* AllocDelegateHandle(DropdownRecordPickerPageProxyRoot* handle)
    {
        *(IntPtr*)handle = GCHandle.ToIntPtr(GCHandle.Alloc(null));
        return handle;
    }

    [DebuggerStepThrough]
    [SecurityCritical]
    internal static unsafe void FreeDelegateHandle(DropdownRecordPickerPageProxyRoot* handle)
    {
        // Rebuilds the GCHandle from the stored IntPtr, so the slot must still hold the value that
        // AllocDelegateHandle wrote.
        GCHandle gcHandle = GCHandle.FromIntPtr(*(IntPtr*)handle);
        // After Free the slot is set to zero, so the native struct keeps no stale handle value;
        // any later Get or Set on it needs a fresh Alloc first.
        gcHandle.Free();
        *(IntPtr*)handle = IntPtr.Zero;
    }

    [SecurityCritical]
    [DebuggerStepThrough]
    internal static unsafe DropdownRecordPickerPageProxyRoot* SetDelegateHandleTarget(DropdownRecordPickerPageProxyRoot* handle, DropdownRecordPickerPage.delegate_proxy_type target)
    {
        // Replaces the target in place, keeping the same handle value in the slot; the previous
        // target is no longer kept alive by this handle.
        GCHandle gcHandle = GCHandle.FromIntPtr(*(IntPtr*)handle);
        gcHandle.Target = target;
        return handle;
    }

    [SecuritySafeCritical]
    internal static unsafe DropdownRecordPickerPage.delegate_proxy_type GetDelegateHandleTarget(DropdownRecordPickerPageProxyRoot* handle)
    {
        // The cast accepts null, so a handle that was allocated but never given a target returns
        // null here rather than throwing.
        GCHandle gcHandle = GCHandle.FromIntPtr(*(IntPtr*)handle);
        return (DropdownRecordPickerPage.delegate_proxy_type)gcHandle.Target;
    }

    [SecuritySafeCritical]
    internal static unsafe DropdownRecordPickerPage.delegate_proxy_type GetDelegateProxyTarget(DropdownRecordPickerPageProxyRoot* handle)
    {
        // Reads the same slot in the same way as GetDelegateHandleTarget, so both return the same
        // object.
        GCHandle gcHandle = GCHandle.FromIntPtr(*(IntPtr*)handle);
        return (DropdownRecordPickerPage.delegate_proxy_type)gcHandle.Target;
    }

    internal static unsafe RecordPickerPropertyPage GetRecordPickerPropertyPage(Microsoft.VisualC.MFC.RecordPickerPageHost* host)
    {
        return GetHostedRecordPickerPage(host);
    }

    #endregion

    /// <summary>
    /// The data exchange does nothing: no controls of this page are moved to or from pDX here.
    /// </summary>
    internal static unsafe void DoFormatOptionsDataExchange(FormatOptionsMetadataPage* page, CDataExchange* pDX)
    {
    }

    #region Global data

    /// <summary>
    /// An empty folder name returns InvalidParameter without contacting the client. Unlike the
    /// rename and move wrappers, this one does not check the last access result first.
    /// waitForRefresh is passed through unchanged.
    /// </summary>
    internal static unsafe EGlobalDataResult DeleteFolderAndContents(ATL.MfcString* folderName, bool waitForRefresh)
    {
        if (IsStringEmpty((ATL.MfcStringData*)folderName))
            return EGlobalDataResult.InvalidParameter;

        // new string(char*) copies characters up to the buffer's null terminator, so the client
        // gets an independent managed copy of the MFC string.
        return GlobalDataClient.Instance.DeleteFolderAndContents(new string(GetStringBuffer((ATL.MfcStringData*)folderName)), waitForRefresh);
    }

    internal static EGlobalDataResult IsDatastoreAvailable()
    {
        return GlobalDataClient.Instance.IsDatastoreAvailable(true);
    }

    internal static bool WaitForCacheManager()
    {
        return GlobalDataClient.Instance.WaitForCacheManagerResume();
    }

    internal static int GetFieldCount()
    {
        return GlobalDataClient.Instance.FieldCount;
    }

    /// <summary>
    /// The arguments are valid only when both names are non-empty and CompareString gives a nonzero
    /// result for the pair. A pair that CompareString reports as 0 is rejected with
    /// InvalidParameter before any client call.
    /// </summary>
    internal static unsafe EGlobalDataResult RenameReference(ATL.MfcString* oldName, ATL.MfcString* newName)
    {
        bool isValid = !IsStringEmpty((ATL.MfcStringData*)oldName)
            && !IsStringEmpty((ATL.MfcStringData*)newName)
            && CompareString(oldName, GetStringBuffer((ATL.MfcStringData*)newName)) != 0;
        if (!isValid)
            return EGlobalDataResult.InvalidParameter;

        // The access check comes after argument validation, so bad arguments report
        // InvalidParameter even while the datastore is unreachable; any other non-Success access
        // result is returned as is.
        EGlobalDataResult result = GetLastAccessResult();
        if (result != EGlobalDataResult.Success)
            return result;

        return GlobalDataClient.Instance.RenameReference(new string(GetStringBuffer((ATL.MfcStringData*)oldName)), new string(GetStringBuffer((ATL.MfcStringData*)newName)));
    }

    /// <summary>
    /// Only documentName is checked for emptiness; fieldsInUse is converted by ToStringList and
    /// passed on without a check here.
    /// </summary>
    internal static unsafe EGlobalDataResult RemoveDeadReferences(ATL.MfcString* documentName, CStringList* fieldsInUse)
    {
        if (IsStringEmpty((ATL.MfcStringData*)documentName))
            return EGlobalDataResult.InvalidParameter;

        EGlobalDataResult result = GetLastAccessResult();
        if (result != EGlobalDataResult.Success)
            return result;

        return GlobalDataClient.Instance.RemoveDeadReferences(new string(GetStringBuffer((ATL.MfcStringData*)documentName)), ToStringList(fieldsInUse));
    }

    /// <summary>
    /// With no arguments to validate, the access check is the only gate before the client call.
    /// </summary>
    internal static EGlobalDataResult RemoveAllReferences()
    {
        EGlobalDataResult result = GetLastAccessResult();
        if (result != EGlobalDataResult.Success)
            return result;

        return GlobalDataClient.Instance.RemoveAllReferences();
    }

    /// <summary>
    /// Like DeleteFolderAndContents, this rejects only an empty path and skips the access check.
    /// </summary>
    internal static unsafe EGlobalDataResult CreatePath(ATL.MfcString* pathName)
    {
        if (IsStringEmpty((ATL.MfcStringData*)pathName))
            return EGlobalDataResult.InvalidParameter;

        return GlobalDataClient.Instance.CreatePath(new string(GetStringBuffer((ATL.MfcStringData*)pathName)));
    }

    /// <summary>
    /// folderName is required, and at least one of the two paths must be non-empty. For example, an
    /// empty oldPath with a non-empty newPath and folder passes, and the empty oldPath reaches the
    /// client as an empty string. Empty folderName, or both paths empty, gives InvalidParameter.
    /// </summary>
    internal static unsafe EGlobalDataResult MoveFolder(ATL.MfcString* oldPath, ATL.MfcString* newPath, ATL.MfcString* folderName)
    {
        bool isValid = !IsStringEmpty((ATL.MfcStringData*)folderName)
            && (!IsStringEmpty((ATL.MfcStringData*)oldPath) || !IsStringEmpty((ATL.MfcStringData*)newPath));
        if (!isValid)
            return EGlobalDataResult.InvalidParameter;

        EGlobalDataResult result = GetLastAccessResult();
        if (result != EGlobalDataResult.Success)
            return result;

        return GlobalDataClient.Instance.MoveFolder(
            new string(GetStringBuffer((ATL.MfcStringData*)oldPath)),
            new string(GetStringBuffer((ATL.MfcStringData*)newPath)),
            new string(GetStringBuffer((ATL.MfcStringData*)folderName)));
    }

    internal static unsafe EGlobalDataResult RenameFolder(ATL.MfcString* fullPathToFolder, ATL.MfcString* newFolderName)
    {
        if (IsStringEmpty((ATL.MfcStringData*)fullPathToFolder) || IsStringEmpty((ATL.MfcStringData*)newFolderName))
            return EGlobalDataResult.InvalidParameter;

        EGlobalDataResult result = GetLastAccessResult();
        if (result != EGlobalDataResult.Success)
            return result;

        // The client instance and both managed strings are taken only after validation and the
        // access check have passed.
        GlobalDataClient client = GlobalDataClient.Instance;
        string folderPath = new string(GetStringBuffer((ATL.MfcStringData*)fullPathToFolder));
        string folderName = new string(GetStringBuffer((ATL.MfcStringData*)newFolderName));
        return client.RenameFolder(folderPath, folderName);
    }

    internal static int GetFolderCount()
    {
        return GlobalDataClient.Instance.FolderCount;
    }

    /// <summary>
    /// An empty name or, when testAccess is set, a failed access check both yield false. A false
    /// result therefore does not tell a missing field apart from an unreachable datastore.
    /// </summary>
    internal static unsafe bool FieldExists(ATL.MfcString* name, bool testAccess)
    {
        if (IsStringEmpty((ATL.MfcStringData*)name))
            return false;

        if (testAccess && GetLastAccessResult() != EGlobalDataResult.Success)
            return false;

        return GlobalDataClient.Instance.FieldExists(new string(GetStringBuffer((ATL.MfcStringData*)name)));
    }

    /// <summary>
    /// The worker starts only when the global data feature is not trial-restricted; otherwise
    /// nothing is wired up and no worker runs.
    /// </summary>
    internal static unsafe void StartGlobalDataWorker()
    {
        if (!IsTrialFeatureRestricted(TrialFeaturesManager.FeatureId.GlobalData))
        {
            // Wraps the native function pointer refreshCacheNotifyCallback in a managed delegate
            // of type DelegateRefreshGlobalDataFieldCacheNotify so the client can invoke native
            // code on cache refresh.
            Delegate callback = Marshal.GetDelegateForFunctionPointer(new IntPtr((void*)refreshCacheNotifyCallback), typeof(DelegateRefreshGlobalDataFieldCacheNotify));
            GlobalDataClient client = GlobalDataClient.Instance;
            // The callback is assigned before StartWorker, so it is already in place for the first
            // refresh the worker reports.
            client.OnCacheRefreshed = (DelegateRefreshGlobalDataFieldCacheNotify)callback;
            client.StartWorker();
        }
    }

    /// <summary>
    /// Stops the worker with no trial check, so it also runs when StartGlobalDataWorker skipped
    /// starting it.
    /// </summary>
    internal static void StopGlobalDataWorker()
    {
        GlobalDataClient.Instance.StopWorker();
    }

    /// <summary>
    /// Suspend and Resume only toggle the client's IsClientUpdateSuspended flag; they neither count
    /// nor nest, so one Resume clears any number of Suspends.
    /// </summary>
    internal static void SuspendClientUpdates()
    {
        GlobalDataClient.Instance.IsClientUpdateSuspended = true;
    }

    internal static void ResumeClientUpdates()
    {
        GlobalDataClient.Instance.IsClientUpdateSuspended = false;
    }

    /// <summary>
    /// Forwards to the five-argument overload with message 2648u, a null second argument and true
    /// as the last flag.
    /// </summary>
    internal static unsafe int GetErrorMessageForField(ATL.MfcString* globalDataFieldName, EGlobalDataResult error)
    {
        return GetErrorMessageForField(2648u, null, globalDataFieldName, error, true);
    }

    /// <summary>
    /// Maps a result code to a message id, choosing between two ids where useRepositoryMessage
    /// matters. For example, ServiceUnavailable gives 16537 when it is true and 16558 when false.
    /// FolderAlreadyExists, FolderNotFound and FieldNotFound ignore the flag.
    /// </summary>
    internal static uint GetErrorMessageId(EGlobalDataResult errorCode, bool useRepositoryMessage)
    {
        switch (errorCode)
        {
            case EGlobalDataResult.ServiceUnavailable:
                return useRepositoryMessage ? 16537u : 16558u;
            case EGlobalDataResult.DatabaseVersionNotSupported:
                return useRepositoryMessage ? 16539u : 16534u;
            case EGlobalDataResult.FolderAlreadyExists:
                return 16553u;
            case EGlobalDataResult.FolderNotFound:
                return 16554u;
            case EGlobalDataResult.FieldAlreadyExists:
                return useRepositoryMessage ? 2044u : 16547u;
            case EGlobalDataResult.FieldNotFound:
                return 16548u;
            case EGlobalDataResult.AccessDenied:
                return useRepositoryMessage ? 2043u : 16549u;
            case EGlobalDataResult.ConnectionFailed:
                return useRepositoryMessage ? 16533u : 16534u;
            // Any code not listed, including Success and Unknown, falls back to 2046 or 7378.
            default:
                return useRepositoryMessage ? 2046u : 7378u;
        }
    }

    /// <summary>
    /// Checks isConnected before each sleep and returns at the first true. With retries = 3 it
    /// checks three times and sleeps three times, returning false after the last sleep without a
    /// final check. A retries of zero or less returns false immediately.
    /// </summary>
    internal static bool WaitUntilConnected(int retries, uint sleepTime)
    {
        for (int attempt = 0; attempt < retries; attempt++)
        {
            if (isConnected)
                return true;
            Sleep(sleepTime);
        }
        return false;
    }

    /// <summary>
    /// Refreshes the shared lastGlobalDataResult field from the client and returns it. The wrappers
    /// above use this as their gate before changing global data.
    /// </summary>
    internal static EGlobalDataResult GetLastAccessResult()
    {
        GlobalDataClient client = GlobalDataClient.Instance;
        lastGlobalDataResult = client.LastAccessResult;
        // An Unknown result means no access has been recorded yet, so the datastore is probed once
        // to produce a real result.
        if (lastGlobalDataResult == EGlobalDataResult.Unknown)
            GlobalDataClient.Instance.IsDatastoreAvailable(true);
        // Re-reads after the possible probe, so the returned value reflects that probe rather than
        // the earlier Unknown.
        lastGlobalDataResult = client.LastAccessResult;
        return lastGlobalDataResult;
    }

    internal static bool EnableConnectionChangeNotify()
    {
        return GlobalDataClient.Instance.TestAndSetConnectionChangeNotify();
    }

    internal static EGlobalDataResult IsSupportedByDatabaseVersion()
    {
        return GlobalDataClient.Instance.IsSupportedByCurrentDatabaseVersion();
    }

    #endregion

    /// <summary>
    /// request is ignored; every call is handled the same way by HandleHeaderViewRequest.
    /// </summary>
    internal static unsafe void ProcessHandleRequest(HeaderView* view, int request)
    {
        HandleHeaderViewRequest(view);
    }

    /// <summary>
    /// page is ignored; the same class-level message map is returned for any instance.
    /// </summary>
    internal static unsafe AFX_MSGMAP* GetGlobalDataFieldPageMessageMap(GlobalDataFieldPage* page)
    {
        return GetGlobalDataFieldPageThisMessageMap();
    }

    /// <summary>
    /// MFC's CRect derives from RECT with no added fields, so reinterpreting the pointer gives the
    /// same memory as a tagRECT.
    /// </summary>
    internal static unsafe tagRECT* ToRectPointer(CRect* rect)
    {
        return (tagRECT*)rect;
    }

    internal static unsafe AFX_MSGMAP* GetImageCapturePageMessageMap(ImageCapturePage* page)
    {
        return GetImageCapturePageThisMessageMap();
    }

    #region Image capture settings handle

    /// <summary>
    /// Same handle lifecycle as the delegate handles above, here holding an ImageCaptureSettings:
    /// Alloc with no target, Set, Get, then exactly one Free.
    /// </summary>
    [SecuritySafeCritical]
    [DebuggerStepThrough]
    internal static unsafe ImageCaptureSettingsRoot* AllocImageSettingsHandle(ImageCaptureSettingsRoot* handle)
    {
        *(IntPtr*)handle = GCHandle.ToIntPtr(GCHandle.Alloc(null));
        return handle;
    }

    [DebuggerStepThrough]
    [SecurityCritical]
    internal static unsafe void FreeImageSettingsHandle(ImageCaptureSettingsRoot* handle)
    {
        // The slot must still hold the value written by AllocImageSettingsHandle; after Free it is
        // zeroed.
        GCHandle gcHandle = GCHandle.FromIntPtr(*(IntPtr*)handle);
        gcHandle.Free();
        *(IntPtr*)handle = IntPtr.Zero;
    }

    [SecurityCritical]
    [DebuggerStepThrough]
    internal static unsafe ImageCaptureSettingsRoot* SetImageSettingsHandleTarget(ImageCaptureSettingsRoot* handle, ImageCaptureSettings target)
    {
        GCHandle gcHandle = GCHandle.FromIntPtr(*(IntPtr*)handle);
        gcHandle.Target = target;
        return handle;
    }

    [SecuritySafeCritical]
    internal static unsafe ImageCaptureSettings GetImageSettingsHandleTarget(ImageCaptureSettingsRoot* handle)
    {
        // Returns null until SetImageSettingsHandleTarget has stored a target.
        GCHandle gcHandle = GCHandle.FromIntPtr(*(IntPtr*)handle);
        return (ImageCaptureSettings)gcHandle.Target;
    }

    #endregion

    internal static unsafe AFX_MSGMAP* GetLabelRevisionLogMessageMap(LabelFormatRevisionLogDialog* dialog)
    {
        return GetLabelRevisionLogThisMessageMap();
    }

    internal static unsafe void NotifyRevisionWindowChanged(Microsoft.VisualC.MFC.RevisionLogControlHost* host)
    {
        NotifyWindowChanged((CWnd*)host);
    }

    #region BSTR helpers

    /// <summary>
    /// Reads the CComBSTR's first pointer-sized field, which is its BSTR, so the result is the raw
    /// wide-character buffer and not a copy.
    /// </summary>
    internal static unsafe char* GetBstrPointer(ATL.CComBSTR* bstr)
    {
        return *(char**)bstr;
    }

    /// <summary>
    /// Measures the string with lstrlenW, which counts characters before the terminator, and hands
    /// that length to the three-argument overload.
    /// </summary>
    internal static unsafe int SetBstrFromWideString(ATL.CComBSTR* bstr, char* lpsz)
    {
        int length = lstrlenW(lpsz);
        return SetBstrFromWideString(bstr, lpsz, length);
    }

    /// <summary>
    /// Frees the BSTR the CComBSTR holds through SysFreeString.
    /// </summary>
    internal static unsafe void FreeBstr(ATL.CComBSTR* bstr)
    {
        SysFreeString(*(char**)bstr);
    }

    #endregion

    /// <summary>
    /// A null list is ignored. Each call appends both names again, so calling twice on one list
    /// leaves duplicates.
    /// </summary>
    internal static void AddRequiredInterfaceNames(List<string> pNameList)
    {
        if (pNameList != null)
        {
            pNameList.Add("IFormat");
            pNameList.Add("IApplication");
        }
    }

    #region Performance counters

    /// <summary>
    /// Each added counter is a 32-bit item count, NumberOfItems32, under the given name and help
    /// text.
    /// </summary>
    internal static void AddCounterCreationData(CounterCreationDataCollection counters, string counterName, string commandHelpText)
    {
        CounterCreationData counterData = new CounterCreationData();
        counterData.CounterName = counterName;
        counterData.CounterHelp = commandHelpText;
        counterData.CounterType = PerformanceCounterType.NumberOfItems32;
        counters.Add(counterData);
    }

    /// <summary>
    /// Same handle lifecycle as the other groups, here for a PerformanceCounter; this variant
    /// starts with a null target.
    /// </summary>
    [SecuritySafeCritical]
    [DebuggerStepThrough]
    internal static unsafe PerformanceCounterRoot* AllocPerformanceCounterHandle(PerformanceCounterRoot* handle)
    {
        *(IntPtr*)handle = GCHandle.ToIntPtr(GCHandle.Alloc(null));
        return handle;
    }

    /// <summary>
    /// Allocates the handle already pointing at target, so no separate
    /// SetPerformanceCounterHandleTarget call is needed; it still needs one
    /// FreePerformanceCounterHandle.
    /// </summary>
    internal static unsafe PerformanceCounterRoot* AllocPerformanceCounterHandleWithTarget(PerformanceCounterRoot* handle, PerformanceCounter target)
    {
        *(IntPtr*)handle = GCHandle.ToIntPtr(GCHandle.Alloc(target));
        return handle;
    }

    [DebuggerStepThrough]
    [SecurityCritical]
    internal static unsafe void FreePerformanceCounterHandle(PerformanceCounterRoot* handle)
    {
        // The slot must hold a value from one of the two Alloc methods above; it is zeroed after
        // Free.
        GCHandle gcHandle = GCHandle.FromIntPtr(*(IntPtr*)handle);
        gcHandle.Free();
        *(IntPtr*)handle = IntPtr.Zero;
    }

    [SecurityCritical]
    [DebuggerStepThrough]
    internal static unsafe PerformanceCounterRoot* SetPerformanceCounterHandleTarget(PerformanceCounterRoot* handle, PerformanceCounter target)
    {
        GCHandle gcHandle = GCHandle.FromIntPtr(*(IntPtr*)handle);
        gcHandle.Target = target;
        return handle;
    }

    [SecuritySafeCritical]
    internal static unsafe PerformanceCounter GetPerformanceCounterHandleTarget(PerformanceCounterRoot* handle)
    {
        GCHandle gcHandle = GCHandle.FromIntPtr(*(IntPtr*)handle);
        return (PerformanceCounter)gcHandle.Target;
    }

    /// <summary>
    /// Reads the slot exactly as GetPerformanceCounterHandleTarget does, so both return the same
    /// counter.
    /// </summary>
    [SecuritySafeCritical]
    internal static unsafe PerformanceCounter GetPerformanceCounterFromHandle(PerformanceCounterRoot* handle)
    {
        GCHandle gcHandle = GCHandle.FromIntPtr(*(IntPtr*)handle);
        return (PerformanceCounter)gcHandle.Target;
    }

    /// <summary>
    /// Same handle lifecycle for a managed string held by a NativeModuleHandle struct; it starts
    /// with a null target.
    /// </summary>
    [SecuritySafeCritical]
    [DebuggerStepThrough]
    internal static unsafe NativeModuleHandle* AllocStringHandle(NativeModuleHandle* handle)
    {
        *(IntPtr*)handle = GCHandle.ToIntPtr(GCHandle.Alloc(null));
        return handle;
    }

    [SecurityCritical]
    [DebuggerStepThrough]
    internal static unsafe void FreeStringHandle(NativeModuleHandle* handle)
    {
        GCHandle gcHandle = GCHandle.FromIntPtr(*(IntPtr*)handle);
        gcHandle.Free();
        *(IntPtr*)handle = IntPtr.Zero;
    }

    [DebuggerStepThrough]
    [SecurityCritical]
    internal static unsafe NativeModuleHandle* SetStringHandleTarget(NativeModuleHandle* handle, string target)
    {
        GCHandle gcHandle = GCHandle.FromIntPtr(*(IntPtr*)handle);
        gcHandle.Target = target;
        return handle;
    }

    [SecuritySafeCritical]
    internal static unsafe string GetStringHandleTarget(NativeModuleHandle* handle)
    {
        GCHandle gcHandle = GCHandle.FromIntPtr(*(IntPtr*)handle);
        return (string)gcHandle.Target;
    }

    /// <summary>
    /// Same handle lifecycle, holding a Mutex. Freeing the handle only releases the GCHandle and
    /// does not dispose the Mutex.
    /// </summary>
    [SecuritySafeCritical]
    [DebuggerStepThrough]
    internal static unsafe MutexRoot* AllocMutexHandle(MutexRoot* handle)
    {
        *(IntPtr*)handle = GCHandle.ToIntPtr(GCHandle.Alloc(null));
        return handle;
    }

    [DebuggerStepThrough]
    [SecurityCritical]
    internal static unsafe void FreeMutexHandle(MutexRoot* handle)
    {
        GCHandle gcHandle = GCHandle.FromIntPtr(*(IntPtr*)handle);
        gcHandle.Free();
        *(IntPtr*)handle = IntPtr.Zero;
    }

    [DebuggerStepThrough]
    [SecurityCritical]
    internal static unsafe MutexRoot* SetMutexHandleTarget(MutexRoot* handle, Mutex target)
    {
        GCHandle gcHandle = GCHandle.FromIntPtr(*(IntPtr*)handle);
        gcHandle.Target = target;
        return handle;
    }

    [SecuritySafeCritical]
    internal static unsafe Mutex GetMutexHandleTarget(MutexRoot* handle)
    {
        GCHandle gcHandle = GCHandle.FromIntPtr(*(IntPtr*)handle);
        return (Mutex)gcHandle.Target;
    }

    /// <summary>
    /// Same handle lifecycle, holding a dictionary of performance counters keyed by name.
    /// </summary>
    [DebuggerStepThrough]
    [SecuritySafeCritical]
    internal static unsafe CounterDictionaryRoot* AllocCounterDictionaryHandle(CounterDictionaryRoot* handle)
    {
        *(IntPtr*)handle = GCHandle.ToIntPtr(GCHandle.Alloc(null));
        return handle;
    }

    [DebuggerStepThrough]
    [SecurityCritical]
    internal static unsafe void FreeCounterDictionaryHandle(CounterDictionaryRoot* handle)
    {
        GCHandle gcHandle = GCHandle.FromIntPtr(*(IntPtr*)handle);
        gcHandle.Free();
        *(IntPtr*)handle = IntPtr.Zero;
    }

    [DebuggerStepThrough]
    [SecurityCritical]
    internal static unsafe CounterDictionaryRoot* SetCounterDictionaryHandleTarget(CounterDictionaryRoot* handle, Dictionary<string, PerformanceCounter> target)
    {
        GCHandle gcHandle = GCHandle.FromIntPtr(*(IntPtr*)handle);
        gcHandle.Target = target;
        return handle;
    }

    [SecuritySafeCritical]
    internal static unsafe Dictionary<string, PerformanceCounter> GetCounterDictionaryHandleTarget(CounterDictionaryRoot* handle)
    {
        GCHandle gcHandle = GCHandle.FromIntPtr(*(IntPtr*)handle);
        return (Dictionary<string, PerformanceCounter>)gcHandle.Target;
    }

    /// <summary>
    /// Register, unregister and create each forward to a single helper, with no checks added here.
    /// </summary>
    internal static void RegisterPerformanceCounters()
    {
        InstallPerformanceCounterCategory();
    }

    internal static void UnregisterPerformanceCounters()
    {
        RemovePerformanceCounterCategory();
    }

    internal static unsafe void CreatePerformanceCounters()
    {
        CreatePerformanceCounterInstances();
    }

    #endregion

    /// <summary>
    /// Reads the native GDI+ path handle from the wrapper's first pointer-sized field and deletes
    /// it with GdipDeletePath.
    /// </summary>
    internal static unsafe void DeleteGraphicsPath(Gdiplus.GraphicsPath* path)
    {
        GdipDeletePath(*(IntPtr*)path);
    }

    #region Record picker

    /// <summary>
    /// Always reports support; data is not read.
    /// </summary>
    internal static unsafe bool IsRecordPickerSupported(RecordPickerControlData* data)
    {
        return true;
    }

    /// <summary>
    /// Allocates 1840 bytes with the native new operator and builds a RecordPickerControlData in
    /// them; an allocation that returns null makes this return null.
    /// </summary>
    internal static unsafe CObject* CreateRecordPickerControl()
    {
        RecordPickerControlData* data = (RecordPickerControlData*)@new(1840ul);
        if (data == null)
            return null;

        try
        {
            // The constructor runs in place on the raw buffer and returns the object, which is
            // handed back as a CObject pointer.
            return (CObject*)ConstructRecordPickerControlData(data);
        }
        catch
        {
            // If construction throws, the raw buffer is released before rethrowing, so a failed
            // construction does not leak the allocation.
            ReleaseNativeBuffer(data);
            throw;
        }
    }

    internal static unsafe CRuntimeClass* GetRecordPickerRuntimeClass()
    {
        return GetRecordPickerClassInfo();
    }

    /// <summary>
    /// Allocates and constructs a new RecordPickerControlData with the same size, null handling and
    /// cleanup on failure as CreateRecordPickerControl, returning it as ObjectData.
    /// </summary>
    internal static unsafe ObjectData* CreateRecordPickerControlCopy(RecordPickerControlData* source)
    {
        RecordPickerControlData* data = (RecordPickerControlData*)@new(1840ul);
        if (data == null)
            return null;

        try
        {
            return (ObjectData*)ConstructRecordPickerControlData(data);
        }
        catch
        {
            ReleaseNativeBuffer(data);
            throw;
        }
    }

    internal static unsafe bool IsRecordPickerLocked(RecordPickerControlData* data)
    {
        // The base prompt-entry check runs first, but its result counts only while the record
        // picker feature is not trial-restricted; a restricted one reports false.
        bool isLocked = PromptEntryCanUseFeatures((PromptEntryControlData*)data);
        if (IsTrialFeatureRestricted(TrialFeaturesManager.FeatureId.RecordPicker, uint.MaxValue))
            return false;
        return isLocked;
    }

    internal static unsafe bool CheckRecordPickerEdition(RecordPickerControlData* data, uint nTestEdition)
    {
        // A trial restriction on the record picker reports a restricted feature for any edition;
        // otherwise the prompt-entry edition rule decides.
        if (IsTrialFeatureRestricted(TrialFeaturesManager.FeatureId.RecordPicker, nTestEdition))
            return true;
        return PromptEntryUsesRestrictedFeature((PromptEntryControlData*)data, nTestEdition);
    }

    /// <summary>
    /// Base display properties are filled first; the name id 33230 is applied only when the name is
    /// still the default, so a name chosen elsewhere is kept.
    /// </summary>
    internal static unsafe void ApplyRecordPickerDisplayProperties(RecordPickerControlData* data, ObjectDisplayProperties* displayProperties)
    {
        GetObjectDisplayProperties((ObjectData*)data, displayProperties);
        if (UsesDefaultDisplayName(displayProperties))
            SetDisplayNameId(displayProperties, 33230);
    }

    internal static unsafe void OnRecordPickerCreate(RecordPickerControlData* data, CWnd* pParent)
    {
    }

    /// <summary>
    /// The record picker getters from here through IsRecordPickerDirty, apart from
    /// SetRecordPickerGuid, return constants without reading data.
    /// </summary>
    internal static unsafe int GetRecordPickerFlags(RecordPickerControlData* data)
    {
        return 63;
    }

    internal static unsafe bool IsRecordPickerEnabled(RecordPickerControlData* data)
    {
        return true;
    }

    internal static unsafe bool IsRecordPickerHidden(RecordPickerControlData* data)
    {
        return false;
    }

    internal static unsafe int GetRecordPickerTypeId(RecordPickerControlData* data)
    {
        return 3;
    }

    internal static unsafe bool IsRecordPickerResizable(RecordPickerControlData* data)
    {
        return true;
    }

    /// <summary>
    /// mode is ignored; every mode gets the same command id.
    /// </summary>
    internal static unsafe int GetRecordPickerCommandId(RecordPickerControlData* data, int mode)
    {
        return 16048;
    }

    /// <summary>
    /// GUID handling is delegated unchanged to the prompt-entry base for this index.
    /// </summary>
    internal static unsafe void SetRecordPickerGuid(RecordPickerControlData* data, _GUID* rGuid, int index)
    {
        PromptEntrySetGuid((PromptEntryControlData*)data, rGuid, index);
    }

    internal static unsafe int GetRecordPickerHelpId(RecordPickerControlData* data)
    {
        return 5822;
    }

    internal static unsafe int GetRecordPickerResourceId(RecordPickerControlData* data)
    {
        return 1030;
    }

    internal static unsafe int GetRecordPickerMessageId(RecordPickerControlData* data)
    {
        return 16047;
    }

    internal static unsafe bool IsRecordPickerVisible(RecordPickerControlData* data)
    {
        return true;
    }

    internal static unsafe bool IsRecordPickerActive(RecordPickerControlData* data)
    {
        return true;
    }

    /// <summary>
    /// bCheckLock is ignored, matching GetDropdownStateFlags, which also returns 2.
    /// </summary>
    internal static unsafe int GetRecordPickerStateFlags(RecordPickerControlData* data, bool bCheckLock)
    {
        return 2;
    }

    internal static unsafe int GetRecordPickerPromptId(RecordPickerControlData* data)
    {
        return 88724;
    }

    internal static unsafe ObjectData.SizeSupport GetRecordPickerSizeSupport(RecordPickerControlData* data)
    {
        return ObjectData.SizeSupport.SupportsAll;
    }

    internal static unsafe ObjectData.SizeMode GetRecordPickerSizeMode(RecordPickerControlData* data)
    {
        return ObjectData.SizeMode.Default;
    }

    internal static unsafe bool IsRecordPickerDirty(RecordPickerControlData* data)
    {
        return false;
    }

    internal static unsafe void OnRecordPickerPageInitialized(RecordPickerPage* page)
    {
    }

    /// <summary>
    /// Same handle lifecycle for record picker page delegates: Alloc with no target, Set, then
    /// exactly one Free.
    /// </summary>
    [DebuggerStepThrough]
    [SecuritySafeCritical]
    internal static unsafe RecordPickerPageProxyRoot* AllocRecordPickerHandle(RecordPickerPageProxyRoot* handle)
    {
        *(IntPtr*)handle = GCHandle.ToIntPtr(GCHandle.Alloc(null));
        return handle;
    }

    [DebuggerStepThrough]
    [SecurityCritical]
    internal static unsafe void FreeRecordPickerHandle(RecordPickerPageProxyRoot* handle)
    {
        // The slot must hold the value written by AllocRecordPickerHandle; it is zeroed after
        // Free.
        GCHandle gcHandle = GCHandle.FromIntPtr(*(IntPtr*)handle);
        gcHandle.Free();
        *(IntPtr*)handle = IntPtr.Zero;
    }

    [SecurityCritical]
    [DebuggerStepThrough]
    internal static unsafe RecordPickerPageProxyRoot* SetRecordPickerHandleTarget(RecordPickerPageProxyRoot* handle, RecordPickerPage.delegate_proxy_type target)
    {
        // Replaces the target in place, keeping the same handle value in the native slot.
        GCHandle gcHandle = GCHandle.FromIntPtr(*(IntPtr*)handle);
        gcHandle.Target = target;
        return handle;
    }

    #endregion
}
