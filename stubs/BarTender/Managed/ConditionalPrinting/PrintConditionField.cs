// Replacement for the managed conditional-printing field: a data source a print condition can test.
namespace BarTender.Managed.ConditionalPrinting
{
    public class PrintConditionField
    {
        public PrintConditionField(string name, bool isDatabaseField)
        {
            Name = name;
            IsDatabaseField = isDatabaseField;
        }

        public string Name { get; }

        /// <summary>True for a database field, false for a named data source of the document.</summary>
        public bool IsDatabaseField { get; }
    }
}
