/*
 * Drives screens whose data comes from the API server: nearby places, gas prices, map markers,
 * journey times, traffic news, snapshots and coupons. Phone.Location sets the phone's position
 * before each query. Map tests create a map view through /be requests, move its camera through
 * Looper.Run and wait with WaitFor, which polls without failing, so the assertions after it report
 * any timeout. Each map is removed in a finally block, and tests that point App.ApiHost at
 * localhost port 1 restore the original host afterwards.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using Android.Gms.Maps;
using Android.Gms.Maps.Model;
using Android.OS;
using Xunit;

namespace beldaLix.Tests
{
    public class ServerJobTests
    {
        /// <summary>
        /// Returns only the html part of a /be reply.
        /// </summary>
        static string Html(string query) => (string)Phone.Request("/be?" + query)["html"];

        [Fact]
        public void NearbyListsPlacesByDistanceAndVoteChangesNextListing()
        {
            Phone.Location(22.3193, 114.1694);
            string listing = Html("function=Nearby&type=&force=1");
            Assert.True(listing.IndexOf("Mong Kok Car Park") < listing.IndexOf("Kwong Wah Hospital"));
            Assert.DoesNotContain("Central Car Park", listing);
            Assert.Contains("<small class=\"meterIndicator\">142 <span>" + Phone.Activity.t("STR_M") + "</span></small>", listing);
            // The vote element's id is built from the place's coordinates to six decimals, with
            // dots turned into underscores: 22.319300,114.169400 gives
            // Place_Vote_22_319300_114_169400.
            Assert.Contains("id=\"Place_Vote_22_319300_114_169400\" style=\"height: 80%;\"", listing);

            Phone.Request("/be?function=Vote&type=Place&ll=22.319300,114.169400&option=1");
            var clock = Stopwatch.StartNew();
            // The vote does not show at once, so the listing is fetched again every 50 ms for up
            // to 5 s until the bar reaches 81%.
            while (!listing.Contains("height: 81%") && clock.ElapsedMilliseconds < 5000)
            {
                Thread.Sleep(50);
                listing = Html("function=Nearby&type=&force=1");
            }
            Assert.Contains("id=\"Place_Vote_22_319300_114_169400\" style=\"height: 81%;\"", listing);
        }

        [Fact]
        public void GasPricesListsGradePriceOrNoPriceEntry()
        {
            Phone.Location(22.3193, 114.1694);
            string premium = Html("function=GasPrices&grade=Premium");
            Assert.Contains("<span class=\"price\">$31.05</span>", premium);
            // Here the distance is shown in km with one decimal, while the Nearby listing showed
            // 142 in metres.
            Assert.Contains("<small class=\"meterIndicator\">0.8 <span>" + App.lang.GetString("STR_KM") + "</span></small>", premium);
            Assert.True(premium.IndexOf("Caltex Yau Ma Tei") < premium.IndexOf("Esso Tai Kok Tsui"));
            Assert.Contains("<span class=\"price\">$27.05</span>", Html("function=GasPrices&grade=Diesel"));

            // At this second location, the Regular listing must show the no-price text.
            Phone.Location(22.45, 114.03);
            Assert.Contains(Phone.Activity.t("STR_NO_GAS_PRICE"), Html("function=GasPrices&grade=Regular"));
        }

        [Fact]
        public void MapMarkersFollowCameraAndInfoWindowOpensDetails()
        {
            var activity = Phone.Activity;
            Phone.Location(22.3193, 114.1694);
            Phone.Request("/be?function=Map&id=TestMap&action=Create&left=0&top=94&right=0&bottom=0");
            GoogleMap map = activity.mapViews["TestMap"].googleMap;
            try
            {
                Phone.Request("/be?function=Map&id=TestMap&action=ShowLocation&ll=22.3193,114.1694");
                Phone.Request("/be?function=Map&id=TestMap&action=GetMapMarkers&Type=parking&Subtype=");
                // Markers are added asynchronously, so the test waits for the expected count
                // before reading them.
                WaitFor(() => map.Markers.Count == 2);
                // Sorting the titles in descending order puts Mong Kok before Argyle, so the
                // assertion does not depend on the order the markers were added.
                Assert.Equal(new[] { "Mong Kok Car Park", "Argyle Street Meters" }, map.Markers.Select(m => m.Title).OrderByDescending(t => t));
                var kept = map.Markers.First(m => m.Title == "Mong Kok Car Park");

                Looper.Run(() => map.MoveCamera(CameraUpdateFactory.NewLatLngZoom(new LatLng(22.3000, 114.1694), 14)));
                WaitFor(() => map.Markers.Count == 3);
                // The same marker object survives the camera move: markers still in view are kept,
                // not recreated.
                Assert.Contains(kept, map.Markers);
                Assert.Contains(map.Markers, m => m.Title == "Central Car Park");

                Looper.Run(() => map.MoveCamera(CameraUpdateFactory.NewLatLngZoom(new LatLng(22.2819, 114.1580), 16)));
                WaitFor(() => map.Markers.Count == 1);
                // At zoom 16 over Central, only Central Car Park remains. It stays at index 0 from
                // here on, as the info-window script below shows.
                Assert.Equal("Central Car Park", map.Markers[0].Title);

                // The same move under comma decimals must still give three markers, which checks
                // that marker queries do not depend on the decimal separator.
                Phone.CommaDecimals(() =>
                {
                    Looper.Run(() => map.MoveCamera(CameraUpdateFactory.NewLatLngZoom(new LatLng(22.3000, 114.1694), 14)));
                    WaitFor(() => map.Markers.Count == 3);
                });
                // WaitFor does not fail on timeout, so the count is asserted again outside the
                // culture block.
                Assert.Equal(3, map.Markers.Count);

                int scripts = activity.webView.Scripts.Count;
                Looper.Run(() => map.TapInfoWindow(map.Markers[0]));
                // Tapping Central's info window queues a UI script. Its ll is the marker's
                // position to six decimals, and its myll is the phone's location.
                Assert.Equal("UI('/Api/UI/Place/Details?ll=22.281900,114.158000&myll=22.319300,114.169400&icon=carpark');", activity.webView.Scripts.Last());
                // The script's path is escaped into the name parameter, so the same details page
                // opens through /ui.
                var page = Phone.Request("/ui?name=" + Uri.EscapeDataString("/Api/UI/Place/Details?ll=22.281900,114.158000&myll=22.319300,114.169400&icon=carpark"));
                Assert.Contains("Central Car Park", (string)page["html"]);
                Assert.Contains("(4.3 " + activity.t("STR_KM") + ")", (string)page["html"]);
            }
            finally
            {
                Phone.Request("/be?function=Map&id=TestMap&action=Remove");
            }
        }

        [Fact]
        public void ParkingsMapShowsChosenSubtypeAndNearbyMapTogglesItsTraffic()
        {
            var activity = Phone.Activity;
            Phone.Location(22.3193, 114.1694);
            string parkings = (string)Phone.Request("/ui?name=Parkings")["html"];
            Assert.Contains("id=\"btnGSmeter\"", parkings);
            // The marker type is read from the screen's own script, so the test asks for whatever
            // type the Parkings screen uses.
            string type = Regex.Match(parkings, "id:'Parkings',action:'GetMapMarkers',Type:'(\\w+)'").Groups[1].Value;
            Phone.Request("/be?function=Map&id=Parkings&action=Create&left=0&top=94&right=0&bottom=0");
            GoogleMap map = activity.mapViews["Parkings"].googleMap;
            try
            {
                Phone.Request("/be?function=Map&id=Parkings&action=ShowLocation&ll=22.3193,114.1694");
                Phone.Request("/be?function=Map&id=Parkings&action=GetMapMarkers&Type=" + type + "&Subtype=meter");
                WaitFor(() => map.Markers.Count == 1);
                Assert.Equal(new[] { "Argyle Street Meters" }, map.Markers.Select(m => m.Title));
                Phone.Request("/be?function=Map&id=Parkings&action=GetMapMarkers&Type=" + type + "&Subtype=carpark");
                // Both subtypes give one marker, so the wait also checks the title to skip the
                // meter marker left over from the previous request.
                WaitFor(() => map.Markers.Count == 1 && map.Markers[0].Title != "Argyle Street Meters");
                Assert.Equal(new[] { "Mong Kok Car Park" }, map.Markers.Select(m => m.Title));
            }
            finally { Phone.Request("/be?function=Map&id=Parkings&action=Remove"); }

            string nearby = (string)Phone.Request("/ui?name=NearbyMap")["html"];
            Assert.Contains("var bNearbyMapCreated = false;", nearby);
            string created = Regex.Match(nearby, "id:'(\\w+)',action:'Create'").Groups[1].Value;
            // Every EnableTraffic call in the page's script is replayed in order. After each call,
            // the created map's traffic flag must match its 0 or 1.
            var toggles = Regex.Matches(nearby, "id:'(\\w+)',action:'EnableTraffic',enable:([01])").ToList();
            Phone.Request("/be?function=Map&id=" + created + "&action=Create");
            try
            {
                foreach (var toggle in toggles)
                {
                    Phone.Request("/be?function=Map&id=" + toggle.Groups[1].Value + "&action=EnableTraffic&enable=" + toggle.Groups[2].Value);
                    Assert.Equal(toggle.Groups[2].Value == "1", activity.mapViews[created].googleMap.TrafficEnabled);
                }
                // The count is checked after the loop, so a page with no toggles still fails here.
                Assert.Equal(2, toggles.Count);
            }
            finally { Phone.Request("/be?function=Map&id=" + created + "&action=Remove"); }
        }

        static void WaitFor(Func<bool> condition)
        {
            var clock = Stopwatch.StartNew();
            // Polls every 20 ms for up to 5 s, calling Looper.Idle between checks. It returns
            // without failing when time runs out.
            while (!condition() && clock.ElapsedMilliseconds < 5000) { Thread.Sleep(20); Looper.Idle(); }
        }

        [Fact]
        public void JourneyTimeIndicatorColours()
        {
            string h1 = (string)Phone.Request("/be?function=JourneyTimeIndicator&LocationId=H1")["js"];
            Assert.Contains("$('#CHIndicator').text('12');", h1);
            Assert.Contains("$('#CHIndicator').addClass('red');", h1);
            Assert.Contains("$('#EHIndicator').addClass('yellow');", h1);
            Assert.Contains("$('#WHIndicator').addClass('green');", h1);
            string k01 = (string)Phone.Request("/be?function=JourneyTimeIndicator&LocationId=K01")["js"];
            // For K01, the script ends by clearing all three colours from WHIndicator.
            Assert.EndsWith("$('#WHIndicator').removeClass('red').removeClass('green').removeClass('yellow');", k01);
        }

        [Fact]
        public void SpecialTrafficNewsListsMessagesOrNoNewsWhenServerDown()
        {
            Assert.Contains("Lane closure on Tolo Highway near Tai Po.", Html("function=SpecialTrafficNewsListing"));
            string host = App.ApiHost;
            try
            {
                // With the host pointed at localhost port 1, the server is down. The listing must
                // then show the no-news text and none of the earlier messages.
                App.ApiHost = "localhost:1";
                string down = Html("function=SpecialTrafficNewsListing");
                Assert.Contains(Phone.Activity.t("STR_TRAFFIC_NO_NEWS"), down);
                Assert.DoesNotContain("Tolo", down);
            }
            finally { App.ApiHost = host; }
        }

        [Fact]
        public void SnapshotImageNearbyWithoutPositionReturnsAtOnce()
        {
            Phone.Location(0, 0);
            // With location 0,0, the reply holds only the ok status. Spaces are removed first, so
            // the check ignores how the JSON text is spaced.
            Assert.Equal("{\"status\":\"ok\"}", Phone.Request("/be?function=SnapshotImageNearby").ToString().Replace(" ", ""));
            Phone.Location(22.3193, 114.1694);
            string near = Html("function=SnapshotImageNearby");
            Assert.Contains("K109F", near);
            Assert.DoesNotContain("H429F", near);
            // The result must not change under comma decimals.
            Phone.CommaDecimals(() => Assert.Contains("K109F", Html("function=SnapshotImageNearby")));
        }

        [Fact]
        public void CouponsListServerCouponsTranslated()
        {
            string coupons = Html("function=Coupons");
            // Each coupon item carries the coupon id, its title and the translated details text.
            Assert.Contains("<li id=\"Coupon_C1\"><h3>10% off car wash</h3><p>" + Phone.Activity.t("STR_DETAILS") + "</p></li>", coupons);
            Assert.Contains("Coupon_C2", coupons);
            Assert.Contains("<h1>10% off car wash</h1>", (string)Phone.Request("/ui?name=/Api/UI/Coupons/Coupon_C1")["html"]);
        }

        [Fact]
        public void GasPricesScreenShowsBrandPrices()
        {
            string html = (string)Phone.Request("/ui?name=GasPrices")["html"];
            // The brand prices appear in the page script as a JavaScript array literal with dot
            // decimals.
            Assert.Contains("var data01 = [29.6, 29.85, 29.95, 28.9, 28.95];", html);
        }
    }
}
