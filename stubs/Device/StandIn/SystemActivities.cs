// Stand-in for the other apps on the phone that the app hands work to: the browser, the file
// picker, the camera, the settings app and a document viewer. Each waits for the user.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Provider;

namespace StandIn
{
    public abstract class SystemActivity : Activity
    {
        public const ConfigChanges AllChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize | ConfigChanges.UiMode;

        public static IEnumerable<Type> Types { get; } = typeof(SystemActivity).Assembly.GetTypes()
            .Where(t => t.IsSubclassOf(typeof(SystemActivity)) && !t.IsAbstract).ToList();

        /// <summary>
        /// What the screen asks of the user, or null.
        /// </summary>
        public virtual string WaitingFor => null;

        /// <summary>
        /// The lines the screen shows.
        /// </summary>
        public abstract IEnumerable<string> Describe();
    }

    /// <summary>
    /// Carries a completion through an intent, for callers that are not activities.
    /// </summary>
    class Completion : Java.Lang.Object
    {
        public TaskCompletionSource<List<string>> Source { get; } = new TaskCompletionSource<List<string>>();
    }

    [Activity(ConfigurationChanges = AllChanges)]
    [IntentFilter(new[] { Intent.ActionView }, Categories = new[] { Intent.CategoryDefault, Intent.CategoryBrowsable }, DataScheme = "http")]
    [IntentFilter(new[] { Intent.ActionView }, Categories = new[] { Intent.CategoryDefault, Intent.CategoryBrowsable }, DataScheme = "https")]
    public class BrowserActivity : SystemActivity
    {
        static readonly HttpClient _http = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false, CookieContainer = new CookieContainer() });

        public string Url { get; private set; }
        public string Html { get; private set; } = "";
        public string Problem { get; private set; }

        public override string WaitingFor => "browser";

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            Navigate(HttpMethod.Get, Intent.DataString, null);
        }

        public override IEnumerable<string> Describe()
        {
            yield return $"Browser{(Intent.HasExtra(AndroidX.Browser.CustomTabs.CustomTabsIntent.ExtraSession) ? " (tab)" : "")}: {Url}";
            if (Problem != null)
                yield return "  " + Problem;
            else
                yield return "  " + StandIn.Html.VisibleText(Html);
            foreach (var field in StandIn.Html.Form(Html)?.Fields ?? new Dictionary<string, string>())
                yield return $"  field {field.Key} = \"{field.Value}\"";
        }

        /// <summary>
        /// The user fills the page's form's email field and submits it.
        /// </summary>
        public void SubmitForm(string email)
        {
            var form = StandIn.Html.Form(Html) ?? throw new InvalidOperationException("the page has no form");
            var fields = new Dictionary<string, string>(form.Fields);
            var emailField = fields.Keys.FirstOrDefault(k => k.Contains("email", StringComparison.OrdinalIgnoreCase)) ?? "email";
            // Only one field is filled: the first whose name holds "email", or an added "email"
            // field. A person in a real browser could fill any field.
            fields[emailField] = email;
            Navigate(form.Method == "post" ? HttpMethod.Post : HttpMethod.Get, new Uri(new Uri(Url), form.Action).ToString(), fields);
        }

        async void Navigate(HttpMethod method, string url, Dictionary<string, string> fields)
        {
            Problem = null;
            try
            {
                // After ten redirects the loop ends with no page loaded and no problem shown,
                // where a real browser stops on an error page.
                for (var hop = 0; hop < 10; hop++)
                {
                    if (!Handset.Online)
                        throw new HttpRequestException("No internet connection");
                    var request = new HttpRequestMessage(method, url);
                    if (fields != null)
                        request.Content = new FormUrlEncodedContent(fields);
                    var response = await _http.SendAsync(request);
                    var location = response.Headers.Location;
                    if ((int)response.StatusCode / 100 == 3 && location != null)
                    {
                        var next = location.IsAbsoluteUri ? location : new Uri(new Uri(url), location);
                        if (next.Scheme != "http" && next.Scheme != "https")
                        {
                            // A redirect into an app: the browser hands it to whoever handles it.
                            Url = url;
                            Handset.Log("browser opens " + next.OriginalString.Split('#', '?')[0]);
                            StartActivity(new Intent(Intent.ActionView, Android.Net.Uri.Parse(next.OriginalString))
                                .AddCategory(Intent.CategoryBrowsable).AddFlags(ActivityFlags.NewTask));
                            return;
                        }
                        method = HttpMethod.Get;
                        fields = null;
                        url = next.ToString();
                        continue;
                    }
                    Url = url;
                    // Only the markup is kept. No script on the page runs and nothing is rendered,
                    // unlike a real browser, so a page built by script shows little text and no
                    // form.
                    Html = await response.Content.ReadAsStringAsync();
                    if (!response.IsSuccessStatusCode)
                        Problem = $"HTTP {(int)response.StatusCode}: {StandIn.Html.VisibleText(Html)}";
                    return;
                }
            }
            catch (Exception e) when (e is HttpRequestException || e is ActivityNotFoundException)
            {
                Url ??= url;
                Problem = e.Message;
            }
        }
    }

    [Activity(ConfigurationChanges = AllChanges)]
    [IntentFilter(new[] { Intent.ActionGetContent }, Categories = new[] { Intent.CategoryDefault }, DataMimeType = "*/*")]
    public class PickerActivity : SystemActivity
    {
        public override string WaitingFor => "picker";

        public override IEnumerable<string> Describe()
        {
            var offered = Intent.GetStringExtra("offered");
            yield return $"Picker: {Intent.GetStringExtra("title") ?? "choose " + Intent.Type}{(offered == null ? "" : " [" + offered + "]")}";
        }

        /// <summary>
        /// Opens the picker over the app for a caller that is not an activity.
        /// </summary>
        public static Task<List<string>> PickAsync(string title, IEnumerable<string> offered)
        {
            var completion = new Completion();
            var intent = new Intent(Intent.ActionGetContent).SetType("*/*").PutExtra("completion", completion);
            if (title != null) intent.PutExtra("title", title);
            if (offered != null) intent.PutExtra("offered", string.Join(",", offered));
            Activities.Start(intent, null, -1);
            return completion.Source.Task;
        }

        public void Pick(IEnumerable<string> files)
        {
            var paths = files.Select(Path.GetFullPath).ToList();
            foreach (var path in paths.Where(p => !File.Exists(p)))
                throw new FileNotFoundException("no such file", path);
            if (Intent.GetExtra("completion") is Completion completion)
                completion.Source.TrySetResult(paths);
            else
            {
                var uris = paths.Select(p => Android.Net.Uri.Parse(ContentFiles.Publish(p))).ToList();
                var data = uris.Count == 1 ? new Intent().SetData(uris[0]) : new Intent { ClipData = new ClipData(uris) };
                SetResult(Result.Ok, data);
            }
            Finish();
        }

        public override void OnBackPressed()
        {
            (Intent.GetExtra("completion") as Completion)?.Source.TrySetResult(null);
            base.OnBackPressed();
        }
    }

    [Activity(ConfigurationChanges = AllChanges)]
    [IntentFilter(new[] { MediaStore.ActionImageCapture })]
    public class CameraActivity : SystemActivity
    {
        public override string WaitingFor => "camera";

        public override IEnumerable<string> Describe()
        {
            yield return "Camera";
        }

        /// <summary>
        /// The photo is written where the app asked for it.
        /// </summary>
        public void TakePhoto(string imageFile)
        {
            var output = Intent.GetExtra(MediaStore.ExtraOutput) as Android.Net.Uri
                         ?? throw new InvalidOperationException("the app gave the camera nowhere to write");
            // The photo is a copy of a file the user names, and a missing output location throws.
            // Android's camera app instead returns a small thumbnail in the result's data extra
            // when no output is given.
            File.Copy(imageFile, ContentFiles.PathOf(output), true);
            SetResult(Result.Ok);
            Finish();
        }
    }

    [Activity(ConfigurationChanges = AllChanges)]
    [IntentFilter(new[] { Settings.ActionApplicationDetailsSettings }, DataScheme = "package")]
    public class SettingsActivity : SystemActivity
    {
        // Only granted permissions are listed and nothing can be changed, unlike the real App info
        // screen, where the user turns permissions on and off. WaitingFor also stays null here.
        public override IEnumerable<string> Describe()
        {
            var package = Intent.Data.ToString().Substring("package:".Length);
            yield return $"Settings: App info for {package}{(package == AppPackage.Name ? " (" + AppPackage.Label + ")" : "")}";
            yield return "  permissions granted: " + string.Join(", ", Handset.GrantedPermissions.OrderBy(p => p));
        }
    }

    [Activity(ConfigurationChanges = AllChanges)]
    [IntentFilter(new[] { Intent.ActionView }, Categories = new[] { Intent.CategoryDefault }, DataScheme = "content")]
    public class DocumentViewerActivity : SystemActivity
    {
        long _size;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // Only the file's size is read. The content is never shown, as a real viewer would
            // show it.
            _size = new FileInfo(ContentFiles.PathOf(Intent.Data)).Length;
        }

        public override IEnumerable<string> Describe()
        {
            yield return $"Viewer: {Path.GetFileName(ContentFiles.PathOf(Intent.Data))} ({Intent.Type}, {_size} bytes)";
        }
    }
}
