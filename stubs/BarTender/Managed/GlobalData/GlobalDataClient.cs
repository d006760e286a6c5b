// Replacement for the global data store client: a small working store of folders, fields and
// document references, kept in memory. Its service is the plain file StoreFileName points to
// (default: $GLOBAL_DATA_STORE_FILE); the first connection loads it, one entry a line ('#' starts
// a comment, names ignore case):
//   version=1                 database version (default 1; below MinimumDatabaseVersion is not supported)
//   access=denied             the user may not use the store and gets none of its contents
//   folder=Path/To/Folder     folder paths use '/' or '\'
//   field=Path/To/FieldName   a field; its folders are created
//   reference=Document|Field  a document refers to a field
// A missing setting reads as ServiceUnavailable, a missing file as ConnectionFailed.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;

namespace BarTender.Managed.GlobalData
{
    public enum EGlobalDataResult
    {
        Success,
        Unknown,
        InvalidParameter,
        ServiceUnavailable,
        DatabaseVersionNotSupported,
        FolderAlreadyExists,
        FolderNotFound,
        FieldAlreadyExists,
        FieldNotFound,
        AccessDenied,
        ConnectionFailed,
    }

    /// <summary>Called after the client's field cache is refreshed, with the store's access result.</summary>
    public delegate void DelegateRefreshGlobalDataFieldCacheNotify(EGlobalDataResult result);

    public class GlobalDataClient
    {
        public const int MinimumDatabaseVersion = 1;

        private static string s_storeFileName = Environment.GetEnvironmentVariable("GLOBAL_DATA_STORE_FILE");
        private static GlobalDataClient s_instance = new GlobalDataClient();

        private readonly object m_lock = new object();
        private readonly HashSet<string> m_folders = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, string> m_fields = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, HashSet<string>> m_references = new Dictionary<string, HashSet<string>>(StringComparer.OrdinalIgnoreCase);
        private readonly ManualResetEvent m_resumed = new ManualResetEvent(true);
        private bool m_loaded;
        private bool m_accessDenied;
        private int m_version = MinimumDatabaseVersion;
        private bool m_connectionChangeNotify;
        private Thread m_worker;
        private ManualResetEvent m_stopWorker;

        public static GlobalDataClient Instance => s_instance;

        /// <summary>The setting naming the store's file. Setting it starts a new, unconnected client.</summary>
        public static string StoreFileName
        {
            get => s_storeFileName;
            set
            {
                s_instance.StopWorker();
                s_storeFileName = value;
                s_instance = new GlobalDataClient();
            }
        }

        /// <summary>How often the worker refreshes the cache, and how long WaitForCacheManagerResume waits.</summary>
        public static int RefreshIntervalMilliseconds { get; set; } = 1000;

        public EGlobalDataResult LastAccessResult { get; private set; } = EGlobalDataResult.Unknown;

        public DelegateRefreshGlobalDataFieldCacheNotify OnCacheRefreshed { get; set; }

        public int FieldCount
        {
            get { lock (m_lock) return m_fields.Count; }
        }

        public int FolderCount
        {
            get { lock (m_lock) return m_folders.Count; }
        }

        /// <summary>While set, the worker reports no cache refresh.</summary>
        public bool IsClientUpdateSuspended
        {
            get => !m_resumed.WaitOne(0);
            set
            {
                if (value)
                    m_resumed.Reset();
                else
                    m_resumed.Set();
            }
        }

        /// <summary>
        /// Connects to the store (loading its file the first time) and records the result in
        /// LastAccessResult. When connection change notification is on, a changed result is reported
        /// through OnCacheRefreshed.
        /// </summary>
        public EGlobalDataResult IsDatastoreAvailable(bool recheck)
        {
            EGlobalDataResult result;
            lock (m_lock)
            {
                result = Connect();
                if (result == LastAccessResult || !m_connectionChangeNotify)
                {
                    LastAccessResult = result;
                    return result;
                }
                LastAccessResult = result;
            }
            Notify(result);
            return result;
        }

        public EGlobalDataResult IsSupportedByCurrentDatabaseVersion()
        {
            return WhenConnected(() => m_version < MinimumDatabaseVersion ? EGlobalDataResult.DatabaseVersionNotSupported : EGlobalDataResult.Success);
        }

        /// <summary>Turns connection change notification on; returns whether it was on already.</summary>
        public bool TestAndSetConnectionChangeNotify()
        {
            lock (m_lock)
            {
                bool wasOn = m_connectionChangeNotify;
                m_connectionChangeNotify = true;
                return wasOn;
            }
        }

