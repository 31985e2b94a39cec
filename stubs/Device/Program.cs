// The Device: stands in for the phone that runs the app. It starts the API server stand-in, points
// the app at it, launches MyAppActivity as Android's launcher does, and then takes one user action a
// line, printing what the app did: replies, scripts run in the page, toasts, notifications, intents.
using System;
using System.Globalization;
using System.Text.Json;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using Android.App;
using Android.Content;
using Android.Gms.Maps;
using Android.Gms.Maps.Model;
using Android.Locations;
using Android.OS;
using Android.Widget;
using beldaLix;
using Xamarin.Facebook.Login;

static class Device
{
    static MyAppActivity activity;
    static int intentsShown;

    static void Main()
    {
        App.ApiHost = ApiServer.Server.StartTrusted();
        Console.WriteLine("API server stand-in at " + App.ApiHost);
        Toast.Shown += text => Console.WriteLine("toast: " + text);
        Service<NotificationManager>(Context.NotificationService).Notified += (id, n) => Console.WriteLine("notification " + id + ": " + n.Title + " - " + n.Text);

        activity = Instrumentation.StartActivity<MyAppActivity>();
        foreach (string script in activity.webView.Scripts.ToList()) PageRuns(script);
        activity.webView.ScriptRun += PageRuns;

        string line;
        while (Prompt() && (line = Console.ReadLine()) != null && line.Trim() != "quit")
        {
            try { Do(line.Trim().Split(' ', 3)); }
            catch (Exception e) { Console.WriteLine("? " + e.Message); }
            Looper.Idle();
            var intents = Context.StartedActivities.ToList();
            for (; intentsShown < intents.Count; intentsShown++) Console.WriteLine("intent: " + intents[intentsShown]);
        }
    }

    static bool Prompt() { Console.Write("> "); return true; }

    static T Service<T>(string name) where T : class => new Context().GetSystemService(name) as T;

    static void Do(string[] a)
    {
        switch (a[0])
        {
            case "ui": ShowScreen(a[1], a.Length > 2 ? a[2].Split(' ')[0] : "", a.Length > 2 && a[2].Contains(' ') ? a[2].Split(' ')[1] : ""); break;
            case "be": Reply(activity.webView.MakeRequest("/be?" + a[1])); break;
            case "location":
                var ll = a[1].Split(',').Select(x => double.Parse(x, CultureInfo.InvariantCulture)).ToArray();
                Service<LocationManager>(Context.LocationService).SetLocation(ll[0], ll[1]);
                Console.WriteLine("position " + a[1]);
                break;
            case "map": Map(a[1], a[2].Split(' ')); break;
            case "clock": Service<AlarmManager>(Context.AlarmService).AdvanceClock(TimeSpan.FromMinutes(double.Parse(a[1].TrimStart('+'), CultureInfo.InvariantCulture))); break;
            case "facebook": LoginManager.Instance.CompleteSignIn(a[1] == "cancel" ? null : string.Join(" ", a.Skip(1))); break;
            default: Console.WriteLine("actions: ui NAME [KEY1 [KEY2]] | be QUERY | location LAT,LNG | map ID camera LAT,LNG ZOOM | map ID marker N | map ID info N | clock +MINUTES | facebook NAME | facebook cancel | quit"); break;
        }
    }

    static void Map(string id, string[] a)
    {
        GoogleMap map = activity.mapViews[id].googleMap;
        if (a[0] == "camera")
        {
            var ll = a[1].Split(',').Select(x => double.Parse(x, CultureInfo.InvariantCulture)).ToArray();
            Looper.Run(() => map.MoveCamera(CameraUpdateFactory.NewLatLngZoom(new LatLng(ll[0], ll[1]), float.Parse(a[2], CultureInfo.InvariantCulture))));
            // The markers the move asks for are fetched on the activity's marker thread; wait for it to end.
            (typeof(MyAppActivity).GetField("thread", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(activity) as Thread)?.Join(15000);
        }
        else if (a[0] == "marker") Looper.Run(() => map.TapMarker(map.Markers[int.Parse(a[1])]));
        else if (a[0] == "info") Looper.Run(() => map.TapInfoWindow(map.Markers[int.Parse(a[1])]));
        Looper.Idle();
        for (int i = 0; i < map.Markers.Count; i++)
            Console.WriteLine("marker " + i + ": " + map.Markers[i].Title + " (" + map.Markers[i].Snippet + ") at " + map.Markers[i].Position + (map.Markers[i].IsInfoWindowShown ? " [info window]" : ""));
    }

    /// <summary>A script run in the page; a screen it opens is asked for as the page would.</summary>
    static void PageRuns(string script)
    {
        Console.WriteLine("page runs: " + script);
        // Unlike a real WebView, which runs the whole script as JavaScript, here only calls to UI
        // or UIReplace (with up to two further arguments, quoted or not) are acted on, each
        // becoming a /ui request through ShowScreen; the rest of the script is only printed.
        foreach (Match m in Regex.Matches(script, @"\bUI(?:Replace)?\('([^']*)'(?:\s*,\s*'?([^',)]*)'?)?(?:\s*,\s*'?([^',)]*)'?)?\)"))
            ShowScreen(m.Groups[1].Value, m.Groups[2].Value, m.Groups[3].Value);
    }

    static void ShowScreen(string name, string key1, string key2)
    {
        var reply = JsonDocument.Parse(activity.webView.MakeRequest("/ui?name=" + WebUtility.UrlEncode(name) + "&key1=" + WebUtility.UrlEncode(key1) + "&key2=" + WebUtility.UrlEncode(key2))).RootElement;
        if (Field(reply, "status") != "ok") { Console.WriteLine("screen " + name + ": not there"); return; }
        Console.WriteLine("screen " + name + ":\n" + Text(Field(reply, "html")));
    }

    static void Reply(string reply)
    {
        if (string.IsNullOrEmpty(reply)) { Console.WriteLine("no reply"); return; }
        var j = JsonDocument.Parse(reply).RootElement;
        Console.WriteLine("reply: " + Field(j, "status"));
        if (Field(j, "html") != "") Console.WriteLine(Text(Field(j, "html")));
        if (Field(j, "js") != "") PageRuns(Field(j, "js"));
    }

    static string Field(JsonElement json, string name) => json.TryGetProperty(name, out var value) ? value.ToString() : "";

    /// <summary>What a screen shows: its text, with [name] for each form field.</summary>
    static string Text(string html)
    {
        html = Regex.Replace(html, @"<script.*?</script>|<style.*?</style>|<!--.*?-->", "", RegexOptions.Singleline);
        html = Regex.Replace(html, @"<(input|select|textarea)[^>]*\bname=""([^""]*)""[^>]*>", " [$2] ");
        html = Regex.Replace(html, @"<option.*?</option>", "", RegexOptions.Singleline);
        html = WebUtility.HtmlDecode(Regex.Replace(html, "<[^>]*>", " "));
        return "  " + Regex.Replace(html.Trim(), @"\s*\n\s*|\s{2,}", m => m.Value.Contains('\n') ? "\n  " : " ");
    }
}
