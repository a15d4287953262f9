/*
 * Async string store by key; App reads the refresh token from it.
 */
using System.Threading.Tasks;

namespace Access.Mobile.Platform.Abstractions.Interfaces
{
    public interface ISecureStorageService
    {
        Task<string> GetAsync(string key);
        Task<bool> SetAsync(string key, string value);
    }
}
