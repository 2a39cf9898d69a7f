// The device's web view: loads a WebView's URL as a browser would. Each navigation first raises
// the page's Navigating, which may cancel it; redirects are followed the same way; the page's
// text is what the screen shows.
using System;
using System.Net;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace Pelrevio.Device
{
    static class Browser
    {
        class Loaded
        {
            public string Url;
            public string Text;
        }

        static readonly ConditionalWeakTable<WebView, Loaded> pages = new ConditionalWeakTable<WebView, Loaded>();
        static readonly HttpClient client = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false });

        /// <summary>The text of the page shown: a loaded URL's, or the HTML the app gave it.</summary>
        public static string PageText(WebView web) => web.Source is HtmlWebViewSource html ? Text(html.Html ?? "")
            : pages.TryGetValue(web, out var loaded) && loaded.Url == Url(web) ? loaded.Text : null;

        static string Url(WebView web) => (web.Source as UrlWebViewSource)?.Url;

        /// <summary>Starts loading the web view's URL when it has not been loaded yet.</summary>
        public static void Load(WebView web)
        {
            string url = Url(web);
            if (url == null || pages.TryGetValue(web, out var loaded) && loaded.Url == url)
                return;
            var page = new Loaded { Url = url };
            pages.AddOrUpdate(web, page);
            Task.Run(async () => page.Text = await Navigate(web, url, WebNavigationEvent.NewPage));
        }

        static async Task<string> Navigate(WebView web, string url, WebNavigationEvent kind)
        {
            for (int hops = 0; hops < 10; hops++)
            {
                var source = new UrlWebViewSource { Url = url };
                var navigating = new WebNavigatingEventArgs(kind, source, url);
                MainLooper.Invoke(() => { web.SendNavigating(navigating); return true; });
                if (navigating.Cancel)
                    return "(navigation to " + url + " cancelled by the app)";
                if (!url.StartsWith("http://") && !url.StartsWith("https://"))
                    return "(cannot open " + url + ")";
                try
                {
                    using (var response = await client.GetAsync(url))
                    {
                        if ((int)response.StatusCode >= 300 && (int)response.StatusCode < 400 && response.Headers.Location != null)
                        {
                            url = new Uri(new Uri(url), response.Headers.Location).ToString();
                            kind = WebNavigationEvent.NewPage;
                            continue;
                        }
                        string html = await response.Content.ReadAsStringAsync();
                        MainLooper.Post(() => web.SendNavigated(new WebNavigatedEventArgs(kind, source, url, WebNavigationResult.Success)));
                        return Text(html);
                    }
                }
                catch (HttpRequestException e)
                {
                    MainLooper.Post(() => web.SendNavigated(new WebNavigatedEventArgs(kind, source, url, WebNavigationResult.Failure)));
                    return "(page could not be loaded: " + e.Message + ")";
                }
            }
            return "(too many redirects)";
        }

        /// <summary>The text of a page: tags and scripts dropped, white space folded.</summary>
        static string Text(string html)
        {
            html = Regex.Replace(html, "<(script|style)[^>]*>.*?</\\1>", " ", RegexOptions.Singleline | RegexOptions.IgnoreCase);
            html = Regex.Replace(html, "<[^>]+>", " ");
            return Regex.Replace(WebUtility.HtmlDecode(html), "\\s+", " ").Trim();
        }
    }
}
