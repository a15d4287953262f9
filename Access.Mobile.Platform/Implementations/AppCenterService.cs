/*
 * Sends a caught exception and optional string properties to App Center crash reporting, and
 * discards any exception that the reporting call itself throws.
 */
using Access.Mobile.Platform.Abstractions.Interfaces;
using Microsoft.AppCenter.Crashes;
using System;
using System.Collections.Generic;

namespace Access.Mobile.Platform.Implementations
{
    public class AppCenterService : IAppCenterService
    {
        public void TrackError(Exception ex, IDictionary<string, string> properties = null)
        {
            try
            {
                Crashes.TrackError(ex, properties);
            }
            catch { }
        }
    }
}
