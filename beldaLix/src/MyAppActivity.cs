/*
 * Runs the app's main Android activity on top of the shared iActivity base. It opens the local
 * SQLite store, feeds Facebook login results into the JavaScript UI through Command strings, sets
 * language and units from a country code, and fills Google Map views with nearby place pins
 * fetched from the API. Each marker load runs on its own background thread, and the thread field
 * keeps the newest one. A load is applied on the UI thread only while it is still that thread, so
 * superseded requests are dropped. Info-window clicks match the Android marker to the place at the
 * same index in GMarkers and Markers, then open that place's details screen.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Globalization;
using System.Json;
using System.Net;
using System.Threading;
using System.Web;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.Content.PM;
using Android.Gms.Maps;
using Android.Gms.Maps.Model;
using Android.Net;
using Android.Webkit;
using Xamarin.Facebook;
using Xamarin.Facebook.Login;

namespace beldaLix
{
    [Activity(MainLauncher = true, Theme = "@style/Theme.MyApp", Icon = "@drawable/icon", LaunchMode = LaunchMode.SingleTop, ConfigurationChanges = ConfigChanges.KeyboardHidden | ConfigChanges.Orientation | ConfigChanges.Keyboard, WindowSoftInputMode = SoftInput.AdjustResize)]
    public partial class MyAppActivity : iActivity
    {
        /// <summary>
        /// Assigned in InitBE and shared through this static field by the rest of the app.
        /// </summary>
        public static SQLite.SQLiteAsyncConnection Db;
        public static Items<Vehicle> Vehicles;
        public static Items<Todo> Todos;
        public static Items<PointSystem> PointSystems;

        private double LatitudeLast = 0;
        private double LongitudeLast = 0;
        private bool bConnectionTimeout = false;

        /// <summary>
        /// The newest marker-loading thread. LoadMarkers compares itself with this field before
        /// fetching and again before touching the map, so older loads give up.
        /// </summary>
        Thread thread = null;
        /// <summary>
        /// Written by GetMarkersByRadius just before a thread starts and read by LoadMarkers on
        /// that thread; a newer call overwrites both.
        /// </summary>
        string url;
        string Id;

        /// <summary>
        /// Keyed by lower-case "subtype type" or "type"; MapOnInfoWindowClick reads the entry's
        /// Class into the details request.
        /// </summary>
        public static Dictionary<string, IconStyle> Icons = new Dictionary<string, IconStyle>();

        public static List<string> NearbyToolbar = new List<string>();
        public static List<string> TrafficToolbar = new List<string>();
        public static List<string> GasStationToolbar = new List<string>();
        public static List<string> ParkingToolbar = new List<string>();

        public static int ParkingMeterHrMax = 0;

        /// <summary>
        /// Store product ids for the two premium plans; they stay empty until set elsewhere, and
        /// IsPremiumMembershipExists and UpdateMembershipStatus both depend on them.
        /// </summary>
        public static string ProductPremiumMembershipMontly = "";
        public static string ProductPremiumMembershipYearly = "";
        public static string ProductPremiumMembershipPriceMontly = "";
        public static string ProductPremiumMembershipPriceYearly = "";

        public static string FacebookAppId;

        Xamarin.Facebook.ICallbackManager callbackManager;

        public static Items<MyAppActivity.TrafficOffence> TrafficOffences;
        public static List<string> TrafficSnapshotImagesHKI = new List<string>();
        public static List<string> TrafficSnapshotImagesKLN = new List<string>();
        public static List<string> TrafficSnapshotImagesTsuenWan = new List<string>();
        public static List<string> TrafficSnapshotImagesTuenMun = new List<string>();
        public static List<string> TrafficSnapshotImagesTaiPo = new List<string>();
        public static List<string> TrafficSnapshotImagesShaTin = new List<string>();
        public static List<string> TrafficSnapshotImageBookmarks;
        public static List<string> TrafficSnapshotImagesLanTau = new List<string>();

        /// <summary>
        /// Must run before FacebookLogin so that callbackManager exists. OnActivityResult forwards
        /// the login activity's result to it, and that triggers the callback registered here.
        /// </summary>
        public void FacebookSdkInit(string AppId)
        {
            FacebookSdk.SdkInitialize(this.ApplicationContext);

            this.callbackManager = CallbackManagerFactory.Create();

            // Create a callback for the login manager, login manager will report back result of the login attempt with this callback
            var callback = new FacebookCallback<LoginResult>
            {
                HandleSuccess = loginResult =>
                {
                    // Success only acts when both a current token and a current profile are
                    // present; otherwise nothing reaches the UI or the server.
                    if (AccessToken.CurrentAccessToken != null)
                    {
                        Xamarin.Facebook.Profile profile = Xamarin.Facebook.Profile.CurrentProfile;
                        if (profile != null)
                        {
                            // Name, user id and token are placed inside single-quoted JavaScript
                            // literals, so each single quote is backslash-escaped. Without that, a
                            // name with an apostrophe would break the command.
                            Command("LoginDriver('fb','" + profile.Name.Replace("'", @"\'") + "','" + AccessToken.CurrentAccessToken.UserId.Replace("'", @"\'") + "','" + AccessToken.CurrentAccessToken.Token.Replace("'", @"\'") + "')");
                            // The same id and token go to the signup endpoint URL-encoded, so
                            // characters such as & or + cannot split the query string.
                            HttpWebRequestAsync("/Api/Account/Signup/Facebook?UserId=" + HttpUtility.UrlEncode(AccessToken.CurrentAccessToken.UserId) + "&AccessToken=" + HttpUtility.UrlEncode(AccessToken.CurrentAccessToken.Token), "");
                        }
                    }
                },
                HandleCancel = () =>
                {
                },
                HandleError = loginError =>
                {
                }
            };
            LoginManager.Instance.RegisterCallback(callbackManager, callback);
        }

        public void FacebookLogin()
        {
            string[] permissions = new string[] {
                "public_profile"
            };

            // Asks only for public_profile. The outcome comes back through OnActivityResult, then
            // callbackManager, then the callback above.
            LoginManager.Instance.LogInWithReadPermissions(this, permissions);
        }

        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);
            // callbackManager stays null until FacebookSdkInit runs; the check lets unrelated
            // activity results pass without it.
            if (callbackManager != null)
            {
                callbackManager.OnActivityResult(requestCode, (int)resultCode, data);
            }
        }

        public void UpdateMembershipStatus()
        {
            // Either plan's product id in the purchased list counts as a premium purchase.
            if (App.Status.PurchasedProducts.Contains(ProductPremiumMembershipMontly) || App.Status.PurchasedProducts.Contains(ProductPremiumMembershipYearly))
            {
                // Acts only on the change into Premium, so the save, UI update and thank-you box
                // happen once rather than on every check. Nothing here sets the status back.
                if (((DriversAppStatus)App.Status).Membership != "Premium")
                {
                    ((DriversAppStatus)App.Status).Membership = "Premium";
                    App.Status.Save();
                    // Tells the web UI the new membership and, if the premium purchase screen is
                    // showing, steps back out of it.
                    Command("SetMembership('" + ((DriversAppStatus)App.Status).Membership + "');if (i_CurrentUI == 'PremiumMembership'){Back();}");
                    Command("MessageBox('Thank you!', 'Your Premium Membership is activated and ready to use.');");
                }
            }
        }

        public bool IsPremiumMembershipExists()
        {
            // True only when both plan ids are non-empty.
            if (ProductPremiumMembershipMontly != "" && ProductPremiumMembershipYearly != "")
                return true;
            return false;
        }

        /// <summary>
        /// The database file is named App.AppId + ".db" in the personal documents folder. Db is
        /// assigned before InitBE2 runs.
        /// </summary>
        public override void InitBE()
        {
            //data
            Db = new SQLite.SQLiteAsyncConnection(Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments), App.AppId + ".db"), true);
            InitBE2();
        }

		/// <summary>
		/// Supplies an empty Vars, an empty sRet and a false bHandled, then forwards to the
		/// four-argument overload; the handled flag it sets is discarded.
		/// </summary>
		public override string GetUI(string UI)
		{
			bool bHandled = false;
			string sRet = "";
			var Vars = new Dictionary<string, string>();
			return GetUI(UI, Vars, ref sRet, ref bHandled);
		}
		/// <summary>
		/// Same as above, but the caller receives the handled flag.
		/// </summary>
		public override string GetUI(string UI, ref bool bHandled)
		{
			string sRet = "";
			var Vars = new Dictionary<string, string>();
			return GetUI(UI, Vars, ref sRet, ref bHandled);
		}
		/// <summary>
		/// Caller gives Vars and receives the handled flag; only sRet is filled with a default
		/// here.
		/// </summary>
		public override string GetUI(string UI, IDictionary<string, string> Vars, ref bool bHandled)
		{
			string sRet = "";
			return GetUI(UI, Vars, ref sRet, ref bHandled);
		}

        /// <summary>
        /// US and CA get en-us and USCustomary. CN, HK, TW and JP get their own language with
        /// Imperial. Any other code keeps the current language and gets Imperial. Settings are
        /// changed in memory only; nothing is saved here.
        /// </summary>
        static void SetCountry(string country)
        {
            App.Country = country;
            if (App.Country == "US")
            {
                App.Settings.Language = App.Language = "en-us";
                ((DriversAppSettings)App.Settings).Units = DriversAppSettings.MeasurementUnits.USCustomary;
            }
            else if (App.Country == "CA")
            {
                App.Settings.Language = App.Language = "en-us";
                ((DriversAppSettings)App.Settings).Units = DriversAppSettings.MeasurementUnits.USCustomary;
            }
            else if (App.Country == "CN")
            {
                App.Settings.Language = App.Language = "zh-cn";
                ((DriversAppSettings)App.Settings).Units = DriversAppSettings.MeasurementUnits.Imperial;
            }
            else if (App.Country == "HK")
            {
                App.Settings.Language = App.Language = "zh-hk";
                ((DriversAppSettings)App.Settings).Units = DriversAppSettings.MeasurementUnits.Imperial;
            }
            else if (App.Country == "TW")
            {
                App.Settings.Language = App.Language = "zh-tw";
                ((DriversAppSettings)App.Settings).Units = DriversAppSettings.MeasurementUnits.Imperial;
            }
            else if (App.Country == "JP")
            {
                App.Settings.Language = App.Language = "ja-jp";
                ((DriversAppSettings)App.Settings).Units = DriversAppSettings.MeasurementUnits.Imperial;
            }
            else
            {
                ((DriversAppSettings)App.Settings).Units = DriversAppSettings.MeasurementUnits.Imperial;
            }
        }

        /// <summary>
        /// Exact, case-sensitive comparison with "Premium".
        /// </summary>
        public bool IsPremium()
        {
            if (((DriversAppStatus)App.Status).Membership == "Premium")
                return true;
            return false;
        }

        /// <summary>
        /// Converts only under USCustomary; with Metric or Imperial, 10 km comes back as 10.
        /// </summary>
        public double KmMiles(double km)
        {
            if (((DriversAppSettings)App.Settings).Units == DriversAppSettings.MeasurementUnits.USCustomary)
            {
                return GPS.KmToMiles(km);
            }
            return km;
        }

        /// <summary>
        /// new CultureInfo throws on an unknown name, and the empty catch turns that into the en-us
        /// fallback. "MMM" gives the abbreviated month, e.g. "Jan" in en-us.
        /// </summary>
        public string GetMonth(DateTime dt)
        {
            CultureInfo culture = null;
            try
            {
                culture = new CultureInfo(App.Language);
            }
            catch { }
            if (culture == null)
                culture = new CultureInfo("en-us");
            return dt.ToString("MMM", culture);
        }

        public string GetDayOfWeek(DateTime dt)
        {
            // zh-hk uses fixed weekday names. Every other language uses the culture's "ddd"
            // abbreviation, e.g. "Mon" for a Monday in en-us, with the same en-us fallback as
            // GetMonth.
            if (App.Language == "zh-hk")
            {
                string ret = "";
                if (dt.DayOfWeek == DayOfWeek.Sunday) ret = "星期日";
                else if (dt.DayOfWeek == DayOfWeek.Monday) ret = "星期一";
                else if (dt.DayOfWeek == DayOfWeek.Tuesday) ret = "星期二";
                else if (dt.DayOfWeek == DayOfWeek.Wednesday) ret = "星期三";
                else if (dt.DayOfWeek == DayOfWeek.Thursday) ret = "星期四";
                else if (dt.DayOfWeek == DayOfWeek.Friday) ret = "星期五";
                else if (dt.DayOfWeek == DayOfWeek.Saturday) ret = "星期六";
                return ret;
            }
            CultureInfo culture = null;
            try
            {
                culture = new CultureInfo(App.Language);
            }
            catch { }
            if (culture == null)
                culture = new CultureInfo("en-us");
            return dt.ToString("ddd", culture);
        }

        /// <summary>
        /// Metric, which is Imperial (the units every country but US and CA gets), chooses the km,
        /// km/h, litre and km/l strings; USCustomary, the only setting KmMiles converts for, and
        /// None choose mile, mph, gallon and mpg.
        /// </summary>
        public override string t(string code)
        {
            // Each paired code resolves to its first choice only when Units equals Metric; any
            // other value, Imperial included, picks the mile, mph, gallon or mpg code.
            if (code == "STR_KM_MILE")
                code = ((DriversAppSettings)App.Settings).Units == DriversAppSettings.MeasurementUnits.Metric ? "STR_KM" : "STR_MILE";
            else if (code == "STR_KMH_MPH")
                code = ((DriversAppSettings)App.Settings).Units == DriversAppSettings.MeasurementUnits.Metric ? "STR_KMH" : "STR_MPH";
            else if (code == "STR_LITER_GALLON")
                code = ((DriversAppSettings)App.Settings).Units == DriversAppSettings.MeasurementUnits.Metric ? "STR_LITER" : "STR_GALLON";
            else if (code == "STR_KMPERL_MGA")
                code = ((DriversAppSettings)App.Settings).Units == DriversAppSettings.MeasurementUnits.Metric ? "STR_KMPERL" : "STR_MPG";
            // Codes not in the four pairs pass unchanged to the language table.
            return App.lang.GetString(code);
        }

        public void GetMarkersByRadius(string id, double latitude, double longitude, double RadiusInKM)
        {
            // A latitude or longitude of exactly 0 is treated as no position. The call returns
            // without starting a request and leaves any running load as the current one.
            if (latitude == 0 || longitude == 0)
                return;

            // The map view id and request URL are handed to LoadMarkers through fields, since the
            // thread entry point takes no arguments.
            this.Id = id;
            // Numbers are written in the invariant culture, so the decimal separator is a point on
            // every device.
            url = App.GetApiUrl("/PlacesByRadius?ll=" + LatLng(latitude, longitude) + "&type=" + Type + "&subtype=" + Subtype + "&r=" + RadiusInKM.ToString(CultureInfo.InvariantCulture));

            // Replacing the field marks any still-running earlier load as stale; that load returns
            // at its next thread check.
            thread = new Thread(LoadMarkers);
            thread.Start();
        }

        /// <summary>
        /// Today's brand prices of the three grades from the API server; false when they could not
        /// be had, and the prices stay as they were.
        /// </summary>
        public bool GetGasPrices(ref FuelPrice regular, ref FuelPrice premium, ref FuelPrice diesel)
        {
            // Any failure is swallowed and yields false: network error, timeout, missing "Prices"
            // key or a bad cast. Since the prices are ref parameters, grades the response lacks
            // keep the caller's values. It returns true even for an empty array. The request
            // blocks the calling thread.
            try
            {
                HttpWebRequest req = (HttpWebRequest)HttpWebRequest.Create(App.GetApiUrl("/FuelPrices"));
                req.Timeout = Api.HttpWebRequestTimeout;
                req.AutomaticDecompression = DecompressionMethods.Deflate | DecompressionMethods.GZip;

                using (HttpWebResponse Response = (HttpWebResponse)req.GetResponse())
                {
                    using (StreamReader sr = new StreamReader(Response.GetResponseStream()))
                    {
                        JsonValue j = JsonValue.Load(sr);
                        foreach (JsonObject item in (JsonArray)j["Prices"])
                        {
                            FuelPrice price = new FuelPrice();
                            price.Caltex = (decimal)GetJsonDouble("Caltex", item);
                            price.Shell = (decimal)GetJsonDouble("Shell", item);
                            price.Esso = (decimal)GetJsonDouble("Esso", item);
                            price.Sinopec = (decimal)GetJsonDouble("Sinopec", item);
                            price.PetroChina = (decimal)GetJsonDouble("PetroChina", item);

                            // Grades other than Regular, Premium and Diesel are ignored; if a
                            // grade repeats, its last entry wins.
                            string grade = GetJsonString("Grade", item);
                            if (grade == "Regular") regular = price;
                            else if (grade == "Premium") premium = price;
                            else if (grade == "Diesel") diesel = price;
                        }
                        return true;
                    }
                }
            }
            catch { }
            return false;
        }

        public void LoadMarkers()
        {
            // The map view may have been removed since the request was queued.
            if (!mapViews.ContainsKey(Id))
                return;
            GoogleMap map = mapViews[Id].googleMap;
            Thread CurrentThread = Thread.CurrentThread;
            // Exits before the network call when a newer request has already replaced this thread.
            if (thread != CurrentThread)
                return;
            List<Marker> fetchedMarkers = new List<Marker>();
            bool bOk = false;
            // Any exception during the download or parsing leaves bOk false, and the pins on the
            // map stay as they were.
            try
            {
                HttpWebRequest r = (HttpWebRequest)WebRequest.Create(url);
                // The API's 12 seconds, so a request stuck on a slow network gives up.
                r.Timeout = Api.HttpWebRequestTimeout;
                r.AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate;
                using (HttpWebResponse s = (HttpWebResponse)r.GetResponse())
                {
                    using (StreamReader sr = new StreamReader(s.GetResponseStream()))
                    {
                        JsonValue json = JsonValue.Load(sr);
                        JsonValue places = json["Places"];
                        foreach (JsonObject current in places)
                        {
                            string Title = GetJsonString("Title", current);
                            string Subtitle = GetJsonString("Subtitle", current);
                            string Type = GetJsonString("Type", current);
                            string Subtype = GetJsonString("Subtype", current);
                            double Lat = GetJsonDouble("Lat", current);
                            double Lng = GetJsonDouble("Lng", current);
                            // Only Subtype is lowered here; Type keeps its case, so the icon
                            // lookups below lower the combined names.
                            Subtype = Subtype.ToLower();
                            fetchedMarkers.Add(new Marker(Title, Subtitle, Type, Subtype, Lat, Lng));
                        }
                        bOk = true;
                    }
                }
            }
            catch { };
            if (!bOk)
                return;
            // Map and marker objects may only be changed on the UI thread.
            App.Activity.RunOnUiThread(() =>
            {
                // Checked again because a newer request may have started while this one was
                // downloading.
                if (thread != CurrentThread)
                    return;
                // Reconciles the current pins with the fetched list by exact position. A pin whose
                // lat/lng is still present stays and is dropped from fetchedMarkers, a pin missing
                // from the new list is removed, and whatever remains in fetchedMarkers is added.
                // Walking backwards keeps the index i valid while RemoveMarker removes entries.
                for (int i = Markers.Count() - 1; i >= 0; i--)
                {
                    Marker m = Markers[i];
                    bool bFound = false;
                    for (int j = fetchedMarkers.Count() - 1; j >= 0; j--)
                    {
                        Marker fetched = fetchedMarkers[j];
                        // Positions must match as exact doubles. Each existing pin consumes at
                        // most one fetched entry, so two pins at the same spot need two fetched
                        // entries to both survive.
                        if (m.Lat == fetched.Lat && m.Lng == fetched.Lng)
                        {
                            bFound = true;
                            fetchedMarkers.RemoveAt(j);
                            break;
                        }
                    }
                    if (!bFound)
                    {
                        RemoveMarker(Id, i);
                    }
                }

                // Entries still in fetchedMarkers matched no existing pin, so they are new places.
                foreach (Marker m in fetchedMarkers)
                {
                    MarkerOptions markerOption = new MarkerOptions().SetPosition(new LatLng(m.Lat, m.Lng))
                        .SetTitle(m.Title)
                        .SetSnippet(m.Subtitle);

                    // Icon lookup tries "marker_<type>_<subtype>" first, then "marker_<type>",
                    // in lower case as drawable names are; with neither drawable present the map's
                    // default pin is used. GetIdentifier returns 0 when the name is not found.
                    int ID = Resources.GetIdentifier(("marker_" + m.Type + "_" + m.Subtype).ToLower(), "drawable", App.PackageName);
                    // Example: type "Gas" with subtype "shell" looks for "marker_gas_shell" first,
                    // then "marker_gas".
                    if (ID != 0)
                    {
                        BitmapDescriptor icon = BitmapDescriptorFactory.FromResource(ID);
                        if (icon != null)
                            markerOption.SetIcon(icon);
                    }
                    else
                    {
                        ID = Resources.GetIdentifier(("marker_" + m.Type).ToLower(), "drawable", App.PackageName);
                        if (ID != 0)
                        {
                            BitmapDescriptor icon = BitmapDescriptorFactory.FromResource(ID);
                            if (icon != null)
                                markerOption.SetIcon(icon);
                        }
                    }

                    // The Android marker and its place are appended together, so index i points at
                    // the same place in both lists. MapOnInfoWindowClick depends on that.
                    GMarkers.Add(map.AddMarker(markerOption));
                    Markers.Add(m);
                }
            });
        }

        /// <summary>
        /// Long clicks are deliberately ignored on these maps.
        /// </summary>
        public override void MapOnMapLongClick(object sender, GoogleMap.MapLongClickEventArgs mapLongClickEventArgs)
        {
        }

        public override void MapOnMarkerClick(object sender, GoogleMap.MarkerClickEventArgs markerClickEventArgs)
        {
            Android.Gms.Maps.Model.Marker m = markerClickEventArgs.Marker;
            // A marker tap just opens the info window showing the title and snippet set when it
            // was added.
            m.ShowInfoWindow();
        }

        public override void MapOnCameraChange(object sender, GoogleMap.CameraChangeEventArgs cameraChangeEventArgs)
        {
            // Every visible map view with bGetMarker set reloads its pins after any camera change.
            foreach (MyMapView v in mapViews.Values)
            {
                if (v.Visibility == ViewStates.Visible && v.bGetMarker)
                {
                    GetMarkers(v.Id);
                }
            }
        }

        public override void GetMarkers(string id)
        {
            if (!mapViews.ContainsKey(id))
                return;

            iActivity.MyMapView m = mapViews[id];

            // The radius is the distance in km from the visible region's far-left corner to the
            // camera target, so the search circle reaches the screen's top-left corner.
            double radius = GPS.Distance(m.googleMap.Projection.VisibleRegion.FarLeft.Latitude, m.googleMap.Projection.VisibleRegion.FarLeft.Longitude, m.googleMap.CameraPosition.Target.Latitude, m.googleMap.CameraPosition.Target.Longitude, DistanceType.Kilometers);
            GetMarkersByRadius(id, m.googleMap.CameraPosition.Target.Latitude, m.googleMap.CameraPosition.Target.Longitude, radius);
        }

        public override void MapOnInfoWindowClick(object sender, GoogleMap.InfoWindowClickEventArgs infoWindowclickEventArgs)
        {
            // Info-window clicks are ignored while bSetMapMarker is set.
            if (bSetMapMarker)
                return;

            string id = infoWindowclickEventArgs.Marker.Id;
            // Finds the clicked Android marker by its id in GMarkers, then reads the place at the
            // same index in Markers.
            for (int i = 0; i < Markers.Count(); i++)
            {
                Android.Gms.Maps.Model.Marker m = GMarkers[i];
                if (m.Id == id)
                {
                    Marker marker = Markers[i];
                    
                    string to = LatLng(marker.Lat, marker.Lng);
                    // The origin starts at 0,0 and keeps that value unless GetCurrentLocation
                    // fills it.
                    double fromLat = 0, fromLng = 0;
                    GetCurrentLocation(ref fromLat, ref fromLng);
                    string from = LatLng(fromLat, fromLng);

                    // Only USCustomary adds units=US; other settings send no units parameter.
                    string units = "";
                    if (((DriversAppSettings)App.Settings).Units == DriversAppSettings.MeasurementUnits.USCustomary)
                        units = "&units=US";

                    string icon = "";
                    // The icon key tries "subtype type" first, then "type", both lower case; e.g.
                    // subtype "shell" with type "Gas" tries "shell gas", then "gas". With neither
                    // key present, no icon parameter is sent.
                    if (Icons.ContainsKey(marker.Subtype.ToLower() + " " + marker.Type.ToLower()))
                        icon = "&icon=" + Icons[marker.Subtype.ToLower() + " " + marker.Type.ToLower()].Class;
                    else if (Icons.ContainsKey(marker.Type.ToLower()))
                        icon = "&icon=" + Icons[marker.Type.ToLower()].Class;

                    // The web UI loads the details page for the place, sending its position, the
                    // user's position, and the optional units and icon parameters.
                    App.Activity.Command("UI('/Api/UI/Place/Details?ll=" + to + "&myll=" + from + units + icon + "');");

                    // Stops at the first match, since marker ids identify a single marker.
                    return;
                }
            }
        }
    }
}
