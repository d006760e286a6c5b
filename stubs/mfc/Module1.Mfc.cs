// Replacement for the MFC / ATL / C++ library pieces the module calls: native strings
// (ATL.MfcString = pointer to an AllocHGlobal'd NUL-terminated UTF-16 buffer, 0 = empty),
// CArchive over a System.IO.Stream, CPtrList/CObList/CStringArray/CMapStringToString, the
// AfxThrow* exceptions, a CWnd stand-in that keeps a little state per window, std::tr1 shared
// pointer release and std::list teardown.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;

/// <summary>MFC CArchiveException; Cause 3 = endOfFile.</summary>
public class CArchiveException : Exception
{
    public CArchiveException(int cause, string archiveName) : base("Archive exception, cause " + cause + (archiveName != null ? " (" + archiveName + ")" : "") + ".")
    {
        Cause = cause;
    }

    public int Cause { get; }
}

public class CMemoryException : Exception
{
    public CMemoryException() : base("Out of memory.") { }
}

public class CInvalidArgException : Exception
{
    public CInvalidArgException() : base("Invalid argument.") { }
}

/// <summary>MFC COleException; HResult holds the SCODE.</summary>
public class COleException : Exception
{
    public COleException(int sc) : base("OLE error 0x" + sc.ToString("X8") + ".")
    {
        HResult = sc;
    }
}

/// <summary>What the CWnd stand-in remembers of a window: whether its dialog was ended.</summary>
internal sealed class MfcWindowState
{
    public bool DialogEnded;
}

internal unsafe partial class Module1
{
    private static char* s_emptyString;
    private static void* s_moduleState;
    private static readonly Dictionary<(IntPtr, int), IntPtr> s_configSlots = new Dictionary<(IntPtr, int), IntPtr>();
    internal static readonly Dictionary<IntPtr, MfcWindowState> s_mfcWindows = new Dictionary<IntPtr, MfcWindowState>();

    // ---- Exceptions ----

    internal static void AfxThrowArchiveException(int cause, char* archiveName) => throw new CArchiveException(cause, archiveName != null ? new string(archiveName) : null);

    internal static void AfxThrowInvalidArgException() => throw new CInvalidArgException();

    internal static void AfxThrowMemoryException() => throw new CMemoryException();

    internal static void AfxThrowOleException(int sc) => throw new COleException(sc);

    /// <summary>The module state block (one per process).</summary>
    internal static void* AfxGetModuleState() => s_moduleState != null ? s_moduleState : (s_moduleState = @new(64));

    /// <summary>The zeroed native block of size bytes kept in blocks for key: made on first use, the same address after.</summary>
    internal static void* KeyedBlock<TKey>(Dictionary<TKey, IntPtr> blocks, TKey key, int size)
    {
        lock (blocks)
        {
            if (!blocks.TryGetValue(key, out IntPtr p))
            {
                p = new IntPtr(@new((ulong)size));
                if (p == IntPtr.Zero)
                    AfxThrowMemoryException();
                blocks.Add(key, p);
            }
            return p.ToPointer();
        }
    }

    // ---- Strings ----

    internal static char* GetStringBuffer(ATL.MfcStringData* s)
    {
        if (s->m_data != 0)
            return (char*)s->m_data;
        if (s_emptyString == null)
            s_emptyString = (char*)@new(2);
        return s_emptyString;
    }

    internal static char* GetConstWideCharStr(ATL.MfcStringData* s) => GetStringBuffer(s);

    internal static bool IsStringEmpty(ATL.MfcStringData* s) => s->m_data == 0 || *(char*)s->m_data == '\0';

    internal static int GetStringLength(ATL.MfcStringData* s) => lstrlenW(GetStringBuffer(s));

    /// <summary>Index 0..length (length gives the NUL); others throw CInvalidArgException.</summary>
    internal static char GetStringChar(ATL.MfcStringData* s, int index)
    {
        if (index < 0 || index > GetStringLength(s))
            AfxThrowInvalidArgException();
        return GetStringBuffer(s)[index];
    }

    /// <summary>First index of ch at or after start; -1 when absent.</summary>
    internal static int FindChar(ATL.MfcString* s, char ch, int start)
    {
        char* p = GetStringBuffer((ATL.MfcStringData*)s);
        int length = lstrlenW(p);
        for (int i = start; i < length; i++)
        {
            if (p[i] == ch)
                return i;
        }
        return -1;
    }

    /// <summary>Ordinal comparison: &lt;0, 0, &gt;0; a null p counts as empty.</summary>
    internal static int CompareString(ATL.MfcString* s, char* p)
    {
        char empty = '\0';
        return CompareWide(GetStringBuffer((ATL.MfcStringData*)s), p != null ? p : &empty, ulong.MaxValue, false);
    }

