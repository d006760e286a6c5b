/*
 * Bridges native window and document objects to managed .NET objects. Managed formatters, record
 * sets, metadata and UI proxies are kept alive behind GCHandle values, and each handle value is
 * stored in the first eight bytes of a native root slot. Each slot follows the same order:
 * allocate, set the target, read it, then free it. Native property pages, wizard pages and control
 * data are built in raw buffers, and the buffer is released if construction throws. Format helpers
 * copy picture settings, apply date offsets, parse numbers by culture and turn printer-style date
 * formats into .NET format strings. Fixed-answer callbacks describe the dropdown record picker
 * control data.
 */
using ATL;
using System;
using Microsoft.VisualC;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Security;

internal partial class Module1
{
	/// <summary>
	/// Reads the 64-bit handle value from the slot and returns the delegate proxy that handle keeps
	/// alive. The slot must hold a live handle, allocated and not yet freed.
	/// </summary>
	[SecuritySafeCritical]
	internal static unsafe DataEntryColumnPage.delegate_proxy_type GetColumnPageProxy(DataEntryColumnPageProxyRoot* gcHandle)
	{
		GCHandle handle = (GCHandle)new IntPtr(*(long*)gcHandle);
		return (DataEntryColumnPage.delegate_proxy_type)handle.Target;
	}

	/// <summary>
	/// Does the same lookup as GetColumnPageProxy and gives the same result.
	/// </summary>
	[SecuritySafeCritical]
	internal static unsafe DataEntryColumnPage.delegate_proxy_type GetColumnPageProxyConst(DataEntryColumnPageProxyRoot* gcHandle)
	{
		GCHandle handle = (GCHandle)new IntPtr(*(long*)gcHandle);
		return (DataEntryColumnPage.delegate_proxy_type)handle.Target;
	}

