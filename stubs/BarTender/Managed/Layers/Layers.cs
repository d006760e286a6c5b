// Replacement for the managed layer list (a WPF control there; WPF does not run here): the layer
// items, their collection, the layer properties form and a plain layer list control that keeps
// its state in memory.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace BarTender.Managed.Layers
{
    public class LayerListItem
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
    }

    public class LayerListItemCollection : Collection<LayerListItem>
    {
        /// <summary>
        /// The layer with the id, or null when there is none.
        /// </summary>
        public LayerListItem this[Guid id] => this.FirstOrDefault(layer => layer.Id == id);
    }

    /// <summary>Only held in a GCHandle by the host.</summary>
    public class LayerPropertiesForm
    {
    }

    public class LayerListControl
    {
        public LayerListItemCollection Layers { get; } = new LayerListItemCollection();

        /// <summary>
        /// Index of the active layer; -1 or any index outside Layers means no active layer.
        /// </summary>
        public int ActiveLayerIndex { get; set; } = -1;

        public LayerListItem ActiveLayer => ActiveLayerIndex >= 0 && ActiveLayerIndex < Layers.Count ? Layers[ActiveLayerIndex] : null;

        public int LayerCount => Layers.Count;

        public bool CanMoveLayerUp { get; private set; }
        public bool CanMoveLayerDown { get; private set; }

        /// <summary>
        /// Work queued for the control's dispatcher; DispatcherInvoke runs it.
        /// </summary>
        public Queue<Action> PendingWork { get; } = new Queue<Action>();

        /// <summary>
        /// The layer whose name is being edited, null when none is.
        /// </summary>
        public LayerListItem RenamingLayer { get; private set; }

        /// <summary>
        /// Index of the layer last brought into view, -1 before any.
        /// </summary>
        public int ScrolledIntoViewIndex { get; private set; } = -1;

        public bool HeadersShown { get; private set; }

        public bool ThemeApplied { get; internal set; }

        /// <summary>
        /// Sets the toolbar's move buttons from the active layer's place.
        /// </summary>
        public void RefreshToolbar()
        {
            bool hasActive = ActiveLayer != null;
            CanMoveLayerUp = hasActive && ActiveLayerIndex > 0;
            CanMoveLayerDown = hasActive && ActiveLayerIndex < Layers.Count - 1;
        }

        public void DispatcherInvoke()
        {
            while (PendingWork.Count > 0)
            {
                PendingWork.Dequeue()();
            }
        }

        public void BeginRenameMode()
        {
            RenamingLayer = ActiveLayer;
        }

        public void ScrollIntoView(int index)
        {
            ScrolledIntoViewIndex = index;
        }

        /// <summary>
        /// Headers that tell the layers apart are shown once there is more than one layer.
        /// </summary>
        public void UpdateLayerHeadersShown()
        {
            HeadersShown = Layers.Count > 1;
        }
    }
}
