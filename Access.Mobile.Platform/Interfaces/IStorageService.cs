/*
 * Asynchronous key-value storage of strings; add and delete report success as a bool.
 */
using System.Threading.Tasks;

namespace Access.Mobile.Platform.Interfaces
{
    public interface IStorageService
    {
        Task<bool> AddLocalDataAsync(string key, string data);
        Task<string> GetLocalDataAsync(string key);
        Task<bool> DeleteLocalDataAsync(string key);
    }
}
