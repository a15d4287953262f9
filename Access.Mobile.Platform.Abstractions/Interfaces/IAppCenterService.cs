/*
 * Reports an exception caught elsewhere, with optional string key-value properties attached.
 */
using System;
using System.Collections.Generic;

namespace Access.Mobile.Platform.Abstractions.Interfaces
{
    public interface IAppCenterService
    {
        void TrackError(Exception ex, IDictionary<string, string> properties = null);
    }
}
