// Stand-in for the Windows Runtime's XAML application model (Windows.UI.Xaml: Application, Window, Frame,
// Page and the element base classes), written for this project: no Windows runtime exists on Linux.
// Only what the project calls; elements are property holders with the events the project uses.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Windows.ApplicationModel;
using Windows.ApplicationModel.Activation;
using Windows.Foundation;
using Windows.UI.Core;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Input;
using Windows.UI.Xaml.Navigation;

namespace Windows.UI.Xaml
{
    /// <summary>
    /// Application.Start runs the initialization callback and then OnLaunched on StandIn.UiThread.
    /// Frame.Navigate builds the page, sizes it to StandIn.Screen and queues its Loading and Loaded
    /// events on that thread, and CoreDispatcher.RunAsync queues handlers there as well. The
    /// internal StandIn members let a console tap, type into, select in and list the elements that
    /// were adopted as children.
    /// </summary>
    public enum Visibility { Visible, Collapsed }

    public enum TextWrapping { NoWrap = 1, Wrap = 2 }

    public enum HorizontalAlignment { Left, Center, Right, Stretch }

    public enum VerticalAlignment { Top, Center, Bottom, Stretch }

    public enum ElementTheme { Default, Light, Dark }

    public struct Thickness
    {
        public Thickness(double left, double top, double right, double bottom)
        {
            Left = left;
            Top = top;
            Right = right;
            Bottom = bottom;
        }

        public double Left { get; set; }
        public double Top { get; set; }
        public double Right { get; set; }
        public double Bottom { get; set; }
    }

    public class RoutedEventArgs
    {
    }

    public delegate void RoutedEventHandler(object sender, RoutedEventArgs e);

    public sealed class ExceptionRoutedEventArgs : RoutedEventArgs
    {
        internal ExceptionRoutedEventArgs(string errorMessage)
        {
            ErrorMessage = errorMessage;
        }

        public string ErrorMessage { get; }
    }

    public delegate void ExceptionRoutedEventHandler(object sender, ExceptionRoutedEventArgs e);

    public sealed class SizeChangedEventArgs : RoutedEventArgs
    {
    }

    public delegate void SizeChangedEventHandler(object sender, SizeChangedEventArgs e);

    public sealed class UnhandledExceptionEventArgs
    {
        internal UnhandledExceptionEventArgs(Exception exception)
        {
            Exception = exception;
            Message = exception.Message;
        }

        public Exception Exception { get; }
        public string Message { get; }
        public bool Handled { get; set; }
    }

    public delegate void UnhandledExceptionEventHandler(object sender, UnhandledExceptionEventArgs e);

    public delegate void SuspendingEventHandler(object sender, SuspendingEventArgs e);

    public sealed class ApplicationInitializationCallbackParams
    {
    }

    public delegate void ApplicationInitializationCallback(ApplicationInitializationCallbackParams p);

    public class DependencyObject
    {
        public CoreDispatcher Dispatcher { get; } = CoreDispatcher.Current;
    }

    public sealed class ResourceDictionary : Dictionary<object, object>
    {
        public new object this[object key]
        {
            get { return TryGetValue(key, out object value) ? value : null; }
            set { base[key] = value; }
        }
    }

    public class UIElement : DependencyObject
    {
        public event TappedEventHandler Tapped;
        public event DoubleTappedEventHandler DoubleTapped;
        public event RoutedEventHandler GotFocus;
        public event RoutedEventHandler LostFocus;
        public event TypedEventHandler<UIElement, RoutedEventArgs> ContextCanceled;

        public Visibility Visibility { get; set; }
        public bool AllowDrop { get; set; }
        public bool CanDrag { get; set; }
        public bool IsDoubleTapEnabled { get; set; } = true;
        public bool IsTapEnabled { get; set; } = true;

        internal void RaiseTapped()
        {
            Tapped?.Invoke(this, new TappedRoutedEventArgs());
        }

        internal void RaiseDoubleTapped()
        {
            DoubleTapped?.Invoke(this, new DoubleTappedRoutedEventArgs());
        }

