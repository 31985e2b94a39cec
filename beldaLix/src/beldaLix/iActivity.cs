/*
 * Hosts an app's screens in one WebView whose client answers the page's /ui and /be requests from
 * C# instead of the network. OnCreate fills App's static fields, loads the language, builds the
 * WebView, and then runs the InitBE and InitUI hooks. A /ui request goes through GetUI, which
 * resets the placeholder values, fetches or builds the HTML, fills the VAR_ names set during that
 * build, and translates STR_ codes; the result comes back as JSON together with the screen's
 * script. /be requests drive map overlays, store sign-in fields in App, or start Android intents,
 * and any view work is queued through RunOnUiThread.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Json;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Web;
using Android.App;
using Android.Content;
using Android.Gms.Maps;
using Android.Locations;
using Android.OS;
using Android.Views;
using Android.Webkit;

namespace beldaLix
{
    /// <summary>
    /// The framework's activity: one WebView shows the screens built by the app, and the page's
    /// requests to /ui (a screen) and /be (data) come back to the activity as HandleRequest calls.
    /// </summary>
    public abstract class iActivity : Activity
    {
        /// <summary>A map laid over the page, named by the page's id.</summary>
        public class MyMapView : MapView
        {
            public string Id;
            public GoogleMap googleMap;
            /// <summary>
            /// Set to true by the GetMapMarkers action just before GetMarkers is called for this
            /// map; nothing in this class sets it back to false.
            /// </summary>
            public bool bGetMarker;

            public MyMapView(Context context, string id) : base(context)
            {
                Id = id;
                // The map is taken once, at construction, and HandleMap attaches its event
                // handlers to this instance.
                googleMap = Map;
            }
        }

        /// <summary>
        /// Answers only the /be and /ui paths itself; for any other URL it returns null, so the
        /// WebView loads that URL normally.
        /// </summary>
        class Client : WebViewClient
        {
            readonly iActivity activity;
            public Client(iActivity activity) { this.activity = activity; }

            public override WebResourceResponse ShouldInterceptRequest(WebView view, IWebResourceRequest request)
            {
                Uri uri = new Uri(new Uri("file:///"), request.Url.ToString());
                if (uri.AbsolutePath != "/be" && uri.AbsolutePath != "/ui")
                    return null;
                var fields = HttpUtility.ParseQueryString(uri.Query);
                var q = new Dictionary<string, string>();
                // A query part with no '=' comes back under a null key and is dropped. A key given
                // twice arrives as the collection's comma-joined values.
                foreach (string key in fields)
                    if (key != null) q[key] = fields[key];
                // The WebView calls this method off the UI thread, which is why the handlers below
                // push view, intent and script work through RunOnUiThread.
                string reply = activity.HandleRequest(uri.AbsolutePath, q);
                // Every reply is labelled JSON in UTF-8, even the empty string returned for an
                // unknown /be function.
                return new WebResourceResponse("application/json", "utf-8", new MemoryStream(Encoding.UTF8.GetBytes(reply)));
            }
        }

        public WebView webView;
        public Dictionary<string, MyMapView> mapViews = new Dictionary<string, MyMapView>();
        /// <summary>
        /// Kept in step with GMarkers by index. RemoveMarker takes the same index out of both
        /// lists, and a map's Remove action clears both lists, which are shared by every map.
        /// </summary>
        public List<Marker> Markers = new List<Marker>();
        public List<Android.Gms.Maps.Model.Marker> GMarkers = new List<Android.Gms.Maps.Model.Marker>();
        public bool bSetMapMarker = false;
        public int marker_setlocation = 0;

        /// <summary>
        /// Placeholder values for the screen being built. GetUI replaces this with an empty
        /// dictionary at the start of every call, so values set earlier are lost.
        /// </summary>
        Dictionary<string, string> variables = new Dictionary<string, string>();

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // App receives the activity and package name, and the language is loaded, before the
            // WebView exists and before InitBE and InitUI run.
            App.Activity = this;
            App.PackageName = PackageName;
            App.LoadLanguage();

            webView = new WebView(this);
            webView.Settings.JavaScriptEnabled = true;
            // The client is attached before any page is loaded. Without it the page's /ui and /be
            // requests would go to the network.
            webView.SetWebViewClient(new Client(this));
            SetContentView(webView);

            // Back-end setup runs before UI setup. The base versions do nothing, so a subclass
            // overrides them to load its page.
            InitBE();
            InitUI();
        }

        public virtual void InitBE() { }
        public virtual void InitUI() { }

        #region Screens
        /// <summary>
        /// Builds the app's own screens for GetUI. Whatever is written to script becomes the "js"
        /// field of the /ui reply, which the page script made by j runs.
        /// </summary>
        public abstract string GetMyUI(string UI, IDictionary<string, string> q, ref string script);
        public abstract string GetUI(string UI);
        public abstract string GetUI(string UI, ref bool bHandled);
        public abstract string GetUI(string UI, IDictionary<string, string> Vars, ref bool bHandled);

        /// <summary>
        /// A screen's HTML: pages of the API server for names starting with "/", the app's own
        /// screens otherwise; then VAR_ names take the values SetVariable gave them and STR_ codes
        /// their texts. bHandled tells whether there is such a screen.
        /// </summary>
        public string GetUI(string UI, IDictionary<string, string> Vars, ref string sRet, ref bool bHandled)
        {
            // The reset comes first so that SetVariable calls made by GetMyUI while building this
            // screen are the only ones the VAR_ replacement sees.
            variables = new Dictionary<string, string>();
            string html = "";
            // Names that start with "/" are fetched from the API server synchronously, on the
            // request thread. Any failure is swallowed and leaves html empty.
            if (UI.StartsWith("/"))
            {
                try
                {
                    using (WebClient client = new WebClient { Encoding = Encoding.UTF8 })
                        html = client.DownloadString(App.GetApiUrl(UI));
                }
                catch { }
            }
            else
                html = GetMyUI(UI, Vars, ref sRet);
            // Empty HTML, whether from a failed download or from GetMyUI returning "", counts as
            // no such screen, and BaseHandleRequest answers with status failed.
            bHandled = html != "";
            // Lookup uses the full match, so SetVariable must be given the name with its prefix:
            // after SetVariable("VAR_NAME", "Ann"), "Hi VAR_NAME!" becomes "Hi Ann!". Unset names
            // become "".
            html = Regex.Replace(html, "VAR_[A-Z0-9_]+", m => variables.TryGetValue(m.Value, out string value) ? value : "");
            // Translation runs after the VAR_ step, so STR_ codes inside variable values are
            // translated too.
            return Translate(html);
        }

        public virtual string t(string code)
        {
            return App.lang.GetString(code);
        }

        /// <summary>Every STR_ code in the text replaced by its text in the current language.</summary>
        public string Translate(string text)
        {
            // Hyphenated parts belong to the same code: in "STR_A-B c", the code looked up is
            // "STR_A-B". Lowercase letters end a code.
            return Regex.Replace(text, "STR_[A-Z0-9_]+(-[A-Z0-9_]+)*", m => t(m.Value));
        }

        public void SetVariable(string name, string value)
        {
            // A later call with the same name overwrites the value. A value only reaches a screen
            // if it is set while GetUI is building that screen.
            variables[name] = value;
        }

        /// <summary>Rebuilds the page as the start does: the page's screens are dropped and Home is shown anew.</summary>
        public void Reload()
        {
            Command("Reload();");
        }
        #endregion

        #region Requests
        /// <summary>
        /// Subclasses override this to serve their own functions and fall back to BaseHandleRequest
        /// for the rest.
        /// </summary>
        public virtual string HandleRequest(string url, IDictionary<string, string> q)
        {
            return BaseHandleRequest(url, q);
        }

        /// <summary>What the framework serves: screens (/ui), maps and the native bridges (/be).</summary>
        public string BaseHandleRequest(string url, IDictionary<string, string> q)
        {
            if (url == "/ui")
            {
                string name = GetStringValue("name", q), script = "";
                bool bHandled = false;
                // script starts as "", so a screen that sets no script sends "js":"" and the
                // page's eval is skipped.
                string html = GetUI(name, q, ref script, ref bHandled);
                if (!bHandled)
                    return "{\"status\":\"failed\"}";
                // Name, HTML and script are each escaped by GetJsonJS, so a quote in the HTML, as
                // in class="x", arrives as class=\"x\" inside the JSON string.
                return "{\"status\":\"ok\",\"name\":\"" + GetJsonJS(name) + "\",\"html\":\"" + GetJsonJS(html) + "\",\"js\":\"" + GetJsonJS(script) + "\"}";
            }
            if (url != "/be")
                return "";

            // A function that none of the branches below names leaves intent null, and the reply
            // is an empty body rather than a status object.
            string function = GetStringValue("function", q);
            if (function == "Map")
                return HandleMap(GetStringValue("action", q), GetStringValue("id", q), q);
            if (function == "Login" || function == "Logoff")
            {
                // The page's LoginDriver keeps who signed in; LogoffDriver sends no fields, which clears them.
                App.Login = GetStringValue("type", q);
                App.Name = GetStringValue("name", q);
                App.User = GetStringValue("id", q);
                App.Auth = GetStringValue("token", q);
                App.Status.Save();
                return "{\"status\":\"ok\"}";
            }
            Intent intent = null;
            if (function == "Url")
                intent = new Intent(Intent.ActionView, Android.Net.Uri.Parse(GetStringValue("url", q)));
            else if (function == "Telephone")
                intent = new Intent(Intent.ActionDial, Android.Net.Uri.Parse("tel:" + GetStringValue("number", q)));
            else if (function == "Route")
            {
                string from = GetStringValue("from", q);
                // With no start given, the route starts at the last known GPS fix, formatted by
                // LatLng as "22.319300,114.169400" for example, or "0.000000,0.000000" when there
                // is no fix.
                if (from == "")
                {
                    double lat = 0, lng = 0;
                    GetCurrentLocation(ref lat, ref lng);
                    from = LatLng(lat, lng);
                }
                // The to value is placed into the URL exactly as the page sent it.
                intent = new Intent(Intent.ActionView, Android.Net.Uri.Parse("https://maps.google.com/maps?saddr=" + from + "&daddr=" + GetStringValue("to", q)));
            }
            else if (function == "Share")
                intent = new Intent(Intent.ActionSend).PutExtra(Intent.ExtraSubject, GetStringValue("subject", q)).PutExtra(Intent.ExtraText, GetStringValue("text", q));
            if (intent == null)
                return "";
            // StartActivity has to run on the UI thread. The ok status is returned before the
            // activity starts, so it does not mean the start succeeded.
            RunOnUiThread(() => StartActivity(intent));
            return "{\"status\":\"ok\"}";
        }

        string HandleMap(string action, string id, IDictionary<string, string> q)
        {
            if (action == "Create")
            {
                // Create is only queued here. The reply says ok before the view exists, and a
                // later action on the same id runs after it because RunOnUiThread posts in order.
                RunOnUiThread(() =>
                {
                    var view = new MyMapView(this, id);
                    // The bounds come from the left, top, right and bottom fields. A missing or
                    // unreadable field gives 0.
                    view.Layout(GetIntValue("left", q), GetIntValue("top", q), GetIntValue("right", q), GetIntValue("bottom", q));
                    view.googleMap.MarkerClick += MapOnMarkerClick;
                    view.googleMap.InfoWindowClick += MapOnInfoWindowClick;
                    view.googleMap.CameraChange += MapOnCameraChange;
                    view.googleMap.MapLongClick += MapOnMapLongClick;
                    // A second Create with the same id replaces the earlier entry in the
                    // dictionary.
                    mapViews[id] = view;
                });
                return "{\"status\":\"ok\"}";
            }
            // The remaining actions are queued too. An unknown id or action does nothing on the UI
            // thread, yet the reply is still ok.
            RunOnUiThread(() =>
            {
                if (!mapViews.ContainsKey(id))
                    return;
                MyMapView view = mapViews[id];
                if (action == "Show")
                    view.Visibility = ViewStates.Visible;
                else if (action == "Hide")
                    view.Visibility = ViewStates.Gone;
                else if (action == "Remove")
                {
                    // Only this map's entry is dropped, but both marker lists are emptied for all
                    // maps.
                    mapViews.Remove(id);
                    Markers.Clear();
                    GMarkers.Clear();
                }
                else if (action == "EnableTraffic")
                    view.googleMap.TrafficEnabled = GetIntValue("enable", q) == 1;
                else if (action == "ShowLocation")
                {
                    double lat = 0, lng = 0;
                    string[] ll = GetStringValue("ll", q).Split(',');
                    // ll must be exactly "lat,lng" with a decimal point, e.g. "22.3193,114.1694".
                    // Anything else, including an empty field, centres the map on the last GPS
                    // fix, or on 0,0 when there is none.
                    if (ll.Length != 2 || !double.TryParse(ll[0], NumberStyles.Float, CultureInfo.InvariantCulture, out lat) || !double.TryParse(ll[1], NumberStyles.Float, CultureInfo.InvariantCulture, out lng))
                        GetCurrentLocation(ref lat, ref lng);
                    view.googleMap.MoveCamera(CameraUpdateFactory.NewLatLngZoom(new Android.Gms.Maps.Model.LatLng(lat, lng), 15));
                    // The callback is a page function name, run as name(); after the camera has
                    // moved at zoom 15.
                    if (GetStringValue("callback", q) != "")
                        Command(GetStringValue("callback", q) + "();");
                }
                else if (action == "GetMapMarkers")
                {
                    view.bGetMarker = true;
                    // GetMarkers is a hook whose base body does nothing. A subclass fills the map
                    // for this id.
                    GetMarkers(id);
                }
            });
            return "{\"status\":\"ok\"}";
        }
        #endregion

        #region Maps
        /// <summary>
        /// These hooks have empty base bodies. The four event handlers are attached to every map at
        /// Create, so an override receives events from all maps.
        /// </summary>
        public virtual void GetMarkers(string id) { }
        public virtual void MapOnMapLongClick(object sender, GoogleMap.MapLongClickEventArgs mapLongClickEventArgs) { }
        public virtual void MapOnMarkerClick(object sender, GoogleMap.MarkerClickEventArgs markerClickEventArgs) { }
        public virtual void MapOnCameraChange(object sender, GoogleMap.CameraChangeEventArgs cameraChangeEventArgs) { }
        public virtual void MapOnInfoWindowClick(object sender, GoogleMap.InfoWindowClickEventArgs infoWindowClickEventArgs) { }

        /// <summary>Takes the marker at index off the map and out of both lists.</summary>
        public void RemoveMarker(string id, int index)
        {
            // The index must be valid in both lists, or RemoveAt throws. The marker comes off the
            // map before it leaves the lists, so the two lists keep equal length.
            GMarkers[index].Remove();
            GMarkers.RemoveAt(index);
            Markers.RemoveAt(index);
        }
        #endregion

        #region Page
        /// <summary>Runs script in the page, on the UI thread.</summary>
        public void Command(string js)
        {
            // EvaluateJavascript must be called on the UI thread. The null callback means the
            // script's result is discarded.
            RunOnUiThread(() => webView.EvaluateJavascript(js, null));
        }

        public void StartLoading()
        {
            Command("StartLoading();");
        }

        public void StopLoading()
        {
            Command("StopLoading();");
        }

        public void SetWebViewDebug()
        {
            WebView.SetWebContentsDebuggingEnabled(true);
        }

        /// <summary>
        /// The page script that requests url (a script string in double quotes) with the fields of
        /// the object literal {data}, runs the reply's js with the reply as j, then success when its
        /// status is ok, else error.
        /// </summary>
        public string j(string url, string data, string success, string error)
        {
            // url and data are inserted raw: url sits inside double quotes, so it needs GetJsonJS
            // when it may contain quotes. cache: false makes jQuery add a "_" timestamp field,
            // which arrives in q.
            return "$.ajax({url: \"" + url + "\", data: {" + data + "}, dataType: 'json', cache: false, success: function (j) { if (j.js) eval(j.js); if (j.status == 'ok') { " + success + " } else { " + error + " } }});";
        }

        public string j(string url, string data, string success)
        {
            // With no error script, the else block is empty, so a failed status does nothing on
            // the page.
            return j(url, data, success, "");
        }
        #endregion

        #region Values
        public string GetStringValue(string key, IDictionary<string, string> q)
        {
            // A missing key and a null value both give "", so callers never receive null.
            return q.TryGetValue(key, out string value) && value != null ? value : "";
        }

        public int GetIntValue(string key, IDictionary<string, string> q)
        {
            // Parsed in the current culture as a whole number, so "12.5", "" or a missing key all
            // give 0.
            int.TryParse(GetStringValue(key, q), out int value);
            return value;
        }

        /// <summary>A date the page sent with toISOString(), in local time; now when missing or unreadable.</summary>
        public DateTime GetDateTimeValue(string key, IDictionary<string, string> q)
        {
            if (DateTime.TryParse(GetStringValue(key, q), CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime value))
                return value.Kind == DateTimeKind.Utc ? value.ToLocalTime() : value;
            // Missing, empty or unreadable text gives the current local time, so a caller cannot
            // tell a missing date from now.
            return DateTime.Now;
        }

        public string GetJsonString(string name, JsonValue json)
        {
            // A missing member or a JSON null gives "".
            if (json == null || !json.ContainsKey(name) || json[name] == null)
                return "";
            JsonValue value = json[name];
            // Strings come back without quotes, while numbers and booleans come back as JSON text:
            // 12.5 gives "12.5" and true gives "true". GetJsonDouble therefore reads both "12.5"
            // and 12.5.
            return value.JsonType == JsonType.String ? (string)value : value.ToString();
        }

        public double GetJsonDouble(string name, JsonValue json)
        {
            // Invariant culture, so the decimal point is always '.'. Unreadable or missing values
            // give 0.
            double.TryParse(GetJsonString(name, json), NumberStyles.Float, CultureInfo.InvariantCulture, out double value);
            return value;
        }

        public int GetJsonInt(string name, JsonValue json)
        {
            // NumberStyles.Integer rejects a fraction, so a JSON value of 12.0 gives 0, not 12.
            int.TryParse(GetJsonString(name, json), NumberStyles.Integer, CultureInfo.InvariantCulture, out int value);
            return value;
        }

        /// <summary>Text made fit to stand inside a JSON (and script) string in double quotes.</summary>
        public string GetJsonJS(string text)
        {
            // Backslashes are doubled first so the escapes added afterwards are not doubled again:
            // a"b\ becomes a\"b\\.
            return text.Replace("\\", "\\\\").Replace("\"", "\\\"").Replace("\r", "\\r").Replace("\n", "\\n").Replace("\t", "\\t");
        }

        public string GetJSDate(DateTime dt)
        {
            // JavaScript months count from 0, so month 3, day 5, 14:07:09 becomes new Date(year,
            // 2, 5, 14, 7, 9). Milliseconds are dropped, and the fields are read as given,
            // whatever the Kind.
            return "new Date(" + dt.Year + ", " + (dt.Month - 1) + ", " + dt.Day + ", " + dt.Hour + ", " + dt.Minute + ", " + dt.Second + ")";
        }

        public static string Lat(double lat)
        {
            // Six decimals with an invariant '.', rounded: 22.3193 gives "22.319300" in every
            // culture.
            return lat.ToString("0.000000", CultureInfo.InvariantCulture);
        }

        public static string Lng(double lng)
        {
            return lng.ToString("0.000000", CultureInfo.InvariantCulture);
        }

        public static string LatLng(double lat, double lng)
        {
            return Lat(lat) + "," + Lng(lng);
        }

        /// <summary>The device's last known position; 0,0 when it has none.</summary>
        public void GetCurrentLocation(ref double lat, ref double lng)
        {
            // Only the GPS provider's last fix is read, which may be old. Nothing here waits for a
            // new fix.
            Location location = (GetSystemService(LocationService) as LocationManager).GetLastKnownLocation(LocationManager.GpsProvider);
            lat = location == null ? 0 : location.Latitude;
            lng = location == null ? 0 : location.Longitude;
        }

        public string GetUUID()
        {
            // A new random GUID on every call, in the 36-character hyphenated form.
            return Guid.NewGuid().ToString();
        }
        #endregion

        /// <summary>Posts to the API server in the background; the reply is not read.</summary>
        public void HttpWebRequestAsync(string uri, string post)
        {
            // The URL is resolved on the calling thread. The post body is sent as given, so the
            // caller must form-encode it, and any failure is swallowed on the background thread.
            string url = App.GetApiUrl(uri);
            new Thread(() =>
            {
                try
                {
                    using (WebClient client = new WebClient())
                    {
                        client.Headers[HttpRequestHeader.ContentType] = "application/x-www-form-urlencoded";
                        client.UploadString(url, post);
                    }
                }
                catch { }
            }) { IsBackground = true }.Start();
        }
    }
}
