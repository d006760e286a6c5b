// Replacement for the managed symbol picker form: only held in a GCHandle by the host, so a plain class.
namespace Seagull.Text.Symbols
{
    public class SymbolForm
    {
    }
}
