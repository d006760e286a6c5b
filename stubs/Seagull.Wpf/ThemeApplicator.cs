// Replacement for the WPF theme applicator (WPF does not run here): records on the layer list
// control that the theme was applied.
namespace Seagull.Wpf
{
    public static class ThemeApplicator
    {
        public static void ApplyTheme(BarTender.Managed.Layers.LayerListControl control)
        {
            control.ThemeApplied = true;
        }
    }
}