        public bool FieldExists(string name)
        {
            lock (m_lock)
                return Connected() == EGlobalDataResult.Success && m_fields.ContainsKey(name);
        }

        public EGlobalDataResult CreatePath(string path)
        {
            return WhenConnected(() =>
            {
                path = Normalize(path);
                if (m_folders.Contains(path))
                    return EGlobalDataResult.FolderAlreadyExists;
                AddFolder(path);
                return EGlobalDataResult.Success;
            });
        }

        /// <summary>Removes the folder, its subfolders, their fields and every reference to those fields.</summary>
        public EGlobalDataResult DeleteFolderAndContents(string path, bool waitForRefresh)
        {
            EGlobalDataResult result = WhenConnected(() =>
            {
                path = Normalize(path);
                if (!m_folders.Contains(path))
                    return EGlobalDataResult.FolderNotFound;
                m_folders.RemoveWhere(f => IsWithin(f, path));
                foreach (string field in m_fields.Where(f => IsWithin(f.Value, path)).Select(f => f.Key).ToList())
                {
                    m_fields.Remove(field);
                    foreach (HashSet<string> fields in m_references.Values)
                        fields.Remove(field);
                }
                return EGlobalDataResult.Success;
            });
            if (result == EGlobalDataResult.Success && waitForRefresh)
                Refresh();
            return result;
        }

        /// <summary>Moves oldPath/folderName with its contents to newPath/folderName (an empty path is the top).</summary>
        public EGlobalDataResult MoveFolder(string oldPath, string newPath, string folderName)
        {
            return WhenConnected(() =>
            {
                newPath = Normalize(newPath);
                if (newPath.Length != 0 && !m_folders.Contains(newPath))
                    return EGlobalDataResult.FolderNotFound;
                return Relocate(Combine(Normalize(oldPath), folderName), Combine(newPath, folderName));
            });
        }

        /// <summary>Gives the folder at path the name newName, keeping its place and contents.</summary>
        public EGlobalDataResult RenameFolder(string path, string newName)
        {
            return WhenConnected(() =>
            {
                path = Normalize(path);
                int slash = path.LastIndexOf('/');
                return Relocate(path, Combine(slash < 0 ? "" : path.Substring(0, slash), newName));
            });
        }

        /// <summary>A renamed document keeps its references under the new name.</summary>
        public EGlobalDataResult RenameReference(string oldDocument, string newDocument)
        {
            return WhenConnected(() =>
            {
                if (m_references.TryGetValue(oldDocument, out HashSet<string> fields))
                {
                    m_references.Remove(oldDocument);
                    References(newDocument).UnionWith(fields);
                }
                return EGlobalDataResult.Success;
            });
        }

        /// <summary>Drops the document's references to fields it no longer uses.</summary>
        public EGlobalDataResult RemoveDeadReferences(string document, List<string> fieldsInUse)
        {
            return WhenConnected(() =>
            {
                if (m_references.TryGetValue(document, out HashSet<string> fields))
                {
                    var inUse = new HashSet<string>(fieldsInUse, StringComparer.OrdinalIgnoreCase);
                    fields.RemoveWhere(f => !inUse.Contains(f));
                    if (fields.Count == 0)
                        m_references.Remove(document);
                }
                return EGlobalDataResult.Success;
            });
        }

        public EGlobalDataResult RemoveAllReferences()
        {
            return WhenConnected(() =>
            {
                m_references.Clear();
                return EGlobalDataResult.Success;
            });
        }

        /// <summary>Waits up to RefreshIntervalMilliseconds for client updates to be resumed; true when they are.</summary>
        public bool WaitForCacheManagerResume()
        {
            return m_resumed.WaitOne(RefreshIntervalMilliseconds);
        }

        /// <summary>Starts the worker that rechecks the store and reports a cache refresh every RefreshIntervalMilliseconds.</summary>
        public void StartWorker()
        {
            lock (m_lock)
            {
                if (m_worker != null)
                    return;
                ManualResetEvent stop = m_stopWorker = new ManualResetEvent(false);
                m_worker = new Thread(() =>
                {
                    do
                    {
                        IsDatastoreAvailable(true);
                        Refresh();
                    }
                    while (!stop.WaitOne(RefreshIntervalMilliseconds));
                });
                m_worker.IsBackground = true;
                m_worker.Start();
            }
        }

