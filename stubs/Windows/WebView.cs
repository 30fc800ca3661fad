// Stand-in for the Windows Runtime's WebView (Windows.UI.Xaml.Controls.WebView, its event arguments and
// Windows.Web.WebErrorStatus), written for this project: no Windows runtime exists on Linux. Only what the
// project calls. It loads the package's own pages (ms-appx-web:///, from the program's output folder) and
// nothing from the network.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text.RegularExpressions;
using Windows.Foundation;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Navigation;
using Windows.Web;

namespace Windows.Web
{
    public enum WebErrorStatus { Unknown = 0, HostNameNotResolved = 15, NotFound = 404 }
}

namespace Windows.UI.Xaml.Controls
{
    public sealed class WebViewNavigationStartingEventArgs
    {
        internal WebViewNavigationStartingEventArgs()
        {
        }
    }

    public sealed class WebViewContentLoadingEventArgs
    {
        internal WebViewContentLoadingEventArgs()
        {
        }
    }

    public sealed class WebViewNavigationCompletedEventArgs
    {
        internal WebViewNavigationCompletedEventArgs()
        {
        }
    }

    public sealed class WebViewNavigationFailedEventArgs
    {
        internal WebViewNavigationFailedEventArgs(WebErrorStatus webErrorStatus)
        {
            WebErrorStatus = webErrorStatus;
        }

        public WebErrorStatus WebErrorStatus { get; }
    }

    public delegate void WebViewNavigationFailedEventHandler(object sender, WebViewNavigationFailedEventArgs e);

    public sealed class WebViewUnsupportedUriSchemeIdentifiedEventArgs
    {
        internal WebViewUnsupportedUriSchemeIdentifiedEventArgs()
        {
        }
    }

    public sealed class WebViewUnviewableContentIdentifiedEventArgs
    {
        internal WebViewUnviewableContentIdentifiedEventArgs()
        {
        }
    }

    // Navigate loads "ms-appx-web:///PATH" from the program's output folder (DocumentTitle from its <title>)
    // and raises, each queued on the UI thread, NavigationStarting, ContentLoading, NavigationCompleted and
    // LoadCompleted; any other address, or a missing page, raises NavigationFailed. Pages visited make the
    // back/forward history.
    public sealed class WebView : FrameworkElement
    {
        private readonly List<Uri> history = new List<Uri>();
        private int current = -1;

        public WebView()
        {
        }

        public event TypedEventHandler<WebView, WebViewNavigationStartingEventArgs> NavigationStarting;
        public event TypedEventHandler<WebView, WebViewContentLoadingEventArgs> ContentLoading;
        public event TypedEventHandler<WebView, WebViewNavigationCompletedEventArgs> NavigationCompleted;
        public event LoadCompletedEventHandler LoadCompleted;
        public event WebViewNavigationFailedEventHandler NavigationFailed;

        // The stand-in's pages are neither unsafe, of an unsupported scheme, nor unviewable
        public event TypedEventHandler<WebView, object> UnsafeContentWarningDisplaying
        {
            add { }
            remove { }
        }

        public event TypedEventHandler<WebView, WebViewUnsupportedUriSchemeIdentifiedEventArgs> UnsupportedUriSchemeIdentified
        {
            add { }
            remove { }
        }

        public event TypedEventHandler<WebView, WebViewUnviewableContentIdentifiedEventArgs> UnviewableContentIdentified
        {
            add { }
            remove { }
        }

        public bool CanGoBack => current > 0;
        public bool CanGoForward => current < history.Count - 1;
        public string DocumentTitle { get; private set; } = "";

        public void Navigate(Uri source)
        {
            history.RemoveRange(current + 1, history.Count - current - 1);
            history.Add(source);
            current = history.Count - 1;
            Load(source);
        }

        public void GoBack()
        {
            if (CanGoBack)
                Load(history[--current]);
        }

        public void GoForward()
        {
            if (CanGoForward)
                Load(history[++current]);
        }

        public void Refresh()
        {
            if (current >= 0)
                Load(history[current]);
        }

        private void Load(Uri source)
        {
            StandIn.UiThread.Enqueue(() => NavigationStarting?.Invoke(this, new WebViewNavigationStartingEventArgs()));
            StandIn.UiThread.Enqueue(() =>
            {
                WebErrorStatus status = WebErrorStatus.Unknown;
                string page = null;
                if (source.Scheme == "ms-appx-web")
                {
                    string path = Path.Combine(AppContext.BaseDirectory, Uri.UnescapeDataString(source.AbsolutePath).TrimStart('/'));
                    if (File.Exists(path))
                        page = File.ReadAllText(path);
                    else
                        status = WebErrorStatus.NotFound;
                }
                else if (source.Scheme == "http" || source.Scheme == "https")
                {
                    // Web addresses always fail here with HostNameNotResolved and nothing is
                    // fetched, unlike the real WebView, which loads them from the network.
                    status = WebErrorStatus.HostNameNotResolved;
                }

                // A scheme other than ms-appx-web, http or https arrives here with status Unknown
                // and raises NavigationFailed, whereas the real WebView raises
                // UnsupportedUriSchemeIdentified for a scheme it does not support.
                if (page == null)
                {
                    DocumentTitle = "";
                    NavigationFailed?.Invoke(this, new WebViewNavigationFailedEventArgs(status));
                    return;
                }
                Match title = Regex.Match(page, "<title[^>]*>(.*?)</title>", RegexOptions.IgnoreCase | RegexOptions.Singleline);
                DocumentTitle = title.Success ? WebUtility.HtmlDecode(title.Groups[1].Value).Trim() : "";
                ContentLoading?.Invoke(this, new WebViewContentLoadingEventArgs());
                NavigationCompleted?.Invoke(this, new WebViewNavigationCompletedEventArgs());
                LoadCompleted?.Invoke(this, new NavigationEventArgs());
            });
        }

        internal override string StandInShow()
        {
            if (current < 0)
                return "blank" + StandIn.ElementText.State(this);
            return $"{history[current]} ({DocumentTitle})" + StandIn.ElementText.State(this);
        }
    }
}
