// Replacement for the managed RFID dialogs and property controls: the password entry dialog
// offers the named data sources and database fields it is given; OK/Cancel.
using System.Collections.Generic;
using System.Windows.Forms;

namespace BarTender.Managed.RFID
{
    public class RFIDPasswordEntryDialog : Seagull.Forms.DialogForm
    {
        private readonly ComboBox namedDataSources, databaseFields;
        private List<string> storedFieldNames;

        public RFIDPasswordEntryDialog()
        {
            namedDataSources = AddInput("NamedDataSource", new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList });
            databaseFields = AddInput("DatabaseField", new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList });
        }

        public void SetNamedDataSources(List<string> names)
        {
            namedDataSources.Items.Clear();
            namedDataSources.Items.AddRange(names.ToArray());
        }

        /// <summary>
        /// Fields as shown, and in the same order as the database setup stores them.
        /// </summary>
        public void SetDatabaseFields(List<string> fieldNames, List<string> storedNames)
        {
            databaseFields.Items.Clear();
            databaseFields.Items.AddRange(fieldNames.ToArray());
            storedFieldNames = storedNames;
        }

        /// <summary>
        /// The chosen field as the setup stores it; null when none is chosen.
        /// </summary>
        public string SelectedStoredFieldName => databaseFields.SelectedIndex >= 0 ? storedFieldNames[databaseFields.SelectedIndex] : null;
    }

    public class RFIDSecurityProperties : UserControl
    {
    }

    public class RFIDEncoderProperties : UserControl
    {
    }
}
