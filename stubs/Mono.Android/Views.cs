// Stand-in for the Android host: views, the WebView that holds the page, toasts, colours, location.
// The page is not rendered; a request the page makes reaches the WebViewClient as on Android.
using System;
using System.Collections.Generic;
using System.IO;

namespace Android.Views
{
    public enum ViewStates { Visible = 0, Invisible = 4, Gone = 8 }
    public enum SoftInput { AdjustResize = 0x10 }

    public class View
    {
        public ViewStates Visibility { get; set; } = ViewStates.Visible;
        public int Left, Top, Right, Bottom;

        public View(Android.Content.Context context) { }

        public void Layout(int l, int t, int r, int b) { Left = l; Top = t; Right = r; Bottom = b; }
    }
}

namespace Android.Webkit
{
    public interface IWebResourceRequest
    {
        Android.Net.Uri Url { get; }
        string Method { get; }
    }

    public class WebResourceResponse
    {
        public string MimeType { get; }
        public string Encoding { get; }
        public Stream Data { get; }
        public WebResourceResponse(string mimeType, string encoding, Stream data) { MimeType = mimeType; Encoding = encoding; Data = data; }
    }

    public class WebViewClient
    {
        public virtual WebResourceResponse ShouldInterceptRequest(WebView view, IWebResourceRequest request) => null;
    }

    public class WebSettings
    {
        public bool JavaScriptEnabled { get; set; }
    }

    public class WebView : Android.Views.View
    {
        class Request : IWebResourceRequest
        {
            public Android.Net.Uri Url { get; set; }
            public string Method => "GET";
        }

        WebViewClient client;
        public static bool ContentsDebuggingEnabled { get; private set; }
        public WebSettings Settings { get; } = new WebSettings();
        public string Url { get; private set; }
        /// <summary>Every script run in the page, in order.</summary>
        public readonly List<string> Scripts = new List<string>();
        public event Action<string> ScriptRun;

        public WebView(Android.Content.Context context) : base(context) { }

        public static void SetWebContentsDebuggingEnabled(bool enabled) { ContentsDebuggingEnabled = enabled; }
        public void SetWebViewClient(WebViewClient client) { this.client = client; }
        /// <summary>
        /// Only keeps the URL; nothing is loaded, so no request reaches the WebViewClient this way.
        /// </summary>
        public void LoadUrl(string url) { Url = url; }

        /// <summary>
        /// The script is recorded and announced but never run, and resultCallback is never called.
        /// </summary>
        public void EvaluateJavascript(string script, Java.Lang.Object resultCallback)
        {
            lock (Scripts) Scripts.Add(script);
            ScriptRun?.Invoke(script);
        }

        /// <summary>The request a script of the page makes (a path and query); the reply's text, null when nothing answers.</summary>
        public string MakeRequest(string pathAndQuery)
        {
            var response = client?.ShouldInterceptRequest(this, new Request { Url = Android.Net.Uri.Parse(pathAndQuery) });
            if (response == null) return null;
            using var reader = new StreamReader(response.Data);
            return reader.ReadToEnd();
        }
    }
}

namespace Android.Widget
{
    public enum ToastLength { Short = 0, Long = 1 }

    public class Toast
    {
        public static event Action<string> Shown;
        readonly string text;
        Toast(string text) { this.text = text; }

        public static Toast MakeText(Android.Content.Context context, string text, ToastLength duration) => new Toast(text);
        public void Show() => Shown?.Invoke(text);
    }
}

namespace Android.Graphics
{
    public struct Color
    {
        public byte R, G, B, A;
        public static Color Black => Rgb(0, 0, 0);
        public static Color Rgb(int red, int green, int blue) => new Color { R = (byte)red, G = (byte)green, B = (byte)blue, A = 255 };
    }
}

namespace Android.Locations
{
    public class Location
    {
        public double Latitude { get; set; }
        public double Longitude { get; set; }
    }

    public class LocationManager
    {
        public const string GpsProvider = "gps";
        Location last;

        /// <summary>
        /// The provider is ignored; this gives whatever SetLocation last set, or null before any
        /// call.
        /// </summary>
        public Location GetLastKnownLocation(string provider) => last;

        /// <summary>What the device's position now is (the Device's "location" action).</summary>
        public void SetLocation(double latitude, double longitude) { last = new Location { Latitude = latitude, Longitude = longitude }; }
    }
}
