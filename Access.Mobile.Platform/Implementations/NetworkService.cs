/*
 * Sends authenticated HTTP requests to the current environment's endpoints and turns each response
 * into a string or a success flag. Each public method first asks the connectivity service whether
 * the device is online. If it is not, the method returns early with false or nothing; otherwise it
 * builds a URI from the environment settings and passes it to a private Execute helper. Every
 * helper fetches an access token, sets it as a bearer header on the injected HttpClient's default
 * headers, sends the request, reads the body and throws WebException on a non-success status.
 * Because the token and user agent sit on the client's default headers, they go with every request
 * that client sends.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using Access.Mobile.Platform.Authentication.Abstractions.Interfaces;
using Access.Mobile.Platform.Abstractions.Interfaces;
using Access.Mobile.Platform.Interfaces;
using Access.Mobile.Platform.Models;

namespace Access.Mobile.Platform.Implementations
{
    public class NetworkService : INetworkService
    {
        private readonly IAuthenticationService _authenticationService;
        private readonly IEnvironmentService _environmentService;
        private readonly IConnectivityService _connectivityService;
        private readonly HttpClient _httpClient;

        public NetworkService
        (
            IAuthenticationService authenticationService,
            IEnvironmentService environmentService,
            IConnectivityService connectivityService,
            HttpClient httpClient
        )
        {
            _authenticationService = authenticationService;
            _environmentService = environmentService;
            _connectivityService = connectivityService;
            _httpClient = httpClient;

            // This runs once per instance. TryParseAdd returns false instead of throwing when the
            // value cannot be parsed, so a malformed agent string leaves the header unset and
            // construction still succeeds.
            _httpClient.DefaultRequestHeaders.UserAgent.TryParseAdd(_environmentService.GetUserAgent());
        }


        public async Task<bool> CanPerformHandshake()
        {
            if (!_connectivityService.HasInternetConnection()) return false;

            var result = await ExecuteGetAsync(new Uri(_environmentService.CurrentEnvironment.HandShakeUrl));

            // bool.TryParse ignores case and surrounding whitespace, so a body of True yields
            // true, while a JSON object or a quoted "true" yields false. A non-success status
            // never reaches this line: ExecuteGetAsync throws, and that exception propagates to
            // the caller.
            return bool.TryParse(result, out var isSuccessful) && isSuccessful;
        }

        public async Task RegisterDeviceForUsersAsync(DeviceRegistrationRequest deviceRegistrationRequest)
        {
            if (!_connectivityService.HasInternetConnection()) return;

            // Setting Path replaces any path already in the WebService URL rather than appending
            // to it; scheme, host and port are kept.
            var uriBuilder = new UriBuilder(_environmentService.CurrentEnvironment.WebService)
            {
                Path = Helpers.AppConstants.Endpoints.RegisterDevice
            };

            await ExecutePostAsync(uriBuilder.Uri, deviceRegistrationRequest);
        }

        public async Task DeregisterDeviceForUsersAsync(Guid? deviceId)
        {
            if (!_connectivityService.HasInternetConnection()) return;

            var uriBuilder = new UriBuilder(_environmentService.CurrentEnvironment.WebService)
            {
                Path = $"{Helpers.AppConstants.Endpoints.DeregisterDevice}/{deviceId}"
            };

            await ExecuteDeleteAsync(uriBuilder.Uri);
        }

        private async Task<string> ExecuteGetAsync(Uri uri)
        {
            var accessToken = await _authenticationService.GetAccessTokenAsync();

            // The token is fetched and reassigned on every call, so each request carries the
            // latest value returned by the authentication service.
            _httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);

            var response = await _httpClient.GetAsync(uri);
            // The body is read before the status check so that the exception message can include
            // whatever the server returned.
            var json = await response?.Content?.ReadAsStringAsync();

            if (!response.IsSuccessStatusCode) throw new WebException($"Expected status code 200 but got {response.StatusCode} with message {json}");

            return json;
        }

        private async Task<string> ExecutePostAsync(Uri uri, object data)
        {
            var accessToken = await _authenticationService.GetAccessTokenAsync();

            _httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);

            // data is serialized by its runtime type with default System.Text.Json options, so
            // property names keep their declared casing, and it is sent as UTF-8 JSON.
            var requestContent = new StringContent(JsonSerializer.Serialize(data), Encoding.UTF8, "application/json");
            var response = await _httpClient.PostAsync(uri, requestContent);
            var json = await response?.Content?.ReadAsStringAsync();

            if (!response.IsSuccessStatusCode) throw new WebException($"Expected status code 200 but got {response.StatusCode} with message {json}");

            return json;
        }

        private async Task<string> ExecutePutAsync(Uri uri, object data)
        {
            var accessToken = await _authenticationService.GetAccessTokenAsync();

            _httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);

            var requestContent = new StringContent(JsonSerializer.Serialize(data), Encoding.UTF8, "application/json");
            var response = await _httpClient.PutAsync(uri, requestContent);
            var json = await response?.Content?.ReadAsStringAsync();

            if (!response.IsSuccessStatusCode) throw new WebException($"Expected status code 200 but got {response.StatusCode} with message {json}");

            return json;
        }

        private async Task<string> ExecuteDeleteAsync(Uri uri)
        {
            var accessToken = await _authenticationService.GetAccessTokenAsync();

            _httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);

            var response = await _httpClient.DeleteAsync(uri);
            var json = await response?.Content?.ReadAsStringAsync();

            if (!response.IsSuccessStatusCode) throw new WebException($"Expected status code 200 but got {response.StatusCode} with message {json}");

            return json;
        }
    }
}
