// Stand-in for the Android host: Context, Intent, the package manager, resources and assets.
// The app's files are read from the program's folder, where the app project copies them.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Xml;

namespace Android.Content
{
    [Flags]
    public enum ActivityFlags { NewTask = 0x10000000, SingleTop = 0x20000000 }

    public class Context
    {
        public const string AlarmService = "alarm";
        public const string NotificationService = "notification";
        public const string LocationService = "location";

        static readonly Dictionary<string, object> services = new Dictionary<string, object>
        {
            { AlarmService, new Android.App.AlarmManager() },
            { NotificationService, new Android.App.NotificationManager() },
            { LocationService, new Android.Locations.LocationManager() },
        };

        /// <summary>Every intent the app started, for the Device to show.</summary>
        public static readonly List<Intent> StartedActivities = new List<Intent>();

        public virtual object GetSystemService(string name) => services.TryGetValue(name, out var s) ? s : null;
        /// <summary>
        /// Returns this context itself; Android returns the app's single Application context.
        /// </summary>
        public Context ApplicationContext => this;
        public string PackageName => PM.PackageManager.Manifest("package");
        public PM.PackageManager PackageManager { get; } = new PM.PackageManager();
        public Res.Resources Resources => new Res.Resources(GetType().Assembly);
        public Res.AssetManager Assets { get; } = new Res.AssetManager();

        /// <summary>
        /// Only records the intent: no activity is started, and no ActivityNotFoundException is
        /// thrown as Android would for an intent nothing handles.
        /// </summary>
        public void StartActivity(Intent intent)
        {
            lock (StartedActivities) StartedActivities.Add(intent);
        }
    }

    public class Intent
    {
        public const string ActionView = "android.intent.action.VIEW";
        public const string ActionDial = "android.intent.action.DIAL";
        public const string ActionSend = "android.intent.action.SEND";
        public const string ExtraText = "android.intent.extra.TEXT";
        public const string ExtraSubject = "android.intent.extra.SUBJECT";

        public string Action { get; }
        public Android.Net.Uri Data { get; }
        public Type Component { get; }
        public ActivityFlags Flags { get; private set; }
        public Dictionary<string, string> Extras { get; } = new Dictionary<string, string>();

        public Intent(Context context, Type type) { Component = type; }
        public Intent(string action) { Action = action; }
        public Intent(string action, Android.Net.Uri uri) { Action = action; Data = uri; }

        public Intent AddFlags(ActivityFlags flags) { Flags |= flags; return this; }
        public Intent PutExtra(string name, string value) { Extras[name] = value; return this; }

        public override string ToString()
        {
            string s = Action ?? Component?.Name;
            if (Data != null) s += " " + Data;
            foreach (var e in Extras) s += " " + e.Key + "=" + e.Value;
            return s;
        }
    }
}

namespace Android.Content.PM
{
    public enum LaunchMode { Multiple = 0, SingleTop = 1 }
    [Flags]
    public enum ConfigChanges { Keyboard = 0x10, KeyboardHidden = 0x20, Orientation = 0x80 }
    [Flags]
    public enum PackageInfoFlags { MetaData = 0x80 }

    public class PackageInfo
    {
        public string PackageName;
        public string VersionName;
    }

    public class PackageManager
    {
        /// <summary>An attribute of the manifest element of the app's AndroidManifest.xml.</summary>
        internal static string Manifest(string attribute)
        {
            var doc = new XmlDocument();
            doc.Load(Path.Combine(AppContext.BaseDirectory, "AndroidManifest.xml"));
            var a = doc.DocumentElement.Attributes[attribute] ?? doc.DocumentElement.Attributes[attribute, "http://schemas.android.com/apk/res/android"];
            return a?.Value ?? "";
        }

        public PackageInfo GetPackageInfo(string packageName, PackageInfoFlags flags)
        {
            // Android throws PackageManager.NameNotFoundException; this throws a plain Exception
            // with that text.
            if (packageName != Manifest("package"))
                throw new Exception("NameNotFoundException: " + packageName);
            return new PackageInfo { PackageName = packageName, VersionName = Manifest("versionName") };
        }
    }
}

namespace Android.Content.Res
{
    public class Resources
    {
        readonly Assembly app;
        public Resources(Assembly app) { this.app = app; }

        /// <summary>The id of the app's Resource.&lt;defType&gt; field of that name, 0 when none.</summary>
        public int GetIdentifier(string name, string defType, string defPackage)
        {
            // defPackage is ignored; only the app's own Resource classes are searched.
            foreach (var type in app.GetTypes())
                if (type.Name.Equals(defType, StringComparison.OrdinalIgnoreCase) && type.DeclaringType?.Name == "Resource")
                {
                    var field = type.GetField(name, BindingFlags.Public | BindingFlags.Static);
                    return field == null ? 0 : (int)field.GetValue(null);
                }
            return 0;
        }
    }

    public class AssetManager
    {
        /// <summary>Opens a file of the app's Assets folder.</summary>
        public Stream Open(string fileName)
        {
            return File.OpenRead(Path.Combine(AppContext.BaseDirectory, "Assets", fileName));
        }
    }
}

namespace Android.Net
{
    public class Uri
    {
        readonly string value;
        Uri(string value) { this.value = value; }
        /// <summary>
        /// Keeps the string as given; Android's Uri.Parse splits it into scheme, path and query.
        /// </summary>
        public static Uri Parse(string uriString) => new Uri(uriString);
        public override string ToString() => value;
    }
}
