// Replacement for the C runtime's mixed-module startup and shutdown pieces: the startup state
// fields, the process and app-domain exit lists (_atexit_m really queues, the exit callbacks really
// run the queued functions in reverse order), the loader state object, and the startup types.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

internal unsafe partial class Module1
{
    // -1 (unset) until a native DllMain records a reason; this module has none.
    internal static uint __native_dllmain_reason = uint.MaxValue;
    internal static uint __native_vcclrit_reason = uint.MaxValue;
    internal static __enative_startup_state __native_startup_state;
    internal static bool s_managedInitDone;
    internal static bool s_nativeInitDone;
    internal static bool s_nativeInitialized;
    internal static bool s_nativeStartupOwned;
    internal static bool s_dllFlag;
    internal static Progress.State s_dllMainState;
    internal static Progress.State s_vcclrItState;
    internal static Progress.State s_processStartupState;
    internal static Progress.State s_threadStartupState;
    internal static uint s_unloadCounter;
    internal static int s_unloadGate;
    internal static int s_moduleLoadCount;
    internal static void* s_stateObjectHandle;
    internal static int s_loaderDepth;
    // Exit lists of function pointers: begin and end are stored encoded (EncodePointer), entries
    // too. Typed void* because Mono cannot load a field of pointer-to-function-pointer type.
    internal static void* s_onExitBegin;
    internal static void* s_onExitEnd;
    internal static ulong s_exitListSize;
    internal static void* __onexitbegin_app_domain;
    internal static void* __onexitend_app_domain;
    internal static ulong __exit_list_size_app_domain;

    /// <summary>Managed init is needed while the app-domain exit list is not set up.</summary>
    internal static bool RequiresManagedInit() => __onexitbegin_app_domain == null;

    internal static bool RequiresNativeInit() => __native_startup_state != __enative_startup_state.__initialized;

    /// <summary>
    /// Queues f on this domain's exit list: the process list in the default domain (run by
    /// OnProcessExit), else the app-domain list (run at unload). Set up on first use, doubled when full.
    /// </summary>
    internal static void _atexit_m(delegate*<void> f)
    {
        if (AppDomain.CurrentDomain.IsDefaultAppDomain())
        {
            if (s_onExitBegin == null)
                _initatexit_m();
            QueueExit(ref s_onExitBegin, ref s_onExitEnd, ref s_exitListSize, f);
        }
        else
        {
            if (__onexitbegin_app_domain == null)
                _initatexit_app_domain();
            QueueExit(ref __onexitbegin_app_domain, ref __onexitend_app_domain, ref __exit_list_size_app_domain, f);
        }
    }

    private static void QueueExit(ref void* encodedBegin, ref void* encodedEnd, ref ulong size, delegate*<void> f)
    {
        var begin = (void**)EncodePointer(encodedBegin);
        var end = (void**)EncodePointer(encodedEnd);
        if ((ulong)(end - begin) == size)
        {
            begin = (void**)Marshal.ReAllocHGlobal(new IntPtr(begin), new IntPtr((long)size * 16)).ToPointer();
            end = begin + size;
            size *= 2;
        }
        *end++ = EncodePointer(f);
        encodedBegin = EncodePointer(begin);
        encodedEnd = EncodePointer(end);
    }

    /// <summary>Runs the process exit list, last queued first, then frees it.</summary>
    internal static void _exit_callback() => RunExitList(ref s_onExitBegin, ref s_onExitEnd);

    /// <summary>Runs the app-domain exit list, last queued first, then frees it.</summary>
    internal static void _app_exit_callback() => RunExitList(ref __onexitbegin_app_domain, ref __onexitend_app_domain);

    private static void RunExitList(ref void* encodedBegin, ref void* encodedEnd)
    {
        if (encodedBegin == null)
            return;
        var begin = (void**)EncodePointer(encodedBegin);
        var end = (void**)EncodePointer(encodedEnd);
        encodedBegin = null;
        encodedEnd = null;
        try
        {
            while (end > begin)
                ((delegate*<void>)EncodePointer(*--end))();
        }
        finally
        {
            Marshal.FreeHGlobal(new IntPtr(begin));
            // Pairs with the BeginLoaderScope of _initatexit_m / _initatexit_app_domain, also when an exit function throws.
            EndLoaderScope();
        }
    }

    /// <summary>CRT shutdown of the native side: flushes the standard streams.</summary>
    internal static void _cexit()
    {
        Console.Out.Flush();
        Console.Error.Flush();
    }

