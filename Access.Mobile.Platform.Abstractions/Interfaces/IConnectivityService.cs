/*
 * Network state: a status string and whether an internet connection is available.
 */
namespace Access.Mobile.Platform.Abstractions.Interfaces
{
    public interface IConnectivityService
    {
        string GetConnectionStatus();
        bool HasInternetConnection();
    }
}
