/*
 * Tests drive the app through a simulated phone. Phone.Request sends "/be" backend calls and "/ui"
 * screen requests and returns a reply dictionary, while webView.Scripts records each JavaScript
 * snippet the app pushed to the page. The tests cover the startup shell, language switching,
 * car-park countdown alarms and Facebook sign-in. Tests that change the shared App state or stored
 * files undo it in finally blocks, so a failed assertion does not leave a later test with another
 * language, a signed-in user or leftover notifications.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Android.App;
using Android.Content;
using Xamarin.Facebook.Login;
using Xunit;

namespace beldaLix.Tests
{
    public class StartTests
    {
        [Fact]
        public void LaunchShowsFirstScreen()
        {
            // The phone's activity must be the same instance the app registered as App.Activity.
            // Launching must load the bundled shell page and queue the script that opens the Home
            // screen.
            var activity = Phone.Activity;
            Assert.Same(activity, App.Activity);
            Assert.Equal("file:///android_asset/index.html", activity.webView.Url);
            Assert.Contains("UI('Home');", activity.webView.Scripts);
        }

        [Fact]
        public void ShellLoadsTheScreensLibrariesAndThePickerStyle()
        {
            var activity = Phone.Activity;
            string shell = new StreamReader(activity.Assets.Open("index.html")).ReadToEnd();
            // Collects the value of every script src attribute in the shell by regex. A script tag
            // with another attribute written before src would not be matched.
            var scripts = Regex.Matches(shell, "<script src=\"([^\"]+)\"").Select(m => m.Groups[1].Value).ToList();
            Assert.Contains("https://cdn.jsdelivr.net/npm/dateformat@3.0.3/lib/dateformat.js", scripts);
            Assert.Contains("https://cdn.jsdelivr.net/npm/jquery-mobile@1.4.1/dist/jquery.mobile.min.js", scripts);
            Assert.Contains("https://cdn.jsdelivr.net/npm/jquery-lazyload@1.9.7/jquery.lazyload.js", scripts);
            // Every src that is not https must be a packaged asset, and the list must be exactly
            // these two, in this order. Opening and disposing each one checks that the asset can
            // be opened.
            var standIns = scripts.Where(src => !src.StartsWith("https://")).ToList();
            Assert.Equal(new[] { "mobiscroll.js", "rgraph.bar.js" }, standIns);
            foreach (string standIn in standIns)
                activity.Assets.Open(standIn).Dispose();
            // The picker style is not in the shell; it arrives as a pushed script that builds a
            // style element whose rules include the .ios .dwwl selector.
            Assert.Contains(activity.webView.Scripts, s => s.StartsWith("$('<style>').text(") && s.Contains(".ios .dwwl"));
        }

        [Fact]
        public void SettingsLanguageChangesNextScreenAndDates()
        {
            // Both the day and month names of this Sunday in December are asserted in each
            // language.
            var sunday = new DateTime(2026, 12, 13);
            try
            {
                Assert.Equal("ok", (string)Phone.Request("/be?function=Settings&lang=en-us&RealTimeFuelPrice=on")["status"]);
                // The page is rebuilt from Home by the shell's Reload, so no screen stays in the old language.
                Assert.Equal("Reload();", Phone.Activity.webView.Scripts.Last());
                Assert.Contains("function Reload() {", new StreamReader(Phone.Activity.Assets.Open("index.html")).ReadToEnd());
                string settings = (string)Phone.Request("/ui?name=Settings")["html"];
                Assert.Contains("<h1>Settings</h1>", settings);
                // Replace collapses each pair of spaces into one so that indentation inside the
                // option tag still matches; a run of four spaces becomes two.
                Assert.Contains("<option value=\"en-us\" selected=\"selected\">English</option>", settings.Replace("  ", " "));
                // The language list shows each language in its own script, whatever the current
                // language is.
                Assert.Contains(">简体中文</option>", settings);
                Assert.Equal("Sun", Phone.Activity.GetDayOfWeek(sunday));
                Assert.Equal("Dec", Phone.Activity.GetMonth(sunday));

                // After switching to zh-hk, the Settings screen and the date names must both come
                // back in Chinese.
                Phone.Request("/be?function=Settings&lang=zh-hk&RealTimeFuelPrice=on");
                Assert.Contains("<h1>設定</h1>", (string)Phone.Request("/ui?name=Settings")["html"]);
                Assert.Equal("星期日", Phone.Activity.GetDayOfWeek(sunday));
                Assert.Equal("12月", Phone.Activity.GetMonth(sunday));
            }
            finally
            {
                // Restores zh-hk on both App.Language and the stored settings, then deletes the
                // files, whatever assertion failed.
                App.Language = App.Settings.Language = "zh-hk";
                Phone.CleanStorage("Settings.xml", "Status.xml");
            }
        }

        [Fact]
        public void CarParkCountdownAlarmsNotifyAndStop()
        {
            var alarms = (AlarmManager)Phone.Activity.GetSystemService(Context.AlarmService);
            var notifications = (NotificationManager)Phone.Activity.GetSystemService(Context.NotificationService);
            try
            {
                // Expiry is 60 minutes away with a 15-minute alert. The reply starts the on-page
                // countdown, and two alarms are scheduled.
                var reply = Phone.Request("/be?function=ParkingAssistant&action=CarParkCountDownStart&DateTimePickerCarParkStart=" + Phone.Iso(DateTime.Now) +
                    "&DateTimePickerCarParkExpire=" + Phone.Iso(DateTime.Now.AddMinutes(60)) + "&CarParkAlertTime=15+MIN&ParkingLevel=B2&ll=22.3,114.17");
                Assert.StartsWith("StartCarparkCountdown(new Date(", (string)reply["js"]);
                Assert.Equal(2, alarms.Alarms.Count);

                // At 46 minutes the 45-minute alert point (60 − 15) has passed but expiry has not,
                // so only notification 0 is shown. Its text is the expiring-time string formatted
                // with 60.
                alarms.AdvanceClock(TimeSpan.FromMinutes(46));
                Assert.Equal(App.lang.GetString("STR_PARKING_ALERT"), notifications.Shown[0].Title);
                Assert.Equal(string.Format(App.lang.GetString("STR_PARKING_EXPIRING_TIME"), 60), notifications.Shown[0].Text);
                Assert.False(notifications.Shown.ContainsKey(1));

                // The clock now stands at 61 minutes, past expiry, so notification 1 carries the
                // expired text.
                alarms.AdvanceClock(TimeSpan.FromMinutes(15));
                Assert.Equal(App.lang.GetString("STR_PARKING_EXPIRED"), notifications.Shown[1].Text);

                // Starting again replaces the alarms rather than adding to them, so the count
                // stays at 2; stopping then cancels both.
                Phone.Request("/be?function=ParkingAssistant&action=CarParkCountDownStart&DateTimePickerCarParkExpire=" + Phone.Iso(DateTime.Now.AddHours(2)) + "&CarParkAlertTime=1+HR");
                Assert.Equal(2, alarms.Alarms.Count);
                Phone.Request("/be?function=ParkingAssistant&action=ParkingCountDownStop");
                Assert.Empty(alarms.Alarms);
            }
            finally
            {
                // Clears the notifications so that lookups by index in later tests start from
                // empty.
                notifications.Shown.Clear();
                Phone.CleanStorage("Settings.xml");
            }
        }

        [Fact]
        public void CarParkExpiryInPastAsksForExpiryDate()
        {
            // An expiry five minutes in the past is refused: the status is failed and the reply
            // script shows the translated prompt to set an expiry date.
            var reply = Phone.Request("/be?function=ParkingAssistant&action=CarParkCountDownStart&DateTimePickerCarParkExpire=" + Phone.Iso(DateTime.Now.AddMinutes(-5)));
            Assert.Equal("failed", (string)reply["status"]);
            Assert.Equal("MessageBox('" + Phone.Activity.t("STR_SET_EXPIRE_DATE") + "');", (string)reply["js"]);
        }

        [Fact]
        public void FacebookSignInIsKeptBacksUpSettingsAndLogoffClearsIt()
        {
            var scripts = Phone.Activity.webView.Scripts;
            try
            {
                // The first sign-in completes with null, which must push no script to the page.
                Phone.Request("/be?function=Facebook&action=Login");
                Assert.True(LoginManager.Instance.SignInShown);
                int before = scripts.Count;
                LoginManager.Instance.CompleteSignIn(null);
                Assert.Equal(before, scripts.Count);

                Phone.Request("/be?function=Facebook&action=Login");
                LoginManager.Instance.CompleteSignIn("Chan Tai Man");
                // A completed sign-in pushes LoginDriver with the name, a numeric id and a
                // lowercase hex token. The test sends them back through the Login call, the same
                // step the page takes.
                var login = Regex.Match(scripts.Last(), "^LoginDriver\\('fb','Chan Tai Man','([0-9]+)','([0-9a-f]+)'\\)$");
                Assert.True(login.Success);
                string id = login.Groups[1].Value, token = login.Groups[2].Value;
                Phone.Request("/be?function=Login&type=fb&name=Chan+Tai+Man&id=" + id + "&token=" + token);
                var kept = (DriversAppStatus)Table.Load("Status.xml", typeof(DriversAppStatus));
                Assert.Equal(new[] { "fb", "Chan Tai Man", id, token }, new[] { kept.Login, kept.Name, kept.User, kept.Auth });
                Assert.Equal("Chan Tai Man", App.Name);

                // Saving settings while signed in backs them up to the server under the user's id,
                // off the request thread. The test therefore polls for up to 5 seconds in 50 ms
                // steps.
                Phone.Request("/be?function=Settings&lang=zh-hk&RealTimeFuelPrice=on");
                var clock = System.Diagnostics.Stopwatch.StartNew();
                while (!ApiServer.Server.Kept.ContainsKey("Account/Settings/" + id) && clock.ElapsedMilliseconds < 5000) System.Threading.Thread.Sleep(50);
                Assert.Contains("<Language>zh-hk</Language>", ApiServer.Server.Kept["Account/Settings/" + id]);

                // Logoff must clear both the in-memory user and the name kept in Status.xml.
                Phone.Request("/be?function=Logoff");
                Assert.Equal("", App.User);
                Assert.Equal("", ((DriversAppStatus)Table.Load("Status.xml", typeof(DriversAppStatus))).Name);
            }
            finally { Phone.CleanStorage("Settings.xml", "Status.xml"); }
        }
    }
}