        internal void RaiseGotFocus()
        {
            GotFocus?.Invoke(this, new RoutedEventArgs());
        }

        internal void RaiseLostFocus()
        {
            LostFocus?.Invoke(this, new RoutedEventArgs());
        }
    }

    public class FrameworkElement : UIElement
    {
        public event RoutedEventHandler Loaded;
        public event RoutedEventHandler Unloaded;
        public event TypedEventHandler<FrameworkElement, object> Loading;
        public event SizeChangedEventHandler SizeChanged;

        public string Name { get; set; } = "";
        public object Tag { get; set; }
        public DependencyObject Parent { get; internal set; }
        public double Width { get; set; } = double.NaN;
        public double Height { get; set; } = double.NaN;
        public double MinWidth { get; set; }
        public double MinHeight { get; set; }
        /// <summary>
        /// Unlike XAML, where ActualWidth and ActualHeight come from a layout pass, this stub
        /// returns the set Width or Height, or otherwise the size that Frame.Navigate assigns (the
        /// screen size for a page, 0 for any other element).
        /// </summary>
        public double ActualWidth => double.IsNaN(Width) ? StandInWidth : Width;
        public double ActualHeight => double.IsNaN(Height) ? StandInHeight : Height;
        public Thickness Margin { get; set; }
        public HorizontalAlignment HorizontalAlignment { get; set; } = HorizontalAlignment.Stretch;
        public VerticalAlignment VerticalAlignment { get; set; } = VerticalAlignment.Stretch;
        public ElementTheme RequestedTheme { get; set; }
        public ResourceDictionary Resources { get; set; } = new ResourceDictionary();

        // The size the stand-in lays the element out at when no Width or Height is set
        internal double StandInWidth { get; set; }
        internal double StandInHeight { get; set; }

        internal void RaiseLoading()
        {
            Loading?.Invoke(this, null);
        }

        internal void RaiseLoaded()
        {
            Loaded?.Invoke(this, new RoutedEventArgs());
        }

        internal void RaiseSizeChanged()
        {
            SizeChanged?.Invoke(this, new SizeChangedEventArgs());
        }

        // Makes the element this element's child
        internal T Adopt<T>(T child) where T : class
        {
            if (child is FrameworkElement element)
                element.Parent = this;
            return child;
        }

        // What the console reaches through this element
        internal virtual IEnumerable<object> StandInChildren()
        {
            return Enumerable.Empty<object>();
        }

        // The user's hands: the console's commands on this element
        internal virtual void StandInTap()
        {
            RaiseTapped();
        }

        internal virtual void StandInDoubleTap()
        {
            RaiseDoubleTapped();
        }

        internal virtual void StandInType(string text)
        {
            StandIn.Output.WriteLine($"{Name} takes no text.");
        }

        internal virtual void StandInSelect(string item)
        {
            StandIn.Output.WriteLine($"{Name} has nothing to select.");
        }

        internal virtual void StandInSlide(double value)
        {
            StandIn.Output.WriteLine($"{Name} does not slide.");
        }

        internal virtual object StandInItem(int index)
        {
            return null;
        }

        internal virtual string StandInShow()
        {
            string size = (double.IsNaN(Width) ? "" : FormattableString.Invariant($" width {Width}")) + (double.IsNaN(Height) ? "" : FormattableString.Invariant($" height {Height}"));
            return GetType().Name + size + (Visibility == Visibility.Visible ? "" : " (collapsed)");
        }
    }

    public sealed class Window
    {
        public static Window Current { get; } = new Window();

        public UIElement Content { get; set; }

        /// <summary>
        /// The body is empty in this stub, while in Windows the call activates the window and
        /// brings it to the foreground.
        /// </summary>
        public void Activate()
        {
        }
    }

    public class Application
    {
        public event UnhandledExceptionEventHandler UnhandledException;
        public event SuspendingEventHandler Suspending;
        public event EventHandler<object> Resuming;

        public Application()
        {
            Current = this;
        }

        public static Application Current { get; private set; }

