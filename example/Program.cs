// The host's part: builds a stand-in document from a database setup file, asks Module1 about it,
// changes its server, then drives one print job through the spooler stand-in.
// Usage: Example <setup.xml> [new server] [printer]
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using Maestro.Interface;
using Seagull.Data.Core;

internal static unsafe class Program
{
    private static ATL.MfcString* Str(string text)
    {
        var s = (ATL.MfcString*)Module1.@new(8);
        Module1.AssignString(s, text);
        return s;
    }

    private static int Main(string[] args)
    {
        if (args.Length < 1)
        {
            Console.Error.WriteLine("usage: Example <setup.xml> [new server] [printer]");
            return 2;
        }
        string server = args.Length > 1 ? args[1] : "new-server";
        string printer = args.Length > 2 ? args[2] : "Label Printer";

        var doc = (FormatDoc*)Module1.@new((ulong)sizeof(FormatDoc));
        FormatDoc.SetDatabaseSetupXml(doc, File.ReadAllText(args[0]));
        DatabaseSetupData setup = Module1.GetDatabaseSetupData(doc);
        if (setup == null)
        {
            Console.Error.WriteLine("no database setup in " + args[0]);
            return 1;
        }

        // The primary record set, and the first record set (of a multi record set, its first
        // child) whose connection resolves, shared connections included.
        Console.WriteLine("primary record set: " + Module1.GetPrimaryRecordSet(setup).Name);
        RecordSetData found = null;
        DatabaseConnectionData connection = null;
        if (Module1.TryFindPrimaryConnection(setup, ConnectionType.Unknown, ref found, ref connection))
            Console.WriteLine("primary connection: {0} for {1} [{2}] {3}", connection.Name, found.Name, connection.Type, connection.ConnectionString);

        // Text-file settings of each record set (zeros where it has no text-file connection).
        var recordSets = new List<RecordSetData>();
        foreach (RecordSetData recordSet in setup.RecordSets)
            recordSets.AddRange(recordSet is MultiRecordSetData multi ? multi.RecordSets : new List<RecordSetData> { recordSet });
        foreach (RecordSetData recordSet in recordSets)
        {
            ATL.MfcString* name = Str(recordSet.Name);
            Console.WriteLine("text file '{0}': delimitation {1}, delimiter code {2}, header {3}, fields {4}",
                recordSet.Name, Module1.GetTextFileDelimitation(doc, name), Module1.GetTextFileDelimiterChar(doc, name),
                Module1.HasTextFileHeader(doc, name), Module1.GetTextFileFieldCount(doc, name));
        }

        // Every record set's server is changed; the document keeps what was saved.
        foreach (RecordSetData recordSet in recordSets)
            Module1.UpdateDatabaseServer(doc, Str(recordSet.Name), Str(server));
        Console.WriteLine("saved setup after changing the server to " + server + ":");
        Console.WriteLine(new string(Module1.GetStringBuffer((ATL.MfcStringData*)doc)));

        // One print job through the spooler stand-in, with the host's status texts.
        HostStrings.Set(34157U, "waiting in the spooler queue");
        HostStrings.Set(34152U, "being sent to the printer");
        HostStrings.Set(34154U, "printed and verified by the printer");
        XMLReturnPrintDataSingleton* returnData = Module1.GetReturnPrintDataInstance();
        returnData->Active = true;
        IntPtr printerName = Marshal.StringToHGlobalUni(printer);
        Module1.InitializeJobMonitor((char*)printerName, 1U);
        ATL.MfcString* status = Str(""), description = Str("");
        foreach (JobEventType type in new[] { JobEventType.Spooled, JobEventType.Started, JobEventType.Printed, JobEventType.Completed })
        {
            EventMonitor.RaiseJobEvent(printer, 1U, type, new JobEventInfo { PagesPrinted = 3 });
            Module1.CopyJobStatusToNative(status, description);
            Console.WriteLine("print job on {0}: {1} - {2}", printer, new string(Module1.GetStringBuffer((ATL.MfcStringData*)status)),
                new string(Module1.GetStringBuffer((ATL.MfcStringData*)description)));
        }
        Console.WriteLine("completed: {0}, pages printed: {1}", Module1.IsJobMonitorCompleted(), returnData->PagesPrinted[0]);

        // The printer's capabilities from the printer files shipped with the example.
        string folder = AppDomain.CurrentDomain.BaseDirectory;
        IntPtr models = Marshal.StringToHGlobalUni(Path.Combine(folder, "printer-models.txt"));
        IntPtr printers = Marshal.StringToHGlobalUni(Path.Combine(folder, "printers.txt"));
        Module1.InitializeBartenderData((char*)models, (char*)printers);
        char* noModel = (char*)Marshal.StringToHGlobalUni("");
        Console.WriteLine("{0}: thermal {1}, roll {2}, page {3}", printer, Module1.IsThermalPrinter((char*)printerName, noModel),
            Module1.IsRollPrinter((char*)printerName, noModel), Module1.IsPagePrinter((char*)printerName, noModel));
        return 0;
    }
}
