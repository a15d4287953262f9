using Access.Mobile.Platform.Abstractions.Enums;
using Access.Mobile.Platform.Abstractions.Models;

namespace Access.Mobile.Platform.Abstractions.Interfaces
{
    public interface IEnvironmentService
    {
        AppEnvironment CurrentEnvironment { get; }

        string GetUserAgent();
        /// <summary>
        /// Moves to the next known environment; false when there is no other one to move to.
        /// </summary>
        bool SwitchEnvironment();
        void SwitchRegion(Region region);
    }
}
