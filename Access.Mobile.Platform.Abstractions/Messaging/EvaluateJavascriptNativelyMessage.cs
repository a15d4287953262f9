namespace Access.Mobile.Platform.Abstractions.Messaging
{
    /// <summary>
    /// A script for the web view to evaluate in the page.
    /// </summary>
    public class EvaluateJavascriptNativelyMessage
    {
        public EvaluateJavascriptNativelyMessage(string javascript)
        {
            Javascript = javascript;
        }

        public string Javascript { get; }
    }
}
