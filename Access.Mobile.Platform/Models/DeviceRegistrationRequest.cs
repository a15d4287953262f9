using System;
using Access.Mobile.Platform.Abstractions.Enums;

namespace Access.Mobile.Platform.Models
{
    /// <summary>
    /// Registers this device to receive the signed-in user's notifications.
    /// </summary>
    public class DeviceRegistrationRequest
    {
        public Guid DeviceId { get; set; }
        public string NotificationToken { get; set; }
        public DevicePlatform DevicePlatform { get; set; }
        public Guid ApplicationId { get; set; }
    }
}
