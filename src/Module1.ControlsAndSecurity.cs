/*
 * Provides native-callable helpers for an MFC host: factories and fixed property getters for list
 * item, number, radio button and time picker control data; wrappers that turn CRT errno results
 * into MFC exceptions; release helpers for ATL regex buffer slots; named window message
 * registration; and thin forwarders to managed security, vault, splash and upgrade services. Each
 * control factory and clone allocates a fixed-size block, runs the matching Init routine, and
 * hands the block to ReleaseNativeBuffer if that routine throws. Managed objects referenced from
 * native roots are kept in GCHandle slots. An Alloc call stores an empty handle in the root's
 * first field, Set (where present) fills its target, Get or Peek reads it, and Free releases it
 * and zeroes the field. Alloc must therefore run first and Free last.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Security;
using Microsoft.VisualC;
using Microsoft.VisualC.MFC;

internal unsafe partial class Module1
{
    /// <summary>
    /// Returns 0 whatever resize is, and never reads b.
    /// </summary>
    internal static int ResizeDialogView(DialogView* b, [MarshalAs(UnmanagedType.U1)] bool resize) => 0;

    internal static CObject* CreateListItemData()
    {
        // The 304-byte block must cover the ListItemData layout that InitListItemData constructs. If
        // InitListItemData throws, the finally block frees the block, because the success flag was
        // never set.
        var block = (ListItemData*)@new(304ul);
        // This is set only after the constructor returns. The finally block reads it to tell a
        // throwing constructor from a normal return, so it must stay after the Init call.
        bool constructed = false;
        ListItemData* result;
        try
        {
            result = block != null ? InitListItemData(block) : null;
            constructed = true;
        }
        finally { if (!constructed) ___CxxCallUnwindDelDtor(&ReleaseNativeBuffer, block); }
        return (CObject*)result;
    }

    internal static CRuntimeClass* GetListItemRuntimeClass() => GetListBaseClassInfo();

    /// <summary>
    /// The association node is cast directly to an MFC string and passed to DestroyString. The
    /// string therefore has to sit at offset 0 of the node, and DestroyString is the only call
    /// made.
    /// </summary>
    internal static void ReleaseAssociation(AssociationMap.CAssoc* b) => DestroyString((ATL.MfcString*)b);

    /// <summary>
    /// The holder is treated as a CWnd at offset 0 and handed to DestroyWnd.
    /// </summary>
    internal static void DetachWindowHandle(WindowHolder* b) => DestroyWnd((CWnd*)b);

    /// <summary>
    /// Reports enabled for any b without reading it.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool IsNumberControlEnabled(NumberControlData* b) => true;

    internal static CObject* CreateNumberControlData()
    {
        // 1736 bytes must match the NumberControlData layout built by InitNumberControlData. Clone uses
        // the same size and constructor.
        var block = (NumberControlData*)@new(1736ul);
        bool constructed = false;
        NumberControlData* result;
        try
        {
            // A null block skips InitNumberControlData, and constructed is still set. The finally
            // block then has nothing to free and null is returned.
            result = block != null ? InitNumberControlData(block) : null;
            constructed = true;
        }
        finally { if (!constructed) ___CxxCallUnwindDelDtor(&ReleaseNativeBuffer, block); }
        return (CObject*)result;
    }

    internal static CRuntimeClass* GetNumberControlRuntimeClass() => GetObjectDataRuntimeClass();

    /// <summary>
    /// This builds a fresh default object from InitNumberControlData. It does not read from source,
    /// so no state of source is copied.
    /// </summary>
    internal static ObjectData* CloneNumberControlData(NumberControlData* source)
    {
        var block = (NumberControlData*)@new(1736ul);
        bool constructed = false;
        NumberControlData* result;
        try
        {
            result = block != null ? InitNumberControlData(block) : null;
            constructed = true;
        }
        finally { if (!constructed) ___CxxCallUnwindDelDtor(&ReleaseNativeBuffer, block); }
        return (ObjectData*)result;
    }

    internal static void ApplyNumberControlDisplay(NumberControlData* b, ObjectDisplayProperties* displayProperties)
    {
        // The base display properties are applied first, so the number-control value written
        // afterwards by SetDisplayNameId is not overwritten. SetDisplayNameId runs only when
        // UsesDefaultDisplayName accepts the properties.
        GetObjectDisplayProperties((ObjectData*)b, displayProperties);
        if (UsesDefaultDisplayName(displayProperties))
            SetDisplayNameId(displayProperties, 33222);
    }

    /// <summary>
    /// From here to GetNumberControlFlagsMask, every getter returns a literal and never reads b,
    /// mode or bCheckLock. Changing what a number control reports means editing these literals.
    /// </summary>
    internal static int GetNumberControlKind(NumberControlData* b) => 53;

    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool NumberControlHasBorder(NumberControlData* b) => true;

    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool NumberControlIsFocusable(NumberControlData* b) => true;

    internal static int GetNumberControlStyle(NumberControlData* b) => 3;

    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool NumberControlIsSizable(NumberControlData* b) => true;

    internal static int GetNumberControlMetric(NumberControlData* b, int mode) => 16045;

    internal static int GetNumberControlCode(NumberControlData* b) => 5818;

    internal static int GetNumberControlFlags(NumberControlData* b) => 524292;

    internal static int GetNumberControlCommand(NumberControlData* b) => 16046;

    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool NumberControlAcceptsInput(NumberControlData* b) => true;

    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool NumberControlIsGroupable(NumberControlData* b) => true;

    internal static int CountNumberControlItems(NumberControlData* b, [MarshalAs(UnmanagedType.U1)] bool bCheckLock) => 2;

    internal static int GetNumberControlHelpId(NumberControlData* b) => 88623;

    /// <summary>
    /// The cast turns the raw value 1 into the SizeSupport enumeration without naming a member.
    /// </summary>
    internal static ObjectData.SizeSupport GetNumberControlSizeSupport(NumberControlData* b) => (ObjectData.SizeSupport)1U;

    internal static uint GetNumberControlFlagsMask(NumberControlData* b) => 267u;

    /// <summary>
    /// Uses the same allocate, construct and release-on-throw pattern as CreateNumberControlData,
    /// with InitRadioButtonControlData as the constructor.
    /// </summary>
    internal static CObject* CreateRadioButtonControlData()
    {
        // 2056 bytes is the RadioButtonControlData size for InitRadioButtonControlData. This is shared
        // with CloneRadioButtonControlData.
        var block = (RadioButtonControlData*)@new(2056ul);
        bool constructed = false;
        RadioButtonControlData* result;
        try
        {
            result = block != null ? InitRadioButtonControlData(block) : null;
            constructed = true;
        }
        finally { if (!constructed) ___CxxCallUnwindDelDtor(&ReleaseNativeBuffer, block); }
        return (CObject*)result;
    }

    /// <summary>
    /// The radio button and time picker return the same runtime class as the number control, via
    /// GetObjectDataRuntimeClass. The list item uses GetListBaseClassInfo.
    /// </summary>
    internal static CRuntimeClass* GetRadioButtonRuntimeClass() => GetObjectDataRuntimeClass();

    /// <summary>
    /// Does nothing with b or pParent, so radio buttons get no per-parent setup here.
    /// </summary>
    internal static void InitRadioButtonControl(RadioButtonControlData* b, CWnd* pParent)
    {
    }

    /// <summary>
    /// Every radio button getter down to RadioButtonIsEnabled returns a constant and ignores its
    /// arguments. RadioButtonIsChecked is the only one that returns false.
    /// </summary>
    internal static int GetRadioButtonKind(RadioButtonControlData* b) => 12;

    internal static void ApplyRadioButtonDisplay(RadioButtonControlData* b, ObjectDisplayProperties* displayProperties)
    {
        // Same order as the number control: base properties first, then value 33212, applied only
        // when UsesDefaultDisplayName holds.
        GetObjectDisplayProperties((ObjectData*)b, displayProperties);
        if (UsesDefaultDisplayName(displayProperties))
            SetDisplayNameId(displayProperties, 33212);
    }

    /// <summary>
    /// Like the number control clone, this returns a new default-constructed object and leaves source
    /// untouched.
    /// </summary>
    internal static ObjectData* CloneRadioButtonControlData(RadioButtonControlData* source)
    {
        var block = (RadioButtonControlData*)@new(2056ul);
        bool constructed = false;
        RadioButtonControlData* result;
        try
        {
            result = block != null ? InitRadioButtonControlData(block) : null;
            constructed = true;
        }
        finally { if (!constructed) ___CxxCallUnwindDelDtor(&ReleaseNativeBuffer, block); }
        return (ObjectData*)result;
    }

    internal static int GetRadioButtonCode(RadioButtonControlData* b) => 1442;

    internal static int GetRadioButtonHelpId(RadioButtonControlData* b) => 88300;

    internal static int GetRadioButtonFlags(RadioButtonControlData* b) => 1048576;

    internal static int GetRadioButtonMetric(RadioButtonControlData* b, int mode) => 16020;

    internal static int GetRadioButtonCommand(RadioButtonControlData* b) => 5783;

    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool RadioButtonHasBorder(RadioButtonControlData* b) => true;

    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool RadioButtonIsFocusable(RadioButtonControlData* b) => true;

    internal static int CountRadioButtonItems(RadioButtonControlData* b, [MarshalAs(UnmanagedType.U1)] bool bCheckLock) => 2;

    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool RadioButtonIsGroupable(RadioButtonControlData* b) => true;

    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool RadioButtonAcceptsInput(RadioButtonControlData* b) => true;

    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool RadioButtonIsSizable(RadioButtonControlData* b) => true;

    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool RadioButtonIsChecked(RadioButtonControlData* b) => false;

    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool RadioButtonIsEnabled(RadioButtonControlData* b) => true;

    /// <summary>
    /// Returns true for any b. It sits apart from the other time picker getters but follows the
    /// same constant pattern.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool TimePickerIsEnabled(TimePickerControlData* b) => true;

    internal static CObject* CreateTimePickerControlData()
    {
        // 1728 bytes is the TimePickerControlData size for InitTimePickerControlData. This is shared
        // with CloneTimePickerControlData.
        var block = (TimePickerControlData*)@new(1728ul);
        bool constructed = false;
        TimePickerControlData* result;
        try
        {
            result = block != null ? InitTimePickerControlData(block) : null;
            constructed = true;
        }
        finally { if (!constructed) ___CxxCallUnwindDelDtor(&ReleaseNativeBuffer, block); }
        // The factory returns the object as CObject*, while CloneTimePickerControlData returns the
        // same kind of object as ObjectData*.
        return (CObject*)result;
    }

    internal static CRuntimeClass* GetTimePickerRuntimeClass() => GetObjectDataRuntimeClass();

    /// <summary>
    /// This returns a new default-constructed time picker. source is not read.
    /// </summary>
    internal static ObjectData* CloneTimePickerControlData(TimePickerControlData* source)
    {
        var block = (TimePickerControlData*)@new(1728ul);
        bool constructed = false;
        TimePickerControlData* result;
        try
        {
            result = block != null ? InitTimePickerControlData(block) : null;
            constructed = true;
        }
        finally { if (!constructed) ___CxxCallUnwindDelDtor(&ReleaseNativeBuffer, block); }
        return (ObjectData*)result;
    }

    internal static void ApplyTimePickerDisplay(TimePickerControlData* b, ObjectDisplayProperties* displayProperties)
    {
        // Same order again: base properties first, then value 33220, applied only when UsesDefaultDisplayName holds.
        GetObjectDisplayProperties((ObjectData*)b, displayProperties);
        if (UsesDefaultDisplayName(displayProperties))
            SetDisplayNameId(displayProperties, 33220);
    }

    /// <summary>
    /// Empty, like InitRadioButtonControl; pParent is not used.
    /// </summary>
    internal static void InitTimePickerControl(TimePickerControlData* b, CWnd* pParent)
    {
    }

    /// <summary>
    /// The remaining time picker getters return constants. Style 3, size support 1 and flags mask
    /// 267 match the number control's values, while the kind, metric, code, flags, command and help
    /// id differ.
    /// </summary>
    internal static int GetTimePickerKind(TimePickerControlData* b) => 51;

    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool TimePickerHasBorder(TimePickerControlData* b) => true;

    internal static int GetTimePickerStyle(TimePickerControlData* b) => 3;

    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool TimePickerIsFocusable(TimePickerControlData* b) => true;

    internal static int GetTimePickerMetric(TimePickerControlData* b, int mode) => 16043;

    internal static int GetTimePickerCode(TimePickerControlData* b) => 5812;

    internal static int GetTimePickerFlags(TimePickerControlData* b) => 524290;

    internal static int GetTimePickerCommand(TimePickerControlData* b) => 16044;

    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool TimePickerIsSizable(TimePickerControlData* b) => true;

    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool TimePickerAcceptsInput(TimePickerControlData* b) => true;

    internal static int CountTimePickerItems(TimePickerControlData* b, [MarshalAs(UnmanagedType.U1)] bool bCheckLock) => 2;

    internal static int GetTimePickerHelpId(TimePickerControlData* b) => 88619;

    internal static ObjectData.SizeSupport GetTimePickerSizeSupport(TimePickerControlData* b) => (ObjectData.SizeSupport)1U;

    internal static uint GetTimePickerFlagsMask(TimePickerControlData* b) => 267u;

    /// <summary>
    /// Returns null for every b, so callers never receive a host window from this helper.
    /// </summary>
    internal static ControlHostWindow* GetWinFormsDataEntryHandle(WinFormsDataEntryControl* b)
    {
        return null;
    }

    /// <summary>
    /// Passes b unchanged to GetHostedControlCore and returns its result.
    /// </summary>
    internal static System.Windows.Forms.Control GetHostedControl(ControlHostWindow* b) => GetHostedControlCore(b);

    /// <summary>
    /// wcsncmp compares at most nCount wide characters and stops at the first difference or
    /// terminator, returning a negative, zero or positive value. For example, "abc" against "abd"
    /// with nCount 2 gives 0, because the third character is never reached.
    /// </summary>
    internal static int CompareWideStringsN(char* szLeft, char* szRight, ulong nCount) => wcsncmp(szLeft, szRight, nCount);

    /// <summary>
    /// Follows the same contract, but _wcsnicmp compares letters without regard to case, so "ABC"
    /// against "abc" with nCount 3 gives 0.
    /// </summary>
    internal static int CompareWideStringsNoCase(char* szLeft, char* szRight, ulong nCount) => _wcsnicmp(szLeft, szRight, nCount);

    /// <summary>
    /// nSize is the buffer length in characters, widened to ulong for _wcslwr_s. That function
    /// checks that the terminator lies within this length.
    /// </summary>
    internal static char* LowerCaseWideString(char* sz, int nSize)
    {
        // _wcslwr_s returns an errno code. 0 means success and 80 is also let through; 12 throws a
        // memory exception, and EINVAL, ERANGE or any other code throws an invalid-argument
        // exception. The buffer is lowered in place and the same pointer is returned.
        switch (_wcslwr_s(sz, (ulong)nSize))
        {
            case 0:
            case 80:
                break;
            case EINVAL:
            case ERANGE:
            default:
                AfxThrowInvalidArgException();
                break;
            case 12:
                AfxThrowMemoryException();
                break;
        }
        return sz;
    }

    /// <summary>
    /// Returns the registration page's message map regardless of b.
    /// </summary>
    internal static AFX_MSGMAP* GetRegistrationMessageMap(RegistrationInfo1Page* b) => GetRegistrationInfo1PageThisMessageMap();

    internal static void ReleaseStringBuffer(ATL.StringBufferSlot* b)
    {
        // The stored value is released and then zeroed, so a second release passes 0 to FreeSlotBlock.
        FreeSlotBlock(*(long*)b);
        *(long*)b = 0L;
    }

    /// <summary>
    /// Uses the same release-then-zero sequence as ReleaseStringBuffer, applied to the match-group
    /// slot. ResizeMatchBuffer calls it before allocating the replacement array.
    /// </summary>
    internal static void ReleaseSecondaryBuffer(ATL.MatchGroupSlot* b)
    {
        FreeSlotBlock(*(long*)b);
        *(long*)b = 0L;
    }

    /// <summary>
    /// Replaces the match-group array with n zeroed groups; returns 1, or 0 when it cannot be had.
    /// </summary>
    internal static int ResizeMatchBuffer(ATL.CAtlREMatchContext* b, ulong n)
    {
        // The old array is released before m_p is overwritten below, so it is not lost. The slot
        // holds 0 between the two steps.
        ReleaseSecondaryBuffer(&b->m_Matches);
        b->m_Matches.m_p = (long)@new(n * (ulong)sizeof(ATL.CAtlREMatchContext.MatchGroup));
        // The group count follows allocation success. With n = 4 and a non-null block,
        // m_uNumGroups becomes 4; a null block leaves it at 0, so the count never describes an
        // array that is absent.
        b->m_uNumGroups = b->m_Matches.m_p != 0 ? (uint)n : 0u;
        return b->m_Matches.m_p != 0 ? 1 : 0;
    }

    /// <summary>
    /// Reads the stored value as a pointer to the first MatchGroup. It is null after
    /// ReleaseSecondaryBuffer or after a ResizeMatchBuffer whose allocation returned null.
    /// </summary>
    internal static ATL.CAtlREMatchContext.MatchGroup* GetMatchGroup(ATL.MatchGroupSlot* b) => *(ATL.CAtlREMatchContext.MatchGroup**)b;

    /// <summary>
    /// Calls free only for a nonzero stored value and leaves the slot's value as it was.
    /// ReleaseStringBuffer, by contrast, zeroes its slot.
    /// </summary>
    internal static void FreeBuffer(ATL.BufferSlot* b)
    {
        ulong p = *(ulong*)b;
        if (p != 0)
            free(p);
    }

    /// <summary>
    /// Behaves the same way as FreeBuffer, for the tertiary slot.
    /// </summary>
    internal static void FreeTertiaryBuffer(ATL.TertiaryBufferSlot* b)
    {
        ulong p = *(ulong*)b;
        if (p != 0)
            free(p);
    }

    /// <summary>
    /// Takes the object out of the caller's pointer variable. A null variable is left alone.
    /// Otherwise the variable is set to null before the object is released and deleted, so it never
    /// keeps the deleted address.
    /// </summary>
    internal static void DeleteGeoNamesBridge(GeoNamesDataBridge** p)
    {
        ulong n = (ulong)*p;
        if (n != 0)
        {
            GeoNamesDataBridge* p2 = (GeoNamesDataBridge*)n;
            *p = default;
            if (p2 != null)
            {
                // ReleaseGeoNamesBridge has an empty body, so delete alone frees the object.
                ReleaseGeoNamesBridge(p2);
                delete(p2);
            }
        }
    }

    /// <summary>
    /// The byte count is nElements times 8, one pointer each, so 3 pointers give 24 bytes.
    /// memmove_s receives that count as both destination size and copy length, which permits
    /// overlapping ranges. The errno result is mapped to exceptions as in LowerCaseWideString.
    /// </summary>
    internal static void CopyPointerArray(void** pDest, void** pSrc, ulong nElements)
    {
        ulong cb = nElements * 8ul;
        switch (memmove_s(pDest, cb, pSrc, cb))
        {
            case 0:
            case 80:
                break;
            case EINVAL:
            case ERANGE:
            default:
                AfxThrowInvalidArgException();
                break;
            case 12:
                AfxThrowMemoryException();
                break;
        }
    }

    /// <summary>
    /// Each INSTRUCTION counts as 16 bytes, so 5 instructions move 80 bytes. Error codes map to
    /// exceptions exactly as in CopyPointerArray.
    /// </summary>
    internal static void CopyInstructionArray(ATL.CAtlRegExp.INSTRUCTION* pDest, ATL.CAtlRegExp.INSTRUCTION* pSrc, ulong nElements)
    {
        ulong cb = nElements * 16ul;
        switch (memmove_s(pDest, cb, pSrc, cb))
        {
            case 0:
            case 80:
                break;
            case EINVAL:
            case ERANGE:
            default:
                AfxThrowInvalidArgException();
                break;
            case 12:
                AfxThrowMemoryException();
                break;
        }
    }

    /// <summary>
    /// The registered id is stored in RbeMessage. RegisterWindowMessageW returns the same id for the
    /// same string across processes in a session, and 0 on failure.
    /// </summary>
    internal static void RegisterRbeMessage() => RbeMessage = RegisterWindowMessageW(RbeMessageName);

    internal static GeoNamesDataBridge* GetGeoNamesBridge(GeoNamesDataBridge* b) => b;

    /// <summary>
    /// DeleteGeoNamesBridge calls this just before delete.
    /// </summary>
    internal static void ReleaseGeoNamesBridge(GeoNamesDataBridge* b)
    {
        // NOP
    }

    /// <summary>
    /// GetConfigValueSlot selects the string slot for key, and AssignString writes newValue into
    /// that slot.
    /// </summary>
    internal static void SetConfigValue(ConfigSettings* b, int key, char* newValue) => AssignString(GetConfigValueSlot(b, key), newValue);

    internal static CRuntimeClass* GetSettingsRuntimeClass() => GetSettingsClassInfo();

    internal static SMsgTargetDataServices* AssignMsgTargetDataServices(SMsgTargetDataServices* b, SMsgTargetDataServices* rhObj)
    {
        // Self-assignment is skipped so that AssignSObject never copies an object onto itself. b is
        // returned so that assignments can chain.
        if (b != rhObj)
            AssignSObject((SObject*)b, (SObject*)rhObj);
        return b;
    }

    /// <summary>
    /// Returns the constant 32 for any b.
    /// </summary>
    internal static uint GetMsgTargetFlags(SMsgTargetDataServices* b) => 32u;

    /// <summary>
    /// Answers false rather than throwing. A null server object, or any exception while reading the
    /// server properties or their settings, yields false. Only a set SystemDbIsSetup yields true.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool IsSystemDbSetup()
    {
        Seagull.BtSystem.XmlDataService server;
        try
        {
            server = SMsgDataServices.GetServerProperties();
            if (server is null)
                return false;
            return server.Settings.SystemDbIsSetup;
        }
        catch (Exception)
        {
            return false;
        }
    }

    /// <summary>
    /// The id is stored in RecMessage under the same rules.
    /// </summary>
    internal static void RegisterRecMessage() => RecMessage = RegisterWindowMessageW(RecMessageName);

    /// <summary>
    /// True only when GetRepositoryPathType classifies the path as a directory.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool IsFilePathRepository(char* path) => GetRepositoryPathType(path) == SRepositorySupport.PathType.PT_Directory;

    /// <summary>
    /// Forwards to the vault's static DisableSecurityCaching; no state is kept here.
    /// </summary>
    internal static void DisableSecurityCaching() => Seagull.Librarian.Core.Vault.DisableSecurityCaching();

    /// <summary>
    /// GCHandle.Alloc(null) creates a normal handle with no target and stores it in the root's
    /// first field, where SetUnmanagedClientTarget fills it later. b is returned so the call can be
    /// chained.
    /// </summary>
    [SecuritySafeCritical]
    [DebuggerStepThrough]
    internal static UnmanagedClientRoot* AllocUnmanagedClientHandle(UnmanagedClientRoot* b)
    {
        *(IntPtr*)b = (IntPtr)GCHandle.Alloc(null);
        return b;
    }

    /// <summary>
    /// Frees the handle and zeroes the field. The field must hold a handle from
    /// AllocUnmanagedClientHandle, because converting a zero IntPtr to GCHandle throws
    /// InvalidOperationException. A second call after zeroing therefore throws.
    /// </summary>
    [SecurityCritical]
    [DebuggerStepThrough]
    internal static void FreeUnmanagedClientHandle(UnmanagedClientRoot* b)
    {
        GCHandle gcHandle = (GCHandle)new IntPtr(*(long*)b);
        gcHandle.Free();
        *(long*)b = 0L;
    }

    /// <summary>
    /// Replaces the handle's target. The normal handle keeps t reachable by the garbage collector
    /// until Free runs.
    /// </summary>
    [SecurityCritical]
    [DebuggerStepThrough]
    internal static UnmanagedClientRoot* SetUnmanagedClientTarget(UnmanagedClientRoot* b, Seagull.Librarian.UnmanagedClientSupport t)
    {
        GCHandle gcHandle = (GCHandle)new IntPtr(*(long*)b);
        gcHandle.Target = t;
        return b;
    }

    /// <summary>
    /// Casts the target back. It is null if no Set call has run since Alloc.
    /// </summary>
    [SecuritySafeCritical]
    internal static Seagull.Librarian.UnmanagedClientSupport GetUnmanagedClientTarget(UnmanagedClientRoot* b)
    {
        GCHandle gcHandle = (GCHandle)new IntPtr(*(long*)b);
        return (Seagull.Librarian.UnmanagedClientSupport)gcHandle.Target;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool EncryptLabelFormats() => SSecurityManagerWrapper.EncryptLabelFormats();

    /// <summary>
    /// Returns false both when the wrapper returns null and when the collection is empty; one or
    /// more keys gives true.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool HasFormatEncryptionKeys()
    {
        var keys = SSecurityManagerWrapper.FormatEncryptionKeys();
        if (keys is null)
            return false;
        return keys.Count != 0;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool AllowLoginOverride() => SSecurityManagerWrapper.AllowLoginOverride();

    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool HasPotentialSecurityPermission(SSecurityCenterSupport.SecurityPermission permission, [MarshalAs(UnmanagedType.U1)] bool bIgnoreLoginOverride)
    {
        // RefreshSecuritySettings runs before the permission query, so whatever it prepares is in
        // place first.
        RefreshSecuritySettings();
        return SSecurityManagerWrapper.HasPotentialPermission(permission, bIgnoreLoginOverride);
    }

    internal static void RefreshEditionInformation() => SSecurityManagerWrapper.RefreshEditionInformation();

    /// <summary>
    /// BeginVaultTransaction and EndVaultTransaction both act on the shared VaultSecurityContext
    /// instance, not on b, so every scope built from them uses the same context. b is returned to
    /// fit constructor-style use.
    /// </summary>
    internal static ScopedSecurityContext* BeginVaultTransaction(ScopedSecurityContext* b)
    {
        Seagull.Librarian.Core.VaultSecurityContext.Instance.BeginTransaction();
        return b;
    }

    internal static void EndVaultTransaction(ScopedSecurityContext* b) => Seagull.Librarian.Core.VaultSecurityContext.Instance.EndTransaction();

    /// <summary>
    /// The native title is copied into a managed string before the splash is configured. With no
    /// splash instance, nothing is shown. Title is set before Show, so the window appears with it,
    /// and CollectData runs after centering and just before Show.
    /// </summary>
    internal static void ShowSplashTitle(SSplash* b, ATL.MfcString* apptitle)
    {
        char* szTitle = GetStringBuffer((ATL.MfcStringData*)apptitle);
        Seagull.Framework.About.Splash instance = Seagull.Framework.About.Splash.Instance;
        if (instance != null)
            instance.Title = new string(szTitle);
        // Instance is read a second time instead of reusing instance, and each read has its own
        // null check.
        Seagull.Framework.About.Splash instance2 = Seagull.Framework.About.Splash.Instance;
        if (instance2 != null)
        {
            instance2.CloseOnDeactivate = true;
            instance2.CenterOnScreen();
            instance2.CollectData();
            instance2.Show();
        }
    }

    /// <summary>
    /// Performs the same empty-handle allocation as AllocUnmanagedClientHandle, here for a
    /// LocationResolution target.
    /// </summary>
    [SecuritySafeCritical]
    [DebuggerStepThrough]
    internal static LocationResolutionRoot* AllocLocationResolutionHandle(LocationResolutionRoot* b)
    {
        *(IntPtr*)b = (IntPtr)GCHandle.Alloc(null);
        return b;
    }

    [SecurityCritical]
    [DebuggerStepThrough]
    internal static void FreeLocationResolutionHandle(LocationResolutionRoot* b)
    {
        GCHandle gcHandle = (GCHandle)new IntPtr(*(long*)b);
        gcHandle.Free();
        *(long*)b = 0L;
    }

    [SecurityCritical]
    [DebuggerStepThrough]
    internal static LocationResolutionRoot* SetLocationResolutionTarget(LocationResolutionRoot* b, Seagull.Librarian.LocationSetup.LocationResolution t)
    {
        GCHandle gcHandle = (GCHandle)new IntPtr(*(long*)b);
        gcHandle.Target = t;
        return b;
    }

    [SecuritySafeCritical]
    internal static Seagull.Librarian.LocationSetup.LocationResolution GetLocationResolutionTarget(LocationResolutionRoot* b)
    {
        GCHandle gcHandle = (GCHandle)new IntPtr(*(long*)b);
        return (Seagull.Librarian.LocationSetup.LocationResolution)gcHandle.Target;
    }

    /// <summary>
    /// Reads exactly like GetLocationResolutionTarget. Both return the current target without
    /// changing the handle.
    /// </summary>
    [SecuritySafeCritical]
    internal static Seagull.Librarian.LocationSetup.LocationResolution PeekLocationResolutionTarget(LocationResolutionRoot* b)
    {
        GCHandle gcHandle = (GCHandle)new IntPtr(*(long*)b);
        return (Seagull.Librarian.LocationSetup.LocationResolution)gcHandle.Target;
    }

    internal static void InitSymbolDialog(SSymbolDialog* b)
    {
        // NOP
    }

    /// <summary>
    /// The symbol form root follows the same Alloc, Set, Get and Free sequence as the other roots.
    /// </summary>
    [SecuritySafeCritical]
    [DebuggerStepThrough]
    internal static SymbolFormRoot* AllocSymbolFormHandle(SymbolFormRoot* b)
    {
        *(IntPtr*)b = (IntPtr)GCHandle.Alloc(null);
        return b;
    }

    [SecurityCritical]
    [DebuggerStepThrough]
    internal static void FreeSymbolFormHandle(SymbolFormRoot* b)
    {
        GCHandle gcHandle = (GCHandle)new IntPtr(*(long*)b);
        gcHandle.Free();
        *(long*)b = 0L;
    }

    [SecurityCritical]
    [DebuggerStepThrough]
    internal static SymbolFormRoot* SetSymbolFormTarget(SymbolFormRoot* b, Seagull.Text.Symbols.SymbolForm t)
    {
        GCHandle gcHandle = (GCHandle)new IntPtr(*(long*)b);
        gcHandle.Target = t;
        return b;
    }

    [SecuritySafeCritical]
    internal static Seagull.Text.Symbols.SymbolForm GetSymbolFormTarget(SymbolFormRoot* b)
    {
        GCHandle gcHandle = (GCHandle)new IntPtr(*(long*)b);
        return (Seagull.Text.Symbols.SymbolForm)gcHandle.Target;
    }

    /// <summary>
    /// This root holds an SSymbolDialog.delegate_proxy_type. While the normal handle exists, the
    /// delegate stays reachable for native code that holds the root.
    /// </summary>
    [SecuritySafeCritical]
    [DebuggerStepThrough]
    internal static SymbolDialogProxyRoot* AllocSymbolDialogProxyHandle(SymbolDialogProxyRoot* b)
    {
        *(IntPtr*)b = (IntPtr)GCHandle.Alloc(null);
        return b;
    }

    [SecurityCritical]
    [DebuggerStepThrough]
    internal static void FreeSymbolDialogProxyHandle(SymbolDialogProxyRoot* b)
    {
        GCHandle gcHandle = (GCHandle)new IntPtr(*(long*)b);
        gcHandle.Free();
        *(long*)b = 0L;
    }

    [SecurityCritical]
    [DebuggerStepThrough]
    internal static SymbolDialogProxyRoot* SetSymbolDialogProxyTarget(SymbolDialogProxyRoot* b, SSymbolDialog.delegate_proxy_type t)
    {
        GCHandle gcHandle = (GCHandle)new IntPtr(*(long*)b);
        gcHandle.Target = t;
        return b;
    }

    [SecuritySafeCritical]
    internal static SSymbolDialog.delegate_proxy_type GetSymbolDialogProxyTarget(SymbolDialogProxyRoot* b)
    {
        GCHandle gcHandle = (GCHandle)new IntPtr(*(long*)b);
        return (SSymbolDialog.delegate_proxy_type)gcHandle.Target;
    }

    /// <summary>
    /// Performs the same read as GetSymbolDialogProxyTarget.
    /// </summary>
    [SecuritySafeCritical]
    internal static SSymbolDialog.delegate_proxy_type PeekSymbolDialogProxyTarget(SymbolDialogProxyRoot* b)
    {
        GCHandle gcHandle = (GCHandle)new IntPtr(*(long*)b);
        return (SSymbolDialog.delegate_proxy_type)gcHandle.Target;
    }

    internal static void ClearLocationSetting(SLocationManager* b, int settingId)
    {
        // NOP
    }

    internal static void SetLocationSetting(SLocationManager* b, int settingId, char* path)
    {
        // NOP
    }

    /// <summary>
    /// The location manager root uses the same handle protocol, and Peek reads the same target as
    /// Get.
    /// </summary>
    [SecuritySafeCritical]
    [DebuggerStepThrough]
    internal static LocationManagerRoot* AllocLocationManagerHandle(LocationManagerRoot* b)
    {
        *(IntPtr*)b = (IntPtr)GCHandle.Alloc(null);
        return b;
    }

    [SecurityCritical]
    [DebuggerStepThrough]
    internal static void FreeLocationManagerHandle(LocationManagerRoot* b)
    {
        GCHandle gcHandle = (GCHandle)new IntPtr(*(long*)b);
        gcHandle.Free();
        *(long*)b = 0L;
    }

    [SecurityCritical]
    [DebuggerStepThrough]
    internal static LocationManagerRoot* SetLocationManagerTarget(LocationManagerRoot* b, Seagull.Librarian.LocationSetup.LocationManager t)
    {
        GCHandle gcHandle = (GCHandle)new IntPtr(*(long*)b);
        gcHandle.Target = t;
        return b;
    }

    [SecuritySafeCritical]
    internal static Seagull.Librarian.LocationSetup.LocationManager GetLocationManagerTarget(LocationManagerRoot* b)
    {
        GCHandle gcHandle = (GCHandle)new IntPtr(*(long*)b);
        return (Seagull.Librarian.LocationSetup.LocationManager)gcHandle.Target;
    }

    [SecuritySafeCritical]
    internal static Seagull.Librarian.LocationSetup.LocationManager PeekLocationManagerTarget(LocationManagerRoot* b)
    {
        GCHandle gcHandle = (GCHandle)new IntPtr(*(long*)b);
        return (Seagull.Librarian.LocationSetup.LocationManager)gcHandle.Target;
    }

    /// <summary>
    /// Among these helpers, this root has only an allocator and a release function, with no setter
    /// or getter.
    /// </summary>
    [SecuritySafeCritical]
    [DebuggerStepThrough]
    internal static LocationProxyRoot* AllocLocationProxyHandle(LocationProxyRoot* b)
    {
        *(IntPtr*)b = (IntPtr)GCHandle.Alloc(null);
        return b;
    }

    [SecurityCritical]
    [DebuggerStepThrough]
    internal static void FreeLocationProxyHandle(LocationProxyRoot* b)
    {
        GCHandle gcHandle = (GCHandle)new IntPtr(*(long*)b);
        gcHandle.Free();
        *(long*)b = 0L;
    }

    /// <summary>
    /// This root has no setter among these helpers. Get and Peek return whatever target the handle
    /// holds, which is null straight after allocation.
    /// </summary>
    [SecuritySafeCritical]
    [DebuggerStepThrough]
    internal static LocationManagerProxyRoot* AllocLocationDelegateHandle(LocationManagerProxyRoot* b)
    {
        *(IntPtr*)b = (IntPtr)GCHandle.Alloc(null);
        return b;
    }

    [SecurityCritical]
    [DebuggerStepThrough]
    internal static void FreeLocationDelegateHandle(LocationManagerProxyRoot* b)
    {
        GCHandle gcHandle = (GCHandle)new IntPtr(*(long*)b);
        gcHandle.Free();
        *(long*)b = 0L;
    }

    [SecuritySafeCritical]
    internal static SLocationManager.delegate_proxy_type GetLocationDelegateTarget(LocationManagerProxyRoot* b)
    {
        GCHandle gcHandle = (GCHandle)new IntPtr(*(long*)b);
        return (SLocationManager.delegate_proxy_type)gcHandle.Target;
    }

    [SecuritySafeCritical]
    internal static SLocationManager.delegate_proxy_type PeekLocationDelegateTarget(LocationManagerProxyRoot* b)
    {
        GCHandle gcHandle = (GCHandle)new IntPtr(*(long*)b);
        return (SLocationManager.delegate_proxy_type)gcHandle.Target;
    }

    internal static SDbUpgradeAdvisorHelper* GetUpgradeAdvisorHelper(SDbUpgradeAdvisorHelper* b) => b;

    internal static void InitUpgradeAdvisorHelper(SDbUpgradeAdvisorHelper* b)
    {
        // NOP
    }

    /// <summary>
    /// Ignores b and queries the static upgrade advisor.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool IsUpgradeRequired(SDbUpgradeAdvisorHelper* b) => SDbUpgradeAdvisor.IsUpgradeRequired();

    /// <summary>
    /// The id is stored in DbUpgradeMessage.
    /// </summary>
    internal static void RegisterDbUpgradeMessage() => DbUpgradeMessage = RegisterWindowMessageW(DbUpgradeMessageName);

    /// <summary>
    /// The id is stored in LocationChangedMessage.
    /// </summary>
    internal static void RegisterLocationChangedMessage() => LocationChangedMessage = RegisterWindowMessageW(LocationChangedMessageName);

    /// <summary>
    /// Returns true for any non-null item; b is not read.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool HasScriptDocument(ScriptEditorDialog* b, Seagull.Editors.Script.ScriptDocumentItem item) => item is not null;

    /// <summary>
    /// Stores an empty normal handle for a script root, the same way as the other Alloc helpers.
    /// </summary>
    [SecuritySafeCritical]
    [DebuggerStepThrough]
    internal static ScriptRoot* AllocScriptHandle(ScriptRoot* b)
    {
        *(IntPtr*)b = (IntPtr)GCHandle.Alloc(null);
        return b;
    }
}
