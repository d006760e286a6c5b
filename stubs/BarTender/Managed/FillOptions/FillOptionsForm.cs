// Replacement for the managed fill options dialog: fill mode input and a color button that asks
// the host's color drop-down for the color; OK/Cancel.
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace BarTender.Managed.FillOptions
{
    public class FillOptionsForm : Seagull.Forms.DialogForm
    {
        public enum FillMode
        {
            Solid,
            Gradient,
            Pattern
        }

        private readonly ComboBox mode;

        public FillOptionsForm()
        {
            mode = AddInput(nameof(Mode), new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList });
            mode.Items.AddRange(Enum.GetValues(typeof(FillMode)).Cast<object>().ToArray());
            mode.SelectedIndex = 0;
            Button color = AddInput("Color", new Button { BackColor = Color.Black });
            color.Click += delegate
            {
                // Without a callback the color cannot be chosen. The drop-down opens over the
                // parent control when one is set.
                if (ShowColorDropDownCallback != null)
                {
                    IntPtr owner = ParentControl != null ? ParentControl.Handle : Handle;
                    uint chosen = ShowColorDropDownCallback(owner, (uint)ColorTranslator.ToWin32(color.BackColor));
                    color.BackColor = ColorTranslator.FromWin32((int)chosen);
                }
            };
        }

        public FillMode Mode { get => (FillMode)mode.SelectedItem; set => mode.SelectedItem = value; }

        public IWin32Window ParentControl { get; set; }

        public DelegateShowColorDropDown ShowColorDropDownCallback { get; set; }
    }
}
