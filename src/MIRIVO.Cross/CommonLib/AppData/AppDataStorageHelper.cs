/*
 * Keeps objects as whole JSON files in the app's local folder. Load gives a new T, hence the new()
 * constraint, when the file is missing, but null if the file holds JSON null.
 */
using System.IO;
using Newtonsoft.Json;
using Windows.Storage;

namespace MIRIVO.Cross.CommonLib.AppData
{
    public static class AppDataStorageHelper
    {
        public static T Load<T>(string fileName) where T : new()
        {
            var path = Path.Combine(ApplicationData.Current.LocalFolder.Path, fileName);
            return File.Exists(path) ? JsonConvert.DeserializeObject<T>(File.ReadAllText(path)) : new T();
        }

        public static void Save(string fileName, object value)
        {
            File.WriteAllText(Path.Combine(ApplicationData.Current.LocalFolder.Path, fileName), JsonConvert.SerializeObject(value));
        }
    }
}
