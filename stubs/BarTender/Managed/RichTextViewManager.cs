// Replacement for the managed rich text view registry: views by name, each with the layout
// figures the designer reads. The host's part fills a view through GetView(name).
using System.Collections.Generic;

namespace BarTender.Managed
{
    public static class RichTextViewManager
    {
        private static readonly Dictionary<string, RichTextView> views = new Dictionary<string, RichTextView>();

        /// <summary>
        /// The view registered under the name; a name seen for the first time gets a new, empty view.
        /// </summary>
        public static RichTextView GetView(string name)
        {
            if (!views.TryGetValue(name, out RichTextView view))
            {
                view = new RichTextView();
                views.Add(name, view);
            }
            return view;
        }
    }

    public class RichTextView
    {
        public float PreferredWidth { get; set; }
        public RichTextViewInfo ViewInfo { get; } = new RichTextViewInfo();
        public bool HasImages { get; set; }
    }

    public class RichTextViewInfo
    {
        public float CorrectiveZoomLevel { get; set; } = 1f;
    }
}
