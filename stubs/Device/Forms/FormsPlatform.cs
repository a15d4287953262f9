// Stand-in for Xamarin.Forms.Platform.Android: what FormsAppCompatActivity does for this app. It
// shows the application's pages in the activity, lays them out to the screen, creates exported
// renderers, follows the activity's lifecycle, and hands alerts to the user.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using StandIn;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms
{
    public static class Forms
    {
        public static bool IsInitialized { get; private set; }

        public static void Init(global::Android.Content.Context activity, global::Android.OS.Bundle bundle)
        {
            if (IsInitialized)
                return;
            Device.PlatformServices = new FormsServices();
            Device.Info = new FormsDeviceInfo();
            Device.SetIdiom(TargetIdiom.Phone);
            DependencyService.Register<ISystemResourcesProvider, FormsSystemResources>();
            Registrar.RegisterAll(new[] { typeof(ExportRendererAttribute) });
            IsInitialized = true;
        }
    }

    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class ExportRendererAttribute : HandlerAttribute
    {
        public ExportRendererAttribute(Type handler, Type target) : base(handler, target) { }
    }

    class FormsSystemResources : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources() => new ResourceDictionary();
    }

    class FormsDeviceInfo : DeviceInfo
    {
        public override Size PixelScreenSize => new Size(Handset.WidthPx, Handset.HeightPx);
        public override Size ScaledScreenSize => new Size(Handset.WidthPx / Handset.Density, Handset.HeightPx / Handset.Density);
        public override double ScalingFactor => Handset.Density;
    }

    class FormsTicker : Ticker
    {
        Timer _timer;

        protected override void EnableTimer() =>
            _timer = new Timer(_ => Looper.Post(() => SendSignals()), null, 16, 16);

        protected override void DisableTimer()
        {
            _timer?.Dispose();
            _timer = null;
        }
    }

    class FormsServices : IPlatformServices
    {
        static readonly HttpClient _http = new HttpClient();

        public bool IsInvokeRequired => !Looper.IsMainThread;
        public string RuntimePlatform => Device.Android;
        public OSAppTheme RequestedTheme => Handset.DarkTheme ? OSAppTheme.Dark : OSAppTheme.Light;

        public void BeginInvokeOnMainThread(Action action) => Looper.Post(action);
        public Ticker CreateTicker() => new FormsTicker();
        public System.Reflection.Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();
        public string GetHash(string input) => GetMD5Hash(input);
        public string GetMD5Hash(string input) => Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(input))).ToLowerInvariant();
        public Color GetNamedColor(string name) => Color.Default;
        public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => _http.GetStreamAsync(uri, cancellationToken);
        public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException();
        public void OpenUriAction(Uri uri) =>
            global::Android.App.Application.Context.StartActivity(new global::Android.Content.Intent(global::Android.Content.Intent.ActionView, global::Android.Net.Uri.Parse(uri.ToString())));
        public void QuitApplication() => Activities.Kill();

        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Timer timer = null;
            timer = new Timer(_ => Looper.Post(() =>
            {
                if (!callback())
                    timer.Dispose();
            }), null, interval, interval);
        }

        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            switch (size)
            {
                case NamedSize.Micro: return 10;
                case NamedSize.Small:
                case NamedSize.Caption: return 12;
                case NamedSize.Medium:
                case NamedSize.Subtitle: return 16;
                case NamedSize.Large:
                case NamedSize.Header: return 22;
                case NamedSize.Title: return 24;
                default: return 14;
            }
        }

        /// <summary>
        /// What a native view would ask for: text by its length, images and others a fixed size.
        /// </summary>
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
        {
            var text = (view as Label)?.Text ?? (view as Button)?.Text;
            var size = text != null ? new Size(Math.Min(widthConstraint, text.Length * 8 + 16), 24 + (view is Button ? 16 : 0))
                : view is Image ? new Size(48, 48) : new Size(40, 40);
            return new SizeRequest(size, size);
        }
    }
}

