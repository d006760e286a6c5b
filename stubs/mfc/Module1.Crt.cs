// Replacement for the C runtime and the Win32 / OLE / GDI+ calls of the module: native memory is
// Marshal.AllocHGlobal memory, errno results follow the CRT (EINVAL 22, ERANGE 34), and window
// messages and cursors are kept by this stand-in, and a GDI+ handle is a GCHandle to the object it frees.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;

internal unsafe partial class Module1
{
    private const int EINVAL = 22;
    private const int ERANGE = 34;

    private static readonly Dictionary<string, uint> s_windowMessages = new Dictionary<string, uint>(StringComparer.OrdinalIgnoreCase);
    private static readonly Dictionary<long, IntPtr> s_cursors = new Dictionary<long, IntPtr>();
    private static HICON__* s_currentCursor;
    private static readonly long s_pointerCookie = (DateTime.Now.Ticks ^ Environment.TickCount) | 1L;

    /// <summary>C++ operator new: n zeroed bytes, null when the memory cannot be had.</summary>
    internal static void* @new(ulong n)
    {
        byte* p = (byte*)malloc(n);
        if (p != null)
        {
            for (ulong i = 0; i < n; i++)
                p[i] = 0;
        }
        return p;
    }

    internal static void delete(void* p) => free(p);

    /// <summary>Unwind step for a throwing constructor: runs the deleting destructor on p.</summary>
    internal static void ___CxxCallUnwindDelDtor(delegate*<void*, void> dtor, void* p) => dtor(p);

    internal static void* malloc(ulong n)
    {
        try
        {
            return Marshal.AllocHGlobal(new IntPtr((long)Math.Max(n, 1ul))).ToPointer();
        }
        catch (OutOfMemoryException)
        {
            return null;
        }
    }

    internal static void free(void* p)
    {
        if (p != null)
            Marshal.FreeHGlobal(new IntPtr(p));
    }

    internal static void free(ulong p) => free((void*)p);

    /// <summary>0, or EINVAL (null buffer; dst is cleared when src is null), or ERANGE (dst too small; dst cleared).</summary>
    internal static int memcpy_s(void* dst, ulong dstSize, void* src, ulong count)
    {
        if (count == 0)
            return 0;
        if (dst == null)
            return EINVAL;
        if (src == null || dstSize < count)
        {
            for (ulong i = 0; i < dstSize; i++)
                ((byte*)dst)[i] = 0;
            return src == null ? EINVAL : ERANGE;
        }
        Buffer.MemoryCopy(src, dst, dstSize, count);
        return 0;
    }

    /// <summary>Overlap-safe copy: 0, EINVAL for a null buffer, ERANGE when dst is too small.</summary>
    internal static int memmove_s(void* dst, ulong dstSize, void* src, ulong count)
    {
        if (count == 0)
            return 0;
        if (dst == null || src == null)
            return EINVAL;
        if (dstSize < count)
            return ERANGE;
        // Mono's Buffer.MemoryCopy is not overlap-safe: a destination inside the source is copied from the end.
        if (dst > src && dst < (byte*)src + count)
        {
            for (ulong i = count; i > 0; i--)
                ((byte*)dst)[i - 1] = ((byte*)src)[i - 1];
        }
        else
            Buffer.MemoryCopy(src, dst, dstSize, count);
        return 0;
    }

    internal static int wcsncmp(char* a, char* b, ulong n) => CompareWide(a, b, n, false);

    internal static int _wcsnicmp(char* a, char* b, ulong n) => CompareWide(a, b, n, true);

    /// <summary>Compares at most n characters, stopping after a NUL; int.MaxValue for a null string.</summary>
    private static int CompareWide(char* a, char* b, ulong n, bool ignoreCase)
    {
        if (n == 0)
            return 0;
        if (a == null || b == null)
            return int.MaxValue;
        for (ulong i = 0; i < n; i++)
        {
            char x = ignoreCase ? char.ToLowerInvariant(a[i]) : a[i];
            char y = ignoreCase ? char.ToLowerInvariant(b[i]) : b[i];
            if (x != y || x == '\0')
                return x - y;
        }
        return 0;
    }

