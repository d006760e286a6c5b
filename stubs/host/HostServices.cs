// Stand-in for the native host: its settings store, string table, message box and call log, and the
// host classes the managed half calls (security center, trial features, repository, message data
// services, culture). All state is kept in memory; settings can be loaded from a key=value file.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;

/// <summary>
/// Host settings: values loaded from a plain "key=value" file (lines starting with # are comments)
/// plus values set in code, which take precedence. Keys used: SecurityEnabled, SecurityPoints,
/// Permissions, AllowLoginOverride, EncryptLabelFormats, FormatEncryptionKeys, DbUpgradeRequired,
/// MessageDataServices, SystemDbIsSetup, Units, UICulture. Lists are comma-separated.
/// </summary>
public static class HostSettings
{
    private static readonly object s_lock = new object();
    private static Dictionary<string, string> s_file = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
    private static readonly Dictionary<string, string> s_set = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
    private static string s_path;

    public static void Load(string path)
    {
        s_path = path;
        Reload();
    }

    /// <summary>Sets a value over the file's; null removes it again.</summary>
    public static void Set(string key, string value)
    {
        lock (s_lock)
        {
            if (value == null)
                s_set.Remove(key);
            else
                s_set[key] = value;
        }
    }

    /// <summary>Reads the file given to Load again, so edits to it take effect (no file: no file values).</summary>
    internal static void Reload()
    {
        var values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        foreach (string line in s_path != null ? File.ReadAllLines(s_path) : new string[0])
        {
            int eq = line.IndexOf('=');
            if (eq > 0 && !line.TrimStart().StartsWith("#"))
                values[line.Substring(0, eq).Trim()] = line.Substring(eq + 1).Trim();
        }
        lock (s_lock)
            s_file = values;
    }

    internal static string Get(string key)
    {
        lock (s_lock)
            return s_set.TryGetValue(key, out string v) || s_file.TryGetValue(key, out v) ? v : null;
    }

    internal static bool IsOn(string key) => bool.TryParse(Get(key), out bool on) && on;

    internal static List<string> GetList(string key) =>
        (Get(key) ?? "").Split(',').Select(s => s.Trim()).Where(s => s.Length != 0).ToList();
}

/// <summary>The host's string table, empty until the host's part fills it.</summary>
public static unsafe class HostStrings
{
    private static readonly Dictionary<uint, IntPtr> s_native = new Dictionary<uint, IntPtr>();

    public static void Set(uint id, string text)
    {
        Module1.AssignString(Get(id), text);
    }

    /// <summary>
    /// The native string for id; an unknown id gives an empty string. Each id keeps one native
    /// string for the life of the process, which Set updates.
    /// </summary>
    internal static ATL.MfcString* Get(uint id) => (ATL.MfcString*)Module1.KeyedBlock(s_native, id, sizeof(ATL.MfcString));
}

/// <summary>The host's message box answers with Result (IDOK = 1 unless the host's part sets another).</summary>
public static class HostMessageBox
{
    public static int Result = 1;
}

/// <summary>
/// Log of the host calls that have no other visible effect (constructors, page handlers, forwards,
/// destructors), so that tests can see a call reached the host.
/// </summary>
public static unsafe class HostCalls
{
    public static readonly List<(IntPtr Target, string Name, string Args)> Log = new List<(IntPtr, string, string)>();

    internal static void Record(void* target, string name, string args = null)
    {
        lock (Log)
            Log.Add(((IntPtr)target, name, args));
    }

    public static int Count(void* target, string name)
    {
        lock (Log)
            return Log.Count(e => e.Target == (IntPtr)target && e.Name == name);
    }
}

/// <summary>The host's trial feature ids; the trial stand-in restricts every one of them.</summary>
public class TrialFeaturesManager
{
    public enum FeatureId
    {
        FeatureDatabaseMicrosoftExcel,
        FeatureDatabaseMicrosoftSqlServer,
        FeatureDatabaseOracle,
        FeatureDatabaseMicrosoftAccess,
        FeatureDatabaseMicrosoftSqlServerProfessional,
        DropdownRecordPicker,
        GlobalData,
        RecordPicker,
    }
}

public class SSecurityCenterSupport
{
    public enum InteractiveType { Command }

    public enum SecurityPermission { }
}

public static class SSecurityManagerWrapper
{
    public static bool EncryptLabelFormats() => HostSettings.IsOn("EncryptLabelFormats");

    public static List<string> FormatEncryptionKeys() => HostSettings.GetList("FormatEncryptionKeys");

    public static bool AllowLoginOverride() => HostSettings.IsOn("AllowLoginOverride");

    /// <summary>
    /// A permission is potentially held when security is off, when it is granted (Permissions lists
    /// its number), or, unless ignored, when a login override could bring it in.
    /// </summary>
    public static bool HasPotentialPermission(SSecurityCenterSupport.SecurityPermission permission, bool ignoreLoginOverride)
    {
        if (!HostSettings.IsOn("SecurityEnabled"))
            return true;
        if (HostSettings.GetList("Permissions").Contains(((int)permission).ToString(CultureInfo.InvariantCulture)))
            return true;
        return !ignoreLoginOverride && AllowLoginOverride();
    }

    public static void RefreshEditionInformation() => HostSettings.Reload();
}

public class SRepositorySupport
{
    public enum PathType { PT_Missing, PT_File, PT_Directory }
}

public static class SDbUpgradeAdvisor
{
    public static bool IsUpgradeRequired() => HostSettings.IsOn("DbUpgradeRequired");
}

public static unsafe class SMsgDataServices
{
    public static bool IsEnabled() => HostSettings.IsOn("MessageDataServices");

    /// <summary>Records the job monitor session in the host call log (one '|'-separated entry).</summary>
    public static void StartPrintJobMonitor(long originalPrintId, _GUID printJobGuid, char* printerName, char* realPrinterName, char* hostName, char* portName, char* modelName, char* printerComment, int spoolerId, _GUID formatGuid, char* formatPath, uint formatChecksum, char* dataServicesXml, bool printToFile, char* printToFileName, bool sendFormat)
    {
        string S(char* p) => p == null ? "" : new string(p);
        string args = string.Join("|", originalPrintId, Module1.ToManagedGuid(printJobGuid), S(printerName), S(realPrinterName), S(hostName), S(portName), S(modelName), S(printerComment), spoolerId, Module1.ToManagedGuid(formatGuid), S(formatPath), formatChecksum, S(dataServicesXml), printToFile, S(printToFileName), sendFormat);
        HostCalls.Record(null, nameof(StartPrintJobMonitor), args);
    }

    /// <summary>The message data server's properties, or null while the services are off.</summary>
    public static Seagull.BtSystem.XmlDataService GetServerProperties()
    {
        if (!IsEnabled())
            return null;
        var server = new Seagull.BtSystem.XmlDataService();
        server.Settings.SystemDbIsSetup = HostSettings.IsOn("SystemDbIsSetup");
        return server;
    }
}

public class BtScriptEditor_AllObjectsBridge
{
    public enum DataSourceType { TextFile }
}

public static class CultureSupport
{
    /// <summary>The UI culture follows the UICulture setting, or the user's locale when unset.</summary>
    public static void UpdateCurrentUICulture()
    {
        string name = HostSettings.Get("UICulture");
        Thread.CurrentThread.CurrentUICulture = string.IsNullOrEmpty(name) ? CultureInfo.CurrentCulture : CultureInfo.GetCultureInfo(name);
    }
}
