// Stand-in for Xamarin.Forms, which no registry here serves: the members that ObdaZa's code and XAML use, and the few
// that a platform (the host in stubs/Phone, or a test) uses to drive the app. It lays nothing out and draws nothing.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;

namespace Xamarin.Forms
{
    public class Element
    {
        object bindingContext;
        internal readonly List<(PropertyInfo Property, string Path)> Bindings = new List<(PropertyInfo, string)>();

        public string Name { get; set; }
        public virtual IEnumerable<Element> LogicalChildren => Enumerable.Empty<Element>();

        public object BindingContext
        {
            get { return bindingContext; }
            set
            {
                bindingContext = value;
                if (value is INotifyPropertyChanged source) source.PropertyChanged += Update;
                Update(value, null);
                foreach (var child in LogicalChildren) child.BindingContext = value;
            }
        }

        /// <summary>
        /// Values flow only from the binding context to this element; a view's own changes, such as
        /// typed Entry text, never reach the source, unlike Xamarin.Forms, where two-way bindings
        /// write them back.
        /// </summary>
        void Update(object sender, PropertyChangedEventArgs e)
        {
            foreach (var (property, path) in Bindings.Where(b => e == null || b.Path == e.PropertyName))
                property.SetValue(this, bindingContext?.GetType().GetProperty(path)?.GetValue(bindingContext));
        }

        public T FindByName<T>(string name) => (T)(object)Find(this, name);

        static Element Find(Element element, string name) => element.Name == name ? element : element.LogicalChildren.Select(child => Find(child, name)).FirstOrDefault(found => found != null);
    }

    public class VisualElement : Element
    {
        public bool IsVisible { get; set; } = true;
        public bool IsFocused { get; private set; }
        /// <summary>
        /// X and Y stay 0 because nothing lays views out; in Xamarin.Forms they come from layout.
        /// </summary>
        public double X { get; }
        public double Y { get; }
        public double Width { get; private set; }
        public double Height { get; private set; }
        public double Scale { get; set; } = 1;
        public double AnchorX { get; set; }
        public double AnchorY { get; set; }
        public double TranslationX { get; set; }
        public double TranslationY { get; set; }

        /// <summary>
        /// Always takes focus and returns true; in Xamarin.Forms, Focus can return false when the
        /// view cannot take focus.
        /// </summary>
        public bool Focus() => IsFocused = true;

        public void SetSize(double width, double height)            // the platform gives every view the screen's size
        {
            Width = width;
            Height = height;
            foreach (var child in LogicalChildren.OfType<VisualElement>()) child.SetSize(width, height);
        }
    }

    public class View : VisualElement
    {
        public IList<GestureRecognizer> GestureRecognizers { get; } = new List<GestureRecognizer>();
    }

    public class Layout : View
    {
        public IList<View> Children { get; } = new List<View>();
        public override IEnumerable<Element> LogicalChildren => Children;
    }

    public enum StackOrientation { Vertical, Horizontal }

    public class StackLayout : Layout
    {
        public StackOrientation Orientation { get; set; }
    }

    public class Grid : Layout { }

    public class ScrollView : View
    {
        public View Content { get; set; }
        public override IEnumerable<Element> LogicalChildren => new[] { Content };
    }

    public class Label : View
    {
        public string Text { get; set; }
    }

    public class Entry : View
    {
        public string Text { get; set; }
        public bool IsPassword { get; set; }
    }

    public class Button : View
    {
        public string Text { get; set; }
        public event EventHandler Clicked;

        public void SendClicked() => Clicked?.Invoke(this, EventArgs.Empty);
    }

    public class Image : View
    {
        public string Source { get; set; }
    }

    public class ActivityIndicator : View
    {
        public bool IsRunning { get; set; }
    }

    public class ListView : View
    {
        public IEnumerable ItemsSource { get; set; }
        public DataTemplate ItemTemplate { get; set; }
        public event EventHandler<ItemTappedEventArgs> ItemTapped;

        public void SendItemTapped(object item) => ItemTapped?.Invoke(this, new ItemTappedEventArgs { Item = item });
    }

    public class ItemTappedEventArgs : EventArgs
    {
        public object Item { get; set; }
    }

    public class TextCell : Element
    {
        public string Text { get; set; }
    }

    public class DataTemplate
    {
        readonly Func<object> load;

        public DataTemplate(Func<object> loadTemplate) => load = loadTemplate;

        public object CreateContent() => load();
    }

    public record struct Point(double X, double Y);

    public enum GestureStatus { Started, Running, Completed }

    public class GestureRecognizer { }

    public class PinchGestureRecognizer : GestureRecognizer
    {
        public event EventHandler<PinchGestureUpdatedEventArgs> PinchUpdated;

        public void SendPinch(Element sender, GestureStatus status, double scale, Point origin) =>
            PinchUpdated?.Invoke(sender, new PinchGestureUpdatedEventArgs { Status = status, Scale = scale, ScaleOrigin = origin });
    }

