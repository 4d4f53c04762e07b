/*
 * Loads the settings all modules share from AllModulesSharing.json; FocusModeDisableWithMiravel is
 * true when the file or that field is missing.
 */
namespace MIRIVO.Cross.CommonLib.AppData.AllModulesSharing
{
    public class AllModulesSharingDataStructure
    {
        public bool FocusModeDisableWithMiravel = true;
    }

    public static class AllModulesSharingStorageObjectHelper
    {
        public const string FileName = "AllModulesSharing.json";

        public static AllModulesSharingDataStructure GetStorageInfo()
        {
            return AppDataStorageHelper.Load<AllModulesSharingDataStructure>(FileName);
        }
    }
}
