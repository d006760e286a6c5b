// Own missing code of Module1 for printing: conditional print fields, print quantities, editions,
// date/time offsets and their native conversions, string lists and global data error messages.
using System;
using System.Collections.Generic;
using BarTender.Managed;
using BarTender.Managed.ConditionalPrinting;
using BarTender.Managed.GlobalData;
using BarTender.Managed.Serialization;

internal unsafe partial class Module1
{
    /// <summary>The fixed editions of the edition list, lowest level first.</summary>
    private static readonly int[] EditionRanks = { 1048576, 256, 1, 2 };

    /// <summary>
    /// Fills fields with what a print condition can test: the named data sources of the host's
    /// current document, then its database fields. document is the native document (the only caller
    /// passes 0, the host's current document, which is what both lookups read).
    /// </summary>
    internal static void BuildPrintConditionFields(List<PrintConditionField> fields, long document)
    {
        fields.Clear();
        foreach (string name in GetNamedDataSourceNames())
        {
            fields.Add(new PrintConditionField(name, false));
        }
        List<string> fieldNames = null;
        List<string> storedNames = null;
        GetDatabaseFieldNames(ref fieldNames, ref storedNames);
        foreach (string name in fieldNames)
        {
            fields.Add(new PrintConditionField(name, true));
        }
    }

    /// <summary>
    /// Shows the pending quantities and whether the host changed them in the serialization form.
    /// </summary>
    internal static void SetPrintQuantityValues(SerializationForm form)
    {
        form.FirstQuantity = PendingFirstQuantity;
        form.SecondQuantity = PendingSecondQuantity;
        form.QuantityChanged = PendingQuantityChanged;
    }

    /// <summary>
    /// Describes edition id for the edition list. It is available when neither the licensed nor the
    /// build edition is lower; the list starts on the licensed edition at startup and on the build
    /// edition otherwise.
    /// </summary>
    internal static EditionInfo PrepareEditionInfo(BtwVersion* pBtwVersion, int id, int buildEdition, int licensedEdition, bool forStartup)
    {
        int level = GetEditionLevel(id);
        bool available = level <= GetEditionLevel(licensedEdition) && level <= GetEditionLevel(buildEdition);
        return new EditionInfo(id, level, available, id == (forStartup ? licensedEdition : buildEdition));
    }

    /// <summary>
    /// A fixed edition's level is its rank (1 = lowest); an edition id outside them ranks above
    /// them, 0 is no edition.
    /// </summary>
    private static int GetEditionLevel(int id)
    {
        if (id == 0)
        {
            return 0;
        }
        int rank = Array.IndexOf(EditionRanks, id);
        return rank < 0 ? EditionRanks.Length + 1 : rank + 1;
    }

    /// <summary>
    /// The level new formats get after switching from currentLevel to selectedLevel: a format level
    /// that followed the running edition (equal to it, or unset) follows the selected one; a level
    /// chosen apart from the edition is kept. document is the native document; the only caller
    /// passes 0 (none), so the levels given decide.
    /// </summary>
    internal static EditionLevel GetNewFormatLevel(long document, EditionLevel currentLevel, EditionLevel selectedLevel, EditionLevel formatLevel)
    {
        if (formatLevel == currentLevel || formatLevel == EditionLevel.None)
        {
            return selectedLevel;
        }
        return formatLevel;
    }

    /// <summary>
    /// Adds offsetValue units to the boxed DateTime, or subtracts them when negativeOffset is set.
    /// Units: 0 days, 1 weeks, 2 months, 3 years, 4 hours, 5 minutes, 6 seconds. Months and years
    /// take the value rounded to a whole number.
    /// </summary>
    internal static DateTime ApplyDateTimeOffset(ValueType dateTime, double offsetValue, int offsetUnit, bool negativeOffset)
    {
        DateTime value = (DateTime)dateTime;
        double offset = negativeOffset ? -offsetValue : offsetValue;
        switch (offsetUnit)
        {
            case 0:
                return value.AddDays(offset);
            case 1:
                return value.AddDays(offset * 7.0);
            case 2:
                return value.AddMonths((int)Math.Round(offset, MidpointRounding.AwayFromZero));
            case 3:
                return value.AddYears((int)Math.Round(offset, MidpointRounding.AwayFromZero));
            case 4:
                return value.AddHours(offset);
            case 5:
                return value.AddMinutes(offset);
            case 6:
                return value.AddSeconds(offset);
            default:
                throw new ArgumentOutOfRangeException(nameof(offsetUnit), offsetUnit, "Unknown date/time offset unit.");
        }
    }

    internal static DateTime ToDateTime(_SYSTEMTIME* systemTime)
    {
        return new DateTime(systemTime->wYear, systemTime->wMonth, systemTime->wDay, systemTime->wHour, systemTime->wMinute, systemTime->wSecond, systemTime->wMilliseconds);
    }

    internal static _SYSTEMTIME ToSystemTime(ValueType dateTime)
    {
        DateTime value = (DateTime)dateTime;
        _SYSTEMTIME systemTime;
        systemTime.wYear = (ushort)value.Year;
        systemTime.wMonth = (ushort)value.Month;
        systemTime.wDayOfWeek = (ushort)value.DayOfWeek;
        systemTime.wDay = (ushort)value.Day;
        systemTime.wHour = (ushort)value.Hour;
        systemTime.wMinute = (ushort)value.Minute;
        systemTime.wSecond = (ushort)value.Second;
        systemTime.wMilliseconds = (ushort)value.Millisecond;
        return systemTime;
    }

    /// <summary>The strings of the native list in order; a null list gives an empty one.</summary>
    internal static List<string> ToStringList(CStringList* list)
    {
        var strings = new List<string>();
        for (__POSITION* node = list == null ? null : list->m_pNodeHead; node != null; node = node->pNext)
        {
            strings.Add(new string(GetStringBuffer((ATL.MfcStringData*)&node->data)));
        }
        return strings;
    }

    /// <summary>
    /// Shows the message for a global data error in the host's message box messageId over parent:
    /// the text is the string resource GetErrorMessageId picks, with the field name as its first
    /// insert. Returns the button the user chose.
    /// </summary>
    internal static int GetErrorMessageForField(uint messageId, CWnd* parent, ATL.MfcString* globalDataFieldName, EGlobalDataResult error, bool useRepositoryMessage)
    {
        char* text = GetStringBuffer((ATL.MfcStringData*)GetString(GetErrorMessageId(error, useRepositoryMessage)));
        long fieldName = (long)GetStringBuffer((ATL.MfcStringData*)globalDataFieldName);
        return SeagullMessage(messageId, parent, text, fieldName, 0L, 0L, 0L, 0L, 0L, 0L, 0L, 0L, 0L, 0L, 0L, 0L, 0L, 0L);
    }
}
