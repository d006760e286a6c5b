/*
 * Bridges native code and managed services: static helpers turn raw wide-char pointers and native
 * string objects into managed strings, pass them to printer-feature, job-monitor, scale and help
 * services, and copy results back into native strings. Several helpers treat a native object's
 * first 8 bytes as one pointer slot (a parent window, a GCHandle, a heap buffer, an XML string),
 * and each set/free pair must agree on that slot. The database helpers find a record set's
 * connection in the setup's own list by name and type, optionally falling back to the shared
 * lookup. The update helpers then rewrite that connection string and save the setup into the
 * format document.
 */
using ATL;
using Microsoft.VisualC;
using MFCMIFC80;
using Seagull.Data;
using Seagull.Data.Core;
using Seagull.Data.Databases;
using Seagull.Data.XmlSerialization;
using Seagull.Data.XmlSerialization.XmlSerializationUtility;
using Seagull.Framework.Utility;
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Security;
using std;

internal partial class Module1
{
	/// <summary>
	/// Stores the parent window pointer in the browser's first 8 bytes, overwriting whatever
	/// pointer that slot held.
	/// </summary>
	internal static unsafe void BindBrowserParentWindow(BarcodeBrowser* b, CWnd* pParentWnd)
	{
		*(long*)b = (long)pParentWnd;
	}

	internal static unsafe void delete(void* b, void* d)
	{
	}

	/// <summary>
	/// Hands the buffer to the single-argument delete, so only pointers from AllocateNativeBuffer
	/// should come here.
	/// </summary>
	internal static unsafe void ReleaseNativeBuffer(void* p)
	{
		delete(p);
	}

	internal static unsafe void* AllocateNativeBuffer(ulong nSize)
	{
		return @new(nSize);
	}

	internal static unsafe CharacterFilterTransformForm* PassThroughFilterForm(CharacterFilterTransformForm* b)
	{
		return b;
	}

	internal static unsafe void ResetFilterForm(CharacterFilterTransformForm* b)
	{
	}

	internal static unsafe void ReleaseWideString(SStringW* b)
	{
		DestroyString((MfcString*)b);
	}

	[SecurityCritical]
	[DebuggerStepThrough]
	internal static unsafe void FreeGcHandle(CharacterFilterFormRoot* b)
	{
		// The form root's first 8 bytes hold a GCHandle as an integer; after Free the slot is
		// zeroed so a second call or a later ResolveFilterForm cannot reuse a dead handle value.
		GCHandle gCHandle = (GCHandle)new IntPtr(*(long*)b);
		gCHandle.Free();
		*(long*)b = 0L;
	}

	[SecuritySafeCritical]
	internal static unsafe BarTender.Managed.CharacterFilterTransform.CharacterFilterTransformForm ResolveFilterForm(CharacterFilterFormRoot* b)
	{
		// Reads the same GCHandle slot that FreeGcHandle clears, so it is only meaningful between
		// the handle being stored and FreeGcHandle running.
		GCHandle gCHandle = (GCHandle)new IntPtr(*(long*)b);
		return (BarTender.Managed.CharacterFilterTransform.CharacterFilterTransformForm)gCHandle.Target;
	}

	internal static unsafe ClipArtBrowser* PassThroughClipArtBrowser(ClipArtBrowser* b)
	{
		return b;
	}

	internal static unsafe void ResetClipArtBrowser(ClipArtBrowser* b)
	{
	}

	internal static unsafe void ReleaseAppData(AppData* b)
	{
		DestroySObject((SObject*)b);
	}

	internal static unsafe void ReleasePerformancePtfData(PerformanceSeagullPTFData* b)
	{
		DestroySObject((SObject*)b);
	}

	internal static unsafe void SetHelpPath(char* helpPath)
	{
		// The same managed copy of the path goes to both help utilities, so they always agree;
		// ShowScaleSetupDialog later copies the framework value into the scales help utility.
		string text = new string(helpPath);
		BarTender.Managed.HelpUtility.InitializeHelpPath(text);
		HelpUtility.HelpPath = text;
	}