        public void StopWorker()
        {
            Thread worker;
            lock (m_lock)
            {
                worker = m_worker;
                if (worker == null)
                    return;
                m_stopWorker.Set();
                m_worker = null;
            }
            if (worker != Thread.CurrentThread)
                worker.Join();
        }

        /// <summary>Reports a cache refresh with the current access result, unless client updates are suspended.</summary>
        private void Refresh()
        {
            if (!IsClientUpdateSuspended)
                Notify(LastAccessResult);
        }

        private void Notify(EGlobalDataResult result)
        {
            OnCacheRefreshed?.Invoke(result);
        }

        /// <summary>Runs the operation under the lock when the store is connected; else gives the connection's result.</summary>
        private EGlobalDataResult WhenConnected(Func<EGlobalDataResult> operation)
        {
            lock (m_lock)
            {
                EGlobalDataResult result = Connected();
                return result == EGlobalDataResult.Success ? operation() : result;
            }
        }

        private EGlobalDataResult Connected()
        {
            if (LastAccessResult == EGlobalDataResult.Unknown)
                LastAccessResult = Connect();
            return LastAccessResult;
        }

        private EGlobalDataResult Connect()
        {
            string file = s_storeFileName;
            if (string.IsNullOrEmpty(file))
                return EGlobalDataResult.ServiceUnavailable;
            if (!File.Exists(file))
                return EGlobalDataResult.ConnectionFailed;
            if (!m_loaded)
                Load(file);
            return m_accessDenied ? EGlobalDataResult.AccessDenied : EGlobalDataResult.Success;
        }

        private void Load(string file)
        {
            foreach (string raw in File.ReadAllLines(file))
            {
                string line = raw.Trim();
                int eq = line.IndexOf('=');
                if (eq <= 0 || line.StartsWith("#"))
                    continue;
                string key = line.Substring(0, eq).Trim().ToLowerInvariant();
                string value = line.Substring(eq + 1).Trim();
                if (key == "version")
                    m_version = int.Parse(value);
                else if (key == "access")
                    m_accessDenied = value.Equals("denied", StringComparison.OrdinalIgnoreCase);
                else if (key == "folder")
                    AddFolder(Normalize(value));
                else if (key == "field")
                {
                    string path = Normalize(value);
                    int slash = path.LastIndexOf('/');
                    string folder = slash < 0 ? "" : path.Substring(0, slash);
                    AddFolder(folder);
                    m_fields[path.Substring(slash + 1)] = folder;
                }
                else if (key == "reference")
                {
                    string[] parts = value.Split('|');
                    References(parts[0].Trim()).Add(parts[1].Trim());
                }
            }
            if (m_accessDenied)
            {
                m_folders.Clear();
                m_fields.Clear();
                m_references.Clear();
            }
            m_loaded = true;
        }

        private EGlobalDataResult Relocate(string from, string to)
        {
            if (!m_folders.Contains(from))
                return EGlobalDataResult.FolderNotFound;
            if (m_folders.Contains(to) || IsWithin(to, from))
                return EGlobalDataResult.FolderAlreadyExists;
            foreach (string folder in m_folders.Where(f => IsWithin(f, from)).ToList())
            {
                m_folders.Remove(folder);
                m_folders.Add(to + folder.Substring(from.Length));
            }
            foreach (var field in m_fields.Where(f => IsWithin(f.Value, from)).ToList())
                m_fields[field.Key] = to + field.Value.Substring(from.Length);
            return EGlobalDataResult.Success;
        }

        private void AddFolder(string path)
        {
            string[] parts = path.Split('/');
            for (int i = 1; path.Length != 0 && i <= parts.Length; i++)
                m_folders.Add(string.Join("/", parts, 0, i));
        }

        private HashSet<string> References(string document)
        {
            if (!m_references.TryGetValue(document, out HashSet<string> fields))
                m_references[document] = fields = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            return fields;
        }

        private static bool IsWithin(string path, string folder)
        {
            return path.Equals(folder, StringComparison.OrdinalIgnoreCase)
                || path.StartsWith(folder + "/", StringComparison.OrdinalIgnoreCase);
        }

        private static string Combine(string path, string name)
        {
            name = Normalize(name);
            return path.Length == 0 ? name : path + "/" + name;
        }

        private static string Normalize(string path)
        {
            return string.Join("/", (path ?? "").Split(new[] { '/', '\\' }, StringSplitOptions.RemoveEmptyEntries).Select(s => s.Trim()));
        }
    }
}
