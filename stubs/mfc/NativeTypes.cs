// Replacement for the MFC / Win32 / COM / ATL / C++ library types the managed half sees through
// pointers. Layouts are given where the code or the replacement functions read the fields; an
// all-zero block is always a valid empty object (empty list, empty string, no stream).
using System.Runtime.InteropServices;

/// <summary>COM GUID (same 16-byte layout as System.Guid).</summary>
public unsafe struct _GUID
{
    public uint Data1;
    public ushort Data2;
    public ushort Data3;
    public fixed byte Data4[8];
}

public struct _SYSTEMTIME
{
    public ushort wYear;
    public ushort wMonth;
    public ushort wDayOfWeek;
    public ushort wDay;
    public ushort wHour;
    public ushort wMinute;
    public ushort wSecond;
    public ushort wMilliseconds;
}

public struct tagPOINT
{
    public int x;
    public int y;
}

public struct tagRECT
{
    public int left;
    public int top;
    public int right;
    public int bottom;
}

/// <summary>CPoint adds no data to tagPOINT.</summary>
public struct CPoint
{
    public int x;
    public int y;
}

/// <summary>CRect adds no data to tagRECT; its first two fields are the top-left CPoint.</summary>
public struct CRect
{
    public int left;
    public int top;
    public int right;
    public int bottom;
}

public unsafe struct tagMSG
{
    public HWND__* hwnd;
    public uint message;
    public ulong wParam;
    public long lParam;
    public uint time;
    public tagPOINT pt;
}

public struct HWND__ { public int unused; }

/// <summary>Also the cursor handle: the stand-in cursor block keeps the cursor id in unused.</summary>
public struct HICON__ { public int unused; }

/// <summary>VARIANT: vt, three reserved words, then the 16-byte value (bstrVal is the first 8 bytes).</summary>
public unsafe struct tagVARIANT
{
    public ushort vt;
    public ushort wReserved1;
    public ushort wReserved2;
    public ushort wReserved3;
    public void* pValue;
    public void* pRecInfo;
}

public struct _variant_t { public tagVARIANT v; }

public struct _Bool_struct { }

public struct tagCREATESTRUCTW { }

public struct CObject { }

/// <summary>Window objects are the host's; the stand-in keeps per-window state by address.</summary>
public struct CWnd { }

public struct CButton { }

public struct CCmdUI { }

public struct CDataExchange { }

/// <summary>Message maps and runtime classes are only handed on by address (one block per class).</summary>
public struct AFX_MSGMAP { }

public struct CRuntimeClass { }

/// <summary>List node (a POSITION is a node pointer). In a CStringList the data field holds the
/// ATL.MfcString itself.</summary>
public unsafe struct __POSITION
{
    public __POSITION* pNext;
    public __POSITION* pPrev;
    public void* data;
}

public unsafe struct CPtrList
{
    public __POSITION* m_pNodeHead;
    public __POSITION* m_pNodeTail;
    public long m_nCount;
}

public unsafe struct CObList
{
    public __POSITION* m_pNodeHead;
    public __POSITION* m_pNodeTail;
    public long m_nCount;
}

public unsafe struct CStringList
{
    public __POSITION* m_pNodeHead;
    public __POSITION* m_pNodeTail;
    public long m_nCount;
}

/// <summary>m_pData: m_nMaxSize ATL.MfcString slots, the first m_nSize in use.</summary>
public unsafe struct CStringArray
{
    public ATL.MfcString* m_pData;
    public long m_nSize;
    public long m_nMaxSize;
    public long m_nGrowBy;
}

/// <summary>Singly linked associations; each node is 24 bytes: next, key, value (both ATL.MfcString).</summary>
public unsafe struct CMapStringToString
{
    public void* m_pHead;
    public long m_nCount;
}

/// <summary>StreamHandle: GCHandle (as IntPtr) of the System.IO.Stream read and written.</summary>
public struct CArchive
{
    public long StreamHandle;
}

namespace ATL
{
    /// <summary>Read view of ATL.MfcString: m_data is the UTF-16 buffer pointer, 0 = empty.</summary>
    public struct MfcStringData
    {
        public long m_data;
    }

    /// <summary>m_str: length-prefixed UTF-16 BSTR (4-byte byte count before the characters).</summary>
    public unsafe struct CComBSTR
    {
        public char* m_str;
    }

    /// <summary>Buffer slots holding a native block pointer.</summary>
    public struct StringBufferSlot { public long m_p; }

    public struct MatchGroupSlot { public long m_p; }

    public struct BufferSlot { public long m_p; }

    public struct TertiaryBufferSlot { public long m_p; }

    /// <summary>Match context: m_Matches holds the MatchGroup array of m_uNumGroups groups.</summary>
    public unsafe struct CAtlREMatchContext
    {
        public MatchGroupSlot m_Matches;
        public uint m_uNumGroups;

        public struct MatchGroup
        {
            public char* szStart;
            public char* szEnd;
        }
    }

    public struct CAtlRegExp
    {
        [StructLayout(LayoutKind.Sequential, Size = 16)]
        public struct INSTRUCTION
        {
            public int type;
        }
    }
}

namespace std
{
    /// <summary>Circular list with a sentinel head node; all zero = not yet built (empty).</summary>
    public unsafe struct PathItemNodeList
    {
        public _Node* _Myhead;
        public ulong _Mysize;

        public struct _Node
        {
            public _Node* _Next;
            public _Node* _Prev;
            public void* _Myval;
        }
    }

    /// <summary>Owns its items (each _Myval an @new block).</summary>
    public struct PathItemListBase { public PathItemNodeList _List; }

    /// <summary>Read as PathItemListBase.</summary>
    public struct PathItemList { }

    /// <summary>Holds item pointers it does not own.</summary>
    public struct PathItemPointerList { public PathItemNodeList _List; }

    public struct PathNodeAllocator { }

    public struct PathItemInfoAllocator { }
}

namespace std.tr1
{
    /// <summary>
    /// Shared pointer: _Ptr the object, _Rep an @new'd int use count; both freed at 0. The other
    /// shared pointer types below have this layout and are read as it.
    /// </summary>
    public unsafe struct SharedHandleBase { public void* _Ptr; public int* _Rep; }

    public struct SharedHandleHolder { }

    public struct FirstSharedBase { }

    public struct FirstSharedHolder { }

    public struct SecondSharedBase { }

    public struct SecondSharedHolder { }
}

namespace Gdiplus
{
    /// <summary>nativePath: GCHandle (as IntPtr) of a System.Drawing.Drawing2D.GraphicsPath.</summary>
    public struct GraphicsPath { public System.IntPtr nativePath; }

    /// <summary>nativePen: GCHandle (as long) of a System.Drawing.Pen.</summary>
    public struct Pen { public long nativePen; }
}
