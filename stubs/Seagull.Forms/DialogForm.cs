// Replacement for the managed forms library's dialog layout: a column of named, labelled inputs
// above OK and Cancel buttons that set DialogResult. The replacement dialogs derive from it.
using System.Windows.Forms;

namespace Seagull.Forms
{
    public class DialogForm : Form
    {
        private readonly TableLayoutPanel inputs = new TableLayoutPanel { ColumnCount = 2, AutoSize = true };

        public DialogForm()
        {
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            MinimizeBox = false;
            MaximizeBox = false;
            ShowInTaskbar = false;
            AutoSize = true;
            AutoSizeMode = AutoSizeMode.GrowAndShrink;
            var ok = new Button { Name = "OK", Text = "OK", DialogResult = DialogResult.OK };
            var cancel = new Button { Name = "Cancel", Text = "Cancel", DialogResult = DialogResult.Cancel };
            var buttons = new FlowLayoutPanel { AutoSize = true, Anchor = AnchorStyles.Right };
            buttons.Controls.Add(ok);
            buttons.Controls.Add(cancel);
            var page = new TableLayoutPanel { ColumnCount = 1, AutoSize = true };
            page.Controls.Add(inputs);
            page.Controls.Add(buttons);
            Controls.Add(page);
            AcceptButton = ok;
            CancelButton = cancel;
        }

        /// <summary>
        /// Adds the input under its name (the property it backs) so a caller can find it with
        /// Controls.Find(name, true).
        /// </summary>
        protected T AddInput<T>(string name, T input) where T : Control
        {
            input.Name = name;
            inputs.Controls.Add(new Label { Text = name, AutoSize = true, Anchor = AnchorStyles.Left });
            inputs.Controls.Add(input);
            return input;
        }
    }
}
