/*
 * Contract for checking whether a handshake can be done and for registering or deregistering a
 * device for users; the deregister id may be null.
 */
using System;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Access.Mobile.Platform.Enums;
using Access.Mobile.Platform.Models;

namespace Access.Mobile.Platform.Interfaces
{
    public interface INetworkService
    {
        Task<bool> CanPerformHandshake();
        Task RegisterDeviceForUsersAsync(DeviceRegistrationRequest deviceRegistrationRequest);
        Task DeregisterDeviceForUsersAsync(Guid? deviceId);
    }
}
