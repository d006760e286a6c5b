// Replacement for the managed document metadata library (Seagull.Editors.Metadata): metadata is a
// string dictionary read from XML of the form <Metadata><Item Name="key">value</Item>...</Metadata>.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Xml;

namespace Seagull.Editors.Metadata
{
    public class DocumentMetadata : Dictionary<string, string>
    {
        /// <summary>Replaces the entries with the Item elements of xml; an empty string leaves no entries.</summary>
        public void FromXML(string xml)
        {
            Clear();
            if (string.IsNullOrEmpty(xml))
                return;
            var document = new XmlDocument();
            document.LoadXml(xml);
            foreach (XmlElement item in document.DocumentElement.SelectNodes("Item"))
                this[item.GetAttribute("Name")] = item.InnerText;
        }
    }

    public static class DocumentMetadataUtility
    {
        /// <summary>The current user's name once RetreiveUserInfoAsync has fetched it.</summary>
        public static Task<string> UserInfo { get; private set; }

        /// <summary>Fetches the current user's name in the background.</summary>
        public static void RetreiveUserInfoAsync()
        {
            UserInfo = Task.Run(() => Environment.UserName);
        }
    }
}