    /// <summary>Lower-cases in place. EINVAL for null or no terminator within size (the string is then emptied).</summary>
    internal static int _wcslwr_s(char* s, ulong size)
    {
        if (s == null || size == 0)
            return EINVAL;
        ulong len = 0;
        while (len < size && s[len] != '\0')
            len++;
        if (len == size)
        {
            s[0] = '\0';
            return EINVAL;
        }
        for (ulong i = 0; i < len; i++)
            s[i] = char.ToLowerInvariant(s[i]);
        return 0;
    }

    /// <summary>1 when the file was deleted; 0 for a missing, read-only or undeletable file.</summary>
    internal static int DeleteFileW(char* fileName)
    {
        try
        {
            string path = new string(fileName);
            if (!File.Exists(path) || (File.GetAttributes(path) & FileAttributes.ReadOnly) != 0)
                return 0;
            File.Delete(path);
            return 1;
        }
        catch (Exception)
        {
            return 0;
        }
    }

    /// <summary>One id per distinct name (case-insensitive) in 0xC000..0xFFFF; 0 for null/empty or when full.</summary>
    internal static uint RegisterWindowMessageW(char* name)
    {
        if (name == null || *name == '\0')
            return 0;
        lock (s_windowMessages)
        {
            string key = new string(name);
            if (!s_windowMessages.TryGetValue(key, out uint id))
            {
                id = 0xC000u + (uint)s_windowMessages.Count;
                if (id > 0xFFFFu)
                    return 0;
                s_windowMessages.Add(key, id);
            }
            return id;
        }
    }

    internal static void Sleep(uint milliseconds) => Thread.Sleep(milliseconds == uint.MaxValue ? Timeout.Infinite : (int)Math.Min(milliseconds, int.MaxValue));

    internal static int lstrlenW(char* s)
    {
        int n = 0;
        if (s != null)
        {
            while (s[n] != '\0')
                n++;
        }
        return n;
    }

    /// <summary>Frees a BSTR: the malloc block starts 4 bytes (the byte count) before the characters.</summary>
    internal static void SysFreeString(char* bstr)
    {
        if (bstr != null)
            free((byte*)bstr - 4);
    }

    /// <summary>Frees a BSTR value (VT_BSTR, not by reference) and leaves VT_EMPTY; E_INVALIDARG for null.</summary>
    internal static int VariantClear(tagVARIANT* v)
    {
        if (v == null)
            return unchecked((int)0x80070057);
        if (v->vt == 8)
            SysFreeString((char*)v->pValue);
        v->vt = 0;
        v->pValue = null;
        v->pRecInfo = null;
        return 0;
    }

    /// <summary>System cursors (null instance, ids 32512..32651) get one handle each; others are not found (null).</summary>
    internal static HICON__* LoadCursorW(long instance, long id)
    {
        if (instance != 0 || id < 32512 || id > 32651)
            return null;
        var cursor = (HICON__*)KeyedBlock(s_cursors, id, sizeof(HICON__));
        cursor->unused = (int)id;
        return cursor;
    }

    /// <summary>Makes cursor current and returns the previous one.</summary>
    internal static HICON__* SetCursor(HICON__* cursor)
    {
        HICON__* previous = s_currentCursor;
        s_currentCursor = cursor;
        return previous;
    }

    internal static int GdipDeletePen(long pen) => DeleteGdiplusObject(new IntPtr(pen));

    internal static int GdipDeletePath(IntPtr path) => DeleteGdiplusObject(path);

    /// <summary>Disposes the object behind a GDI+ handle (a GCHandle); 0 = Ok, 2 = InvalidParameter.</summary>
    private static int DeleteGdiplusObject(IntPtr handle)
    {
        if (handle == IntPtr.Zero)
            return 2;
        GCHandle h = GCHandle.FromIntPtr(handle);
        (h.Target as IDisposable)?.Dispose();
        h.Free();
        return 0;
    }

    /// <summary>XOR with a per-process cookie; encoding twice gives the pointer back (used to decode).</summary>
    internal static void* EncodePointer(void* p) => (void*)((long)p ^ s_pointerCookie);
}
