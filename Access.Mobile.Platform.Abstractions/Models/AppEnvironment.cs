namespace Access.Mobile.Platform.Abstractions.Models
{
    /// <summary>
    /// The backend, web app and identity provider that the app talks to.
    /// </summary>
    public class AppEnvironment
    {
        public string Name { get; set; }
        public string WebService { get; set; }
        public string WebAppUrl { get; set; }
        public string HandShakeUrl { get; set; }
        public string Identity { get; set; }
        public string ClientId { get; set; }
        public string Scope { get; set; }
        public string RedirectUri { get; set; }
    }
}
