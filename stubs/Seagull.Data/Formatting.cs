// Replacement for the managed library Seagull.Data.Formatting: picture settings carried between the
// host's PictureFormatData and managed code; the formatters are held by native objects through GCHandles.
namespace Seagull.Data.Formatting
{
    public class PictureTypeFormatterSettings
    {
        public int PictureFormat { get; set; }
        public int PictureColors { get; set; }
        public int PictureDithering { get; set; }
        public int PictureJPEGQuality { get; set; }
        public int PictureSizing { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }
        public bool PictureFitToRectangle { get; set; }
        public int PicturePercentageOfOriginalSize { get; set; }
    }

    public class DateTimeTypeFormatter
    {
    }

    public class NumericTypeFormatter
    {
    }
}