    /// <summary>Copies p (null = empty) into s, then frees the old buffer (p may point into it).</summary>
    internal static void AssignString(ATL.MfcString* s, char* p)
    {
        long old = *(long*)s;
        int length = lstrlenW(p);
        char* copy = null;
        if (length > 0)
        {
            copy = (char*)malloc((ulong)(length + 1) * 2);
            if (copy == null)
                AfxThrowMemoryException();
            Buffer.MemoryCopy(p, copy, (length + 1) * 2L, (length + 1) * 2L);
        }
        *(long*)s = (long)copy;
        free((void*)old);
    }

    /// <summary>CString = a managed string (null = empty).</summary>
    internal static void AssignString(ATL.MfcString* s, string text)
    {
        fixed (char* p = text)
            AssignString(s, p);
    }

    internal static void DestroyString(ATL.MfcString* s)
    {
        free((void*)*(long*)s);
        *(long*)s = 0;
    }

    internal static void AssignNativeString(ATL.MfcString* s, ATL.MfcString* source) => AssignString(s, GetStringBuffer((ATL.MfcStringData*)source));

    internal static void DestroyNativeString(ATL.MfcString* s) => DestroyString(s);

    /// <summary>Releases the block held in an ATL buffer slot (0 = nothing).</summary>
    internal static void FreeSlotBlock(long p) => free((void*)p);

    // ---- CArchive ----

    private static Stream ArchiveStream(CArchive* ar) => (Stream)GCHandle.FromIntPtr(new IntPtr(ar->StreamHandle)).Target;

    internal static void WriteToArchive(CArchive* ar, void* buffer, uint count)
    {
        byte[] bytes = new byte[count];
        Marshal.Copy(new IntPtr(buffer), bytes, 0, (int)count);
        ArchiveStream(ar).Write(bytes, 0, (int)count);
    }

    /// <summary>Reads up to count bytes; returns how many were read (fewer at the end of the stream).</summary>
    internal static uint ReadArchive(CArchive* ar, void* buffer, uint count)
    {
        byte[] bytes = new byte[count];
        Stream stream = ArchiveStream(ar);
        int total = 0;
        int n;
        while (total < count && (n = stream.Read(bytes, total, (int)count - total)) > 0)
            total += n;
        Marshal.Copy(bytes, 0, new IntPtr(buffer), total);
        return (uint)total;
    }

    /// <summary>MFC string length prefix: FF FEFF when unicode, then the length in 1, 1+2, 1+2+4 or 1+2+4+8 bytes.</summary>
    internal static void AfxWriteStringLength(CArchive* ar, ulong length, int unicode)
    {
        var w = new BinaryWriter(ArchiveStream(ar));
        if (unicode != 0)
        {
            w.Write((byte)0xFF);
            w.Write((ushort)0xFFFE);
        }
        if (length < 0xFF)
        {
            w.Write((byte)length);
            return;
        }
        w.Write((byte)0xFF);
        if (length < 0xFFFE)
        {
            w.Write((ushort)length);
            return;
        }
        w.Write((ushort)0xFFFF);
        if (length < 0xFFFFFFFF)
        {
            w.Write((uint)length);
            return;
        }
        w.Write(uint.MaxValue);
        w.Write(length);
    }

    /// <summary>CArchive &gt;&gt; int: reads 4 bytes; a short read throws CArchiveException endOfFile (3).</summary>
    internal static CArchive* ReadArchiveInt(CArchive* ar, int* value)
    {
        if (ReadArchive(ar, value, 4u) != 4u)
            AfxThrowArchiveException(3, null);
        return ar;
    }

    // ---- Lists, arrays, maps ----

    internal static __POSITION* AddPointerToTail(CPtrList* list, void* data)
    {
        var node = (__POSITION*)@new((ulong)sizeof(__POSITION));
        if (node == null)
            AfxThrowMemoryException();
        node->data = data;
        node->pPrev = list->m_pNodeTail;
        if (list->m_pNodeTail != null)
            list->m_pNodeTail->pNext = node;
        else
            list->m_pNodeHead = node;
        list->m_pNodeTail = node;
        list->m_nCount++;
        return node;
    }

    internal static __POSITION* ObListAddTail(CObList* list, CObject* data) => AddPointerToTail((CPtrList*)list, data);

    /// <summary>Frees the nodes only; the pointed-to objects stay with their owner.</summary>
    internal static void RemoveAllPointers(CPtrList* list)
    {
        for (__POSITION* node = list->m_pNodeHead; node != null;)
        {
            __POSITION* next = node->pNext;
            delete(node);
            node = next;
        }
        list->m_pNodeHead = null;
        list->m_pNodeTail = null;
        list->m_nCount = 0;
    }

    internal static void DestroyObList(CObList* list) => RemoveAllPointers((CPtrList*)list);

    /// <summary>CStringArray::SetSize as its only caller, RemoveAllStrings, uses it (size 0): frees every string and the block.</summary>
    internal static void SetArraySize(CStringArray* array, long newSize, long growBy)
    {
        for (long i = 0; i < array->m_nSize; i++)
            DestroyString(array->m_pData + i);
        free(array->m_pData);
        array->m_pData = null;
        array->m_nSize = array->m_nMaxSize = 0;
    }

