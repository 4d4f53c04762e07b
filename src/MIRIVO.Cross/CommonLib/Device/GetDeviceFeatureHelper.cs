/*
 * Reads the BIOS SystemSKU from the registry and maps "MRV-F14" and "MRV-P16" to a Platform; any
 * other value, null included, gives Unknown.
 */
using Microsoft.Win32;

namespace MIRIVO.Cross.CommonLib.Device
{
    public enum Platform { Unknown, FocusLaptop, PresenceLaptop }

    public static class GetDeviceFeatureHelper
    {
        public static string Ssid
        {
            get
            {
                // Null when the BIOS key or value is missing, or when the value is not a string.
                return Registry.GetValue(@"HKEY_LOCAL_MACHINE\HARDWARE\DESCRIPTION\System\BIOS", "SystemSKU", null) as string;
            }
        }
    }

    public static class GetPlatformHelper
    {
        public static Platform SsidToPlatform(string ssid)
        {
            switch (ssid)
            {
                case "MRV-F14": return Platform.FocusLaptop;
                case "MRV-P16": return Platform.PresenceLaptop;
                default: return Platform.Unknown;
            }
        }
    }
}
