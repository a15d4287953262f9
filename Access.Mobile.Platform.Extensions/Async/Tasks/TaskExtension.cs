using System;
using System.Threading.Tasks;
using Access.Mobile.Platform.Abstractions.Interfaces;

namespace Access.Mobile.Platform.Extensions.Async.Tasks
{
	public static class TaskExtension
	{
        /// <summary>
        /// Safely execute an async task in an async void-compatible way.
        /// Preferred over `await Task` or `Task.ContinueWith` because it will always catch and handle exceptions.
        /// </summary>
        /// <param name="task">The task to invoke</param>
        public static async void FireAndForgetSafeAsync(this Task task, IAppCenterService appCenterService = null)
        {
            // Async void methods cannot be awaited, so the catch here is the only place the task's
            // exception is observed.
            try
            {
                await task;
            }
            catch (Exception exception)
            {
	            // With no service passed, the exception is swallowed without any record.
	            appCenterService?.TrackError(exception, null);
            }
        }
	}
}
