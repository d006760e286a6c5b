// Replacement for the managed serialization (print quantity) form: keeps the quantities pushed to it.
// A form counts as open from its construction until Close; FirstSerializationForm is the oldest open one.
using System.Collections.Generic;

namespace BarTender.Managed.Serialization
{
    public class SerializationForm
    {
        private static readonly List<SerializationForm> s_open = new List<SerializationForm>();

        public SerializationForm()
        {
            s_open.Add(this);
        }

        public static SerializationForm FirstSerializationForm => s_open.Count == 0 ? null : s_open[0];

        public int FirstQuantity { get; set; }

        public int SecondQuantity { get; set; }

        /// <summary>The quantities were changed by the host rather than typed into the form.</summary>
        public bool QuantityChanged { get; set; }

        public void Close()
        {
            s_open.Remove(this);
        }
    }
}