namespace Xamarin.Forms.Platform.Android
{
    public interface IVisualElementRenderer
    {
        VisualElement Element { get; }
        void SetElement(VisualElement element);
    }

    public class ElementChangedEventArgs<TElement> : EventArgs where TElement : Element
    {
        public ElementChangedEventArgs(TElement oldElement, TElement newElement)
        {
            OldElement = oldElement;
            NewElement = newElement;
        }

        public TElement OldElement { get; }
        public TElement NewElement { get; }
    }

    public class ViewRenderer<TView, TNativeView> : global::Android.Views.ViewGroup, IVisualElementRenderer
        where TView : View where TNativeView : global::Android.Views.View
    {
        public ViewRenderer(global::Android.Content.Context context) : base(context) { }

        public TView Element { get; private set; }
        public TNativeView Control { get; private set; }
        VisualElement IVisualElementRenderer.Element => Element;

        public void SetElement(VisualElement element)
        {
            var old = Element;
            Element = (TView)element;
            OnElementChanged(new ElementChangedEventArgs<TView>(old, Element));
        }

        protected void SetNativeControl(TNativeView control)
        {
            if (Control != null)
                RemoveView(Control);
            Control = control;
            AddView(control);
        }

        protected virtual void OnElementChanged(ElementChangedEventArgs<TView> e) { }
    }

    enum Lifecycle
    {
        None,
        Create,
        Start,
        Restart,
        Resume,
        Pause,
        Stop
    }

    public class FormsAppCompatActivity : global::Android.App.Activity
    {
        Application _application;
        FormsRootView _root;
        Lifecycle _previous, _current;

        public static int ToolbarResource { get; set; }
        public static int TabLayoutResource { get; set; }

        /// <summary>
        /// The root view that shows the application's pages, once the application is loaded.
        /// </summary>
        public FormsRootView Root => _root;

        protected void LoadApplication(Application application)
        {
            _application = application ?? throw new ArgumentNullException(nameof(application));
            _root = new FormsRootView(this, application);
            ((global::Android.Views.ViewGroup)Window.FindViewById(global::Android.Resource.Id.Content)).AddView(_root);
            MessagingCenter.Subscribe<Page, AlertArguments>(this, Page.AlertSignalName, (page, arguments) => _root.Alert(arguments));
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(this, Page.ActionSheetSignalName, (page, arguments) => _root.ActionSheet(arguments));
        }

        protected override void OnCreate(global::Android.OS.Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            Change(Lifecycle.Create);
        }

        protected override void OnStart() { base.OnStart(); Change(Lifecycle.Start); }
        protected override void OnRestart() { base.OnRestart(); Change(Lifecycle.Restart); }
        protected override void OnResume() { base.OnResume(); Change(Lifecycle.Resume); }
        protected override void OnPause() { base.OnPause(); Change(Lifecycle.Pause); }
        protected override void OnStop() { base.OnStop(); Change(Lifecycle.Stop); }

        protected override void OnDestroy()
        {
            if (_application != null)
            {
                MessagingCenter.Unsubscribe<Page, AlertArguments>(this, Page.AlertSignalName);
                MessagingCenter.Unsubscribe<Page, ActionSheetArguments>(this, Page.ActionSheetSignalName);
                _root.Detach();
            }
            base.OnDestroy();
        }

        /// <summary>
        /// The application starts after the first create and start, sleeps when the activity
        /// stops after pausing, and resumes when it restarts after stopping.
        /// </summary>
        void Change(Lifecycle state)
        {
            _previous = _current;
            _current = state;
            if (_application == null)
                return;
            if (_previous == Lifecycle.Create && _current == Lifecycle.Start)
                _application.SendStart();
            else if (_previous == Lifecycle.Stop && _current == Lifecycle.Restart)
                _application.SendResume();
            else if (_previous == Lifecycle.Pause && _current == Lifecycle.Stop)
                _application.SendSleep();
        }
    }

    /// <summary>
    /// Shows the main page and the modal pages on top of it, sized to the view.
    /// </summary>
    public class FormsRootView : global::Android.Views.ViewGroup
    {
        readonly global::Android.Content.Context _context;
        readonly Application _application;
        readonly Dictionary<Element, IVisualElementRenderer> _renderers = new Dictionary<Element, IVisualElementRenderer>();