	/// <summary>
	/// Returns the rectangle's own address typed as a point. This relies on left and top being the
	/// rect's first two fields, so the point aliases the rect rather than copying it.
	/// </summary>
	internal static unsafe CPoint* GetTopLeft(CRect* rect)
	{
		return (CPoint*)rect;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool RunDataEntry(DataEntryEngine* engine, FormatDoc* pFormatDoc, CWnd* pParentWnd, bool* showedForms)
	{
		return RunDataEntry(engine, pFormatDoc, 0L, showedForms);
	}

	/// <summary>
	/// Runs the image destructor first. The memory is freed only when bit 0 of flags is set, so
	/// with flags 0 the object is destroyed in place and its storage stays with the caller. The
	/// same pointer is returned in both cases.
	/// </summary>
	internal static unsafe void* DestroyImage(SImage* image, uint flags)
	{
		DestructImage(image);
		if ((flags & 1u) != 0u)
			delete((void*)image);
		return (void*)image;
	}

	/// <summary>
	/// Overwrites the shared static currentCallbackObject. Any object stored earlier is replaced,
	/// not released.
	/// </summary>
	internal static unsafe void SetCallbackObject(void* callbackObject)
	{
		currentCallbackObject = callbackObject;
	}

	internal static unsafe void DestroyObjectDataList(ObjectDataList* list)
	{
		DestroyObList((CObList*)list);
	}

	/// <summary>
	/// Frees the handle and writes zero back into the slot, so the root holds no stale handle value
	/// afterwards. Call it once for each allocation.
	/// </summary>
	[DebuggerStepThrough]
	[SecurityCritical]
	internal static unsafe void FreeRecordSetRoot(RecordSetRoot* gcHandle)
	{
		GCHandle handle = (GCHandle)new IntPtr(*(long*)gcHandle);
		handle.Free();
		*(long*)gcHandle = 0L;
	}

	/// <summary>
	/// Does the same lookup as GetRecordSet, with the same precondition that the slot holds a live
	/// handle.
	/// </summary>
	[SecuritySafeCritical]
	internal static unsafe Seagull.Data.RecordSet GetRecordSetTarget(RecordSetRoot* gcHandle)
	{
		GCHandle handle = (GCHandle)new IntPtr(*(long*)gcHandle);
		return (Seagull.Data.RecordSet)handle.Target;
	}

	/// <summary>This function is mapped to DeleteFileW</summary>
	internal static unsafe int DeleteFile(char* lpFileName)
	{
		return DeleteFileW(lpFileName);
	}

	/// <summary>
	/// Returns the page class's own message map, whichever page pointer is passed in.
	/// </summary>
	internal static unsafe AFX_MSGMAP* GetDataEntryPageMessageMap(DataEntryPage* page)
	{
		return GetDataEntryPageThisMessageMap();
	}

	internal static unsafe void DestroyDataEntryPropertyPageHost(Microsoft.VisualC.MFC.DataEntryPropertyPageHost* host)
	{
		DestroyWnd((CWnd*)host);
	}

	internal static unsafe void DataEntryPageDoDataExchange(DataEntryPage* page, CDataExchange* pDX)
	{
	}

	/// <summary>
	/// Runs the page-specific preparation before the base property-page initialization, and returns
	/// the base result unchanged.
	/// </summary>
	internal static unsafe int InitDataEntryPage(DataEntryPage* page)
	{
		PrepareDataEntryPage(page);
		return InitPropertyPage((SPropertyPage*)page);
	}

	internal static unsafe void DestroyCheckBox(SCheckBox* checkBox)
	{
		DestructButton((CButton*)checkBox);
	}

	internal static unsafe void DestroyIntEdit(SIntEdit* edit)
	{
		DestructEdit((SEdit*)edit);
	}

	internal static unsafe void DestroyDecimal(SDecimal* value)
	{
		DestroySObject((SObject*)value);
	}

	/// <summary>
	/// Allocates a normal GCHandle with no target and stores its integer value in the slot.
	/// SetDataEntryPageProxy fills in the target later, and FreeDataEntryPageProxy must release the
	/// handle.
	/// </summary>
	[SecuritySafeCritical]
	[DebuggerStepThrough]
	internal static unsafe DataEntryPageProxyRoot* AllocDataEntryPageProxy(DataEntryPageProxyRoot* gcHandle)
	{
		*(long*)gcHandle = ((IntPtr)GCHandle.Alloc(null)).ToInt64();
		return gcHandle;
	}

	[DebuggerStepThrough]
	[SecurityCritical]
	internal static unsafe void FreeDataEntryPageProxy(DataEntryPageProxyRoot* gcHandle)
	{
		GCHandle handle = (GCHandle)new IntPtr(*(long*)gcHandle);
		handle.Free();
		*(long*)gcHandle = 0L;
	}

	/// <summary>
	/// Replaces the target of the existing handle without allocating a new one. The slot value
	/// stays the same, and the previous target no longer has this handle holding it.
	/// </summary>
	[DebuggerStepThrough]
	[SecurityCritical]
	internal static unsafe DataEntryPageProxyRoot* SetDataEntryPageProxy(DataEntryPageProxyRoot* gcHandle, DataEntryPage.delegate_proxy_type t)
	{
		GCHandle handle = (GCHandle)new IntPtr(*(long*)gcHandle);
		handle.Target = t;
		return gcHandle;
	}

	/// <summary>
	/// Casts the stored target back to the proxy delegate type. The result is null if no target has
	/// been set since allocation.
	/// </summary>
	[SecuritySafeCritical]
	internal static unsafe DataEntryPage.delegate_proxy_type GetDataEntryPageProxy(DataEntryPageProxyRoot* gcHandle)
	{
		GCHandle handle = (GCHandle)new IntPtr(*(long*)gcHandle);
		return (DataEntryPage.delegate_proxy_type)handle.Target;
	}

	[SecuritySafeCritical]
	internal static unsafe DataEntryPage.delegate_proxy_type GetDataEntryPageProxyConst(DataEntryPageProxyRoot* gcHandle)
	{
		GCHandle handle = (GCHandle)new IntPtr(*(long*)gcHandle);
		return (DataEntryPage.delegate_proxy_type)handle.Target;
	}

	internal static unsafe BarTender.Managed.DataEntryPropertyPage GetDataEntryPropertyPage(Microsoft.VisualC.MFC.DataEntryPropertyPageHost* host)
	{
		return GetHostedDataEntryPropertyPage(host);
	}

	/// Helper functions for holding picture type formatter settings values inside a PictureFormatData instance
	internal static unsafe void StorePictureSettings(PictureFormatData* pPictureData, Seagull.Data.Formatting.PictureTypeFormatterSettings settings)
	{
		// A null settings object or a null native pointer leaves both sides untouched. Otherwise
		// all nine values are copied one by one, the same fields LoadPictureSettings reads back.
		if (settings != null && pPictureData != null)
		{
			SetPictureFormat(pPictureData, settings.PictureFormat);
			SetPictureColors(pPictureData, settings.PictureColors);
			SetPictureDithering(pPictureData, settings.PictureDithering);
			SetPictureJpegQuality(pPictureData, settings.PictureJPEGQuality);
			SetPictureSizing(pPictureData, settings.PictureSizing);
			SetPictureWidth(pPictureData, settings.Width);
			SetPictureHeight(pPictureData, settings.Height);
			SetPictureFitToRectangle(pPictureData, settings.PictureFitToRectangle);
			SetPicturePercentageOfOriginalSize(pPictureData, settings.PicturePercentageOfOriginalSize);
		}
	}

	/// Helper functions for holding picture type formatter settings values inside a PictureFormatData instance
	internal static unsafe void LoadPictureSettings(Seagull.Data.Formatting.PictureTypeFormatterSettings settings, PictureFormatData* pPictureData)
	{
		// Copies the same nine fields as StorePictureSettings, in the opposite direction. Either
		// argument being null makes the call do nothing.
		if (settings != null && pPictureData != null)
		{
			settings.PictureFormat = GetPictureFormat(pPictureData);
			settings.PictureColors = GetPictureColors(pPictureData);
			settings.PictureDithering = GetPictureDithering(pPictureData);
			settings.PictureJPEGQuality = GetPictureJpegQuality(pPictureData);
			settings.PictureSizing = GetPictureSizing(pPictureData);
			settings.Width = GetPictureWidth(pPictureData);
			settings.Height = GetPictureHeight(pPictureData);
			settings.PictureFitToRectangle = GetPictureFitToRectangle(pPictureData);
			settings.PicturePercentageOfOriginalSize = GetPicturePercentageOfOriginalSize(pPictureData);
		}
	}

	/// <summary>
	/// With no offset data, or when HasOffset reports none, the boxed input is unboxed and returned
	/// as it is. Otherwise the stored value, converted to double, and the stored unit go to the
	/// four-argument overload together with the sign flag.
	/// </summary>
	internal static unsafe DateTime ApplyDateTimeOffset(ValueType dateTime, DateTimeOffsetData* pOffsetData, [MarshalAs(UnmanagedType.U1)] bool negativeOffset)
	{
		if (pOffsetData != null && HasOffset(pOffsetData))
			return ApplyDateTimeOffset(dateTime, (double)GetOffsetValue(pOffsetData), GetOffsetUnit(pOffsetData), negativeOffset);

		return (DateTime)dateTime;
	}

	/// <summary>
	/// Converts the native SYSTEMTIME to a DateTime, applies the offset through the ValueType
	/// overload, and converts back. All the date arithmetic therefore happens on DateTime values.
	/// </summary>
	internal static unsafe _SYSTEMTIME ApplyDateTimeOffset(_SYSTEMTIME* dateTimeIn, double offsetValue, int offsetUnit, [MarshalAs(UnmanagedType.U1)] bool negativeOffset)
	{
		return ToSystemTime((ValueType)ApplyDateTimeOffset((ValueType)ToDateTime(dateTimeIn), offsetValue, offsetUnit, negativeOffset));
	}

	/// <summary>
	/// Looks for any character from specifiers that is outside single quotes and not right after a
	/// backslash. Quoted text runs to the next quote, and an unterminated quote hides the rest of
	/// the format. With specifiers "y": "'yy' d" gives false, "\y" gives false, and "'d' yy" gives
	/// true at the first y after the closing quote.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool ContainsFormatSpecifier(MfcString* format, MfcString* specifiers)
	{
		int length = GetStringLength((MfcStringData*)format);
		bool escape = false;
		bool inQuotes = false;
		int i = 0;
		for (; i < length; ++i)
		{
			char ch = GetStringChar((MfcStringData*)format, i);
			// The character after a backslash is skipped whatever it is, a quote included, so "\'"
			// does not open quoted text.
			if (escape == true)
			{
				escape = false;
				continue;
			}

			if (inQuotes == true)
			{
				if (ch == '\'')
				{
					inQuotes = false;
				}
				continue;
			}

			// An opening quote is tested before the specifier lookup, so a quote character listed
			// in specifiers is never matched here.
			if (ch == '\'')
			{
				inQuotes = true;
			}
			else if (ch == '\\')
			{
				escape = true;
			}
			else if (FindChar(specifiers, ch, 0) >= 0)
			{
				return true;
			}
		}

		return false;
	}

	/// <summary>
	/// NumberStyles.Any with the current culture accepts signs, parentheses, thousands separators,
	/// exponents and currency symbols. In an en-US culture, "(1,234.50)" and "$12" both count as
	/// valid. The parsed value itself is thrown away.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool IsValidNumber(MfcString* stringToParse)
	{
		decimal result = default(decimal);
		return decimal.TryParse(new string(GetStringBuffer((MfcStringData*)stringToParse)), NumberStyles.Any, CultureInfo.CurrentCulture, out result);
	}

	internal static int GetCurrentLocaleId()
	{
		return CultureInfo.CurrentCulture.LCID;
	}

	/// This will convert the format to a .net format
	/// @param format the printer format
	/// @return The .net Format or the default
	internal static string dateTimeConvert(string format)
	{
		// Null or empty input is returned unchanged.
		if (!string.IsNullOrEmpty(format))
		{
			string rv = format;
			string specifiers = "dtfgmMsy";
			// An "@" prefix marks a standard .NET format letter, which is returned without the
			// prefix. "@M" and other unlisted "@" forms fall through and are returned as they
			// came.
			if (format == "@d")
			{
				rv = "d";
			}
			else if (format == "@D")
			{
				rv = "D";
			}
			else if (format == "@f")
			{
				rv = "f";
			}
			else if (format == "@F")
			{
				rv = "F";
			}
			else if (format == "@g")
			{
				rv = "g";
			}
			else if (format == "@G")
			{
				rv = "G";
			}
			else if (format == "@m")
			{
				rv = "m";
			}
			else if (format == "@y")
			{
				rv = "y";
			}
			else if (format == "@t")
			{
				rv = "t";
			}
			else if (format == "@T")
			{
				rv = "T";
			}
			else if (format.Length == 1 && specifiers.IndexOf(format) >= 0)
			{
				rv = string.Format("%{0}", format);
			}

			// Any other string, such as "dd/MM/yyyy", is returned unchanged as a custom pattern.
			return rv;
		}

		return format;
	}

	internal static unsafe double ParseDouble(MfcString* value, int cultureID)
	{
		// A culture id of zero or below selects the current culture's id.
		if (cultureID <= 0)
			cultureID = CultureInfo.CurrentCulture.LCID;
		// Any exception returns 0, such as an unknown culture id, empty text or text that will not
		// parse. A result of 0 therefore does not by itself show that the text was zero.
		try
		{
			string str = new string(GetStringBuffer((MfcStringData*)value));
			CultureInfo culture = new CultureInfo(cultureID);
			return Convert.ToDouble(str, culture);
		}
		catch (Exception)
		{
		}

		return 0;
	}

	/// <summary>
	/// Uses the same slot protocol as the data entry page proxy: allocate with no target, set the
	/// formatter, read it, and free it exactly once.
	/// </summary>
	[DebuggerStepThrough]
	[SecuritySafeCritical]
	internal static unsafe DateTimeFormatterRoot* AllocDateTimeFormatterRoot(DateTimeFormatterRoot* gcHandle)
	{
		*(long*)gcHandle = ((IntPtr)GCHandle.Alloc(null)).ToInt64();
		return gcHandle;
	}

	[DebuggerStepThrough]
	[SecurityCritical]
	internal static unsafe void FreeDateTimeFormatterRoot(DateTimeFormatterRoot* gcHandle)
	{
		GCHandle handle = (GCHandle)new IntPtr(*(long*)gcHandle);
		handle.Free();
		*(long*)gcHandle = 0L;
	}

	/// <summary>
	/// Swaps the formatter held by the existing handle; the slot value does not change.
	/// </summary>
	[DebuggerStepThrough]
	[SecurityCritical]
	internal static unsafe DateTimeFormatterRoot* SetDateTimeFormatter(DateTimeFormatterRoot* gcHandle, Seagull.Data.Formatting.DateTimeTypeFormatter t)
	{
		GCHandle handle = (GCHandle)new IntPtr(*(long*)gcHandle);
		handle.Target = t;
		return gcHandle;
	}

	[SecuritySafeCritical]
	internal static unsafe Seagull.Data.Formatting.DateTimeTypeFormatter GetDateTimeFormatter(DateTimeFormatterRoot* gcHandle)
	{
		GCHandle handle = (GCHandle)new IntPtr(*(long*)gcHandle);
		return (Seagull.Data.Formatting.DateTimeTypeFormatter)handle.Target;
	}

	/// <summary>
	/// Uses the same slot protocol as the date-time formatter root, this time for a numeric
	/// formatter.
	/// </summary>
	[SecuritySafeCritical]
	[DebuggerStepThrough]
	internal static unsafe NumericFormatterRoot* AllocNumericFormatterRoot(NumericFormatterRoot* gcHandle)
	{
		*(long*)gcHandle = ((IntPtr)GCHandle.Alloc(null)).ToInt64();
		return gcHandle;
	}

	[SecurityCritical]
	[DebuggerStepThrough]
	internal static unsafe void FreeNumericFormatterRoot(NumericFormatterRoot* gcHandle)
	{
		GCHandle handle = (GCHandle)new IntPtr(*(long*)gcHandle);
		handle.Free();
		*(long*)gcHandle = 0L;
	}

	[SecurityCritical]
	[DebuggerStepThrough]
	internal static unsafe NumericFormatterRoot* SetNumericFormatter(NumericFormatterRoot* gcHandle, Seagull.Data.Formatting.NumericTypeFormatter t)
	{
		GCHandle handle = (GCHandle)new IntPtr(*(long*)gcHandle);
		handle.Target = t;
		return gcHandle;
	}

	[SecuritySafeCritical]
	internal static unsafe Seagull.Data.Formatting.NumericTypeFormatter GetNumericFormatter(NumericFormatterRoot* gcHandle)
	{
		GCHandle handle = (GCHandle)new IntPtr(*(long*)gcHandle);
		return (Seagull.Data.Formatting.NumericTypeFormatter)handle.Target;
	}

	/// <summary>
	/// Resizing to zero elements empties the array.
	/// </summary>
	internal static unsafe void RemoveAllStrings(CStringArray* array)
	{
		SetArraySize(array, 0L, -1L);
	}

	/// <summary>
	/// VariantClear releases whatever the variant holds and leaves it empty.
	/// </summary>
	internal static unsafe void ClearVariant(_variant_t* variant)
	{
		VariantClear((tagVARIANT*)variant);
	}

	/// <summary>
	/// Starts a record set slot with no target. SetRecordSet fills it, and FreeRecordSetRoot must
	/// release it.
	/// </summary>
	[SecuritySafeCritical]
	[DebuggerStepThrough]
	internal static unsafe RecordSetRoot* AllocRecordSetRoot(RecordSetRoot* gcHandle)
	{
		*(long*)gcHandle = ((IntPtr)GCHandle.Alloc(null)).ToInt64();
		return gcHandle;
	}

	[DebuggerStepThrough]
	[SecurityCritical]
	internal static unsafe RecordSetRoot* SetRecordSet(RecordSetRoot* gcHandle, Seagull.Data.RecordSet t)
	{
		GCHandle handle = (GCHandle)new IntPtr(*(long*)gcHandle);
		handle.Target = t;
		return gcHandle;
	}

	[SecuritySafeCritical]
	internal static unsafe Seagull.Data.RecordSet GetRecordSet(RecordSetRoot* gcHandle)
	{
		GCHandle handle = (GCHandle)new IntPtr(*(long*)gcHandle);
		return (Seagull.Data.RecordSet)handle.Target;
	}

	/// <summary>
	/// Unlike the other roots, this slot gets a handle to a newly created managed metadata object
	/// straight away, so it can be used at once. DestroyDocumentMetadata must free it.
	/// </summary>
	internal static unsafe DocumentMetadata* CreateDocumentMetadata(DocumentMetadata* metadata)
	{
		*(long*)metadata = ((IntPtr)GCHandle.Alloc(new Seagull.Editors.Metadata.DocumentMetadata())).ToInt64();
		return metadata;
	}

	internal static unsafe void DestroyDocumentMetadata(DocumentMetadata* metadata)
	{
		// Treats the native metadata as its root slot and frees the handle, which zeroes the slot.
		FreeDocumentMetadataRoot((DocumentMetadataRoot*)metadata);
	}

	internal static unsafe void LoadDocumentMetadataXml(DocumentMetadata* metadata, MfcString* xml)
	{
		// Reads the native string into a managed one and loads it into the managed metadata object
		// through FromXML.
		GetManagedMetadataConst((DocumentMetadataRoot*)metadata).FromXML(new string(GetStringBuffer((MfcStringData*)xml)));
	}

	/// <summary>
	/// Stores the value under the name key through the dictionary indexer. An entry with the same
	/// name is overwritten, and a new one is added otherwise. The result is always true.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool SetMetadataValue(DocumentMetadata* metadata, MfcString* name, MfcString* value)
	{
		((Dictionary<string, string>)GetManagedMetadata((DocumentMetadataRoot*)metadata))[new string(GetStringBuffer((MfcStringData*)name))] = new string(GetStringBuffer((MfcStringData*)value));
		return true;
	}

	/// <summary>
	/// Works like the overload above, but the managed value string is stored as given.
	/// </summary>
	internal static unsafe void SetMetadataValue(DocumentMetadata* metadata, MfcString* name, string value)
	{
		((Dictionary<string, string>)GetManagedMetadata((DocumentMetadataRoot*)metadata))[new string(GetStringBuffer((MfcStringData*)name))] = value;
	}

	internal static void RetreiveUserInfoAsync()
	{
		Seagull.Editors.Metadata.DocumentMetadataUtility.RetreiveUserInfoAsync();
	}

	[SecurityCritical]
	[DebuggerStepThrough]
	internal static unsafe void FreeDocumentMetadataRoot(DocumentMetadataRoot* gcHandle)
	{
		GCHandle handle = (GCHandle)new IntPtr(*(long*)gcHandle);
		handle.Free();
		*(long*)gcHandle = 0L;
	}

	[SecuritySafeCritical]
	internal static unsafe Seagull.Editors.Metadata.DocumentMetadata GetManagedMetadata(DocumentMetadataRoot* gcHandle)
	{
		GCHandle handle = (GCHandle)new IntPtr(*(long*)gcHandle);
		return (Seagull.Editors.Metadata.DocumentMetadata)handle.Target;
	}

	[SecuritySafeCritical]
	internal static unsafe Seagull.Editors.Metadata.DocumentMetadata GetManagedMetadataConst(DocumentMetadataRoot* gcHandle)
	{
		GCHandle handle = (GCHandle)new IntPtr(*(long*)gcHandle);
		return (Seagull.Editors.Metadata.DocumentMetadata)handle.Target;
	}

	/// <summary>
	/// Allocates a fixed-size raw buffer and constructs the control inside it. If the allocation
	/// returns null, the result is null and no constructor runs.
	/// </summary>
	internal static unsafe CObject* CreateDocumentMetadataControlObject()
	{
		DocumentMetadataControl* control = (DocumentMetadataControl*)@new(232ul);
		bool constructed = false;
		DocumentMetadataControl* result;
		try
		{
			result = control != null ? ConstructDocumentMetadataControl(control) : null;
			constructed = true;
		}
		finally
		{
			// If the constructor threw, constructed is still false. The buffer is then handed to
			// the unwind helper for release while the exception carries on.
			if (!constructed)
				___CxxCallUnwindDelDtor(&ReleaseNativeBuffer, control);
		}
		return (CObject*)result;
	}

	internal static unsafe CRuntimeClass* GetDocumentMetadataControlRuntimeClass()
	{
		return GetDocumentMetadataControlThisClass();
	}

	/// <summary>
	/// Tab-order handling sees the message first. When it consumes the message, 1 is returned and
	/// the window's own pre-translation is skipped.
	/// </summary>
	internal static unsafe int DocumentMetadataControlPreTranslateMessage(DocumentMetadataControl* control, tagMSG* pMsg)
	{
		if (PreTranslateMessageInTabOrder(pMsg))
			return 1;
		return WndPreTranslateMessage((CWnd*)control, pMsg);
	}

	/// <summary>
	/// Maps a page id to a native page type. Each case uses the same
	/// allocate-construct-release-on-throw pattern as CreateDocumentMetadataControlObject. An id
	/// that is not listed returns null.
	/// </summary>
	internal static unsafe ModifyPropertyPage* CreatePropertyPage(uint pageId)
	{
		switch (pageId)
		{
			case 382u:
			{
				DataValuesPage* page = (DataValuesPage*)@new(736ul);
				bool constructed = false;
				DataValuesPage* result;
				try
				{
					result = page != null ? ConstructDataValuesPage(page) : null;
					constructed = true;
				}
				finally
				{
					if (!constructed)
						___CxxCallUnwindDelDtor(&ReleaseNativeBuffer, page);
				}
				return (ModifyPropertyPage*)result;
			}
			case 2282u:
			{
				// The scale configuration's help path is set from the framework help path before
				// the scale page is constructed.
				Seagull.Scales.Configuration.HelpUtility.InitializeHelpPath(Seagull.Framework.Utility.HelpUtility.HelpPath);
				ScalePage* page = (ScalePage*)@new(3840ul);
				bool constructed = false;
				ScalePage* result;
				try
				{
					result = page != null ? ConstructScalePage(page) : null;
					constructed = true;
				}
				finally
				{
					if (!constructed)
						___CxxCallUnwindDelDtor(&ReleaseNativeBuffer, page);
				}
				return (ModifyPropertyPage*)result;
			}
			case 2301u:
			{
				ImageCapturePage* page = (ImageCapturePage*)@new(2480ul);
				bool constructed = false;
				ImageCapturePage* result;
				try
				{
					result = page != null ? ConstructImageCapturePage(page) : null;
					constructed = true;
				}
				finally
				{
					if (!constructed)
						___CxxCallUnwindDelDtor(&ReleaseNativeBuffer, page);
				}
				return (ModifyPropertyPage*)result;
			}
			case 2358u:
			{
				DataEntryPage* page = (DataEntryPage*)@new(752ul);
				bool constructed = false;
				DataEntryPage* result;
				try
				{
					result = page != null ? ConstructDataEntryPage(page) : null;
					constructed = true;
				}
				finally
				{
					if (!constructed)
						___CxxCallUnwindDelDtor(&ReleaseNativeBuffer, page);
				}
				return (ModifyPropertyPage*)result;
			}
			case 2367u:
			{
				RecordPickerPage* page = (RecordPickerPage*)@new(728ul);
				bool constructed = false;
				RecordPickerPage* result;
				try
				{
					result = page != null ? ConstructRecordPickerPage(page) : null;
					constructed = true;
				}
				finally
				{
					if (!constructed)
						___CxxCallUnwindDelDtor(&ReleaseNativeBuffer, page);
				}
				return (ModifyPropertyPage*)result;
			}
			case 2368u:
			{
				DataEntryColumnPage* page = (DataEntryColumnPage*)@new(736ul);
				bool constructed = false;
				DataEntryColumnPage* result;
				try
				{
					result = page != null ? ConstructDataEntryColumnPage(page) : null;
					constructed = true;
				}
				finally
				{
					if (!constructed)
						___CxxCallUnwindDelDtor(&ReleaseNativeBuffer, page);
				}
				return (ModifyPropertyPage*)result;
			}
			case 5814u:
			{
				ScriptPage* page = (ScriptPage*)@new(1640ul);
				bool constructed = false;
				ScriptPage* result;
				try
				{
					result = page != null ? ConstructScriptPage(page) : null;
					constructed = true;
				}
				finally
				{
					if (!constructed)
						___CxxCallUnwindDelDtor(&ReleaseNativeBuffer, page);
				}
				return (ModifyPropertyPage*)result;
			}
			case 5826u:
			{
				ModifyRFIDPage* page = (ModifyRFIDPage*)@new(744ul);
				bool constructed = false;
				ModifyRFIDPage* result;
				try
				{
					result = page != null ? ConstructModifyRfidPage(page) : null;
					constructed = true;
				}
				finally
				{
					if (!constructed)
						___CxxCallUnwindDelDtor(&ReleaseNativeBuffer, page);
				}
				return (ModifyPropertyPage*)result;
			}
			case 7550u:
			{
				DataSourceDataTypePage* page = (DataSourceDataTypePage*)@new(840ul);
				bool constructed = false;
				DataSourceDataTypePage* result;
				try
				{
					result = page != null ? ConstructDataSourceDataTypePage(page) : null;
					constructed = true;
				}
				finally
				{
					if (!constructed)
						___CxxCallUnwindDelDtor(&ReleaseNativeBuffer, page);
				}
				return (ModifyPropertyPage*)result;
			}
			case 12312u:
			{
				GlobalDataFieldPage* page = (GlobalDataFieldPage*)@new(864ul);
				bool constructed = false;
				GlobalDataFieldPage* result;
				try
				{
					result = page != null ? ConstructGlobalDataFieldPage(page) : null;
					constructed = true;
				}
				finally
				{
					if (!constructed)
						___CxxCallUnwindDelDtor(&ReleaseNativeBuffer, page);
				}
				return (ModifyPropertyPage*)result;
			}
			case 12320u:
			{
				DropdownRecordPickerPage* page = (DropdownRecordPickerPage*)@new(728ul);
				bool constructed = false;
				DropdownRecordPickerPage* result;
				try
				{
					result = page != null ? ConstructDropdownRecordPickerPage(page) : null;
					constructed = true;
				}
				finally
				{
					if (!constructed)
						___CxxCallUnwindDelDtor(&ReleaseNativeBuffer, page);
				}
				return (ModifyPropertyPage*)result;
			}
			case 12321u:
			{
				RFIDSecurityPage* page = (RFIDSecurityPage*)@new(720ul);
				bool constructed = false;
				RFIDSecurityPage* result;
				try
				{
					result = page != null ? ConstructRfidSecurityPage(page) : null;
					constructed = true;
				}
				finally
				{
					if (!constructed)
						___CxxCallUnwindDelDtor(&ReleaseNativeBuffer, page);
				}
				return (ModifyPropertyPage*)result;
			}
		}

		return null;
	}

	/// <summary>
	/// Only one wizard page id is recognized; every other id returns null before anything is
	/// allocated.
	/// </summary>
	internal static unsafe DotNetDfWizardPage* CreateWizardPage(uint pageId)
	{
		if (pageId != 12313u)
			return null;

		DfWizardPageSelectGlobalDataField* page = (DfWizardPageSelectGlobalDataField*)@new(912ul);
		bool constructed = false;
		DfWizardPageSelectGlobalDataField* result;
		try
		{
			result = page != null ? ConstructSelectGlobalDataFieldPage(page) : null;
			constructed = true;
		}
		finally
		{
			if (!constructed)
				___CxxCallUnwindDelDtor(&ReleaseNativeBuffer, page);
		}
		return (DotNetDfWizardPage*)result;
	}

	internal static unsafe void DestroyPathItemList(std.PathItemList* list)
	{
		DestructPathItemListBase((std.PathItemListBase*)list);
	}

	internal static unsafe void DestroyPathItemPointerList(std.PathItemPointerList* list)
	{
		TidyPathItemPointerList(list);
	}

	/// <summary>
	/// Starts a drop-down proxy slot with no target. SetPathAwareDropDownProxy fills it, and
	/// FreePathAwareDropDownProxy releases it and zeroes the slot.
	/// </summary>
	[DebuggerStepThrough]
	[SecuritySafeCritical]
	internal static unsafe PathAwareDropDownProxyRoot* AllocPathAwareDropDownProxy(PathAwareDropDownProxyRoot* gcHandle)
	{
		*(long*)gcHandle = ((IntPtr)GCHandle.Alloc(null)).ToInt64();
		return gcHandle;
	}

	[DebuggerStepThrough]
	[SecurityCritical]
	internal static unsafe void FreePathAwareDropDownProxy(PathAwareDropDownProxyRoot* gcHandle)
	{
		GCHandle handle = (GCHandle)new IntPtr(*(long*)gcHandle);
		handle.Free();
		*(long*)gcHandle = 0L;
	}

	[SecurityCritical]
	[DebuggerStepThrough]
	internal static unsafe PathAwareDropDownProxyRoot* SetPathAwareDropDownProxy(PathAwareDropDownProxyRoot* gcHandle, DotNetPathAwareDropDown.delegate_proxy_type t)
	{
		GCHandle handle = (GCHandle)new IntPtr(*(long*)gcHandle);
		handle.Target = t;
		return gcHandle;
	}

	[SecuritySafeCritical]
	internal static unsafe DotNetPathAwareDropDown.delegate_proxy_type GetPathAwareDropDownProxy(PathAwareDropDownProxyRoot* gcHandle)
	{
		GCHandle handle = (GCHandle)new IntPtr(*(long*)gcHandle);
		return (DotNetPathAwareDropDown.delegate_proxy_type)handle.Target;
	}

	[SecuritySafeCritical]
	internal static unsafe DotNetPathAwareDropDown.delegate_proxy_type GetPathAwareDropDownProxyConst(PathAwareDropDownProxyRoot* gcHandle)
	{
		GCHandle handle = (GCHandle)new IntPtr(*(long*)gcHandle);
		return (DotNetPathAwareDropDown.delegate_proxy_type)handle.Target;
	}

	/// <summary>
	/// Frees the node with delete; the allocator and count arguments play no part in the result.
	/// </summary>
	internal static unsafe void DeallocatePathListNode(std.PathNodeAllocator* allocator, std.PathItemNodeList._Node* _Ptr, ulong count)
	{
		delete((void*)_Ptr);
	}

	internal static unsafe void DeallocatePathItemInfo(std.PathItemInfoAllocator* allocator, PathItemInfo* _Ptr, ulong count)
	{
		delete((void*)_Ptr);
	}

	/// <summary>
	/// Returns the node's own address typed as a pointer to a node pointer. This relies on the link
	/// field being the node's first field.
	/// </summary>
	internal static unsafe std.PathItemNodeList._Node** NextNodeOf(std.PathItemNodeList._Node* _Pnode)
	{
		return (std.PathItemNodeList._Node**)_Pnode;
	}

	internal static unsafe BarTender.Managed.Controls.PathAwareDropDown GetPathAwareDropDown(Microsoft.VisualC.MFC.PathAwareDropDownHost* host)
	{
		return GetHostedPathAwareDropDown(host);
	}

	internal static unsafe void DestroyPathAwareDropDownHost(Microsoft.VisualC.MFC.PathAwareDropDownHost* host)
	{
		DestroyWnd((CWnd*)host);
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool DropdownPickerDataIsValid(DropdownRecordPickerControlData* data)
	{
		return true;
	}

	internal static unsafe CObject* CreateDropdownRecordPickerDataObject()
	{
		// Uses the same allocate-construct-release-on-throw pattern as the control object above,
		// and returns the data typed as a CObject.
		DropdownRecordPickerControlData* data = (DropdownRecordPickerControlData*)@new(1840ul);
		bool constructed = false;
		DropdownRecordPickerControlData* result;
		try
		{
			result = data != null ? ConstructDropdownRecordPickerData(data) : null;
			constructed = true;
		}
		finally
		{
			if (!constructed)
				___CxxCallUnwindDelDtor(&ReleaseNativeBuffer, data);
		}
		return (CObject*)result;
	}

	internal static unsafe CRuntimeClass* GetDropdownRecordPickerDataRuntimeClass()
	{
		return GetDropdownRecordPickerDataThisClass();
	}

	internal static unsafe ObjectData* CreateDropdownRecordPickerDataInstance(DropdownRecordPickerControlData* source)
	{
		DropdownRecordPickerControlData* data = (DropdownRecordPickerControlData*)@new(1840ul);
		bool constructed = false;
		DropdownRecordPickerControlData* result;
		try
		{
			result = data != null ? ConstructDropdownRecordPickerData(data) : null;
			constructed = true;
		}
		finally
		{
			if (!constructed)
				___CxxCallUnwindDelDtor(&ReleaseNativeBuffer, data);
		}
		return (ObjectData*)result;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool DropdownPickerCanUseFeatures(DropdownRecordPickerControlData* data)
	{
		// The base prompt-entry answer is computed first. It is returned only when the trial
		// check, run with uint.MaxValue as the edition, reports no restriction; otherwise the
		// answer is false.
		bool result = PromptEntryCanUseFeatures((PromptEntryControlData*)data);
		if (!IsTrialFeatureRestricted(TrialFeaturesManager.FeatureId.DropdownRecordPicker, uint.MaxValue))
			return result;
		return false;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool DropdownPickerUsesRestrictedFeature(DropdownRecordPickerControlData* data, uint nTestEdition)
	{
		// A trial restriction for the given edition answers true at once. Only when there is none
		// does the base prompt-entry check decide.
		if (IsTrialFeatureRestricted(TrialFeaturesManager.FeatureId.DropdownRecordPicker, nTestEdition))
			return true;
		return PromptEntryUsesRestrictedFeature((PromptEntryControlData*)data, nTestEdition);
	}

	internal static unsafe void DropdownPickerGetDisplayProperties(DropdownRecordPickerControlData* data, ObjectDisplayProperties* displayProperties)
	{
		// Fills the properties from the generic object data. This control's own display name id is
		// swapped in only while the default name is still in use, so a name set earlier is kept.
		GetObjectDisplayProperties((ObjectData*)data, displayProperties);
		if (UsesDefaultDisplayName(displayProperties))
			SetDisplayNameId(displayProperties, 33231);
	}

	internal static unsafe void DropdownPickerAttachParent(DropdownRecordPickerControlData* data, CWnd* pParent)
	{
	}

	internal static unsafe int DropdownPickerGetObjectFlags(DropdownRecordPickerControlData* data)
	{
		return 64;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool DropdownPickerCanUseDesigner(DropdownRecordPickerControlData* data)
	{
		return true;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool DropdownPickerIsDataEntryControl(DropdownRecordPickerControlData* data)
	{
		return true;
	}

	internal static unsafe int DropdownPickerGetControlType(DropdownRecordPickerControlData* data)
	{
		return 3;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool DropdownPickerSupportsRecordSelection(DropdownRecordPickerControlData* data)
	{
		return true;
	}

	internal static unsafe int DropdownPickerGetHelpId(DropdownRecordPickerControlData* data, int mode)
	{
		return 16050;
	}

	internal static unsafe void DropdownPickerSetGuid(DropdownRecordPickerControlData* data, _GUID* rGuid, int index)
	{
		// GUID handling is passed unchanged to the prompt-entry base, with the same index.
		PromptEntrySetGuid((PromptEntryControlData*)data, rGuid, index);
	}

	internal static unsafe int DropdownPickerGetPropertyPageId(DropdownRecordPickerControlData* data)
	{
		return 5823;
	}
}
