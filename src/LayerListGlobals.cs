// Own code: the layer list control shared by the layer list windows. WPF does not run here, so it
// is the plain replacement control; the host's part may put another one in its place.
internal static class LayerListGlobals
{
    internal static BarTender.Managed.Layers.LayerListControl gUserControl = new BarTender.Managed.Layers.LayerListControl();
}
