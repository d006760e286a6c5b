// Replacement for the managed security library (Seagull.Security): the permission values the
// vault security check is asked about.
namespace Seagull.Security
{
    /// <summary>Security-center permissions as bit flags; a check asks for all bits of its value.</summary>
    [System.Flags]
    public enum SecurityPermission
    {
    }

    public enum FileSystemPermission
    {
        None,
    }

    public class SecurityManager
    {
        /// <summary>A per-file question put to the security check.</summary>
        public class FileSecurityQuery
        {
        }
    }
}
