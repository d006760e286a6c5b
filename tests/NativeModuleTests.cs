// Tests of module load/unload, native strings, buffers and archives, GCHandle slots.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using System.Text;
using Xunit;

/// <summary>
/// These tests share the module's static load state. Any test that unloads ends with LoadAgain, so
/// the next test finds a load count of 1. The attribute in Native.cs runs the tests one at a time.
/// </summary>
public unsafe class NativeModuleTests
{
    /// <summary>
    /// Returns an entered 8-byte block; the caller must pass it to LeaveNativeModule.
    /// </summary>
    private static LanguageSupport* Entered()
    {
        var b = (LanguageSupport*)Module1.@new(8);
        Module1.EnterNativeModule(b);
        return b;
    }

    /// <summary>
    /// Lets a test register an exit function that fails, so the cleanup run itself throws.
    /// </summary>
    private static void ThrowingExitFunction() => throw new IOException("exit list");

    /// <summary>Loads the module again as its initializer did, so the next test finds it loaded once.</summary>
    private static void LoadAgain()
    {
        // The gate is reset first, because after one unload event further events are ignored until
        // it is reset.
        Module1.ResetUnloadGate();
        Module1.StartModule();
        Assert.Equal(1, Module1.s_moduleLoadCount);
    }

    [Fact]
    public void TheModuleLoadsItselfAndUnloadRunsTheExitListsAndUninitializes()
    {
        // The module initializer loaded the module when the assembly was first called.
        Assert.Equal(1, Module1.s_moduleLoadCount);
        // After the module initializer ran, native startup is complete and the native lock can be
        // both entered and exited.
        Assert.True(Module1.IsNativeInitialized());
        Assert.Equal(__enative_startup_state.__initialized, Module1.__native_startup_state);
        Assert.True(Module1.TryEnterNativeLock() && Module1.TryExitNativeLock());
        var settings = (ConfigSettings*)Module1.@new(8);
        // Slot 7 is given "on" and the at-exit handler is registered, so unloading has a visible
        // effect: the slot goes back to empty.
        Module1.SetConfigValue(settings, 7, Native.Chars("on"));
        Module1.RegisterAtExitHandler();
        Assert.Equal("on", Native.Text(Module1.GetConfigValueSlot(settings, 7)));

        // One unload event drops the count to 0, uninitializes, runs the at-exit cleanup, and ends
        // the loader scope, so the lock can no longer be entered.
        Module1.OnUnloadEvent(null, EventArgs.Empty);
        Assert.Equal(0, Module1.s_moduleLoadCount);
        Assert.False(Module1.IsNativeInitialized());
        Assert.Equal("", Native.Text(Module1.GetConfigValueSlot(settings, 7)));   // AtExitCleanup ran
        Assert.False(Module1.TryEnterNativeLock());                 // last loader scope ended
        LoadAgain();
    }

    [Fact]
    public void SecondUnloadEventIsIgnoredUntilTheGateIsReset()
    {
        // Loads once more inside an entered block while the module is already loaded.
        LanguageSupport* b = Entered();
        Module1.LoadNativeModule(b);
        // Read as a string handle, the block holds the registration-stage message text.
        Assert.Equal("The C++ module failed to load during registration for the unload events.\n", Module1.GetStringHandleTarget((NativeModuleHandle*)b));
        // The first unload event still leaves one load counted and the module initialized.
        Module1.OnUnloadEvent(null, EventArgs.Empty);
        Assert.Equal(1, Module1.s_moduleLoadCount);
        Assert.True(Module1.IsNativeInitialized());
        // A second event is dropped by the gate, and the count stays 1.
        Module1.OnUnloadEvent(null, EventArgs.Empty);
        Assert.Equal(1, Module1.s_moduleLoadCount);
        Module1.ResetUnloadGate();
        // Only after ResetUnloadGate does an event unload fully.
        Module1.OnUnloadEvent(null, EventArgs.Empty);
        Assert.Equal(0, Module1.s_moduleLoadCount);
        Assert.False(Module1.IsNativeInitialized());
        Module1.LeaveNativeModule(b);
        // Both the counter and the gate are reset before reloading, so the next test starts from a
        // single load.
        Module1.ResetUnloadCounter();
        LoadAgain();
    }

