// Replacement for the managed symbol picker form (a plain dialog here).
namespace Seagull.Text.Symbols
{
    public class SymbolForm : Seagull.Forms.DialogForm
    {
    }
}
