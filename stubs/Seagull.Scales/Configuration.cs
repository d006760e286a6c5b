// Replacement for the managed scales library: help path, scale control settings (XML), the
// scales depot and scale-models depot read from plain text files, the scale page control and the
// scale setup dialog.
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using System.Xml.Serialization;

namespace Seagull.Scales.Configuration
{
    public static class HelpUtility
    {
        public static string HelpPath { get; private set; }

        public static void InitializeHelpPath(string helpPath)
        {
            HelpPath = helpPath;
        }
    }

    /// <summary>
    /// Settings of a scale object; as XML: &lt;ScaleSettings&gt;&lt;ScaleName&gt;…&lt;/ScaleName&gt;&lt;/ScaleSettings&gt;.
    /// </summary>
    public class ScaleSettings
    {
        public string ScaleName { get; set; } = "";

        public string ToXml()
        {
            using (var writer = new StringWriter())
            {
                new XmlSerializer(typeof(ScaleSettings)).Serialize(writer, this);
                return writer.ToString();
            }
        }

        /// <summary>
        /// Null when the text is not ScaleSettings XML.
        /// </summary>
        public static ScaleSettings FromXml(string xml)
        {
            try
            {
                using (var reader = new StringReader(xml))
                {
                    return (ScaleSettings)new XmlSerializer(typeof(ScaleSettings)).Deserialize(reader);
                }
            }
            catch (InvalidOperationException)
            {
                return null;
            }
        }
    }

    public class ScaleDefinition
    {
        public string Name { get; set; }
        public string Model { get; set; }
    }

    /// <summary>
    /// The configured scales. File: one scale a line, its name, a tab, its model name.
    /// </summary>
    public class ScalesDepot
    {
        public List<ScaleDefinition> Scales { get; } = new List<ScaleDefinition>();

        /// <summary>
        /// A path that is not set or a file that does not exist gives an empty depot.
        /// </summary>
        public static ScalesDepot Load(string path)
        {
            var depot = new ScalesDepot();
            if (path != null && File.Exists(path))
            {
                foreach (string line in File.ReadAllLines(path))
                {
                    string[] parts = line.Split(new[] { '\t' }, 2);
                    if (parts[0].Trim().Length > 0)
                    {
                        depot.Scales.Add(new ScaleDefinition { Name = parts[0].Trim(), Model = parts.Length > 1 ? parts[1].Trim() : "" });
                    }
                }
            }
            return depot;
        }
    }

    /// <summary>
    /// The supported scale models. File: one model name a line.
    /// </summary>
    public class ScaleModelsDepot
    {
        public List<string> Models { get; } = new List<string>();

        /// <summary>
        /// A path that is not set or a file that does not exist gives an empty depot.
        /// </summary>
        public static ScaleModelsDepot Load(string path)
        {
            var depot = new ScaleModelsDepot();
            if (path != null && File.Exists(path))
            {
                foreach (string line in File.ReadAllLines(path))
                {
                    if (line.Trim().Length > 0)
                    {
                        depot.Models.Add(line.Trim());
                    }
                }
            }
            return depot;
        }
    }

    public class ScaleControl : UserControl
    {
    }

    /// <summary>
    /// Scale setup dialog: pick one of the given scales; OK/Cancel.
    /// </summary>
    public class ScaleSetupForm : Seagull.Forms.DialogForm
    {
        private readonly ComboBox scale;

        public ScaleSetupForm(IEnumerable<string> scaleNames, string selectedScaleName)
        {
            scale = AddInput(nameof(ScaleName), new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList });
            foreach (string name in scaleNames)
            {
                scale.Items.Add(name);
            }
            scale.SelectedItem = selectedScaleName;
        }

        /// <summary>
        /// The chosen scale, null when none is chosen.
        /// </summary>
        public string ScaleName => (string)scale.SelectedItem;
    }
}
