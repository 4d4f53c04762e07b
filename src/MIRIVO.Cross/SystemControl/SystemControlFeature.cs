/*
 * Maps a Platform to the one feature it supports, or null for Unknown, and declares the
 * partial-display settings kept in storage.
 */
using MIRIVO.Cross.CommonLib.Device;

namespace MIRIVO.Cross.SystemControl
{
    public enum SystemControlFeature { Focus, DetectPresenceDim }

    public static class SystemControlFeatureIndentifier
    {
        public static SystemControlFeature? GetSupportFeature(Platform platform)
        {
            switch (platform)
            {
                case Platform.FocusLaptop: return SystemControlFeature.Focus;
                case Platform.PresenceLaptop: return SystemControlFeature.DetectPresenceDim;
                default: return null;
            }
        }
    }

    public class PartialDisplaySettings
    {
        /// <summary>
        /// These field names are the JSON keys, as in
        /// {"DimmingOpacity":50,"IsPartialDisplyOn":true}.
        /// </summary>
        public int DimmingOpacity;
        public bool IsPartialDisplyOn;
    }
}
