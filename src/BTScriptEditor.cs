/*
 * Handles script-library file operations for a script editor that runs under a native parent
 * window. Rename and Delete send each path either to the vault or to the plain file system, and
 * report the outcome as a bool. Vault paths first connect through ConnectToDatabase.
 * GetPreviewImage copies a preview image stored inside a file. GetEncodingType picks a text
 * encoding from a file's first bytes. Vault work and previews run inside a ScopedSecurityContext
 * that a finally block disposes, so it ends on every exit, including early returns and exceptions.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using Seagull.Editors.Script;
using Seagull.Librarian;
using Seagull.Librarian.Core;
using Seagull.Security;

public class BTScriptEditorFileBrowser : IFileBrowser, IDisposable
{
  /// <summary>
  /// Native parent window handed in by the caller and stored as is.
  /// </summary>
  private unsafe CWnd* m_pParentWnd;

  public unsafe BTScriptEditorFileBrowser(CWnd* pParentWnd)
  {
    this.m_pParentWnd = pParentWnd;
  }

  /// <summary>
  /// Empty hook of the dispose pattern; Dispose calls it with true and then suppresses
  /// finalization.
  /// </summary>
  protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool b)
  {
  }

  public void Dispose()
  {
    this.Dispose(true);
    GC.SuppressFinalize(this);
  }
}

public partial class BTScriptEditor_ScriptLibraryFile : IScriptLibraryFile, IDisposable
{
  /// <summary>
  /// Fallback that GetEncodingType returns when a file is missing, cannot be read or has no
  /// recognised byte-order mark.
  /// </summary>
  private static Encoding m_defaultEncoding = Encoding.UTF8;
  private unsafe CWnd* m_pParentWnd;
  private List<string> m_deniedFilesList;

  public unsafe BTScriptEditor_ScriptLibraryFile(CWnd* pParentWnd)
  {
    this.m_pParentWnd = pParentWnd;
    this.m_deniedFilesList = new List<string>();
  }

  [return: MarshalAs(UnmanagedType.U1)]
  public virtual bool Rename(string fileName, string fileNewName)
  {
    // The context is created inside the try, so the finally disposes it even after the early false
    // returns below.
    ScopedSecurityContext scopedSecurityContext = (ScopedSecurityContext) null;
    try
    {
      scopedSecurityContext = new ScopedSecurityContext();
      if (string.IsNullOrEmpty(fileName))
        return false;
      if (string.IsNullOrEmpty(fileNewName))
        return false;
      // Vault paths need a live connection; a failed connect was already reported by
      // ConnectToDatabase, so this only returns false.
      if (this.IsVault(fileName))
      {
        if (!this.ConnectToDatabase())
          return false;
        Vault.Rename(fileName, fileNewName, "");
      }
      else
      {
        // File.Move throws if the target exists or the move fails, and such exceptions leave this
        // method instead of becoming false.
        if (!File.Exists(fileName))
          return false;
        File.Move(fileName, fileNewName);
      }
      return true;
    }
    finally
    {
      if (scopedSecurityContext != null)
        ((IDisposable) scopedSecurityContext).Dispose();
    }
  }

  [return: MarshalAs(UnmanagedType.U1)]
  public virtual bool Delete(string fileName)
  {
    // An empty name counts as nothing to delete, so it reports success.
    if (string.IsNullOrEmpty(fileName))
      return true;
    // File-system paths skip the security context; File.Delete does not throw for a missing file,
    // so a missing file also returns true.
    if (!this.IsVault(fileName))
    {
      File.Delete(fileName);
      return true;
    }
    ScopedSecurityContext scopedSecurityContext = (ScopedSecurityContext) null;
    try
    {
      scopedSecurityContext = new ScopedSecurityContext();
      // The permission query runs before connecting, and either a failed connect or a missing
      // permission returns false without deleting anything.
      bool flag = ((VaultSecurityNormalized) VaultSecurityContext.Instance).HasPermissions((string) null, FileSystemPermission.None, (SecurityPermission) 655364, (List<SecurityManager.FileSecurityQuery>) null, (List<SecurityPermission>) null, (VaultSecurityExtraDetails) null, false);
      if (!this.ConnectToDatabase() || !flag)
        return false;
      Vault.Delete(fileName, string.Empty);
      return true;
    }
    finally
    {
      if (scopedSecurityContext != null)
        ((IDisposable) scopedSecurityContext).Dispose();
    }
  }

  [return: MarshalAs(UnmanagedType.U1)]
  public virtual bool ConnectToDatabase()
  {
    try
    {
      // Any connect exception goes to Support.HandleException and becomes false, so callers only
      // need to check the result.
      Vault.Connect();
      return true;
    }
    catch (Exception ex)
    {
      Support.HandleException(ex);
      return false;
    }
  }

  [return: MarshalAs(UnmanagedType.U1)]
  public virtual bool GetPreviewImage(string fileName, ref Image image)
  {
    ScopedSecurityContext scopedSecurityContext = (ScopedSecurityContext) null;
    if (string.IsNullOrEmpty(fileName))
      return false;
    try
    {
      scopedSecurityContext = new ScopedSecurityContext();
      // The preview bytes read from the file back an in-memory stream that the bitmap below
      // decodes.
      MemoryStream previewStream = new MemoryStream(FilePreviewUtility.GetPreviewFromFile(fileName));
      if (previewStream == null)
        return false;
      // image is assigned only on this path and is left unchanged when false is returned.
      // The image is copied out of a bitmap that reads the stream, so it outlives the stream
      // closed below.
      using (Bitmap previewBitmap = new Bitmap((Stream) previewStream))
        image = (Image) new Bitmap((Image) previewBitmap);
      previewStream.Close();
      ((IDisposable) previewStream).Dispose();
      return true;
    }
    finally
    {
      if (scopedSecurityContext != null)
        ((IDisposable) scopedSecurityContext).Dispose();
    }
  }

  private System.Text.Encoding GetEncodingType(string fileName)
  {
    byte[] buffer = (byte[]) null;
    if (string.IsNullOrEmpty(fileName) || !File.Exists(fileName))
      return BTScriptEditor_ScriptLibraryFile.m_defaultEncoding;
    FileStream stream = (FileStream) null;
    try
    {
      buffer = new byte[5];
      stream = new FileStream(fileName, FileMode.Open, FileAccess.Read);
      int bytesRead = stream.Read(buffer, 0, 5);
      byte first = buffer[0];
      // Byte-order marks are tested in a fixed order. Positions the read did not fill stay zero,
      // so an empty file reads as 00 00 00 00, matches nothing and gets the default.
      if (first == (byte) 239 && buffer[1] == (byte) 187 && buffer[2] == (byte) 191)
        return System.Text.Encoding.UTF8;
      if (first == (byte) 254 && buffer[1] == byte.MaxValue)
        return System.Text.Encoding.BigEndianUnicode;
      // The UTF-32 little-endian mark FF FE 00 00 begins with the UTF-16 little-endian mark FF FE,
      // so it must be tested first; otherwise the next check would return Unicode for it.
      if (bytesRead >= 4 && first == byte.MaxValue && buffer[1] == (byte) 254 && buffer[2] == (byte) 0 && buffer[3] == (byte) 0)
        return System.Text.Encoding.UTF32;
      if (first == byte.MaxValue && buffer[1] == (byte) 254)
        return System.Text.Encoding.Unicode;
      if (first == (byte) 0 && buffer[1] == (byte) 0 && buffer[2] == (byte) 254 && buffer[3] == byte.MaxValue)
        return System.Text.Encoding.GetEncoding("utf-32BE");
      if (first == (byte) 43 && buffer[1] == (byte) 47 && buffer[2] == (byte) 118)
        return System.Text.Encoding.UTF7;
      return BTScriptEditor_ScriptLibraryFile.m_defaultEncoding;
    }
    catch (System.Exception ex)
    {
      // Read failures are reported and fall back to the default encoding; the finally still closes
      // the stream if it was opened.
      Support.HandleException(ex);
      return BTScriptEditor_ScriptLibraryFile.m_defaultEncoding;
    }
    finally
    {
      if (stream != null)
        stream.Close();
    }
  }

  protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool b)
  {
  }

  public void Dispose()
  {
    this.Dispose(true);
    GC.SuppressFinalize(this);
  }
}
