// Replacement for the managed script editor library (Seagull.Editors.Script): the interfaces the
// module's file browser and script library file implement, and the editor objects the host holds.
using System.Drawing;

namespace Seagull.Editors.Script
{
    public interface IFileBrowser
    {
    }

    public interface IScriptLibraryFile
    {
        bool Rename(string fileName, string fileNewName);

        bool Delete(string fileName);

        bool ConnectToDatabase();

        bool GetPreviewImage(string fileName, ref Image image);
    }

    public class ScriptEditor
    {
    }

    public class ScriptDocumentFolder
    {
    }

    public class ScriptDocumentItem
    {
        [System.Flags]
        public enum ScriptDocumentItemType
        {
        }
    }
}
