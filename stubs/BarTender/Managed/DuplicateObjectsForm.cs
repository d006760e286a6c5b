// Replacement for the managed duplicate-objects dialog: one input per property, OK/Cancel.
using System;
using System.Linq;
using System.Windows.Forms;

namespace BarTender.Managed
{
    public class DuplicateObjectsForm : Seagull.Forms.DialogForm
    {
        private readonly NumericUpDown mode, copies, columns, rows, horizontalOffset, verticalOffset;
        private readonly CheckBox cloneDataSourceValues, duplicateToOneSideOnly, isFrontBackDesign, isDuplicatingFromBack, allowDuplicateToNextTemplates;
        private readonly ComboBox units;

        public DuplicateObjectsForm()
        {
            mode = Whole(nameof(Mode));
            copies = Whole(nameof(Copies));
            columns = Whole(nameof(Columns));
            rows = Whole(nameof(Rows));
            horizontalOffset = AddInput(nameof(HorizontalOffset), new NumericUpDown { Minimum = -1000000000m, Maximum = 1000000000m });
            verticalOffset = AddInput(nameof(VerticalOffset), new NumericUpDown { Minimum = -1000000000m, Maximum = 1000000000m });
            units = AddInput(nameof(Units), new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList });
            units.Items.AddRange(Enum.GetValues(typeof(Units)).Cast<object>().ToArray());
            units.SelectedIndex = 0;
            cloneDataSourceValues = AddInput(nameof(CloneDataSourceValues), new CheckBox());
            // Duplicating to one side only is a choice on front/back designs alone.
            duplicateToOneSideOnly = AddInput(nameof(DuplicateToOneSideOnly), new CheckBox { Enabled = false });
            // The design facts are shown, not edited.
            isFrontBackDesign = AddInput(nameof(IsFrontBackDesign), new CheckBox { Enabled = false });
            isDuplicatingFromBack = AddInput(nameof(IsDuplicatingFromBack), new CheckBox { Enabled = false });
            allowDuplicateToNextTemplates = AddInput(nameof(AllowDuplicateToNextTemplates), new CheckBox { Enabled = false });
        }

        private NumericUpDown Whole(string name)
        {
            return AddInput(name, new NumericUpDown { Minimum = int.MinValue, Maximum = int.MaxValue });
        }

        public int Mode { get => (int)mode.Value; set => mode.Value = value; }
        public int Copies { get => (int)copies.Value; set => copies.Value = value; }
        public int Columns { get => (int)columns.Value; set => columns.Value = value; }
        public int Rows { get => (int)rows.Value; set => rows.Value = value; }
        public double HorizontalOffset { get => (double)horizontalOffset.Value; set => horizontalOffset.Value = (decimal)value; }
        public double VerticalOffset { get => (double)verticalOffset.Value; set => verticalOffset.Value = (decimal)value; }
        public bool CloneDataSourceValues { get => cloneDataSourceValues.Checked; set => cloneDataSourceValues.Checked = value; }
        public bool DuplicateToOneSideOnly { get => duplicateToOneSideOnly.Checked; set => duplicateToOneSideOnly.Checked = value; }
        public bool IsDuplicatingFromBack { get => isDuplicatingFromBack.Checked; set => isDuplicatingFromBack.Checked = value; }
        public bool AllowDuplicateToNextTemplates { get => allowDuplicateToNextTemplates.Checked; set => allowDuplicateToNextTemplates.Checked = value; }
        public Units Units { get => (Units)units.SelectedItem; set => units.SelectedItem = value; }

        public bool IsFrontBackDesign
        {
            get => isFrontBackDesign.Checked;
            set
            {
                isFrontBackDesign.Checked = value;
                duplicateToOneSideOnly.Enabled = value;
            }
        }

        /// <summary>
        /// Decimal places shown in the offset inputs.
        /// </summary>
        public int DecimalPlaces
        {
            get => horizontalOffset.DecimalPlaces;
            set
            {
                horizontalOffset.DecimalPlaces = value;
                verticalOffset.DecimalPlaces = value;
            }
        }
    }
}