    [Fact]
    public void FailedLoadIsRolledBackAndAFailingCleanupIsNested()
    {
        // Unloads first, so the load under test starts from nothing loaded.
        Module1.OnUnloadEvent(null, EventArgs.Empty);
        IntPtr b = (IntPtr)Entered();
        __enative_startup_state saved = Module1.__native_startup_state;
        // Forcing the startup state to __initializing makes native initialization fail. The load
        // throws ModuleLoadException wrapping InvalidOperationException, and rollback leaves count
        // 0 and no loader scope.
        Module1.__native_startup_state = __enative_startup_state.__initializing;
        try
        {
            var e = Assert.Throws<ModuleLoadException>(() => Module1.LoadNativeModule((LanguageSupport*)b));
            Assert.Equal("The C++ module failed to load during native initialization.\n", e.Message);
            Assert.IsType<InvalidOperationException>(e.InnerException);
            Assert.Equal(0, Module1.s_moduleLoadCount);
            Assert.False(Module1.TryEnterNativeLock());

            // With a throwing exit function registered, the rollback fails as well. The nested
            // exception carries both the load failure and the cleanup's IOException.
            Module1._atexit_m(&ThrowingExitFunction);
            var n = Assert.Throws<ModuleLoadExceptionHandlerException>(() => Module1.LoadNativeModule((LanguageSupport*)b));
            Assert.IsType<InvalidOperationException>(n.InnerException);
            Assert.IsType<IOException>(n.NestedException);
            Assert.Equal(0, Module1.s_moduleLoadCount);
            Assert.False(Module1.TryEnterNativeLock());   // the aborted exit-list run ended its scope
        }
        finally
        {
            // Restores the state, leaves the block and reloads even when an assertion above
            // failed.
            Module1.__native_startup_state = saved;
            Module1.LeaveNativeModule((LanguageSupport*)b);
            LoadAgain();
        }
    }

    [Fact]
    public void NativeShutdownRunsOnlyForDllMainReasonsZeroAndOne()
    {
        // Saved because both reasons are static fields shared with other tests.
        uint dllMain = Module1.__native_dllmain_reason, vcclrit = Module1.__native_vcclrit_reason;
        try
        {
            // Each row is (DllMain reason, CLR reason, expected skip). Shutdown runs only for
            // DllMain reason 0 or 1 with a CLR reason of uint.MaxValue. DllMain uint.MaxValue or 2
            // skips, and so does a CLR reason of 0.
            foreach (var (reason, clrReason, skip) in new[] { (uint.MaxValue, uint.MaxValue, true), (0u, uint.MaxValue, false), (1u, uint.MaxValue, false), (2u, uint.MaxValue, true), (1u, 0u, true) })
            {
                Module1.__native_dllmain_reason = reason;
                Module1.__native_vcclrit_reason = clrReason;
                Assert.Equal(skip, Module1.ShouldSkipNativeShutdown());
            }
        }
        finally
        {
            Module1.__native_dllmain_reason = dllMain;
            Module1.__native_vcclrit_reason = vcclrit;
        }
        // ResolveMethodPointer takes a metadata token passed in the pointer's place and must
        // return the same entry point that reflection reports for that method.
        MethodInfo m = typeof(Module1).GetMethod(nameof(Module1.ShouldSkipNativeShutdown), BindingFlags.Static | BindingFlags.NonPublic);
        Assert.Equal(m.MethodHandle.GetFunctionPointer(), (IntPtr)Module1.ResolveMethodPointer((delegate*<void*>)(nint)m.MetadataToken));
    }

