// Replacement for the managed printing-features database: answers what a printer or printer model
// can do from two plain files named by BartenderData.Initialize. Both files have the same format,
// one entry a line:  Name = Feature, Feature, ...  ('#' starts a comment line; names and features
// ignore case). The first file (btwprn) lists printer models, the second (printer settings) lists
// printers by name. Features: Thermal, CD, Page, Roll, Card, CopyIncapable, EPDI, ForceLeadTools,
// IgnoreReportedPageSizes, NewDeviceContext, DotSizeNeedsResIndex. A printer has a feature when
// its own entry or its model's entry lists it. A file that does not exist lists nothing.
using System;
using System.Collections.Generic;
using System.IO;

namespace BarTender.Managed
{
    public static class BartenderData
    {
        public static void Initialize(string btwprn, string printerSettings)
        {
            PrintingFeaturesDatabase.Load(btwprn, printerSettings);
        }
    }

    public static class PrintingFeaturesDatabase
    {
        private static string s_modelFile;
        private static string s_printerFile;
        private static Dictionary<string, HashSet<string>> s_models = Read(null);
        private static Dictionary<string, HashSet<string>> s_printers = Read(null);

        internal static void Load(string modelFile, string printerFile)
        {
            s_modelFile = modelFile;
            s_printerFile = printerFile;
            Reload();
        }

        /// <summary>Reads both files named at Initialize again.</summary>
        public static void Reload()
        {
            s_models = Read(s_modelFile);
            s_printers = Read(s_printerFile);
        }

        public static bool IsThermalPrinter(string printer, string model) => Has(printer, model, "Thermal");

        public static bool IsCDPrinter(string printer, string model) => Has(printer, model, "CD");

        public static bool IsPagePrinter(string printer, string model) => Has(printer, model, "Page");

        public static bool IsRollPrinter(string printer, string model) => Has(printer, model, "Roll");

        public static bool IsCardPrinter(string printer, string model) => Has(printer, model, "Card");

        public static bool IsCopyIncapablePrinter(string printer, string model) => Has(printer, model, "CopyIncapable");

        public static bool IgnoreReportedPageSizes(string printer, string model) => Has(printer, model, "IgnoreReportedPageSizes");

        public static bool NewDeviceContextNeeded(string printer, string model) => Has(printer, model, "NewDeviceContext");

        public static bool IsEPDIPrinterModel(string model) => Has(null, model, "EPDI");

        public static bool ForceUseLeadTools(string model) => Has(null, model, "ForceLeadTools");

        public static bool GetDotSizeNeedsResIndex(string model) => Has(null, model, "DotSizeNeedsResIndex");

        private static bool Has(string printer, string model, string feature)
        {
            return Lists(s_printers, printer, feature) || Lists(s_models, model, feature);
        }

        private static bool Lists(Dictionary<string, HashSet<string>> entries, string name, string feature)
        {
            return name != null && entries.TryGetValue(name.Trim(), out HashSet<string> features) && features.Contains(feature);
        }

        private static Dictionary<string, HashSet<string>> Read(string path)
        {
            var entries = new Dictionary<string, HashSet<string>>(StringComparer.OrdinalIgnoreCase);
            if (string.IsNullOrEmpty(path) || !File.Exists(path))
                return entries;
            foreach (string line in File.ReadAllLines(path))
            {
                int eq = line.IndexOf('=');
                if (eq <= 0 || line.TrimStart().StartsWith("#"))
                    continue;
                string name = line.Substring(0, eq).Trim();
                if (!entries.TryGetValue(name, out HashSet<string> features))
                    entries[name] = features = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                foreach (string feature in line.Substring(eq + 1).Split(','))
                {
                    if (feature.Trim().Length != 0)
                        features.Add(feature.Trim());
                }
            }
            return entries;
        }
    }
}
