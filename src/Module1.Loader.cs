/*
 * Runtime support for a mixed native and managed module. It keeps GC handles inside native 64-bit
 * cells and slots. It counts module loads and tears the module down on unload or on a failed load.
 * It guards a loader scope with a depth counter and a lock. A load records a failure message for
 * each stage, increments s_moduleLoadCount and runs InitializeModule; the unload and failed-load
 * paths decrement that count and uninitialize only when it reaches zero. Exit lists are allocated
 * here behind an encoded start pointer, and ResolveMethodPointer turns metadata tokens into
 * callable function pointers.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
using System.Runtime.InteropServices;
using System.Threading;
using Seagull.Editors.Script;

internal partial class Module1
{
  [System.Diagnostics.DebuggerStepThrough]
  [System.Security.SecurityCritical]
  internal static unsafe void ReleaseHandleCell(HandleCell* b)
  {
    // The cell holds a GCHandle stored as a 64-bit integer; it is rebuilt, freed, and the cell
    // zeroed so it no longer refers to the freed handle.
    nint num = new IntPtr((void*) *(long*) b);
    GCHandle gcHandle = (GCHandle) num;
    gcHandle.Free();
    *(long*) b = 0L;
  }

  [System.Diagnostics.DebuggerStepThrough]
  [System.Security.SecurityCritical]
  internal static unsafe HandleCell* SetHandleCellTarget(HandleCell* b, ScriptEditor t)
  {
    // Retargets the existing handle in place and returns the same cell pointer, so calls can be
    // chained.
    nint num = new IntPtr((void*) *(long*) b);
    GCHandle gcHandle1 = (GCHandle) num;
    gcHandle1.Target = t;
    return b;
  }

  [System.Diagnostics.DebuggerStepThrough]
  [System.Security.SecuritySafeCritical]
  internal static unsafe HandleSlot* AllocHandleSlot(HandleSlot* b)
  {
    *(long*) b = (long) ((IntPtr) GCHandle.Alloc(null)).ToPointer();
    return b;
  }

  [System.Security.SecurityCritical]
  [System.Diagnostics.DebuggerStepThrough]
  internal static unsafe void ReleaseHandleSlot(HandleSlot* b)
  {
    nint num = new IntPtr((void*) *(long*) b);
    GCHandle gcHandle = (GCHandle) num;
    gcHandle.Free();
    *(long*) b = 0L;
  }

  [System.Diagnostics.DebuggerStepThrough]
  [System.Security.SecurityCritical]
  internal static unsafe HandleSlot* SetHandleSlotTarget(HandleSlot* b, ScriptEditorDialog.delegate_proxy_type t)
  {
    nint num = new IntPtr((void*) *(long*) b);
    GCHandle gcHandle = (GCHandle) num;
    gcHandle.Target = t;
    return b;
  }

  [System.Security.SecuritySafeCritical]
  internal static unsafe ScriptEditorDialog.delegate_proxy_type GetDelegateProxy(HandleSlot* b)
  {
    nint num = new IntPtr((void*) *(long*) b);
    GCHandle gcHandle = (GCHandle) num;
    // The cast expects a target set by SetHandleSlotTarget; a slot with no target yields null.
    return (ScriptEditorDialog.delegate_proxy_type) gcHandle.Target;
  }

  [System.Security.SecuritySafeCritical]
  internal static unsafe ScriptEditorDialog.delegate_proxy_type GetDelegateProxyFromSlot(HandleSlot* b)
  {
    // Same lookup as GetDelegateProxy.
    nint num = new IntPtr((void*) *(long*) b);
    GCHandle gcHandle = (GCHandle) num;
    return (ScriptEditorDialog.delegate_proxy_type) gcHandle.Target;
  }

  internal static unsafe void ReleaseEngine(ScriptEditorEngine* b)
  {
  }

  [return: MarshalAs(UnmanagedType.U1)]
  internal static bool ShouldSkipNativeShutdown()
  {
    // Skips when the dllmain reason reads as -1 or the vcclrit reason does not; otherwise it skips
    // for every dllmain reason except 0 and 1. Example: reasons 1 and -1 give false, reasons 2 and
    // -1 give true.
    if ((int) Module1.__native_dllmain_reason == -1 || (int) Module1.__native_vcclrit_reason != -1)
      return true;
    return Module1.__native_dllmain_reason != 1U && Module1.__native_dllmain_reason != 0U;
  }

  internal static void ThrowNestedLoadFailure(System.Exception innerException, System.Exception nestedException)
  {
    throw new ModuleLoadExceptionHandlerException("A nested exception occurred after the primary exception that caused the C++ module to fail to load.\n", innerException, nestedException);
  }

  internal static void ThrowLoadFailure(string errorMessage)
  {
    throw new ModuleLoadException(errorMessage);
  }

  internal static void ThrowLoadFailure(string errorMessage, System.Exception innerException)
  {
    throw new ModuleLoadException(errorMessage, innerException);
  }

  internal static void AddUninitializeHandler(System.EventHandler handler)
  {
    ModuleUninitializer._ModuleUninitializer.AddHandler(handler);
  }

  [System.Security.SecuritySafeCritical]
  internal static unsafe int KeepCookieAlive(void* cookie)
  {
    GC.KeepAlive(int.MaxValue);
    return 0;
  }

  [return: MarshalAs(UnmanagedType.U1)]
  [System.Security.SecuritySafeCritical]
  internal static bool IsNativeStartupPending()
  {
    // Either half is enough: managed init required and not done, or native init required, not
    // done, with native startup still uninitialized.
    return Module1.RequiresManagedInit() && !Module1.s_managedInitDone || Module1.RequiresNativeInit() && !Module1.s_nativeInitDone && Module1.__native_startup_state == __enative_startup_state.__uninitialized;
  }

  [return: MarshalAs(UnmanagedType.U1)]
  internal static bool IsNativeInitialized()
  {
    return Module1.s_nativeInitialized;
  }

  internal static void ResetUnloadCounter()
  {
    Module1.s_unloadCounter = 0U;
  }

  internal static void ResetUnloadGate()
  {
    Module1.s_unloadGate = 0;
  }

  internal static void ClearDllFlag()
  {
    Module1.s_dllFlag = false;
  }

  internal static void ResetDllMainState()
  {
    Module1.s_dllMainState = Progress.State.NotStarted;
  }

  internal static void ResetVcclrItState()
  {
    Module1.s_vcclrItState = Progress.State.NotStarted;
  }

  internal static void ResetProcessStartupState()
  {
    Module1.s_processStartupState = Progress.State.NotStarted;
  }

  internal static void ResetThreadStartupState()
  {
    Module1.s_threadStartupState = Progress.State.NotStarted;
  }

  [System.Security.SecurityCritical]
  internal static unsafe void OnDefaultAppDomainInitFailed(LanguageSupport* b)
  {
    // Records this stage's failure message first, so a later load failure is reported with it
    // through GetStringHandleTarget.
    Module1.SetStringHandleTarget((NativeModuleHandle*) b, "The C++ module failed to load while attempting to initialize the default appdomain.\n");
    Module1.InitializeDefaultAppDomain();
  }

  [System.Diagnostics.DebuggerStepThrough]
  [System.Security.SecurityCritical]
  internal static unsafe void RegisterUnloadEvents(LanguageSupport* b)
  {
    Module1.SetStringHandleTarget((NativeModuleHandle*) b, "The C++ module failed to load during registration for the unload events.\n");
    // Unload events go to OnUnloadEvent, which decides whether the module is torn down.
    Module1.AddUninitializeHandler(new System.EventHandler(Module1.OnUnloadEvent));
  }

  [System.Security.SecurityCritical]
  internal static void RunAppExitCallback()
  {
    Module1._app_exit_callback();
  }

  [System.Security.SecurityCritical]
  internal static unsafe int OnProcessExit(void* cookie)
  {
    Module1._exit_callback();
    // Clears both init flags; _cexit runs and the native startup state is reset only when this
    // module owns native startup.
    Module1.s_managedInitDone = false;
    if (Module1.s_nativeStartupOwned)
    {
      Module1._cexit();
      Module1.__native_startup_state = __enative_startup_state.__uninitialized;
      Module1.s_nativeStartupOwned = false;
    }
    Module1.s_nativeInitDone = false;
    return 0;
  }

  [System.Runtime.ConstrainedExecution.ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
  [System.Runtime.ConstrainedExecution.PrePrepareMethod]
  [System.Security.SecurityCritical]
  internal static void OnUnloadEvent(object source, System.EventArgs arguments)
  {
    // Nothing happens while the unload counter is zero.
    if (Module1.s_unloadCounter <= 0U)
      return;
    // The gate becomes 1 on the first call, so only one unload event runs teardown; later events
    // return without decrementing the load count again.
    if (Interlocked.Exchange(ref Module1.s_unloadGate, 1) == 0)
    {
      // Example: with two loads counted, the count drops to 1, the exit callback runs and the
      // module stays initialized; only the decrement that reaches 0 uninitializes.
      bool flag = Interlocked.Decrement(ref Module1.s_moduleLoadCount) == 0L;
      Module1.RunAppExitCallback();
      if (!flag)
        return;
      Module1.UninitializeModule();
    }
    else
      return;
  }

  [System.Diagnostics.DebuggerStepThrough]
  [System.Runtime.ConstrainedExecution.ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
  [System.Security.SecurityCritical]
  internal static unsafe void FinishFailedLoad(LanguageSupport* b, System.Exception innerException)
  {
    try
    {
      // Undoes the increment made by LoadNativeModule, with the same teardown rule as
      // OnUnloadEvent.
      bool flag = (int) Interlocked.Decrement(ref Module1.s_moduleLoadCount) == 0;
      Module1.RunAppExitCallback();
      if (!flag)
        return;
      Module1.UninitializeModule();
    }
    catch (System.Exception ex)
    {
      // A failure during cleanup is thrown as a nested exception that also carries the original
      // load failure.
      Module1.ThrowNestedLoadFailure(innerException, ex);
    }
    catch
    {
      Module1.ThrowNestedLoadFailure(innerException, (System.Exception) null);
    }
  }

  [System.Security.SecurityCritical]
  internal static unsafe LanguageSupport* EnterNativeModule(LanguageSupport* b)
  {
    Module1.AllocStringHandle((NativeModuleHandle*) b);
    return b;
  }

  [System.Security.SecurityCritical]
  internal static unsafe void LeaveNativeModule(LanguageSupport* b)
  {
    Module1.FreeStringHandle((NativeModuleHandle*) b);
  }

  [System.Diagnostics.DebuggerStepThrough]
  [System.Runtime.ConstrainedExecution.ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
  [System.Security.SecurityCritical]
  internal static unsafe void LoadNativeModule(LanguageSupport* b)
  {
    bool flag = false;
    // The increment and flag sit in the finally of an empty try inside a constrained region, so
    // they happen together even if the thread is interrupted, and flag is true exactly when the
    // count was raised.
    RuntimeHelpers.PrepareConstrainedRegions();
    try
    {
      Module1.SetStringHandleTarget((NativeModuleHandle*) b, "The C++ module failed to load.\n");
      RuntimeHelpers.PrepareConstrainedRegions();
      try
      {
      }
      finally
      {
        Interlocked.Increment(ref Module1.s_moduleLoadCount);
        flag = true;
      }
      Module1.InitializeModule(b);
    }
    catch (System.Exception ex1)
    {
      // Only a counted load is rolled back; then the failure is rethrown as a load exception whose
      // text is the message set for the stage that failed.
      if (flag)
        Module1.FinishFailedLoad(b, ex1);
      Module1.ThrowLoadFailure(Module1.GetStringHandleTarget((NativeModuleHandle*) b), ex1);
    }
    catch
    {
      if (flag)
        Module1.FinishFailedLoad(b, (System.Exception) null);
      Module1.ThrowLoadFailure(Module1.GetStringHandleTarget((NativeModuleHandle*) b), (System.Exception) null);
    }
  }

  [System.Diagnostics.DebuggerStepThrough]
  [System.Security.SecurityCritical]
  internal static unsafe System.ValueType GetNativeStateObject()
  {
    // The stored handle is rebuilt into a GCHandle and returned boxed; with no stored handle the
    // result is null.
    if (Module1.s_stateObjectHandle != null)
    {
      nint num = new IntPtr(Module1.s_stateObjectHandle);
      return (System.ValueType) GCHandle.FromIntPtr(num);
    }
    return (System.ValueType) null;
  }

  [System.Diagnostics.DebuggerStepThrough]
  [System.Security.SecurityCritical]
  internal static unsafe void SetNativeStateObject(object value)
  {
    // Clears the old pointer before storing a handle for the new object.
    Module1.s_stateObjectHandle = null;
    Module1.StoreStateObjectHandle(value);
  }

  [System.Diagnostics.DebuggerStepThrough]
  [return: MarshalAs(UnmanagedType.U1)]
  [System.Security.SecuritySafeCritical]
  internal static bool HasNativeStateObject()
  {
    return Module1.GetLockObject() != null;
  }

  [System.Diagnostics.DebuggerStepThrough]
  [System.Security.SecurityCritical]
  internal static void IncrementLoaderDepth()
  {
    // The first scope creates a fresh state object and restarts the depth at 0, so the outermost
    // scope has depth 1.
    if (!Module1.HasNativeStateObject())
    {
      Module1.SetNativeStateObject(new object());
      Module1.s_loaderDepth = 0;
    }
    ++Module1.s_loaderDepth;
  }

  [System.Diagnostics.DebuggerStepThrough]
  [System.Security.SecurityCritical]
  internal static void DecrementLoaderDepth()
  {
    --Module1.s_loaderDepth;
    // Frees the state object when the outermost scope ends; Begin and End calls must pair, or it
    // is freed early or never.
    if (Module1.s_loaderDepth != 0)
      return;
    Module1.FreeNativeStateObject();
  }

  [System.Diagnostics.DebuggerStepThrough]
  [System.Security.SecurityCritical]
  internal static void EnterLoaderLock()
  {
    Monitor.Enter(Module1.GetLockObject());
  }

  [System.Diagnostics.DebuggerStepThrough]
  [System.Security.SecurityCritical]
  internal static void ExitLoaderLock()
  {
    Monitor.Exit(Module1.GetLockObject());
  }

  [return: MarshalAs(UnmanagedType.U1)]
  [System.Diagnostics.DebuggerStepThrough]
  [System.Security.SecurityCritical]
  internal static bool TryEnterNativeLock()
  {
    bool flag = false;
    // Locking is skipped when there is no lock object; the result tells the caller whether a
    // matching exit is needed.
    if (Module1.HasNativeStateObject())
    {
      Module1.EnterLoaderLock();
      flag = true;
    }
    return flag;
  }

  [return: MarshalAs(UnmanagedType.U1)]
  [System.Diagnostics.DebuggerStepThrough]
  [System.Security.SecurityCritical]
  internal static bool TryExitNativeLock()
  {
    bool flag = false;
    if (Module1.HasNativeStateObject())
    {
      Module1.ExitLoaderLock();
      flag = true;
    }
    return flag;
  }

  [return: MarshalAs(UnmanagedType.U1)]
  [System.Diagnostics.DebuggerStepThrough]
  [System.Security.SecurityCritical]
  internal static bool BeginLoaderScope()
  {
    Module1.IncrementLoaderDepth();
    return Module1.HasNativeStateObject();
  }

  [System.Diagnostics.DebuggerStepThrough]
  [System.Security.SecurityCritical]
  internal static void EndLoaderScope()
  {
    Module1.DecrementLoaderDepth();
  }

  [System.Diagnostics.DebuggerStepThrough]
  [System.Security.SecurityCritical]
  internal static unsafe int _initatexit_m()
  {
    bool flag = true;
    int num = 0;
    if (Module1.BeginLoaderScope() == flag)
    {
      // 256 bytes hold 32 eight-byte entries, matching the list size. Begin and end start equal,
      // which marks an empty list, and the begin pointer is stored encoded.
      IntPtr hglobal = Marshal.AllocHGlobal(256);
      Module1.s_onExitBegin = (delegate* <void>*) Module1.EncodePointer(hglobal.ToPointer());
      Module1.s_onExitEnd = Module1.s_onExitBegin;
      Module1.s_exitListSize = 32UL;
      num = 1;
    }
    // Returns 1 only when the loader scope reports a state object, else 0.
    return num;
  }

  [System.Diagnostics.DebuggerStepThrough]
  [System.Security.SecurityCritical]
  internal static unsafe int _initatexit_app_domain()
  {
    bool flag = true;
    if (Module1.BeginLoaderScope() == flag)
    {
      IntPtr hglobal = Marshal.AllocHGlobal(256);
      Module1.__onexitbegin_app_domain = (delegate* <void>*) Module1.EncodePointer(hglobal.ToPointer());
      Module1.__onexitend_app_domain = Module1.__onexitbegin_app_domain;
      Module1.__exit_list_size_app_domain = 32UL;
    }
    // Unlike _initatexit_m, this returns 1 even when no list was allocated.
    return 1;
  }

  [System.Diagnostics.DebuggerStepThrough]
  internal static System.ModuleHandle GetThisModuleHandle()
  {
    return typeof (ThisModule).Module.ModuleHandle;
  }

  [System.Diagnostics.DebuggerStepThrough]
  [System.Security.SecurityCritical]
  internal static unsafe delegate* <void *> ResolveMethodPointer(delegate* <void *> methodToken)
  {
    IntPtr intPtr;
    // The pointer value is treated as a metadata token, resolved within this module and turned
    // into the method's native entry point.
    System.RuntimeMethodHandle runtimeMethodHandle = Module1.GetThisModuleHandle().ResolveMethodHandle((int) (nint) methodToken);
    intPtr = runtimeMethodHandle.GetFunctionPointer();
    return (delegate* <void *>) intPtr.ToPointer();
  }
}