        public static void Start(ApplicationInitializationCallback callback)
        {
            StandIn.UiThread.Run(() =>
            {
                callback(new ApplicationInitializationCallbackParams());
                Current?.OnLaunched(new LaunchActivatedEventArgs());
            });
        }

        protected virtual void OnLaunched(LaunchActivatedEventArgs args)
        {
        }

        public void Exit()
        {
            Suspending?.Invoke(this, new SuspendingEventArgs());
            StandIn.UiThread.Exit();
        }

        // True when a handler of UnhandledException handled the exception
        internal static bool RaiseUnhandledException(Exception exception)
        {
            var args = new UnhandledExceptionEventArgs(exception);
            Current?.UnhandledException?.Invoke(Current, args);
            return args.Handled;
        }
    }
}

namespace Windows.UI.Xaml.Navigation
{
    public sealed class NavigationEventArgs
    {
    }

    public delegate void LoadCompletedEventHandler(object sender, NavigationEventArgs e);

    public sealed class NavigationFailedEventArgs
    {
        internal NavigationFailedEventArgs(Type sourcePageType)
        {
            SourcePageType = sourcePageType;
        }

        public Type SourcePageType { get; }
    }

    public delegate void NavigationFailedEventHandler(object sender, NavigationFailedEventArgs e);
}

namespace Windows.UI.Xaml.Markup
{
    public interface IComponentConnector
    {
        void Connect(int connectionId, object target);
    }

    public interface IComponentConnector2
    {
        IComponentConnector GetBindingConnector(int connectionId, object target);
    }
}

namespace Windows.UI.Xaml.Input
{
    public sealed class TappedRoutedEventArgs : RoutedEventArgs
    {
        public bool Handled { get; set; }
    }

    public delegate void TappedEventHandler(object sender, TappedRoutedEventArgs e);

    public sealed class DoubleTappedRoutedEventArgs : RoutedEventArgs
    {
        public bool Handled { get; set; }
    }

    public delegate void DoubleTappedEventHandler(object sender, DoubleTappedRoutedEventArgs e);
}

namespace Windows.UI.Xaml.Controls
{
    public class Control : FrameworkElement
    {
        public bool IsEnabled { get; set; } = true;
        public double FontSize { get; set; } = 14;
        public Windows.UI.Text.FontWeight FontWeight { get; set; } = Windows.UI.Text.FontWeights.Normal;
        public Windows.UI.Xaml.Media.Brush Background { get; set; }
        public Windows.UI.Xaml.Media.Brush BorderBrush { get; set; }
        public Windows.UI.Xaml.Media.Brush Foreground { get; set; }
        public VerticalAlignment VerticalContentAlignment { get; set; }
    }

    public class ContentControl : Control
    {
        private object content;

        public object Content
        {
            get { return content; }
            set { content = Adopt(value); }
        }

        internal override IEnumerable<object> StandInChildren()
        {
            if (content != null)
                yield return content;
        }

        internal override object StandInItem(int index)
        {
            return (content as FrameworkElement)?.StandInItem(index);
        }

        internal override string StandInShow()
        {
            return content is FrameworkElement ? base.StandInShow() : $"{content}";
        }
    }

    public class UserControl : Control
    {
        private UIElement content;

        public UIElement Content
        {
            get { return content; }
            set { content = Adopt(value); }
        }

        internal override IEnumerable<object> StandInChildren()
        {
            if (content != null)
                yield return content;
        }
    }

    public class Page : UserControl
    {
        private AppBar topAppBar;
        private AppBar bottomAppBar;

        public AppBar TopAppBar
        {
            get { return topAppBar; }
            set { topAppBar = Adopt(value); }
        }

        public AppBar BottomAppBar
        {
            get { return bottomAppBar; }
            set { bottomAppBar = Adopt(value); }
        }

        internal override IEnumerable<object> StandInChildren()
        {
            return base.StandInChildren().Concat(new object[] { topAppBar, bottomAppBar }.Where(bar => bar != null));
        }
    }

    public class Frame : ContentControl
    {
        public event NavigationFailedEventHandler NavigationFailed;

