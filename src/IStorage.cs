/*
 * Loads and saves the whole UserData object, and stores or reads single typed values under an
 * optional name.
 */
using System.Threading.Tasks;

namespace MagnuM
{
    public interface IStorage
    {
		UserData Data { get; }

        Task LoadDataAsync();
        Task SaveDataAsync();

        Task SaveValueAsync<T>(T value, string name = "");
        Task<T> LoadValueAsync<T>(string name = "");
        T LoadValue<T>(string name = "");
    }
}
