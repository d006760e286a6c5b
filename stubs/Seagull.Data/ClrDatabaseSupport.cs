// Replacement for the mixed-module class ClrDatabaseSupport: the column-name and quote conversion kinds.
public class ClrDatabaseSupport
{
    // Neutral: no change; Localized: "__field__N" to "Field N"; Wildcard: the reverse.
    public enum ColumnNameType
    {
        Unset,
        Neutral,
        Localized,
        Wildcard,
    }

    // ToSerlibQuotes: database quotes to [ ]; FromSerlibQuotes: [ ] to database quotes.
    public enum LastKnownSchemaQuoteType
    {
        ToSerlibQuotes,
        FromSerlibQuotes,
    }
}
