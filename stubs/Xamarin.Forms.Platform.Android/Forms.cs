// Stand-in for Xamarin.Forms' Android platform: Forms.Init registers the renderers and dependencies
// that assemblies export (the platform services themselves are the stand-in device's), the activity
// sends the app its start, sleep and resume as Android's lifecycle goes, back goes to the page on top,
// and a renderer is made for an element its renderer is exported for (Platform.CreateRendererWithContext,
// called by the stand-in device when the element is on screen).
using System;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using Android.Content;
using Android.OS;
using AndroidX.AppCompat.App;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;
using AView = Android.Views.View;

namespace Xamarin.Forms
{
    public static class Forms
    {
        public static bool IsInitialized { get; private set; }

        public static Context Context { get; private set; }

        public static void Init(Context activity, Bundle bundle)
        {
            Context = activity;
            if (IsInitialized)
                return;
            Registrar.RegisterAll(new[] { typeof(ExportRendererAttribute) });
            IsInitialized = true;
        }
    }

    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class ExportRendererAttribute : HandlerAttribute
    {
        public ExportRendererAttribute(Type handler, Type target) : base(handler, target)
        {
        }
    }
}

namespace Xamarin.Forms.Platform.Android
{
    public class FormsAppCompatActivity : AppCompatActivity
    {
        enum State { None, OnCreate, OnStart, OnRestart, OnResume, OnPause, OnStop }

        Application _application;
        State _previous, _current;

        protected void LoadApplication(Application application) => _application = application;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            Go(State.OnCreate);
        }

        protected override void OnStart()
        {
            base.OnStart();
            Go(State.OnStart);
        }

        protected override void OnRestart()
        {
            base.OnRestart();
            Go(State.OnRestart);
        }

        protected override void OnResume()
        {
            base.OnResume();
            Go(State.OnResume);
        }

        protected override void OnPause()
        {
            base.OnPause();
            Go(State.OnPause);
        }

        protected override void OnStop()
        {
            base.OnStop();
            Go(State.OnStop);
        }

        void Go(State state)
        {
            _previous = _current;
            _current = state;
            if (_application == null)
                return;
            if (_previous == State.OnCreate && _current == State.OnStart)
                _application.SendStart();
            else if (_previous == State.OnRestart && _current == State.OnStart)
                _application.SendResume();
            else if (_previous == State.OnPause && _current == State.OnStop)
                _application.SendSleep();
        }

        public override void OnBackPressed()
        {
            if (Platform.SendBackButtonPressed())
                return;
            base.OnBackPressed();
        }
    }

    public static class Platform
    {
        static readonly ConditionalWeakTable<VisualElement, IVisualElementRenderer> Renderers = new ConditionalWeakTable<VisualElement, IVisualElementRenderer>();

        /// <summary>The renderer exported for the element's type, made and given the element; null if none is exported.</summary>
        public static IVisualElementRenderer CreateRendererWithContext(VisualElement element, Context context)
        {
            var renderer = Registrar.Registered.GetHandlerForObject<IVisualElementRenderer>(element, context);
            if (renderer == null)
                return null;
            SetRenderer(element, renderer);
            renderer.SetElement(element);
            return renderer;
        }

        public static IVisualElementRenderer GetRenderer(VisualElement element) => Renderers.TryGetValue(element, out var renderer) ? renderer : null;

        public static void SetRenderer(VisualElement element, IVisualElementRenderer renderer)
        {
            Renderers.Remove(element);
            Renderers.Add(element, renderer);
        }

        /// <summary>Back goes to the page on top (a modal page, else the main page), which may pop a modal page.</summary>
        internal static bool SendBackButtonPressed()
        {
            var mainPage = Application.Current?.MainPage;
            if (mainPage == null)
                return false;
            var modal = mainPage.Navigation.ModalStack.LastOrDefault();
            if ((modal ?? mainPage).SendBackButtonPressed())
                return true;
            if (modal == null)
                return false;
            mainPage.Navigation.PopModalAsync();
            return true;
        }
    }

    public interface IVisualElementRenderer : IRegisterable
    {
        VisualElement Element { get; }

        AView View { get; }

        void SetElement(VisualElement element);

        SizeRequest GetDesiredSize(int widthConstraint, int heightConstraint);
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

    public class VisualElementRenderer<TElement> : global::Android.Views.ViewGroup, IVisualElementRenderer where TElement : VisualElement
    {
        protected VisualElementRenderer(Context context) : base(context)
        {
        }

        public TElement Element { get; private set; }

        VisualElement IVisualElementRenderer.Element => Element;

        public AView View => this;

        public void SetElement(TElement element)
        {
            var oldElement = Element;
            Element = element;
            if (oldElement != null)
                oldElement.PropertyChanged -= OnElementPropertyChanged;
            if (element != null)
                element.PropertyChanged += OnElementPropertyChanged;
            OnElementChanged(new ElementChangedEventArgs<TElement>(oldElement, element));
        }

        void IVisualElementRenderer.SetElement(VisualElement element) => SetElement((TElement)element);

        protected virtual void OnElementChanged(ElementChangedEventArgs<TElement> e)
        {
        }

        protected virtual void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
        }

        public virtual SizeRequest GetDesiredSize(int widthConstraint, int heightConstraint)
        {
            return new SizeRequest(new Size(Math.Max(Element.WidthRequest, 0), Math.Max(Element.HeightRequest, 0)));
        }
    }

    public class ViewRenderer<TView, TNativeView> : VisualElementRenderer<TView> where TView : View where TNativeView : AView
    {
        protected ViewRenderer(Context context) : base(context)
        {
        }

        public TNativeView Control { get; private set; }

        protected void SetNativeControl(TNativeView control)
        {
            if (Control != null)
                RemoveView(Control);
            Control = control;
            AddView(control);
        }
    }

    /// <summary>Forms' WebView renderer: a native web view that loads the element's source.</summary>
    public class WebViewRenderer : ViewRenderer<WebView, global::Android.Webkit.WebView>
    {
        public WebViewRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<WebView> e)
        {
            base.OnElementChanged(e);
            if (Control == null && e.NewElement != null)
            {
                var webView = new global::Android.Webkit.WebView(Context);
                webView.SetWebViewClient(new global::Android.Webkit.WebViewClient());
                SetNativeControl(webView);
            }

            if (e.NewElement?.Source is UrlWebViewSource url && !string.IsNullOrEmpty(url.Url))
                Control.LoadUrl(url.Url);
            else if (e.NewElement?.Source is HtmlWebViewSource html)
                Control.LoadDataWithBaseURL(html.BaseUrl, html.Html, "text/html", "UTF-8", null);
        }
    }

    public static class ColorExtensions
    {
        public static global::Android.Graphics.Color ToAndroid(this Color color)
        {
            return new global::Android.Graphics.Color((int)(color.R * 255), (int)(color.G * 255), (int)(color.B * 255), (int)(color.A * 255));
        }
    }
}
