// Replacement for the managed designer library's small pieces: help path, units, the fill color
// drop-down callback type, the data navigation strip width and the controls that host windows hold.
using System;
using System.Windows.Forms;

namespace BarTender.Managed
{
    public static class HelpUtility
    {
        public static string HelpPath { get; private set; }

        public static void InitializeHelpPath(string helpPath)
        {
            HelpPath = helpPath;
        }
    }

    public enum Units
    {
        Inches,
        Centimeters,
        Millimeters
    }

    /// <summary>
    /// The host's color drop-down: shown for the given owner window with the current color
    /// (COLORREF), it returns the chosen color (COLORREF).
    /// </summary>
    public delegate uint DelegateShowColorDropDown(IntPtr owner, uint color);

    public static class DataNavigationStrip
    {
        /// <summary>
        /// Width in pixels the navigation strip needs: the laid-out width of a tool strip holding
        /// its first, previous, record number, next and last items.
        /// </summary>
        public static int RequiredWidth
        {
            get
            {
                using (var strip = new ToolStrip { GripStyle = ToolStripGripStyle.Hidden })
                {
                    for (int i = 0; i < 4; i++)
                        strip.Items.Add(new ToolStripButton(new System.Drawing.Bitmap(16, 16)));
                    strip.Items.Insert(2, new ToolStripTextBox());
                    return strip.PreferredSize.Width;
                }
            }
        }
    }

    public class DataEntryPropertyPage : UserControl
    {
    }

    public class DataEntryItemValuesPropertyPage : UserControl
    {
    }

    public class RecordPickerPropertyPage : UserControl
    {
    }

    public class BtImageBox : UserControl
    {
    }
}

namespace BarTender.Managed.DataTypes
{
    public class DataTypePropertiesPage : UserControl
    {
    }
}

namespace BarTender.Managed.Controls
{
    public class PathAwareDropDown : ComboBox
    {
    }
}

namespace BarTender.Managed.CornerOptions
{
    public enum CornerType
    {
        Square,
        Rounded,
        Beveled,
        Notched
    }

    public class CornerInfo
    {
        public CornerType CornerType { get; set; }
        public bool WidthEqualsHeight { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }
    }
}

namespace BarTender.Managed.CharacterFilterTransform
{
    /// <summary>Only held in a GCHandle by the host.</summary>
    public class CharacterFilterTransformForm
    {
    }
}
