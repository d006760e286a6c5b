// Own code: sets the BSTR held by an ATL CComBSTR from a wide string of given length (the 3-argument
// overload the 2-argument SetBstrFromWideString calls). A BSTR is a malloc block: a 4-byte byte
// count, the UTF-16 characters, a NUL; the BSTR points at the characters (SysFreeString frees it).
using System;

internal unsafe partial class Module1
{
    /// <summary>
    /// Frees the old BSTR and stores a copy of the first length characters of lpsz (null lpsz
    /// stores null). Returns S_OK, or E_OUTOFMEMORY (old BSTR kept) when no memory is left.
    /// </summary>
    internal static int SetBstrFromWideString(ATL.CComBSTR* bstr, char* lpsz, int length)
    {
        char* copy = null;
        if (lpsz != null)
        {
            long bytes = length * 2L;
            byte* block = (byte*)malloc((ulong)bytes + 6);
            if (block == null)
                return unchecked((int)0x8007000E);
            *(int*)block = (int)bytes;
            copy = (char*)(block + 4);
            Buffer.MemoryCopy(lpsz, copy, bytes, bytes);
            copy[length] = '\0';
        }
        SysFreeString(bstr->m_str);
        bstr->m_str = copy;
        return 0;
    }
}
