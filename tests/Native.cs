// Test helper: native strings and documents as the host hands them to Module1.
using System;
using System.Runtime.InteropServices;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

internal static unsafe class Native
{
    /// <summary>A native MfcString holding text, as the host passes one.</summary>
    public static ATL.MfcString* Str(string text)
    {
        var s = (ATL.MfcString*)Marshal.AllocHGlobal(8);
        *(long*)s = 0L;
        fixed (char* p = text)
            Module1.AssignString(s, p);
        return s;
    }

    public static string Text(ATL.MfcString* s) => new string(Module1.GetStringBuffer((ATL.MfcStringData*)s));

    /// <summary>A host document holding the database setup XML.</summary>
    public static FormatDoc* Doc(string setupXml)
    {
        var doc = (FormatDoc*)Module1.@new((ulong)sizeof(FormatDoc));
        FormatDoc.SetDatabaseSetupXml(doc, setupXml);
        return doc;
    }
}
