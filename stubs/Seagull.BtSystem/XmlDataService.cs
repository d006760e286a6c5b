// Replacement for the managed system services library (Seagull.BtSystem): the message data
// server's properties as the host reads them.
namespace Seagull.BtSystem
{
    public class XmlDataService
    {
        public SystemSettings Settings { get; } = new SystemSettings();
    }

    public class SystemSettings
    {
        public bool SystemDbIsSetup { get; set; }
    }
}
