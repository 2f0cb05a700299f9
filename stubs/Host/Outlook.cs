// Stand-in for the desktop client's Outlook settings and colour helper (the client itself is not
// in this repository): the settings name the Outlook store file that the calendar reader opens.
namespace Finkit.ManicTime.Shared.AppSettings
{
    public class OutlookSettings
    {
        /// <summary>The Outlook store file (JSON), from the OutlookStoreFile setting.</summary>
        public string StoreFile { get; set; }

        public OutlookReaderSettings ToReaderSettings() => new() { StoreFile = StoreFile };
    }

    /// <summary>What the Outlook calendar reader needs to open the store.</summary>
    public class OutlookReaderSettings
    {
        public string StoreFile { get; set; }
    }

    public static class OutlookSettingsExtensions
    {
        public static OutlookSettings GetOutlookSettings(this GlobalAppSettings settings, string userId, bool useServerSettings) =>
            new() { StoreFile = GlobalAppSettings.Get("OutlookStoreFile", "outlook-store.json") };
    }
}

namespace Finkit.ManicTime.Shared.Helpers
{
    public static class ByteUtility
    {
        /// <summary>A colour as one int, 0xRRGGBB.</summary>
        public static int GetInt(byte r, byte g, byte b) => r << 16 | g << 8 | b;
    }
}