        public FormsRootView(global::Android.Content.Context context, Application application) : base(context)
        {
            _context = context;
            _application = application;
            application.PropertyChanged += OnApplicationPropertyChanged;
            application.ModalPushed += OnModalPushed;
            application.ModalPopped += OnModalPopped;
            Shown = application.MainPage;
            if (Shown != null)
                Show(Shown);
        }

        public Page Shown { get; private set; }
        public IReadOnlyList<Page> Modals => Shown?.Navigation.ModalStack ?? (IReadOnlyList<Page>)Array.Empty<Page>();
        public IVisualElementRenderer RendererOf(Element element) => element != null && _renderers.TryGetValue(element, out var r) ? r : null;

        internal void Detach()
        {
            _application.PropertyChanged -= OnApplicationPropertyChanged;
            _application.ModalPushed -= OnModalPushed;
            _application.ModalPopped -= OnModalPopped;
        }

        void OnApplicationPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName != nameof(Application.MainPage) || _application.MainPage == Shown)
                return;
            var old = Shown;
            Shown = _application.MainPage;
            if (old != null)
            {
                old.SendDisappearing();
                Forget(old);
            }
            if (Shown != null)
                Show(Shown);
        }

        void OnModalPushed(object sender, ModalPushedEventArgs e) => Show(e.Modal);

        void OnModalPopped(object sender, ModalPoppedEventArgs e)
        {
            e.Modal.SendDisappearing();
            Forget(e.Modal);
        }

        void Show(Page page)
        {
            Enable(page);
            page.DescendantAdded += OnDescendantAdded;
            RequestLayout();
            page.SendAppearing();
        }

        void Forget(Page page)
        {
            page.DescendantAdded -= OnDescendantAdded;
            foreach (var element in new[] { (Element)page }.Concat(page.Descendants()))
                _renderers.Remove(element);
        }

        void OnDescendantAdded(object sender, ElementEventArgs e) => Enable(e.Element);

        /// <summary>
        /// Marks the element and its descendants as shown by a platform, and gives those with an
        /// exported renderer their renderer.
        /// </summary>
        void Enable(Element element)
        {
            foreach (var each in new[] { element }.Concat(element.Descendants()))
            {
                if (each is VisualElement visual)
                    visual.IsPlatformEnabled = true;
                if (_renderers.ContainsKey(each))
                    continue;
                var handler = Registrar.Registered.GetHandlerType(each.GetType());
                if (handler != null && typeof(IVisualElementRenderer).IsAssignableFrom(handler))
                {
                    var renderer = (IVisualElementRenderer)Activator.CreateInstance(handler, _context);
                    _renderers[each] = renderer;
                    renderer.SetElement((VisualElement)each);
                }
            }
        }

        protected override void OnLayout(int width, int height)
        {
            var bounds = new Rectangle(0, 0, width / Handset.Density, height / Handset.Density);
            Shown?.Layout(bounds);
            foreach (var modal in Modals)
                modal.Layout(bounds);
        }

        internal void Alert(AlertArguments arguments)
        {
            var buttons = new[] { arguments.Accept, arguments.Cancel }.Where(b => b != null).ToList();
            Handset.Alerts.Add(new UserAlert
            {
                Title = arguments.Title,
                Message = arguments.Message,
                Buttons = buttons,
                Answer = button => arguments.SetResult(button == arguments.Accept)
            });
        }

        internal void ActionSheet(ActionSheetArguments arguments)
        {
            var buttons = new[] { arguments.Destruction }.Concat(arguments.Buttons ?? Enumerable.Empty<string>())
                .Concat(new[] { arguments.Cancel }).Where(b => b != null).ToList();
            Handset.Alerts.Add(new UserAlert
            {
                Title = arguments.Title,
                Buttons = buttons,
                Answer = button => arguments.SetResult(button)
            });
        }
    }
}
