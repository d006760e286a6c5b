// Replacement for the managed edition descriptions used by the edition list and its warnings.
namespace BarTender.Managed
{
    /// <summary>An edition's rank: a higher level offers more. Compared as numbers.</summary>
    public enum EditionLevel
    {
        None,
    }

    public enum EditionWarnings
    {
        Ok,
        AffectingFormats,
        AffectingOthers,
    }

    public class EditionInfo
    {
        public EditionInfo(int id, int level, bool isAvailable, bool isSelected)
        {
            Id = id;
            Level = level;
            IsAvailable = isAvailable;
            IsSelected = isSelected;
        }

        public int Id { get; }

        public int Level { get; }

        /// <summary>Both the licence and the build cover this edition.</summary>
        public bool IsAvailable { get; }

        /// <summary>The edition the list starts on.</summary>
        public bool IsSelected { get; }
    }
}