	internal static void InitializeUiCulture()
	{
		// The culture update runs first and is never undone by the catch below.
		CultureSupport.UpdateCurrentUICulture();
		try
		{
			// This setting throws once a window has been created in the process; the empty catch
			// keeps a late call from breaking startup.
			System.Windows.Forms.Application.SetCompatibleTextRenderingDefault(false);
		}
		catch (System.Exception)
		{
		}
	}

	internal static unsafe void InitializeJobMonitor(char* printerName, uint spoolerId)
	{
		JobEventsMonitor.Initialize(printerName, spoolerId);
	}

	internal static void ResetJobMonitor()
	{
		JobEventsMonitor.Reset();
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool IsJobMonitorInitialized()
	{
		return JobEventsMonitor.IsInitialized();
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool WasJobMonitorInitialized()
	{
		return JobEventsMonitor.WasInitialized();
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool IsJobMonitorCompleted()
	{
		return JobEventsMonitor.IsCompleted();
	}

	internal static unsafe void* GetJobCompletedEventHandle()
	{
		// The raw handle is not reference-counted, so native callers may wait on it only while the
		// job monitor keeps its completed event alive.
		IntPtr intPtr = JobEventsMonitor.CompletedEvent.SafeWaitHandle.DangerousGetHandle();
		return intPtr.ToPointer();
	}

	internal static unsafe void CopyJobStatusToNative(MfcString* sJobStatus, MfcString* sJobDescription)
	{
		// A null LastStatus gives IntPtr.Zero, which the check below skips when freeing;
		// AssignString must take its own copy, since the buffer is freed right after.
		IntPtr intPtr = Marshal.StringToHGlobalUni(JobEventsMonitor.LastStatus);
		AssignString(sJobStatus, (char*)intPtr.ToPointer());
		if (intPtr != IntPtr.Zero)
		{
			Marshal.FreeHGlobal(intPtr);
		}
		// Same marshal, copy and free sequence for the description, using its own buffer.
		IntPtr intPtr2 = Marshal.StringToHGlobalUni(JobEventsMonitor.LastStatusDescription);
		AssignString(sJobDescription, (char*)intPtr2.ToPointer());
		if (intPtr2 != IntPtr.Zero)
		{
			Marshal.FreeHGlobal(intPtr2);
		}
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool IsMessageDataServicesEnabled()
	{
		return SMsgDataServices.IsEnabled();
	}

	internal static unsafe void StartJobMonitorSession(long originalPrintId, _GUID printJobGuid, char* printerName, char* realPrinterName, char* hostName, char* portName, char* modelName, char* printerComment, int spoolerId, _GUID formatGuid, char* formatPath, uint formatChecksum, char* dataServicesXml, [MarshalAs(UnmanagedType.U1)] bool bPrintToFile, char* printToFileFilename, [MarshalAs(UnmanagedType.U1)] bool bSendFormat)
	{
		SMsgDataServices.StartPrintJobMonitor(originalPrintId, printJobGuid, printerName, realPrinterName, hostName, portName, modelName, printerComment, spoolerId, formatGuid, formatPath, formatChecksum, dataServicesXml, bPrintToFile, printToFileFilename, bSendFormat);
	}

	internal static unsafe void FlushPerformancePublisher()
	{
		// Each of the three publisher helpers looks the publisher up again and does nothing when
		// none exists, so calling them before it is created is harmless.
		PerformancePublisher* ptr = GetPerformancePublisher();
		if (ptr != null)
		{
			PerformancePublisher_IncrementCounter(ptr);
		}
	}

	internal static unsafe void ResetPerformancePublisher()
	{
		PerformancePublisher* ptr = GetPerformancePublisher();
		if (ptr != null)
		{
			PerformancePublisher_IncrementSeconds(ptr);
		}
	}

	internal static unsafe void SetPerformancePublisherSize(int nSize)
	{
		PerformancePublisher* ptr = GetPerformancePublisher();
		if (ptr != null)
		{
			PerformancePublisher_IncrementSize(ptr, nSize);
		}
	}

	internal static unsafe void InitializeBartenderData(char* btwprnFileName, char* printerSettingsFileName)
	{
		// Both paths become managed strings before the call, so the pointers need to stay valid
		// only for this call.
		BarTender.Managed.BartenderData.Initialize(new string(btwprnFileName), new string(printerSettingsFileName));
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool IsThermalPrinter(char* printerName, char* modelName)
	{
		// Each printer query below builds fresh managed strings from the name pointers and returns
		// the feature database answer unchanged, marshalled as a one-byte bool.
		return BarTender.Managed.PrintingFeaturesDatabase.IsThermalPrinter(new string(printerName), new string(modelName));
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool IsCdPrinter(char* printerName, char* modelName)
	{
		return BarTender.Managed.PrintingFeaturesDatabase.IsCDPrinter(new string(printerName), new string(modelName));
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool IsPagePrinter(char* printerName, char* modelName)
	{
		return BarTender.Managed.PrintingFeaturesDatabase.IsPagePrinter(new string(printerName), new string(modelName));
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool IsRollPrinter(char* printerName, char* modelName)
	{
		return BarTender.Managed.PrintingFeaturesDatabase.IsRollPrinter(new string(printerName), new string(modelName));
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool IsCardPrinter(char* printerName, char* modelName)
	{
		return BarTender.Managed.PrintingFeaturesDatabase.IsCardPrinter(new string(printerName), new string(modelName));
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool IsCopyIncapablePrinter(char* printerName, char* modelName)
	{
		return BarTender.Managed.PrintingFeaturesDatabase.IsCopyIncapablePrinter(new string(printerName), new string(modelName));
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool IsEpdiPrinterModel(char* modelName)
	{
		return BarTender.Managed.PrintingFeaturesDatabase.IsEPDIPrinterModel(new string(modelName));
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool ForceLeadToolsForModel(char* modelName)
	{
		return BarTender.Managed.PrintingFeaturesDatabase.ForceUseLeadTools(new string(modelName));
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool IgnoresReportedPageSizes(char* printerName, char* modelName)
	{
		return BarTender.Managed.PrintingFeaturesDatabase.IgnoreReportedPageSizes(new string(printerName), new string(modelName));
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool RequiresNewDeviceContext(char* printerName, char* modelName)
	{
		return BarTender.Managed.PrintingFeaturesDatabase.NewDeviceContextNeeded(new string(printerName), new string(modelName));
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool DotSizeNeedsResIndex(char* modelName)
	{
		return BarTender.Managed.PrintingFeaturesDatabase.GetDotSizeNeedsResIndex(new string(modelName));
	}

	internal static void ReloadPrintingFeatures()
	{
		// Lets the feature queries above reflect a changed database without restarting.
		BarTender.Managed.PrintingFeaturesDatabase.Reload();
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool ShowScaleSetupDialog(HWND__* parent, MfcString* selectedScaleName)
	{
		// Pushes the framework help path into the scales help utility right before the dialog, so
		// SetHelpPath must run first for help links to resolve.
		Seagull.Scales.Configuration.HelpUtility.InitializeHelpPath(Seagull.Framework.Utility.HelpUtility.HelpPath);
		return ScaleSupport.ShowScaleSetupDialog(parent, selectedScaleName);
	}

	internal static unsafe void SetScalesDepotLocation(char* scalesDepotFileLocation)
	{
		ScaleSupport.SetScalesDepotFileLocation(scalesDepotFileLocation);
	}

	internal static unsafe void SetScaleModelsDepotLocation(char* scaleModelsDepotFileLocation)
	{
		ScaleSupport.SetScaleModelsDepotFileLocation(scaleModelsDepotFileLocation);
	}

	internal static unsafe void GetDefaultScaleControlXml(MfcString* sXmlData)
	{
		ScaleSupport.GetDefaultControlXmlData(sXmlData);
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool AutoSelectScale(MfcString* sXmlData)
	{
		return ScaleSupport.AutoSelectScale(sXmlData);
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool IsFaceDetectionEnabled(MfcString* sXmlData)
	{
		// Empty XML means no capture settings, so face detection counts as off.
		if (IsStringEmpty((MfcStringData*)sXmlData))
		{
			return false;
		}
		Seagull.Forms.Controls.ImageCaptureSettings imageCaptureSettings = Seagull.Forms.Controls.ImageCaptureSettings.Deserialize(new string(GetStringBuffer((MfcStringData*)sXmlData)));
		// A null from Deserialize also counts as off instead of throwing.
		if (imageCaptureSettings == null)
		{
			return false;
		}
		return imageCaptureSettings.EnableFaceDetection;
	}

	internal static unsafe void SetConditionalPrintFields(void* fields)
	{
		// The native caller passes a GCHandle cast to a pointer; the handle is only read here, not
		// freed, so its owner must free it.
		IntPtr value = new IntPtr(fields);
		GCHandle gCHandle = GCHandle.FromIntPtr(value);
		// The handle's target must be a List of PrintConditionField or the cast throws; the fields
		// are built starting from index 0.
		BuildPrintConditionFields((List<BarTender.Managed.ConditionalPrinting.PrintConditionField>)gCHandle.Target, 0L);
	}

	internal static System.Type DbTypeToClrType(DbType type)
	{
		// Text-like and unlisted types fall out of the switch to string. For example Guid, Object
		// and VarNumeric become string, Currency becomes double rather than decimal, and all five
		// date and time kinds become DateTime.
		switch (type)
		{
		case DbType.AnsiString:
		case DbType.AnsiStringFixedLength:
		case DbType.Guid:
		case DbType.Object:
		case DbType.String:
		case DbType.StringFixedLength:
		case DbType.VarNumeric:
			break;
		case DbType.Byte:
			return typeof(byte);
		case DbType.Boolean:
			return typeof(bool);
		case DbType.Currency:
		case DbType.Double:
			return typeof(double);
		case DbType.Date:
		case DbType.DateTime:
		case DbType.DateTime2:
		case DbType.DateTimeOffset:
		case DbType.Time:
			return typeof(DateTime);
		case DbType.Decimal:
			return typeof(decimal);
		case DbType.Int16:
			return typeof(short);
		case DbType.Int32:
			return typeof(int);
		case DbType.Int64:
			return typeof(long);
		case DbType.SByte:
			return typeof(sbyte);
		case DbType.Single:
			return typeof(float);
		case DbType.UInt16:
			return typeof(ushort);
		case DbType.UInt32:
			return typeof(uint);
		case DbType.UInt64:
			return typeof(ulong);
		}
		// Also reached by any DbType with no case above, such as Binary or Xml.
		return typeof(string);
	}

	internal static unsafe void ReleaseXmlStringHolder(XmlStringHolder* b)
	{
		// The holder's first 8 bytes point to the XML string; a null slot means nothing was
		// allocated, so the destroy and delete steps are skipped.
		SXmlString* ptr = (SXmlString*)(*(long*)b);
		if (ptr != null)
		{
			DestroyXmlString(ptr);
			delete(ptr);
		}
	}

	internal static unsafe void ReleaseListItemInfoList(ListItemInfo* b)
	{
		DestroyObList((CObList*)b);
	}

	internal static unsafe void ReleaseObjectListHolder(ObjectListHolder* b)
	{
		DestroyObList((CObList*)b);
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool AreStringsEqual(MfcString* str1, char* psz2)
	{
		// CompareString returns 0 for equal strings, so any other result means they differ.
		return CompareString(str1, psz2) == 0;
	}

	internal static unsafe void CopyMemorySafe(void* _S1, ulong _S1max, void* _S2, ulong _N)
	{
		// memcpy_s results 0 and 80 are let through silently, 12 raises a memory exception, and
		// any other nonzero result raises an invalid-argument exception.
		int num = memcpy_s(_S1, _S1max, _S2, _N);
		switch (num)
		{
		case 0:
		case 80:
			break;
		case 12:
			AfxThrowMemoryException();
			break;
		default:
			AfxThrowInvalidArgException();
			break;
		}
	}

	internal static unsafe void AllocateByteBuffer(NativeByteBuffer* b, ulong nBytes)
	{
		// The buffer pointer goes in the holder's first 8 bytes; FreeByteBuffer frees that slot
		// but does not clear it.
		sbyte* ptr = (sbyte*)malloc(nBytes);
		if (ptr == null)
		{
			// This is the same code ThrowOnHResult maps to AfxThrowMemoryException, so a failed
			// malloc throws before the null pointer can be stored.
			ThrowOnHResult(-2147024882);
		}
		*(long*)b = (long)ptr;
	}

	internal static unsafe void FreeByteBuffer(NativeByteBuffer* b)
	{
		free((void*)(*(long*)b));
	}

	internal static unsafe void AllocateCharBuffer(NativeCharBuffer* b, ulong nBytes)
	{
		char* ptr = (char*)malloc(nBytes);
		if (ptr == null)
		{
			ThrowOnHResult(-2147024882);
		}
		*(long*)b = (long)ptr;
	}

	internal static unsafe void FreeCharBuffer(NativeCharBuffer* b)
	{
		free((void*)(*(long*)b));
	}

	internal static unsafe CArchive* WriteStringToArchive(CArchive* b, MfcString* str)
	{
		// Writes the character count first, then the raw UTF-16 data at 2 bytes per character; for
		// example "AB" writes a length of 2 followed by 4 bytes.
		AfxWriteStringLength(b, (ulong)GetStringLength((MfcStringData*)str), 1);
		WriteToArchive(b, (void*)GetStringBuffer((MfcStringData*)str), (uint)(GetStringLength((MfcStringData*)str) * 2L));
		// Returns the archive so writes can be chained.
		return b;
	}

	internal static unsafe void ResetBoolStruct(_Bool_struct* b)
	{
	}

	internal static void ThrowOnHResult(int hr)
	{
		// The out-of-memory code gets the memory exception; every other code becomes an OLE
		// exception carrying hr.
		if (hr == -2147024882)
		{
			AfxThrowMemoryException();
		}
		AfxThrowOleException(hr);
	}

	internal static unsafe DatabaseSetupData LoadDatabaseSetupFromXml(MfcString* xmlConfig)
	{
		if (IsStringEmpty((MfcStringData*)xmlConfig))
		{
			// Empty XML yields no setup at all, which the database helpers below treat as "nothing
			// found".
			return null;
		}
		return Seagull.Data.Configuration.Model.Transformers.DbDataTransformer.XmlToDatabaseSetupData(new string(GetStringBuffer((MfcStringData*)xmlConfig)));
	}

	/// <summary>
	/// Returns the first connection in list order whose name equals the record set's connection
	/// name and whose type matches; ConnectionType.Unknown acts as a wildcard that accepts any
	/// type.
	/// </summary>
	internal static DatabaseConnectionData FindMatchingConnection(DatabaseSetupData databaseSetupData, RecordSetData recordSetData, ConnectionType connectionType)
	{
		if (databaseSetupData == null)
		{
			return null;
		}
		if (recordSetData == null)
		{
			return null;
		}
		List<DatabaseConnectionData> databaseConnections = databaseSetupData.DatabaseConnections;
		if (databaseConnections == null)
		{
			return null;
		}
		using (IEnumerator<DatabaseConnectionData> enumerator = databaseConnections.GetEnumerator())
		{
			while (enumerator.MoveNext())
			{
				DatabaseConnectionData current = enumerator.Current;
				if (!(recordSetData.Connection != current.Name) && (current.Type == ((ConnectionType)connectionType) || connectionType == ConnectionType.Unknown))
				{
					return current;
				}
			}
		}
		return null;
	}

	internal static DatabaseConnectionData FindSharedConnection(RecordSetData recordSetData, List<DatabaseConnectionData> databaseConnections)
	{
		string password = "";
		DatabaseErrorCode errorCode;
		string errorMessage = password;
		// Asks the shared lookup for the record set's named connection with an empty password; the
		// error code and message are discarded, so failure shows only as null.
		return XmlSerializationUtility.GetDatabaseConnectionData(recordSetData.Connection, databaseConnections, password, out errorCode, out errorMessage);
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool TryGetRecordSetConnection(DatabaseSetupData databaseSetupData, MfcString* recordSetName, ConnectionType connectionType, ref RecordSetData recordSetData, ref DatabaseConnectionData databaseConnectionData, [MarshalAs(UnmanagedType.U1)] bool bSearchSharedConnections)
	{
		if (databaseSetupData == null)
		{
			return false;
		}
		databaseConnectionData = null;
		RecordSetData recordSetData2 = GetRecordSetData(databaseSetupData.RecordSets, recordSetName);
		recordSetData = recordSetData2;
		if (recordSetData2 == null)
		{
			return false;
		}
		DatabaseConnectionData independentDatabaseConnectionData = FindMatchingConnection(databaseSetupData, recordSetData2, connectionType);
		databaseConnectionData = independentDatabaseConnectionData;
		if (independentDatabaseConnectionData == null)
		{
			if (bSearchSharedConnections)
			{
				// The shared fallback runs only when the direct search finds nothing and the
				// caller asks for it.
				DatabaseConnectionData independentDatabaseConnectionData2 = FindSharedConnection(recordSetData, databaseSetupData.DatabaseConnections);
				databaseConnectionData = independentDatabaseConnectionData2;
				// A shared connection of the wrong type is rejected unless Unknown was requested,
				// keeping the same type rule as FindMatchingConnection.
				if (independentDatabaseConnectionData2 != null && independentDatabaseConnectionData2.Type != connectionType && connectionType != ConnectionType.Unknown)
				{
					databaseConnectionData = null;
				}
			}
			if (databaseConnectionData == null)
			{
				return false;
			}
		}
		return true;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool TryFindPrimaryConnection(DatabaseSetupData databaseSetupData, ConnectionType connectionTypeDesired, ref RecordSetData recordSetData, ref DatabaseConnectionData databaseConnectionData)
	{
		string password = null;
		if (databaseSetupData == null)
		{
			return false;
		}
		List<RecordSetData> results = GetFlattenedRecordSets(databaseSetupData);
		if (results == null)
		{
			return false;
		}
		using (IEnumerator<RecordSetData> enumerator = results.GetEnumerator())
		{
			while (enumerator.MoveNext())
			{
				RecordSetData current = enumerator.Current;
				if (current != null)
				{
					List<DatabaseConnectionData> databaseConnections = databaseSetupData.DatabaseConnections;
					string password2 = "";
					password = password2;
					// The lookup's error message is written into password, and the error code is
					// ignored; only a non-null result is used.
					DatabaseConnectionData databaseConnectionData2 = XmlSerializationUtility.GetDatabaseConnectionData(current.Connection, databaseConnections, password2, out _, out password);
					if (databaseConnectionData2 != null && (connectionTypeDesired == databaseConnectionData2.Type || connectionTypeDesired == ConnectionType.Unknown))
					{
						recordSetData = current;
						databaseConnectionData = databaseConnectionData2;
						return true;
					}
				}
			}
		}
		return false;
	}

	internal static RecordSetData GetPrimaryRecordSet(DatabaseSetupData databaseSetupData)
	{
		return DatabaseSetupDataExtension.GetPrimaryRecordSetData(databaseSetupData);
	}

	/// <summary>
	/// Rewrites fieldName in place: the table name becomes the first matching table alias, and the
	/// column name becomes the last matching field alias; the quote strings are only read here.
	/// </summary>
	internal static void ResolveFieldAliases(List<AliasData> aliases, FieldName fieldName, ref string fieldStartQuoteChar, ref string fieldEndQuoteChar)
	{
		if (aliases != null && fieldName != null)
		{
			string tableAlias = null;
			string fieldAlias = null;
			using (IEnumerator<AliasData> enumerator = aliases.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					AliasData current = enumerator.Current;
					// Table aliases match on the alias target equal to the field's table name; the
					// break keeps the first match.
					if (current.Type == Seagull.Data.Core.AliasType.Table && current.Target == fieldName.TableName)
					{
						tableAlias = current.Name;
						break;
					}
				}
			}
			FieldName fieldName2 = null;
			using (IEnumerator<AliasData> enumerator = aliases.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					AliasData current = enumerator.Current;
					// Field alias targets are parsed with the given quote characters and compared
					// on both column and table, so targets that fail to parse are skipped. There
					// is no break, so a later match overwrites an earlier one.
					if (current.Type == Seagull.Data.Core.AliasType.Field && DatabaseParser.ParseFieldName(current.Target, fieldStartQuoteChar, fieldEndQuoteChar, out fieldName2) && fieldName.ColumnName == fieldName2.ColumnName && fieldName.TableName == fieldName2.TableName)
					{
						fieldAlias = current.Name;
					}
				}
			}
			// Renaming happens only after both searches, so the field-alias test above compares
			// against the original table name. For example, with table alias T for Orders and
			// field alias F for [Orders].[Qty], Orders.Qty becomes T.F.
			if (tableAlias != null)
			{
				fieldName.TableName = tableAlias;
			}
			if (fieldAlias != null)
			{
				fieldName.ColumnName = fieldAlias;
			}
		}
	}

	internal static unsafe void UpdateDatabaseServer(FormatDoc* pFormatDoc, MfcString* databaseName, MfcString* server)
	{
		// Each step below returns quietly on failure: the security check, missing setup data, an
		// unknown record set, or no connection found.
		if (!CheckSecurityPoint(true, SSecurityCenterSupport.InteractiveType.Command, true))
		{
			return;
		}
		DatabaseSetupData databaseSetupData = GetDatabaseSetupData(pFormatDoc);
		if (databaseSetupData == null)
		{
			return;
		}
		RecordSetData recordSetData = GetRecordSetData(databaseSetupData.RecordSets, databaseName);
		if (recordSetData == null)
		{
			return;
		}
		DatabaseConnectionData databaseConnectionData = FindMatchingConnection(databaseSetupData, recordSetData, ConnectionType.Unknown);
		if (databaseConnectionData == null)
		{
			// Unlike UpdateDatabaseFileName, the server update falls back to the shared connection
			// lookup.
			databaseConnectionData = FindSharedConnection(recordSetData, databaseSetupData.DatabaseConnections);
			if (databaseConnectionData == null)
			{
				return;
			}
		}
		DatabaseInterface databaseInterface = DatabaseInterfaceFactory.CreateDatabaseInterface(databaseConnectionData, recordSetData);
		if (databaseInterface != null)
		{
			databaseInterface.ServerName = new string(GetStringBuffer((MfcStringData*)server));
			// Changing the server can rewrite the connection string. Only when it differs are
			// cached credentials copied from the old string to the new one, and the setup saved
			// with the document's own save flag, so an unchanged server writes nothing.
			if (databaseConnectionData.ConnectionString != databaseInterface.ConnectionStringWithoutCredentials)
			{
				DatabaseCredentialCacheSingleton.Instance.CopyCredentials(databaseConnectionData.ConnectionString, databaseInterface.ConnectionStringWithoutCredentials);
				databaseConnectionData.ConnectionString = databaseInterface.ConnectionStringWithoutCredentials;
				savePtfdataToFormatFile(pFormatDoc, databaseSetupData, GetFormatDocSaveFlag(pFormatDoc));
			}
		}
	}

	internal static unsafe void UpdateDatabaseFileName(FormatDoc* pFormatDoc, MfcString* recordSetName, MfcString* fileName)
	{
		if (!CheckSecurityPoint(true, SSecurityCenterSupport.InteractiveType.Command, true))
		{
			return;
		}
		DatabaseSetupData databaseSetupData = GetDatabaseSetupData(pFormatDoc);
		if (databaseSetupData == null)
		{
			return;
		}
		RecordSetData recordSetData = GetRecordSetData(databaseSetupData.RecordSets, recordSetName);
		if (recordSetData == null)
		{
			return;
		}
		// No shared fallback here: a record set whose connection is only in the shared list is
		// left unchanged.
		DatabaseConnectionData databaseConnectionData = FindMatchingConnection(databaseSetupData, recordSetData, ConnectionType.Unknown);
		if (databaseConnectionData != null)
		{
			DatabaseInterface databaseInterface = DatabaseInterfaceFactory.CreateDatabaseInterface(databaseConnectionData, recordSetData);
			if (databaseInterface != null)
			{
				databaseInterface.FileName = new string(GetStringBuffer((MfcStringData*)fileName));
				// Same compare, credential copy and save step as UpdateDatabaseServer, triggered
				// by the new file name changing the connection string.
				if (databaseConnectionData.ConnectionString != databaseInterface.ConnectionStringWithoutCredentials)
				{
					DatabaseCredentialCacheSingleton.Instance.CopyCredentials(databaseConnectionData.ConnectionString, databaseInterface.ConnectionStringWithoutCredentials);
					databaseConnectionData.ConnectionString = databaseInterface.ConnectionStringWithoutCredentials;
					savePtfdataToFormatFile(pFormatDoc, databaseSetupData, GetFormatDocSaveFlag(pFormatDoc));
				}
			}
		}
	}
}
