// Own code: managed controls hosted by the host's windows (a GCHandle to the control in the
// window object's first 8 bytes), the copy of a layer item into the host's DesignLayerData, and
// the _GUID to System.Guid conversion.
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Microsoft.VisualC.MFC;

internal unsafe partial class Module1
{
    private const uint WS_VISIBLE = 0x10000000u;

    /// <summary>
    /// No layer (null) gives the empty id and an empty name.
    /// </summary>
    internal static void CopyLayerItem(DesignLayerData* layerData, BarTender.Managed.Layers.LayerListItem layer)
    {
        *(Guid*)&layerData->Id = layer != null ? layer.Id : Guid.Empty;
        AssignString(&layerData->Name, layer?.Name);
    }

    /// <summary>
    /// _GUID and System.Guid share one 16-byte layout.
    /// </summary>
    internal static Guid ToManagedGuid(_GUID id)
    {
        return *(Guid*)&id;
    }

    /// <summary>
    /// Makes the control of the type, places it at rect, shows it when the style has WS_VISIBLE
    /// and keeps it in the window's first 8 bytes (the GCHandle already there, or a new one). The
    /// native parent and id stay with the host window. Returns 0 when the type is not a control.
    /// </summary>
    internal static int CreateControlOfType(ImageBoxWindow* window, Type type, uint dwStyle, tagRECT* rect, CWnd* pParentWnd, int nID)
    {
        if (!(Activator.CreateInstance(type) is Control control))
        {
            return 0;
        }
        if (rect != null)
        {
            control.Bounds = new Rectangle(rect->left, rect->top, rect->right - rect->left, rect->bottom - rect->top);
        }
        control.Visible = (dwStyle & WS_VISIBLE) != 0;
        long slot = *(long*)window;
        if (slot != 0)
        {
            GCHandle handle = GCHandle.FromIntPtr(new IntPtr(slot));
            handle.Target = control;
        }
        else
        {
            *(long*)window = GCHandle.ToIntPtr(GCHandle.Alloc(control)).ToInt64();
        }
        return 1;
    }

    /// <summary>
    /// The managed object the host window holds through the GCHandle in its first 8 bytes; null
    /// for no window or an empty slot.
    /// </summary>
    private static T GetHostedObject<T>(void* window) where T : class
    {
        long slot = window == null ? 0 : *(long*)window;
        return slot == 0 ? null : (T)GCHandle.FromIntPtr(new IntPtr(slot)).Target;
    }

    internal static BarTender.Managed.BtImageBox GetBtImageBoxCore(ImageBoxWindow* window)
    {
        return GetHostedObject<BarTender.Managed.BtImageBox>(window);
    }

    internal static BarTender.Managed.DataTypes.DataTypePropertiesPage GetDataTypePropertiesPageCore(DataSourcePageWindow* window)
    {
        return GetHostedObject<BarTender.Managed.DataTypes.DataTypePropertiesPage>(window);
    }

    internal static BarTender.Managed.DataEntryPropertyPage GetHostedDataEntryPropertyPage(DataEntryPropertyPageHost* host)
    {
        return GetHostedObject<BarTender.Managed.DataEntryPropertyPage>(host);
    }

    internal static BarTender.Managed.Controls.PathAwareDropDown GetHostedPathAwareDropDown(PathAwareDropDownHost* host)
    {
        return GetHostedObject<BarTender.Managed.Controls.PathAwareDropDown>(host);
    }

    internal static BarTender.Managed.RecordPickerPropertyPage GetHostedRecordPickerPage(RecordPickerPageHost* host)
    {
        return GetHostedObject<BarTender.Managed.RecordPickerPropertyPage>(host);
    }

    internal static BarTender.Managed.DataEntryItemValuesPropertyPage GetManagedControl(DataValuesFormHost* host)
    {
        return GetHostedObject<BarTender.Managed.DataEntryItemValuesPropertyPage>(host);
    }

    internal static Seagull.Scales.Configuration.ScaleControl GetScaleControlCore(ScalePageWindow* window)
    {
        return GetHostedObject<Seagull.Scales.Configuration.ScaleControl>(window);
    }

    internal static Control GetHostedControlCore(ControlHostWindow* host)
    {
        return GetHostedObject<Control>(host);
    }
}
