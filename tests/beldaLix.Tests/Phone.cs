using System;
using System.Globalization;
using System.IO.IsolatedStorage;
using System.Json;
using Android.App;
using Android.OS;
using beldaLix;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace beldaLix.Tests
{
    /// <summary>The app launched once, as Android does, and the page's requests to it.</summary>
    public static class Phone
    {
        static MyAppActivity activity;

        /// <summary>A new device: none of the app's files from an earlier run.</summary>
        static Phone()
        {
            CleanStorage("Status.xml", "Settings.xml", "Vehicles.xml", "Todos.xml", "TrafficOffences.xml");
            App.ApiHost = ApiServer.Server.StartTrusted();
        }

        public static MyAppActivity Activity
        {
            get
            {
                if (activity == null)
                    activity = Instrumentation.StartActivity<MyAppActivity>();
                return activity;
            }
        }

        /// <summary>The request the page's script makes; the reply once the UI thread is idle.</summary>
        public static JsonValue Request(string pathAndQuery)
        {
            string reply = Activity.webView.MakeRequest(pathAndQuery);
            Looper.Idle();
            return reply == "" ? null : JsonValue.Parse(reply);
        }

        /// <summary>A time as the page sends it (Date.toISOString()).</summary>
        public static string Iso(DateTime t) => t.ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ss.fffZ", System.Globalization.CultureInfo.InvariantCulture);

        /// <summary>Where the device is now (0,0: no position).</summary>
        public static void Location(double lat, double lng)
        {
            ((Android.Locations.LocationManager)Activity.GetSystemService(Android.Content.Context.LocationService)).SetLocation(lat, lng);
        }

        /// <summary>Takes a step on a device whose culture writes decimals with a comma.</summary>
        public static void CommaDecimals(Action step)
        {
            CultureInfo current = CultureInfo.CurrentCulture, threads = CultureInfo.DefaultThreadCurrentCulture;
            CultureInfo.CurrentCulture = CultureInfo.DefaultThreadCurrentCulture = new CultureInfo("de-DE");
            try { step(); }
            finally { CultureInfo.CurrentCulture = current; CultureInfo.DefaultThreadCurrentCulture = threads; }
        }

        /// <summary>Removes the files the app wrote to isolated storage.</summary>
        public static void CleanStorage(params string[] files)
        {
            using (var storage = IsolatedStorageFile.GetUserStoreForApplication())
                foreach (var file in files)
                    if (storage.FileExists(file)) storage.DeleteFile(file);
        }
    }
}
