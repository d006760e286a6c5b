// Replacement for the managed scales library: help path, scale control settings (XML), the
// scales depot and scale-models depot read from plain text files, the scale page control and the
// scale setup dialog.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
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
                return (ScaleSettings)new XmlSerializer(typeof(ScaleSettings)).Deserialize(new StringReader(xml));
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
        public List<ScaleDefinition> Scales { get; private set; }

        public static ScalesDepot Load(string path)
        {
            return new ScalesDepot
            {
                Scales = ScaleModelsDepot.ReadLines(path).Select(line => line.Split(new[] { '\t' }, 2))
                    .Select(parts => new ScaleDefinition { Name = parts[0].Trim(), Model = parts.Length > 1 ? parts[1].Trim() : "" }).ToList()
            };
        }
    }

    /// <summary>
    /// The supported scale models. File: one model name a line.
    /// </summary>
    public class ScaleModelsDepot
    {
        public List<string> Models { get; private set; }

        public static ScaleModelsDepot Load(string path)
        {
            return new ScaleModelsDepot { Models = ReadLines(path).ToList() };
        }

        /// <summary>
        /// The file's lines, trimmed, without empty ones; none when the path is not set or the
        /// file does not exist (an empty depot).
        /// </summary>
        internal static IEnumerable<string> ReadLines(string path)
        {
            return path != null && File.Exists(path) ? File.ReadAllLines(path).Select(line => line.Trim()).Where(line => line.Length > 0) : new string[0];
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

        public ScaleSetupForm(List<string> scaleNames, string selectedScaleName)
        {
            scale = AddInput(nameof(ScaleName), new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList });
            scale.Items.AddRange(scaleNames.ToArray());
            scale.SelectedItem = selectedScaleName;
        }

        /// <summary>
        /// The chosen scale, null when none is chosen.
        /// </summary>
        public string ScaleName => (string)scale.SelectedItem;
    }
}
