/*
 * UI state and helpers: a foreground flag, alerts, a confirmation whose bool? result can be null,
 * resource lookup by key, and a sleep timestamp.
 */
using System;
using System.Threading.Tasks;

namespace Access.Mobile.Platform.Abstractions.Interfaces
{
    public interface IUiService
    {
        bool IsWebApplicationInForeground { get; set; }
        bool IsAlertCurrentlyDisplayed { get; }
        DateTime OnSleepTimestamp { get; set; }

        Task DisplayAlertAsync(string title, string message, string cancel);
        Task<bool?> DisplayConfirmationAlertAsync(string title, string message, string accept, string cancel);
        T GetResourceFromDictionary<T>(string key);
    }
}
