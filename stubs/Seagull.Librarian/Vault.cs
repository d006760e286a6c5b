// Replacement for the managed document vault library (Seagull.Librarian): the vault keeps its
// documents as files in the folder the Location setting points to. A vault path is
// "vault://" followed by the document's path inside that folder.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using Seagull.Security;

namespace Seagull.Librarian.Core
{
    public static class Vault
    {
        public const string PathPrefix = "vault://";

        private static string s_location;
        private static bool s_connected;

        /// <summary>The setting: the folder holding the vault's documents. Changing it disconnects.</summary>
        public static string Location
        {
            get => s_location;
            set
            {
                s_location = value;
                s_connected = false;
            }
        }

        /// <summary>While set, every permission check is answered afresh.</summary>
        public static bool SecurityCachingDisabled { get; internal set; }

        public static bool IsVaultPath(string path) => path != null && path.StartsWith(PathPrefix, StringComparison.OrdinalIgnoreCase);

        /// <summary>The file that holds the document at vaultPath.</summary>
        public static string ToLocalPath(string vaultPath)
        {
            if (string.IsNullOrEmpty(s_location))
                throw new InvalidOperationException("No vault location is set.");
            return Path.Combine(s_location, vaultPath.Substring(PathPrefix.Length).TrimStart('/', '\\'));
        }

        /// <summary>Fails when no location is set or its folder does not exist.</summary>
        public static void Connect()
        {
            s_connected = false;
            if (!Directory.Exists(ToLocalPath(PathPrefix)))
                throw new DirectoryNotFoundException("The vault folder '" + s_location + "' does not exist.");
            s_connected = true;
        }

        /// <summary>
        /// Renames the document at vaultPath. newName is a vault path or a name in the same vault
        /// folder; comment is the check-in comment, which this vault keeps no history for.
        /// </summary>
        public static void Rename(string vaultPath, string newName, string comment)
        {
            string source = Local(vaultPath);
            string target = IsVaultPath(newName) ? ToLocalPath(newName) : Path.Combine(Path.GetDirectoryName(source), newName);
            if (!File.Exists(source))
                throw new FileNotFoundException("The vault has no document '" + vaultPath + "'.", vaultPath);
            File.Move(source, target);
        }

        /// <summary>Deletes the document at vaultPath; comment is the check-in comment (no history is kept).</summary>
        public static void Delete(string vaultPath, string comment)
        {
            string file = Local(vaultPath);
            if (!File.Exists(file))
                throw new FileNotFoundException("The vault has no document '" + vaultPath + "'.", vaultPath);
            File.Delete(file);
        }

        public static void DisableSecurityCaching()
        {
            SecurityCachingDisabled = true;
            VaultSecurityContext.Instance.ClearCache();
        }

        private static string Local(string vaultPath)
        {
            if (!s_connected)
                throw new InvalidOperationException("The vault is not connected.");
            return ToLocalPath(vaultPath);
        }
    }

    /// <summary>
    /// The vault's security context: the permissions the current user holds (set by the host's part)
    /// and a transaction depth. Answers are cached until the outermost transaction ends, unless
    /// caching is disabled.
    /// </summary>
    public class VaultSecurityContext
    {
        protected readonly Dictionary<SecurityPermission, bool> m_cache = new Dictionary<SecurityPermission, bool>();

        public static VaultSecurityContext Instance { get; } = new VaultSecurityNormalized();

        public SecurityPermission GrantedPermissions { get; set; }

        public int TransactionDepth { get; private set; }

        public void BeginTransaction()
        {
            lock (m_cache)
                TransactionDepth++;
        }

        public void EndTransaction()
        {
            lock (m_cache)
            {
                if (TransactionDepth == 0)
                    throw new InvalidOperationException("No vault transaction is open.");
                if (--TransactionDepth == 0)
                    m_cache.Clear();
            }
        }

        internal void ClearCache()
        {
            lock (m_cache)
                m_cache.Clear();
        }
    }

    public class VaultSecurityNormalized : VaultSecurityContext
    {
        /// <summary>
        /// True when every bit of permission is granted. File permissions and per-file queries are
        /// not restricted by this vault.
        /// </summary>
        public bool HasPermissions(string path, FileSystemPermission fileSystemPermission, SecurityPermission permission, List<SecurityManager.FileSecurityQuery> queries, List<SecurityPermission> missingPermissions, VaultSecurityExtraDetails extraDetails, bool showMessage)
        {
            bool granted;
            lock (m_cache)
            {
                if (Vault.SecurityCachingDisabled || !m_cache.TryGetValue(permission, out granted))
                {
                    granted = (GrantedPermissions & permission) == permission;
                    if (!Vault.SecurityCachingDisabled)
                        m_cache[permission] = granted;
                }
            }
            return granted;
        }
    }

    public class VaultSecurityExtraDetails
    {
    }

    /// <summary>Holds a vault transaction open for its lifetime.</summary>
    public class ScopedSecurityContext : IDisposable
    {
        public ScopedSecurityContext()
        {
            VaultSecurityContext.Instance.BeginTransaction();
        }

        public void Dispose()
        {
            VaultSecurityContext.Instance.EndTransaction();
        }
    }

    public static class Support
    {
        /// <summary>The last exception reported, for the host to show.</summary>
        public static Exception LastException { get; private set; }

        public static void HandleException(Exception exception)
        {
            LastException = exception;
            Trace.WriteLine(exception.Message);
        }
    }

    public static class FilePreviewUtility
    {
        /// <summary>
        /// The preview of a file on disk or in the vault: an image file is its own preview, so its
        /// bytes are returned (the caller's image decoding rejects other files).
        /// </summary>
        public static byte[] GetPreviewFromFile(string fileName)
        {
            return File.ReadAllBytes(Vault.IsVaultPath(fileName) ? Vault.ToLocalPath(fileName) : fileName);
        }
    }
}

namespace Seagull.Librarian
{
    /// <summary>The vault client object the host holds for its native code.</summary>
    public class UnmanagedClientSupport
    {
    }
}

namespace Seagull.Librarian.LocationSetup
{
    public class LocationSetup
    {
    }

    public class LocationResolution
    {
    }

    public class LocationManager
    {
    }
}
