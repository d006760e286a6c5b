// Tests of the script library files, script editor commands, security, vault and hasher jobs.
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Text;
using Seagull.Editors.Script;
using Seagull.Librarian.Core;
using Seagull.Security;
using Xunit;

public unsafe class ScriptSecurityTests : IDisposable
{
    /// <summary>
    /// Each test instance makes its own directory under the temp path, named with a GUID in "N"
    /// format (32 hex digits, no dashes), so instances never share files.
    /// </summary>
    private readonly string m_dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "vault-" + Guid.NewGuid().ToString("N"))).FullName;
    /// <summary>
    /// One library-file instance, built with a null argument, serves every disk and vault call in a
    /// test.
    /// </summary>
    private readonly BTScriptEditor_ScriptLibraryFile m_lib = new BTScriptEditor_ScriptLibraryFile(null);

    /// <summary>
    /// The vault location, security caching and granted permissions are static, so they are reset
    /// here before the next test runs; the directory is deleted last and recursively.
    /// </summary>
    public void Dispose()
    {
        Vault.Location = null;
        Vault.SecurityCachingDisabled = false;
        VaultSecurityContext.Instance.GrantedPermissions = 0;
        Directory.Delete(m_dir, true);
    }

    /// <summary>
    /// Writes the text (default "x") to a file of that name in the test directory, replacing any
    /// file already there, and returns the full path.
    /// </summary>
    private string Put(string name, string text = "x")
    {
        string path = Path.Combine(m_dir, name);
        File.WriteAllText(path, text);
        return path;
    }

    [Fact]
    public void ScriptLibraryFileWorksOnDiskAndInTheVaultAndCommandsReachTheEditor()
    {
        // A real 3x2 PNG is saved so the preview call has an image to decode; the size check after
        // the rename shows the moved file is the same image.
        string png = Path.Combine(m_dir, "a.png");
        using (var bmp = new Bitmap(3, 2))
            bmp.Save(png, ImageFormat.Png);
        string moved = Path.Combine(m_dir, "b.png");
        // Plain disk paths are moved directly: the rename returns true and the source no longer
        // exists.
        Assert.True(m_lib.Rename(png, moved));
        Assert.True(File.Exists(moved) && !File.Exists(png));
        Image image = null;
        Assert.True(m_lib.GetPreviewImage(moved, ref image));
        Assert.Equal(new Size(3, 2), image.Size);
        Assert.True(m_lib.Delete(moved));
        Assert.False(File.Exists(moved));

        Vault.Location = m_dir;
        VaultSecurityContext.Instance.GrantedPermissions = (SecurityPermission)655364;
        Put("s.vbs");
        Assert.True(m_lib.ConnectToDatabase());
        Assert.True(m_lib.Rename("vault://s.vbs", "t.vbs"));
        Assert.True(File.Exists(Path.Combine(m_dir, "t.vbs")));
        Assert.True(m_lib.Delete("vault://t.vbs"));
        Assert.False(File.Exists(Path.Combine(m_dir, "t.vbs")));
        // A depth of zero means each vault operation closed the transaction scope it opened.
        Assert.Equal(0, VaultSecurityContext.Instance.TransactionDepth);

        // The image id depends on the item type's flag bits: the pairs 64|1024 and 1024|512, the
        // single flag 4096 and a type of 0 each give a different id.
        Assert.Equal(64123, Module1.GetScriptItemImageId(null, (ScriptDocumentItem.ScriptDocumentItemType)(64 | 1024)));
        Assert.Equal(64127, Module1.GetScriptItemImageId(null, (ScriptDocumentItem.ScriptDocumentItemType)(1024 | 512)));
        Assert.Equal(64124, Module1.GetScriptItemImageId(null, (ScriptDocumentItem.ScriptDocumentItemType)4096));
        Assert.Equal(1741, Module1.GetScriptItemImageId(null, 0));
        Assert.True(Module1.HasScriptDocument(null, new ScriptDocumentItem()));
        Assert.False(Module1.HasScriptDocument(null, null));

        // The 8-byte block from @new serves only as a distinct address; host calls are matched to
        // it by pointer.
        var engine = (ScriptEditorEngine_PCT*)Module1.@new(8);
        FormatDoc* doc = Native.Doc("");
        // One call passes a command name and script text and one passes neither; the log records
        // them as "OnPrint|x = 1" and "|".
        Module1.RunScriptCommand(engine, Native.Str("OnPrint"), Native.Str("x = 1"));
        Module1.RunScriptCommand(engine);
        var guid = Guid.NewGuid();
        // The managed Guid's bytes are read in place as a _GUID, so the logged text must match the
        // same GUID.
        Module1.SetTextFileCommand(doc, Native.Str("Text 1"), *(_GUID*)&guid, Native.Str("OnIdentify"));
        IntPtr e1 = (IntPtr)engine, e2 = (IntPtr)doc;
        // HostCalls.Log is shared by all tests, so it is locked while this test's entries are
        // found by target and removed, leaving other entries alone; the expected array follows the
        // order of the calls.
        lock (HostCalls.Log)
        {
            var calls = HostCalls.Log.FindAll(e => e.Target == e1 || e.Target == e2);
            HostCalls.Log.RemoveAll(calls.Contains);
            Assert.Equal(new[] { "OnPrint|x = 1", "|", "Text 1|" + guid + "|OnIdentify|TextFile" }, calls.ConvertAll(e => e.Args));
        }
    }

    [Fact]
    public void ScriptLibraryFile_RenameDeleteConnectAndPreviewFailures()
    {
        string a = Put("a.txt"), b = Put("b.txt");
        // An empty source or target, or a missing source, makes Rename return false.
        Assert.False(m_lib.Rename("", b));
        Assert.False(m_lib.Rename(a, ""));
        Assert.False(m_lib.Rename(Path.Combine(m_dir, "none.txt"), Path.Combine(m_dir, "c.txt")));
        // An existing target is not overwritten: the move throws, the scope still closes.
        Assert.Throws<IOException>(() => m_lib.Rename(a, b));
        // Delete of an empty path returns true, while Rename with an empty path returns false.
        Assert.True(m_lib.Delete(""));
        // With a vault location but no granted permissions, the vault delete fails and the file
        // stays on disk.
        Vault.Location = m_dir;
        Assert.False(m_lib.Delete("vault://a.txt"));
        Assert.True(File.Exists(a));

        // Connecting to a vault directory that does not exist fails and records a
        // DirectoryNotFoundException as the last exception; the vault rename and delete after it
        // fail as well.
        Vault.Location = Path.Combine(m_dir, "missing");
        VaultSecurityContext.Instance.GrantedPermissions = (SecurityPermission)655364;
        Assert.False(m_lib.ConnectToDatabase());
        Assert.IsType<DirectoryNotFoundException>(Support.LastException);
        Assert.False(m_lib.Rename("vault://a.vbs", "b.vbs"));
        Assert.False(m_lib.Delete("vault://a.vbs"));

        Image image = null;
        // An empty path returns false, while a missing file throws; either way the image stays
        // null.
        Assert.False(m_lib.GetPreviewImage("", ref image));
        Assert.Throws<FileNotFoundException>(() => m_lib.GetPreviewImage(Path.Combine(m_dir, "none.png"), ref image));
        Assert.Null(image);
        Assert.Equal(0, VaultSecurityContext.Instance.TransactionDepth);
    }

    [Fact]
    public void SecurityVaultAndSystemDbAnswerFromTheirSettings()
    {
        // The settings file holds one Key=value pair per line.
        string ini = Put("host.ini", "SecurityEnabled=true\nPermissions=7\nEncryptLabelFormats=true\nFormatEncryptionKeys=k1\nMessageDataServices=true\nSystemDbIsSetup=true\n");
        HostSettings.Load(ini);
        try
        {
            Assert.True(Module1.EncryptLabelFormats());
            Assert.True(Module1.HasFormatEncryptionKeys());
            Assert.False(Module1.AllowLoginOverride());
            Assert.True(Module1.IsSystemDbSetup());
            Assert.False(Module1.IsUpgradeRequired(null));
            // The rewritten file takes effect only after the refresh; keys no longer present read
            // as false.
            File.WriteAllText(ini, "SecurityEnabled=true\nAllowLoginOverride=true\nDbUpgradeRequired=true\n");
            Module1.RefreshEditionInformation();
            Assert.False(Module1.EncryptLabelFormats());
            Assert.False(Module1.HasFormatEncryptionKeys());
            Assert.True(Module1.AllowLoginOverride());
            Assert.False(Module1.IsSystemDbSetup());
            Assert.True(Module1.IsUpgradeRequired(null));
            // With no Permissions line, permission 8 is reported when the second argument is false
            // but not when it is true.
            Assert.True(Module1.HasPotentialSecurityPermission((SSecurityCenterSupport.SecurityPermission)8, false));
            Assert.False(Module1.HasPotentialSecurityPermission((SSecurityCenterSupport.SecurityPermission)8, true));
            // The permission query reloads the settings itself first.
            File.WriteAllText(ini, "SecurityEnabled=true\nPermissions=8\n");
            Assert.True(Module1.HasPotentialSecurityPermission((SSecurityCenterSupport.SecurityPermission)8, true));
        }
        finally
        {
            // The finally block empties the file, refreshes and unloads the settings, so later
            // tests see none of these values even if an assert failed.
            File.WriteAllText(ini, "");
            Module1.RefreshEditionInformation();
            HostSettings.Load(null);
        }

        // A directory path counts as a repository; a file path does not.
        Assert.True(Module1.IsFilePathRepository(Native.Chars(m_dir)) && !Module1.IsFilePathRepository(Native.Chars(ini)));

        // Inside an open transaction the vault keeps its permission answer until caching is disabled.
        Vault.Location = m_dir;
        Put("d.vbs");
        // An 8-byte local whose address is passed as the scope pointer to both the begin and the
        // end call.
        long scope = 0;
        Module1.BeginVaultTransaction((Microsoft.VisualC.MFC.ScopedSecurityContext*)&scope);
        // The file stays in place through the two failed deletes, so the third delete proves that
        // only the caching change made the difference.
        Assert.False(m_lib.Delete("vault://d.vbs"));
        VaultSecurityContext.Instance.GrantedPermissions = (SecurityPermission)655364;
        Assert.False(m_lib.Delete("vault://d.vbs"));
        Module1.DisableSecurityCaching();
        Assert.True(m_lib.Delete("vault://d.vbs"));
        // Ending with the same scope address brings the transaction depth back to zero.
        Module1.EndVaultTransaction((Microsoft.VisualC.MFC.ScopedSecurityContext*)&scope);
        Assert.Equal(0, VaultSecurityContext.Instance.TransactionDepth);
    }

    [Fact]
    public void HasherIsOneSha1()
    {
        // Two reads of Instance give the same object.
        Assert.Same(Hasher.Instance, Hasher.Instance);
        byte[] digest = Hasher.Instance.ComputeHash(Encoding.ASCII.GetBytes("abc"));
        // BitConverter writes uppercase pairs split by dashes, so the dashes are removed and the
        // text lowercased before comparing.
        Assert.Equal("a9993e364706816aba3e25717850c26c9cd0d89d", BitConverter.ToString(digest).Replace("-", "").ToLowerInvariant());
    }
}
