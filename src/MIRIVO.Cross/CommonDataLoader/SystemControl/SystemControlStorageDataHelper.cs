/*
 * Keeps the isElpOn flag and the partial-display settings in SystemControl.json in the app's local
 * folder. With no file yet, GetStorageInfo gives isElpOn false, opacity 0 and partial display off.
 */
using MIRIVO.Cross.CommonLib.AppData;
using MIRIVO.Cross.SystemControl;

namespace MIRIVO.Cross.CommonDataLoader.SystemControl
{
    public class SystemControlStorageInfo
    {
        public bool isElpOn;
        public PartialDisplaySettings DisplaySettings = new PartialDisplaySettings();
    }

    public static class SystemControlStorageDataHelper
    {
        public const string FileName = "SystemControl.json";

        public static SystemControlStorageInfo GetStorageInfo()
        {
            return AppDataStorageHelper.Load<SystemControlStorageInfo>(FileName);
        }

        public static void SetStorageInfo(SystemControlStorageInfo info)
        {
            AppDataStorageHelper.Save(FileName, info);
        }
    }
}
