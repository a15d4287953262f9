// The stand-in phone's launcher and its user: starts the app as Android does and does what the
// user does, one command at a time, then lets the app settle and reports what it shows.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using Access.Mobile.Platform;
using Access.Mobile.Platform.Controls;
using Access.Mobile.Platform.Droid;
using Access.Mobile.Platform.Enums;
using Access.Mobile.Platform.Extensions;
using Access.Mobile.Platform.Helpers;
using Access.Mobile.Platform.Interfaces;
using Access.Mobile.Platform.Models.Js;
using Microsoft.Extensions.DependencyInjection;
using StandIn;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using AWebView = Android.Webkit.WebView;

namespace Phone
{
    public class PhoneUser
    {
        readonly Dictionary<AWebView, int> _scriptsShown = new Dictionary<AWebView, int>();
        readonly List<Task<string>> _calls = new List<Task<string>>();

        /// <summary>
        /// A new phone with the app installed.
        /// </summary>
        public PhoneUser()
        {
            Handset.Reset();
            AppPackage.Install(typeof(MainActivity).Assembly);
        }

        /// <summary>
        /// Sets AppConstants.Section.Field from "Section.Field=value", as the app is built with it.
        /// </summary>
        public static void ApplySetting(string setting)
        {
            // The field is set by reflection while the program runs, not at build time. A value
            // set after the app has read it does not reach what was read before.
            var (name, value) = (setting.Substring(0, setting.IndexOf('=')), setting.Substring(setting.IndexOf('=') + 1));
            var parts = name.Split('.');
            var field = typeof(AppConstants).GetNestedType(parts[0])?.GetField(parts[1], BindingFlags.Public | BindingFlags.Static)
                        ?? throw new ArgumentException("no such setting: " + name);
            var type = field.FieldType;
            field.SetValue(null, type.IsEnum ? Enum.Parse(type, value, true)
                : type == typeof(Guid) ? Guid.Parse(value)
                : Convert.ChangeType(value, type, CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// The user taps the app's icon.
        /// </summary>
        public string Launch()
        {
            var waiting = Looper.PendingOperations;
            Activities.Open();
            Looper.Settle(waitingBefore: waiting);
            return Report() + Screen();
        }

        public string Run(string line)
        {
            var words = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0)
                return "";
            var rest = line.Trim().Substring(words[0].Length).Trim();
            var waiting = Looper.PendingOperations;
            try
            {
                var answer = Do(words[0], words.Skip(1).ToArray(), rest);
                Looper.Settle(waitingBefore: waiting);
                return answer + Report();
            }
            catch (Exception e)
            {
                Looper.Settle(waitingBefore: waiting);
                return $"! {(e as TargetInvocationException)?.InnerException?.Message ?? e.Message}\n" + Report();
            }
        }

        string Do(string command, string[] args, string rest)
        {
            switch (command)
            {
                case "screen":
                    return Screen();
                case "tap":
                    var counted = args.Length > 1 && int.TryParse(args.Last(), out _);
                    var target = counted ? string.Join(" ", args.Take(args.Length - 1)) : rest;
                    for (var i = 0; i < (counted ? int.Parse(args.Last()) : 1); i++)
                    {
                        Tap(target);
                        Looper.Pump(TimeSpan.FromMilliseconds(50));
                    }
                    return "";
                case "answer":
                    var alert = Handset.Alerts.FirstOrDefault() ?? throw new InvalidOperationException("no alert is shown");
                    if (!alert.Buttons.Contains(rest))
                        throw new InvalidOperationException($"the alert has no button {rest}");
                    Handset.Alerts.Remove(alert);
                    alert.Answer(rest);
                    return "";
                case "js":
                    var webView = WebView() ?? throw new InvalidOperationException("no web view is shown");
                    // The call enters the bridge as though the page had made it, with no script
                    // running in the page.
                    webView.CallFromPage("jsBridge", "executeNatively", rest);
                    return "";
                case "back":
                    Activities.Back();
                    return "";
                case "home":
                    Activities.GoHome();
                    return "";
                case "open":
                    Activities.Open();
                    return "";
                case "restart":
                    Handset.KillApp();
                    Activities.Open();
                    return "";
                case "rotate":
                    Handset.Turn();
                    return "";
                case "theme":
                    Handset.SetDarkTheme(rest == "dark");
                    return "";
                case "net":
                    Handset.SetOnline(rest == "on");
                    return "";
                case "keyboard":
                    Handset.SetKeyboard(rest == "show");
                    return "";
                case "token":
                    Cloud.NewToken(rest);
                    return "";
                case "push":
                    var fields = rest.Split('|');
                    var data = new Dictionary<string, string> { ["title"] = fields[0], ["body"] = fields[1], ["subscriptionid"] = fields[2] };
                    if (fields.Length > 3)
                        data["customdata"] = fields[3];
                    Cloud.Message(data);
                    return "";
                case "notifications":
                    return string.Join("", Shade.Describe().Select(n => n + "\n")) + (Shade.Posted.Count == 0 ? "no notifications\n" : "");
                case "open-notification":
                    Shade.Open(int.Parse(rest));
                    return "";
                case "link":
                    Android.App.Application.Context.StartActivity(new Android.Content.Intent(Android.Content.Intent.ActionView, Android.Net.Uri.Parse(rest))
                        .AddCategory(Android.Content.Intent.CategoryBrowsable).AddFlags(Android.Content.ActivityFlags.NewTask));
                    return "";
                case "signin":
                    TopActivity<BrowserActivity>().SubmitForm(rest);
                    return "";
                case "close":
                    TopActivity<BrowserActivity>().Finish();
                    return "";
                case "finger":
                    if (rest == "available" || rest == "unavailable")
                        Handset.BiometryAvailable = rest == "available";
                    else
                        (Handset.Fingerprint ?? throw new InvalidOperationException("nothing asks for a fingerprint")).TrySetResult(rest);
                    return "";
                case "pick":
                    TopActivity<PickerActivity>().Pick(args);
                    return "";
                case "camera":
                    TopActivity<CameraActivity>().TakePhoto(rest);
                    return "";
                case "deny":
                    var permission = rest == "notifications" ? Android.Manifest.Permission.PostNotifications : rest;
                    // Revoking here leaves the app running. Android instead ends an app's process
                    // when the user revokes one of its granted runtime permissions in settings.
                    Handset.DeniedPermissions.Add(permission);
                    Handset.GrantedPermissions.Remove(permission);
                    return "";
                case "call":
                    _calls.Add(Call(args));
                    return "";
                case "wait":
                    var until = DateTime.UtcNow.AddSeconds(double.Parse(rest, CultureInfo.InvariantCulture));
                    while (DateTime.UtcNow < until)
                        Looper.Pump(TimeSpan.FromMilliseconds(20));
                    return "";
                default:
                    throw new InvalidOperationException("unknown command " + command);
            }
        }

        /// <summary>
        /// Public calls that no screen makes, as another part of the app would make them.
        /// </summary>
        async Task<string> Call(string[] args)
        {
            var services = App.ServiceProvider;
            switch (args[0])
            {
                case "files":
                    var types = args.Skip(2).Select(t => Enum.Parse<FileType>(t, true)).ToList();
                    return "files: " + Describe(await services.GetService<IFileService>().GetFilesAsync(args[1], types));
                case "library":
                    return "library: " + Describe(await services.GetService<IImageService>().GetImageFromLibraryAsync(new ShareFileRequest { MaxSize = 1024, Compression = 0.8 }));
                case "camera":
                    return "camera: " + Describe(await services.GetService<IImageService>().GetImageFromCameraAsync(new ShareFileRequest { MaxSize = 1024, Compression = 0.8 }));
                case "store":
                    return $"store: {await services.GetService<IStorageService>().AddLocalDataAsync(args[1], string.Join(" ", args.Skip(2)))}";
                case "get":
                    return $"get: {await services.GetService<IStorageService>().GetLocalDataAsync(args[1]) ?? "(none)"}";
                case "delete":
                    return $"delete: {await services.GetService<IStorageService>().DeleteLocalDataAsync(args[1])}";
                case "settings":
                    DependencyService.Get<IExternalAppDependency>().OpenAppSettings();
                    return "settings: opened";
                default:
                    throw new InvalidOperationException("unknown call " + args[0]);
            }
        }

        static string Describe(ShareFileResult result)
        {
            if (result == null)
                return "(no result)";
            var text = new StringBuilder(result.Status.ToString());
            if (result.Error != null)
                text.Append($" {result.Error.Type}: {result.Error.Message}");
            foreach (var file in result.Data ?? new List<SharedFile>())
            {
                var bytes = Convert.FromBase64String(file.Data);
                text.Append($" [{file.FileName} {file.MimeType} {bytes.Length} bytes{ImageSize(bytes)}]");
            }
            return text.ToString();
        }

        static string ImageSize(byte[] bytes)
        {
            using (var codec = SkiaSharp.SKCodec.Create(new MemoryStream(bytes)))
                return codec == null ? "" : $" {codec.Info.Width}x{codec.Info.Height}";
        }

        static T TopActivity<T>() where T : Android.App.Activity =>
            Activities.Top as T ?? throw new InvalidOperationException($"no {typeof(T).Name.Replace("Activity", "").ToLowerInvariant()} is shown");

        #region The screen

        static FormsRootView ShownRoot() =>
            !Activities.InBackground && Activities.Top is FormsAppCompatActivity activity ? activity.Root : null;

        /// <summary>
        /// The page the user sees: the top modal page, else the main page.
        /// </summary>
        static Page ShownPage()
        {
            var root = ShownRoot();
            return root?.Modals.LastOrDefault() ?? root?.Shown;
        }

        static AWebView WebView()
        {
            var root = ShownRoot();
            var element = root?.Shown?.Descendants().OfType<HybridWebView>().FirstOrDefault();
            return (root?.RendererOf(element) as ViewRenderer<HybridWebView, AWebView>)?.Control;
        }

        /// <summary>
        /// The element is found by field name or by text, not by a point on the screen. A view that
        /// is covered, off screen or zero-sized can still be tapped, unlike with a real finger.
        /// </summary>
        void Tap(string target)
        {
            if (Handset.Alerts.Count > 0 || Handset.Fingerprint != null)
                throw new InvalidOperationException("a dialog is in the way");
            var page = ShownPage() ?? throw new InvalidOperationException("no app page is shown");
            var element = Visible(page).FirstOrDefault(e => NameOf(page, e) == target)
                          ?? Visible(page).FirstOrDefault(e => string.Equals(TextOf(e), target, StringComparison.OrdinalIgnoreCase))
                          ?? throw new InvalidOperationException($"nothing to tap named or showing \"{target}\"");
            if (element is Button button)
            {
                if (!button.IsEnabled)
                    throw new InvalidOperationException($"{target} is not enabled");
                ((IButtonController)button).SendClicked();
                return;
            }
            for (var each = element as View; each != null; each = each.Parent as View)
            {
                var tap = each.GestureRecognizers.OfType<TapGestureRecognizer>().FirstOrDefault();
                if (tap != null)
                {
                    tap.SendTapped(each);
                    return;
                }
            }
            throw new InvalidOperationException($"{target} does not respond to a tap");
        }

        /// <summary>
        /// Only IsVisible hides an element here. Opacity, size and clipping are not checked, so an
        /// element a person could not see may still be listed and tapped.
        /// </summary>
        static IEnumerable<Element> Visible(Element element)
        {
            if (element is VisualElement visual && !visual.IsVisible)
                yield break;
            yield return element;
            foreach (var child in element.LogicalChildren.SelectMany(Visible))
                yield return child;
        }

        static string NameOf(Page page, Element element) =>
            page.GetType().GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public)
                .FirstOrDefault(f => typeof(Element).IsAssignableFrom(f.FieldType) && ReferenceEquals(f.GetValue(page), element))?.Name;

        /// <summary>
        /// Only Label and Button text is read. Text the user sees in other controls, such as an
        /// entry, never appears in the "shows" line and never matches a tap by text.
        /// </summary>
        static string TextOf(Element element) => (element as Label)?.Text ?? (element as Button)?.Text;

        public string Screen()
        {
            var text = new StringBuilder();
            if (Activities.InBackground)
                text.AppendLine("[home screen]");
            else if (Activities.Top is SystemActivity system)
                foreach (var line in system.Describe())
                    text.AppendLine(line);
            else if (Activities.Top is FormsAppCompatActivity activity && activity.Root == null)
                text.AppendLine($"[{activity.GetType().Name}]");
            var root = ShownRoot();
            if (root != null)
                foreach (var page in new[] { root.Shown }.Concat(root.Modals).Where(p => p != null))
                    Describe(page, text);
            text.AppendLine($"  display: {(Handset.IsLandscape ? "landscape" : "portrait")}, rotation {Handset.DisplayRotation}, " +
                            $"locked: {Activities.Stack.LastOrDefault(a => !(a is SystemActivity))?.RequestedOrientation.ToString() ?? "-"}" +
                            (Handset.KeyboardPx > 0 ? ", keyboard shown" : ""));
            foreach (var alert in Handset.Alerts)
                text.AppendLine($"  waiting: alert \"{alert.Title}\" {alert.Message} [{string.Join(" | ", alert.Buttons)}]");
            if (Handset.Fingerprint != null)
                text.AppendLine($"  waiting: fingerprint {Handset.FingerprintPrompt}");
            else if (Handset.WaitingFor is string waiting && Handset.Alerts.Count == 0)
                text.AppendLine($"  waiting: {waiting}");
            return text.ToString();
        }

        void Describe(Page page, StringBuilder text)
        {
            text.AppendLine($"[{page.GetType().Name}] {page.Width:0}x{page.Height:0}");
            var texts = new List<string>();
            var names = new List<string>();
            foreach (var element in Visible(page))
            {
                var name = NameOf(page, element);
                if (name != null && !(element is Image image && image.Source == null) && !(element is Layout<View>))
                    names.Add(name);
                if (!string.IsNullOrWhiteSpace(TextOf(element)))
                    texts.Add(element is Button ? $"[{TextOf(element)}]" : $"\"{TextOf(element)}\"");
                if (element is HybridWebView)
                {
                    var webView = WebView();
                    text.AppendLine($"  web view: {webView?.Url} ({webView?.PageState})");
                }
            }
            text.AppendLine("  shows: " + string.Join(" ", texts));
            text.AppendLine("  named: " + string.Join(", ", names));
        }

        /// <summary>
        /// What happened since the last report: device events, scripts the app gave the page,
        /// and the answers to calls that have come back.
        /// </summary>
        string Report()
        {
            var text = new StringBuilder();
            foreach (var line in Handset.TakeLog())
                text.AppendLine("  > " + line);
            var webView = WebView();
            if (webView != null)
            {
                _scriptsShown.TryGetValue(webView, out var shown);
                foreach (var script in webView.EvaluatedScripts.Skip(shown))
                    text.AppendLine("  js< " + script);
                _scriptsShown[webView] = webView.EvaluatedScripts.Count;
            }
            foreach (var call in _calls.Where(c => c.IsCompleted).ToList())
            {
                _calls.Remove(call);
                text.AppendLine("  " + (call.IsFaulted ? "call failed: " + call.Exception.InnerException.Message : call.Result));
            }
            return text.ToString();
        }

        #endregion
    }
}
