// Own code: scale setup and scale selection for scale objects. The scales depot and the
// scale-models depot are plain files whose locations the host sets; a scale can be used when its
// model is in the scale-models depot.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Seagull.Framework.Utility;
using Seagull.Scales.Configuration;

internal static unsafe class ScaleSupport
{
    private static string scalesDepotFile;
    private static string scaleModelsDepotFile;

    internal static void SetScalesDepotFileLocation(char* location)
    {
        scalesDepotFile = location == null ? null : new string(location);
    }

    internal static void SetScaleModelsDepotFileLocation(char* location)
    {
        scaleModelsDepotFile = location == null ? null : new string(location);
    }

    /// <summary>
    /// Names of the depot's scales whose model is known, in depot order; read anew on each call.
    /// </summary>
    private static List<string> GetUsableScaleNames()
    {
        List<string> models = ScaleModelsDepot.Load(scaleModelsDepotFile).Models;
        return ScalesDepot.Load(scalesDepotFile).Scales.Where(scale => models.Contains(scale.Model)).Select(scale => scale.Name).ToList();
    }

    /// <summary>
    /// Shows the setup dialog owned by the parent window, with the current name selected. Only OK
    /// with a scale chosen writes the name and returns true.
    /// </summary>
    internal static bool ShowScaleSetupDialog(HWND__* parent, ATL.MfcString* selectedScaleName)
    {
        string current = new string(Module1.GetStringBuffer((ATL.MfcStringData*)selectedScaleName));
        using (var form = new ScaleSetupForm(GetUsableScaleNames(), current))
        {
            if (form.ShowDialog(new WindowWrapper(new IntPtr(parent))) != DialogResult.OK || form.ScaleName == null)
            {
                return false;
            }
            Module1.AssignString(selectedScaleName, form.ScaleName);
            return true;
        }
    }

    /// <summary>
    /// Settings XML of a new scale object: the first usable scale, or no scale when none is.
    /// </summary>
    internal static void GetDefaultControlXmlData(ATL.MfcString* xmlData)
    {
        List<string> names = GetUsableScaleNames();
        Module1.AssignString(xmlData, new ScaleSettings { ScaleName = names.Count > 0 ? names[0] : "" }.ToXml());
    }

    /// <summary>
    /// Keeps a usable scale named in the settings XML; otherwise selects the first usable scale
    /// and writes the XML back. False when no usable scale exists (the XML is left as it was).
    /// </summary>
    internal static bool AutoSelectScale(ATL.MfcString* xmlData)
    {
        List<string> names = GetUsableScaleNames();
        ScaleSettings settings = ScaleSettings.FromXml(new string(Module1.GetStringBuffer((ATL.MfcStringData*)xmlData))) ?? new ScaleSettings();
        if (names.Contains(settings.ScaleName))
        {
            return true;
        }
        if (names.Count == 0)
        {
            return false;
        }
        settings.ScaleName = names[0];
        Module1.AssignString(xmlData, settings.ToXml());
        return true;
    }
}