    /// <summary>CMapStringToString::operator[]: the value slot for key, added (empty) when missing.</summary>
    internal static ATL.MfcString* GetStringMapSlot(CMapStringToString* map, char* key)
    {
        for (long* node = (long*)map->m_pHead; node != null; node = (long*)node[0])
        {
            if (CompareString((ATL.MfcString*)(node + 1), key) == 0)
                return (ATL.MfcString*)(node + 2);
        }
        var added = (long*)@new(24);
        if (added == null)
            AfxThrowMemoryException();
        AssignString((ATL.MfcString*)(added + 1), key);
        added[0] = (long)map->m_pHead;
        map->m_pHead = added;
        map->m_nCount++;
        return (ATL.MfcString*)(added + 2);
    }

    /// <summary>The settings object's string slot for key (one native ATL.MfcString per (settings, key)).</summary>
    internal static ATL.MfcString* GetConfigValueSlot(ConfigSettings* settings, int key) => (ATL.MfcString*)KeyedBlock(s_configSlots, (new IntPtr(settings), key), 8);

    // ---- CWnd stand-in ----

    private static MfcWindowState WindowState(CWnd* wnd)
    {
        lock (s_mfcWindows)
        {
            if (!s_mfcWindows.TryGetValue(new IntPtr(wnd), out MfcWindowState state))
                s_mfcWindows.Add(new IntPtr(wnd), state = new MfcWindowState());
            return state;
        }
    }

    /// <summary>CWnd destructor: the window and its state go away.</summary>
    internal static void DestroyWnd(CWnd* wnd)
    {
        lock (s_mfcWindows)
            s_mfcWindows.Remove(new IntPtr(wnd));
    }

    internal static void DestroyMfcWindow(CWnd* wnd) => DestroyWnd(wnd);

    // Showing, styling and painting belong to the host's windows: a stand-in window has none of them.
    internal static void DetachWindowResources(CWnd* wnd) { }

    internal static void DestructButton(CButton* button) => DestroyWnd((CWnd*)button);

    /// <summary>The base CWnd handlers have nothing to do for a stand-in window.</summary>
    internal static void CallWindowBase(CWnd* wnd)
    {
    }

    internal static void ForwardButtonBase(CButton* button) => CallWindowBase((CWnd*)button);

    /// <summary>CWnd::Default: 0 (the default window procedure's answer), -1 without a window.</summary>
    internal static int CallDefaultWindowProc(CWnd* wnd) => wnd != null ? 0 : -1;

    internal static void NotifyWindowChanged(CWnd* wnd) { }

    internal static void RefreshMfcWindow(CWnd* wnd) { }

    internal static void ShowMfcWindow(CWnd* wnd, int command) { }

    internal static void SetWindowState(CWnd* wnd, uint remove, uint add, uint flags) { }

    internal static void EndWindowDialog(CWnd* wnd)
    {
        WindowState(wnd).DialogEnded = true;
    }

    /// <summary>CWnd::PreTranslateMessage translates nothing itself (0).</summary>
    internal static int WndPreTranslateMessage(CWnd* wnd, tagMSG* msg) => 0;

    internal static CRuntimeClass* GetWndRuntimeClass() => ClassStatic<CRuntimeClass>("CWnd");

    // ---- std::tr1 shared pointers, std::list ----

    internal static void ReleaseFirstSharedBase(std.tr1.FirstSharedBase* p) => ReleaseSharedHandleBase((std.tr1.SharedHandleBase*)p);

    internal static void ReleaseSecondSharedBase(std.tr1.SecondSharedBase* p) => ReleaseSharedHandleBase((std.tr1.SharedHandleBase*)p);

    /// <summary>Drops one use; the last one deletes the object and the count. The pointer is emptied.</summary>
    internal static void ReleaseSharedHandleBase(std.tr1.SharedHandleBase* p)
    {
        if (p->_Rep != null && --*p->_Rep == 0)
        {
            delete(p->_Ptr);
            delete(p->_Rep);
        }
        p->_Ptr = null;
        p->_Rep = null;
    }

    internal static void DestructPathItemListBase(std.PathItemListBase* list) => ClearPathNodes(&list->_List, true);

    internal static void TidyPathItemPointerList(std.PathItemPointerList* list) => ClearPathNodes(&list->_List, false);

    /// <summary>Frees every node and the head (and the items when the list owns them).</summary>
    private static void ClearPathNodes(std.PathItemNodeList* list, bool ownsItems)
    {
        std.PathItemNodeList._Node* head = list->_Myhead;
        if (head == null)
            return;
        for (std.PathItemNodeList._Node* node = head->_Next; node != null && node != head;)
        {
            std.PathItemNodeList._Node* next = node->_Next;
            if (ownsItems)
                delete(node->_Myval);
            delete(node);
            node = next;
        }
        delete(head);
        list->_Myhead = null;
        list->_Mysize = 0;
    }
}
