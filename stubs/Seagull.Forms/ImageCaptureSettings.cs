// Replacement for the managed image capture settings: read from XML with XmlSerializer, e.g.
// <ImageCaptureSettings><EnableFaceDetection>true</EnableFaceDetection></ImageCaptureSettings>.
using System;
using System.IO;
using System.Xml.Serialization;

namespace Seagull.Forms.Controls
{
    public class ImageCaptureSettings
    {
        public bool EnableFaceDetection { get; set; }

        /// <summary>
        /// Null when the text is not ImageCaptureSettings XML.
        /// </summary>
        public static ImageCaptureSettings Deserialize(string xml)
        {
            try
            {
                return (ImageCaptureSettings)new XmlSerializer(typeof(ImageCaptureSettings)).Deserialize(new StringReader(xml));
            }
            catch (InvalidOperationException)
            {
                return null;
            }
        }
    }
}