        // Creates the page, shows it and raises its Loading, then its Loaded
        public bool Navigate(Type sourcePageType, object parameter)
        {
            Page page;
            try
            {
                page = (Page)Activator.CreateInstance(sourcePageType);
            }
            catch (Exception)
            {
                NavigationFailed?.Invoke(this, new NavigationFailedEventArgs(sourcePageType));
                return false;
            }
            page.StandInWidth = StandIn.Screen.Width;
            page.StandInHeight = StandIn.Screen.Height;
            Content = page;
            StandIn.UiThread.Enqueue(() =>
            {
                page.RaiseLoading();
                page.RaiseLoaded();
            });
            return true;
        }
    }
}

namespace Windows.UI.Core
{
    public enum CoreDispatcherPriority { Idle = -2, Low = -1, Normal = 0, High = 1 }

    public delegate void DispatchedHandler();

    public sealed class CoreDispatcher
    {
        internal static CoreDispatcher Current { get; } = new CoreDispatcher();

        public bool HasThreadAccess => StandIn.UiThread.IsCurrent;

        // Runs the handler on the UI thread
        public IAsyncAction RunAsync(CoreDispatcherPriority priority, DispatchedHandler agileCallback)
        {
            var done = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            StandIn.UiThread.Enqueue(() =>
            {
                try
                {
                    agileCallback();
                    done.SetResult(true);
                }
                catch (Exception exception)
                {
                    done.SetException(exception);
                }
            });
            return StandIn.Async.Action(done.Task);
        }
    }
}

namespace Windows.UI
{
    public struct Color
    {
        public byte A { get; set; }
        public byte R { get; set; }
        public byte G { get; set; }
        public byte B { get; set; }

        internal static Color FromArgb(byte a, byte r, byte g, byte b)
        {
            return new Color { A = a, R = r, G = g, B = b };
        }
    }

    public static class Colors
    {
        public static Color Black => Color.FromArgb(255, 0, 0, 0);
        public static Color LightBlue => Color.FromArgb(255, 173, 216, 230);
        public static Color LightGray => Color.FromArgb(255, 211, 211, 211);
        public static Color LightGreen => Color.FromArgb(255, 144, 238, 144);
        public static Color LightSalmon => Color.FromArgb(255, 255, 160, 122);
        public static Color LightYellow => Color.FromArgb(255, 255, 255, 224);
        public static Color Tomato => Color.FromArgb(255, 255, 99, 71);
        public static Color White => Color.FromArgb(255, 255, 255, 255);
        public static Color Yellow => Color.FromArgb(255, 255, 255, 0);
    }
}

namespace Windows.UI.Text
{
    public struct FontWeight
    {
        public ushort Weight;
    }

    public static class FontWeights
    {
        public static FontWeight Normal => new FontWeight { Weight = 400 };
        public static FontWeight SemiBold => new FontWeight { Weight = 600 };
        public static FontWeight Bold => new FontWeight { Weight = 700 };
    }
}

namespace Windows.ApplicationModel
{
    public sealed class SuspendingDeferral
    {
        /// <summary>
        /// The body is empty in this stub, while in Windows completing the deferral ends the
        /// suspension that the app held open.
        /// </summary>
        public void Complete()
        {
        }
    }

    public sealed class SuspendingOperation
    {
        public SuspendingDeferral GetDeferral()
        {
            return new SuspendingDeferral();
        }
    }

    public sealed class SuspendingEventArgs
    {
        public SuspendingOperation SuspendingOperation { get; } = new SuspendingOperation();
    }
}

namespace Windows.ApplicationModel.Activation
{
    public sealed class LaunchActivatedEventArgs
    {
        /// <summary>
        /// This stub always reports a launch that was not prelaunched and has empty arguments,
        /// while Windows fills both in from the real activation.
        /// </summary>
        public bool PrelaunchActivated => false;
        public string Arguments => "";
    }
}

namespace StandIn
{
    // The size of the stand-in's screen, which the page is laid out at
    internal static class Screen
    {
        public const double Width = 1280;
        public const double Height = 800;
    }
}