    public class PinchGestureUpdatedEventArgs : EventArgs
    {
        public GestureStatus Status { get; set; }
        public double Scale { get; set; }
        public Point ScaleOrigin { get; set; }
    }

    public class PanGestureRecognizer : GestureRecognizer
    {
        public event EventHandler<PanUpdatedEventArgs> PanUpdated;

        public void SendPan(Element sender, GestureStatus status, double totalX, double totalY) =>
            PanUpdated?.Invoke(sender, new PanUpdatedEventArgs { StatusType = status, TotalX = totalX, TotalY = totalY });
    }

    public class PanUpdatedEventArgs : EventArgs
    {
        public GestureStatus StatusType { get; set; }
        public double TotalX { get; set; }
        public double TotalY { get; set; }
    }

    public class Page : VisualElement
    {
        public INavigation Navigation => Application.Current.Modal;

        protected virtual void OnAppearing() { }
        protected virtual void OnDisappearing() { }

        internal virtual void SendAppearing() => OnAppearing();

        internal void SendDisappearing() => OnDisappearing();
    }

    public class ContentPage : Page
    {
        public View Content { get; set; }
        public override IEnumerable<Element> LogicalChildren => new[] { Content };
    }

    public class NavigationPage : Page
    {
        public NavigationPage(Page root) => RootPage = root;

        public Page RootPage { get; }
        public override IEnumerable<Element> LogicalChildren => new[] { RootPage };

        internal override void SendAppearing() => RootPage.SendAppearing();
    }

    public interface INavigation
    {
        IReadOnlyList<Page> ModalStack { get; }
        Task PushModalAsync(Page page);
        Task<Page> PopModalAsync();
    }

    class ModalNavigation : INavigation                               // one modal stack for the app
    {
        readonly List<Page> pages = new List<Page>();

        public IReadOnlyList<Page> ModalStack => pages;

        public Task PushModalAsync(Page page)
        {
            pages.Add(page);
            page.SendAppearing();
            return Task.CompletedTask;
        }

        public Task<Page> PopModalAsync()
        {
            var page = pages[pages.Count - 1];
            pages.Remove(page);
            page.SendDisappearing();
            return Task.FromResult(page);
        }
    }

    public class Application : Element
    {
        static readonly string file = Path.Combine(AppContext.BaseDirectory, "Properties.json");
        internal readonly ModalNavigation Modal = new ModalNavigation();

        public Application()
        {
            Current = this;
            if (File.Exists(file))
                foreach (var property in JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(file))) Properties[property.Key] = property.Value;
        }

        public static Application Current { get; private set; }
        public Page MainPage { get; set; }
        public IDictionary<string, object> Properties { get; } = new Dictionary<string, object>();

        public Task SavePropertiesAsync()                              // string values, kept as a phone keeps them
        {
            File.WriteAllText(file, JsonSerializer.Serialize(Properties.Where(p => p.Value is string).ToDictionary(p => p.Key, p => p.Value)));
            return Task.CompletedTask;
        }

        protected virtual void OnStart() { }
        /// <summary>
        /// OnSleep and OnResume are never called by this stub, whereas Xamarin.Forms calls them
        /// when the app goes to the background and returns.
        /// </summary>
        protected virtual void OnSleep() { }
        protected virtual void OnResume() { }

        internal void SendStart() => OnStart();
    }

    public static class Device
    {
        public const string Android = "Android";
        public static string RuntimePlatform { get; internal set; }
    }

    public static class DependencyService
    {
        static readonly List<object> services = new List<object>();

        /// <summary>
        /// The instance is built here at registration, and Get returns the last registered object
        /// of a matching type; Xamarin.Forms builds a registered type only when Get first asks for
        /// it.
        /// </summary>
        public static void Register<T>() where T : new()
        {
            services.Add(new T());
        }

        public static T Get<T>() => services.OfType<T>().LastOrDefault();
    }

    public static class Forms
    {
        public static void Init(string platform) => Device.RuntimePlatform = platform;

        public static void LoadApplication(Application app)
        {
            Run(() =>
            {
                app.SendStart();
                app.MainPage.SendAppearing();
            });
        }

        public static void Run(Action action)                        // as the phone's main thread runs it, async handlers and all
        {
            var thread = new MainThread();
            var previous = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(thread);
            try
            {
                thread.Post(_ => action(), null);
                while (thread.Pending > 0 || thread.Queue.Count > 0)
                {
                    var (callback, state) = thread.Queue.Take();
                    callback(state);
                }
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(previous);
            }
        }

        class MainThread : SynchronizationContext
        {
            public readonly BlockingCollection<(SendOrPostCallback, object)> Queue = new BlockingCollection<(SendOrPostCallback, object)>();
            public int Pending;

            public override void Post(SendOrPostCallback d, object state) => Queue.Add((d, state));

            public override void OperationStarted() => Interlocked.Increment(ref Pending);

            public override void OperationCompleted()
            {
                if (Interlocked.Decrement(ref Pending) == 0) Post(_ => { }, null);
            }
        }
    }
}