    /// <summary>Queued by RegisterAtExitHandler: frees the settings string slots (GetConfigValueSlot) of the MFC stand-in.</summary>
    internal static void AtExitCleanup()
    {
        lock (s_configSlots)
        {
            foreach (IntPtr slot in s_configSlots.Values)
            {
                DestroyString((ATL.MfcString*)slot);
                delete(slot.ToPointer());
            }
            s_configSlots.Clear();
        }
    }

    internal static object GetLockObject() => GetNativeStateObject() is GCHandle handle ? handle.Target : null;

    internal static void StoreStateObjectHandle(object value) => s_stateObjectHandle = GCHandle.ToIntPtr(GCHandle.Alloc(value)).ToPointer();

    internal static void FreeNativeStateObject()
    {
        if (GetNativeStateObject() is GCHandle handle)
            handle.Free();
        s_stateObjectHandle = null;
    }

    /// <summary>The default app domain owns the process exit list.</summary>
    internal static void InitializeDefaultAppDomain()
    {
        if (AppDomain.CurrentDomain.IsDefaultAppDomain() && s_onExitBegin == null)
            _initatexit_m();
    }

    /// <summary>
    /// Sets up the exit lists, runs native startup once per process (this module then owns it; a
    /// startup still in progress fails this stage), marks managed and native init done and
    /// registers for the unload events.
    /// </summary>
    internal static void InitializeModule(LanguageSupport* b)
    {
        if (__onexitbegin_app_domain == null)
            _initatexit_app_domain();
        OnDefaultAppDomainInitFailed(b);
        SetStringHandleTarget((NativeModuleHandle*)b, "The C++ module failed to load during native initialization.\n");
        if (__native_startup_state == __enative_startup_state.__initializing)
            throw new InvalidOperationException("Native startup is already in progress.");
        if (__native_startup_state == __enative_startup_state.__uninitialized)
        {
            __native_startup_state = __enative_startup_state.__initialized;
            s_nativeStartupOwned = true;
            s_processStartupState = Progress.State.Finished;
        }
        s_nativeInitDone = true;
        s_nativeInitialized = true;
        s_managedInitDone = true;
        RegisterUnloadEvents(b);
        s_unloadCounter++;
    }

    /// <summary>Last unload: the process-exit work (exit list, native shutdown) runs in the default domain.</summary>
    internal static void UninitializeModule()
    {
        if (AppDomain.CurrentDomain.IsDefaultAppDomain())
            OnProcessExit(null);
        s_nativeInitialized = false;
        if (s_unloadCounter > 0)
            s_unloadCounter--;
    }
}

internal enum __enative_startup_state
{
    __uninitialized,
    __initializing,
    __initialized,
}

/// <summary>Startup progress of one stage.</summary>
internal static class Progress
{
    internal enum State
    {
        NotStarted,
        Started,
        Finished,
    }
}

/// <summary>Marker type: its Module is this module.</summary>
internal static class ThisModule
{
}

public class ModuleLoadException : Exception
{
    public ModuleLoadException(string message) : base(message) { }

    public ModuleLoadException(string message, Exception innerException) : base(message, innerException) { }
}

/// <summary>A load failure (inner) followed by a failure while cleaning up after it (nested).</summary>
public class ModuleLoadExceptionHandlerException : ModuleLoadException
{
    public ModuleLoadExceptionHandlerException(string message, Exception innerException, Exception nestedException) : base(message, innerException)
    {
        NestedException = nestedException;
    }

    public Exception NestedException { get; }
}

/// <summary>Calls the added handlers, last added first, once: on domain unload or process exit.</summary>
internal sealed class ModuleUninitializer
{
    internal static readonly ModuleUninitializer _ModuleUninitializer = new ModuleUninitializer();

    private readonly List<EventHandler> handlers = new List<EventHandler>();

    private ModuleUninitializer()
    {
        AppDomain.CurrentDomain.DomainUnload += RunHandlers;
        AppDomain.CurrentDomain.ProcessExit += RunHandlers;
    }

    internal void AddHandler(EventHandler handler)
    {
        lock (handlers)
            handlers.Add(handler);
    }

    private void RunHandlers(object sender, EventArgs e)
    {
        EventHandler[] list;
        lock (handlers)
        {
            list = handlers.ToArray();
            handlers.Clear();
        }
        for (int i = list.Length - 1; i >= 0; i--)
            list[i](sender, e);
    }
}