    [Fact]
    public void StringsArchivesMapsAndBuffersWorkOnNativeMemory()
    {
        // "label" differs from "Label" only in case, so both equality helpers must be
        // case-sensitive.
        ATL.MfcString* a = Native.Str("Label"), same = Native.Str("Label"), other = Native.Str("label");
        var bstr = (ATL.CComBSTR*)Module1.@new(8);
        fixed (char* p = "Label")
        {
            Assert.True(Module1.AreStringsEqual(a, p));
            Assert.Equal(0, Module1.SetBstrFromWideString(bstr, p));
        }
        // The int before the BSTR characters is the byte length: 5 UTF-16 characters give 10.
        Assert.Equal((10, "Label"), (((int*)Module1.GetBstrPointer(bstr))[-1], new string(Module1.GetBstrPointer(bstr))));
        Module1.FreeBstr(bstr);
        Assert.True(Module1.BStringEquals(a, same));
        Assert.False(Module1.BStringEquals(a, other));
        Assert.True(Module1.BStringsAreEqual(a, same));
        Assert.False(Module1.BStringsAreEqual(a, other));

        // The archive reaches the stream through a GCHandle stored as a long in StreamHandle.
        var stream = new MemoryStream();
        GCHandle h = GCHandle.Alloc(stream);
        var ar = (CArchive*)Module1.@new(8);
        ar->StreamHandle = GCHandle.ToIntPtr(h).ToInt64();
        Module1.WriteStringToArchive(ar, a);
        // A written string is three marker bytes, a length byte of 5, then the UTF-16LE
        // characters.
        Assert.Equal(new byte[] { 0xFF, 0xFE, 0xFF, 5 }.Concat(Encoding.Unicode.GetBytes("Label")), stream.ToArray());
        stream.SetLength(0);
        // 13 bytes hold the little-endian ints 1, 2 and 3 plus one spare byte. ReadPoint takes 8
        // bytes and ReadArchiveValue takes 4, so the next ReadPoint finds only 1 byte and throws
        // with cause 3.
        stream.Write(new byte[] { 1, 0, 0, 0, 2, 0, 0, 0, 3, 0, 0, 0, 4 }, 0, 13);
        stream.Position = 0;
        var point = (tagPOINT*)Module1.@new(8);
        int value;
        Module1.ReadPoint(ar, point);
        Module1.ReadArchiveValue(ar, &value);
        Assert.Equal((1, 2, 3), (point->x, point->y, value));
        Assert.Equal(3, Assert.Throws<CArchiveException>(() => Module1.ReadPoint(ar, point)).Cause);
        h.Free();

        var map = (CMapStringToString*)Module1.@new((ulong)sizeof(CMapStringToString));
        fixed (char* printer = "Printer", port = "Port", first = "A", second = "B")
        {
            Module1.SetStringMapValue(map, printer, first);
            Module1.SetStringMapValue(map, port, first);
            // Setting an existing key replaces its value, so the count stays 2 and Printer now
            // maps to B.
            Module1.SetStringMapValue(map, printer, second);
            Assert.Equal(2L, map->m_nCount);
            Assert.Equal("B", Native.Text(Module1.GetStringMapSlot(map, printer)));
        }

        var buffer = (NativeByteBuffer*)Module1.@new(8);
        Module1.AllocateByteBuffer(buffer, 16);
        Assert.True(buffer->Data != null);
        Module1.FreeByteBuffer(buffer);
        // Pointer arrays move like memmove, also upward over themselves.
        var pointers = (long*)Module1.@new(32);
        pointers[0] = 1; pointers[1] = 2; pointers[2] = 3;
        Module1.CopyPointerArray((void**)(pointers + 1), (void**)pointers, 3);
        Assert.Equal((1L, 2L, 3L), (pointers[1], pointers[2], pointers[3]));
        // 0x8007000E becomes CMemoryException, while another failing HRESULT becomes COleException
        // carrying that code.
        Assert.Throws<CMemoryException>(() => Module1.ThrowOnHResult(unchecked((int)0x8007000E)));
        Assert.Equal(unchecked((int)0x80004005), Assert.Throws<COleException>(() => Module1.ThrowOnHResult(unchecked((int)0x80004005))).HResult);
    }

    private static object Make(Type type)
    {
        // Objects are made without running constructors, and string gets a literal instead.
        // Finalizers are suppressed so they never run on unconstructed state.
        object o = type == typeof(string) ? "text" : FormatterServices.GetUninitializedObject(type);
        GC.SuppressFinalize(o);
        return o;
    }

