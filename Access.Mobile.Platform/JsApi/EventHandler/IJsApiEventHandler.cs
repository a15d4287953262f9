/*
 * Contract that turns a JavaScript event string into a string response.
 */
using System.Threading.Tasks;

namespace Access.Mobile.Platform.JsApi.EventHandler
{
    public interface IJsApiEventHandler
    {
        Task<string> ProcessAsync(string jsEvent);
    }
}
