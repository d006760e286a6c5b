// Own missing code of BTScriptEditor_ScriptLibraryFile: telling vault paths from disk paths.
using Seagull.Librarian.Core;

public partial class BTScriptEditor_ScriptLibraryFile
{
    /// <summary>True for a path into the vault ("vault://..."), false for a file on disk.</summary>
    private bool IsVault(string fileName)
    {
        return Vault.IsVaultPath(fileName);
    }
}
