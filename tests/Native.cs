// Test helper: native strings, files and documents as the host hands them to Module1.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

internal static unsafe class Native
{
    /// <summary>A native MfcString holding text, as the host passes one.</summary>
    public static ATL.MfcString* Str(string text)
    {
        var s = (ATL.MfcString*)Marshal.AllocHGlobal(8);
        *(long*)s = 0L;
        Module1.AssignString(s, text);
        return s;
    }

    public static string Text(ATL.MfcString* s) => new string(Module1.GetStringBuffer((ATL.MfcStringData*)s));

    /// <summary>A native NUL-terminated copy of text (null for null), as the host passes a wchar_t*.</summary>
    public static char* Chars(string text) => (char*)Marshal.StringToHGlobalUni(text);

    /// <summary>A new temporary file holding text.</summary>
    public static string TempFile(string text)
    {
        string path = Path.GetTempFileName();
        File.WriteAllText(path, text);
        return path;
    }

    /// <summary>A host document holding the database setup XML.</summary>
    public static FormatDoc* Doc(string setupXml)
    {
        var doc = (FormatDoc*)Module1.@new((ulong)sizeof(FormatDoc));
        FormatDoc.SetDatabaseSetupXml(doc, setupXml);
        return doc;
    }

    /// <summary>
    /// Runs test while the active document has one record set, Orders, with the schema field
    /// [Orders].[field], and the named data sources given.
    /// </summary>
    public static void WithActiveDoc(string field, Action test, params string[] dataSources)
    {
        FormatDoc* doc = Doc("<DatabaseSetup><RecordSets><RecordSet Name=\"Orders\"><LastKnownSchemaFieldList><Field Name=\"[Orders].[" +
            field + "]\" /></LastKnownSchemaFieldList></RecordSet></RecordSets></DatabaseSetup>");
        Module1.ActiveFormatDoc = doc;
        Module1.NamedDataSources[(IntPtr)doc] = new List<string>(dataSources);
        try
        {
            test();
        }
        finally
        {
            Module1.ActiveFormatDoc = null;
            Module1.NamedDataSources.Remove((IntPtr)doc);
        }
    }
}
