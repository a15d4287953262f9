using System.Threading.Tasks;

namespace Access.Mobile.Platform.Abstractions.Interfaces
{
    public interface IJsApiEvent
    {
        /// <summary>
        /// The action type, compared ignoring case, that routes a web app request to this event.
        /// </summary>
        string FunctionName { get; }

        /// <summary>
        /// Takes the raw request and returns the script to evaluate in the page, or null for none.
        /// </summary>
        Task<string> HandleAsync(string request);
    }
}