    /// <summary>
    /// Every helper on a GCHandle holder (host struct of one long Handle), by shape: Alloc/Init, Set,
    /// Get/Read/Peek/Resolve, Free/Release. Holders with no Alloc helper get the handle from the host.
    /// </summary>
    [Fact]
    public void EveryHandleSlotHelperRoundTripsItsObject()
    {
        // Groups the non-public static methods by their first pointer parameter. Only holder types
        // whose sole field is Handle are kept.
        int swept = 0;
        foreach (var g in typeof(Module1).GetMethods(BindingFlags.Static | BindingFlags.NonPublic)
            .Where(m => !m.IsGenericMethod && m.GetParameters().Length > 0 && m.GetParameters()[0].ParameterType.IsPointer)
            .GroupBy(m => m.GetParameters()[0].ParameterType)
            .Where(g => g.Key.GetElementType().GetFields().Select(f => f.Name).SequenceEqual(new[] { "Handle" })))
        {
            Type slotType = g.Key;
            // Sorts a holder's helpers into roles by parameter count, name prefix and return type.
            MethodInfo[] Role(Func<MethodInfo, bool> shape, int count, params string[] names) =>
                g.Where(m => m.GetParameters().Length == count && names.Any(m.Name.StartsWith) && shape(m)).ToArray();
            MethodInfo[] alloc = Role(m => m.ReturnType == slotType, 1, "Alloc", "Init"), allocWith = Role(m => m.ReturnType == slotType, 2, "Alloc"),
                set = Role(m => m.ReturnType == slotType, 2, "Set"), free = Role(m => m.ReturnType == typeof(void), 1, "Free", "Release"),
                get = Role(m => !m.ReturnType.IsValueType && !m.ReturnType.IsPointer, 1, "Get", "Read", "Peek", "Resolve");
            // Each holder type gets a fresh 8-byte slot.
            long* slot = (long*)Module1.@new(8);
            // Calls a helper through its raw entry point, with the slot always as the first
            // argument. The signature is picked from the helper's return type.
            object Call(MethodInfo m, object target = null)
            {
                IntPtr f = m.MethodHandle.GetFunctionPointer();
                if (m.ReturnType == typeof(void))
                    ((delegate*<void*, void>)f)(slot);
                else if (m.ReturnType.IsPointer)
                    return (IntPtr)(m.GetParameters().Length == 1 ? ((delegate*<void*, void*>)f)(slot) : ((delegate*<void*, object, void*>)f)(slot, target));
                else
                    return ((delegate*<void*, object>)f)(slot);
                return null;
            }
            // A setter or allocator must return the slot itself. The slot's long must be a
            // GCHandle to the object, and every getter must return that same instance.
            void Holds(object target, object returned)
            {
                Assert.Equal((IntPtr)slot, returned);
                Assert.Same(target, GCHandle.FromIntPtr((IntPtr)(*slot)).Target);
                foreach (MethodInfo m in get)
                    Assert.Same(target, Call(m));
            }
            // Each free helper must zero the slot, and running another one on the zeroed slot must
            // keep it zero. With no free helper, the test frees the handle itself.
            void Free()
            {
                foreach (MethodInfo m in free)
                {
                    Call(m);
                    Assert.Equal(0L, *slot);
                }
                if (free.Length == 0)
                    GCHandle.FromIntPtr((IntPtr)(*slot)).Free();
            }
            // An allocator starts out holding null. Without one, the test makes the handle itself,
            // as the host would.
            if (alloc.Length > 0)
                Holds(null, Call(alloc[0]));
            else
                *slot = GCHandle.ToIntPtr(GCHandle.Alloc(null)).ToInt64();
            // Setters change the target of the handle already in the slot.
            foreach (MethodInfo m in set)
            {
                object target = Make(m.GetParameters()[1].ParameterType);
                Holds(target, Call(m, target));
            }
            Free();
            // Each alloc-with helper makes a fresh handle, so it is freed after each check.
            foreach (MethodInfo m in allocWith)
            {
                object target = Make(m.GetParameters()[1].ParameterType);
                Holds(target, Call(m, target));
                Free();
            }
            swept += alloc.Length + allocWith.Length + set.Length + get.Length + free.Length;
        }
        // The floor on the count catches a filter that silently matches fewer helpers.
        Assert.True(swept >= 182, swept + " helpers");
    }

    [Fact]
    public void CopyAndLowerCaseHelpersTurnErrnoCodesIntoMfcExceptions()
    {
        byte* src = (byte*)Module1.@new(32), dst = (byte*)Module1.@new(32);
        // The expected bytes assume both fresh blocks read as zero apart from src[31].
        src[31] = 7;
        // The full copy puts 7 in dst[31]. Copying src[24..31] to dst[16..23] puts 7 in dst[23].
        // The pointer copy puts 7 in dst[15], and the instruction copy from src's start then
        // overwrites it with 0.
        Module1.CopyMemorySafe(dst, 32, src, 32);
        Module1.CopyMemorySecure(dst + 16, 16, src + 24, 8);
        Module1.CopyPointerArray((void**)dst, (void**)(src + 16), 2);
        Module1.CopyInstructionArray((ATL.CAtlRegExp.INSTRUCTION*)dst, (ATL.CAtlRegExp.INSTRUCTION*)src, 1);
        Assert.Equal(new byte[] { 0, 7, 7 }, new[] { dst[15], dst[23], dst[31] });
        // EINVAL (22): a null buffer; ERANGE (34): the destination is too small.
        Assert.Throws<CInvalidArgException>(() => Module1.CopyMemorySafe(dst, 8, src, 32));
        Assert.Throws<CInvalidArgException>(() => Module1.CopyMemorySecure(dst, 32, null, 32));
        Assert.Throws<CInvalidArgException>(() => Module1.CopyPointerArray(null, (void**)src, 2));
        Assert.Throws<CInvalidArgException>(() => Module1.CopyInstructionArray(null, (ATL.CAtlRegExp.INSTRUCTION*)src, 1));

        // The block holds four chars, and "AB" is lowercased in place within a size of 4.
        char* text = (char*)Module1.@new(8);
        text[0] = 'A';
        text[1] = 'B';
        Assert.Equal("ab", new string(Module1.LowerCaseWideString(text, 4)));
        // A size of 2 leaves no room for "AB" and its terminator, so the call throws.
        Assert.Throws<CInvalidArgException>(() => Module1.LowerCaseWideString(text, 2));
    }
}
