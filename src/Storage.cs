using System;
using System.IO;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Xamarin.Forms;

[assembly: Xamarin.Forms.Dependency(typeof(MagnuM.Core.Storage))]

namespace MagnuM.Core
{
    /// <summary>
    /// Keeps the user data and single named values as JSON files in the app's folder under the
    /// user's data folder. Saves are written at once, so a caller may wait for the returned task
    /// on the UI thread.
    /// </summary>
    public class Storage : IStorage
    {
        private const string DataFileName = "UserData";

        public Storage()
        {
            Data = new UserData();
        }

        public UserData Data { get; private set; }

        public async Task LoadDataAsync()
        {
            Data = await Task.Run(() => Load<UserData>(DataFileName)) ?? new UserData();
        }

        public Task SaveDataAsync()
        {
            Save(Data, DataFileName);
            return Task.CompletedTask;
        }

        public Task SaveValueAsync<T>(T value, string name = "")
        {
            Save(value, ValueFileName<T>(name));
            return Task.CompletedTask;
        }

        public Task<T> LoadValueAsync<T>(string name = "")
        {
            return Task.FromResult(LoadValue<T>(name));
        }

        /// <summary>
        /// A name that was never saved gives default(T).
        /// </summary>
        public T LoadValue<T>(string name = "")
        {
            return Load<T>(ValueFileName<T>(name));
        }

        private static string ValueFileName<T>(string name)
        {
            return string.IsNullOrEmpty(name) ? typeof(T).Name : name;
        }

        private static string GetPath(string fileName)
        {
            var folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "MagnuM");
            Directory.CreateDirectory(folder);
            return Path.Combine(folder, fileName + ".json");
        }

        private static void Save<T>(T value, string fileName)
        {
            File.WriteAllText(GetPath(fileName), JsonConvert.SerializeObject(value, Formatting.Indented));
        }

        private static T Load<T>(string fileName)
        {
            var path = GetPath(fileName);
            if (!File.Exists(path))
                return default(T);
            return JsonConvert.DeserializeObject<T>(File.ReadAllText(path));
        }
    }
}
