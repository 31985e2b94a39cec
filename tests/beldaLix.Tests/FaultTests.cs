/*
 * Exercises failure and edge paths: traffic-offence saves and the counts in their listing, speed
 * worked out from two timed tracks, and an upload sent to a listener that never answers. Each test
 * that changes shared state (the static offence list, a stored XML file or App.ApiHost) restores
 * it in a finally block, so later tests start clean.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Xunit;

namespace beldaLix.Tests
{
    public class FaultTests
    {
        [Fact]
        public void TrafficOffenceSaveIsOkAndListsPointsWithinTwoYears()
        {
            try
            {
                // Three points from three months ago fall inside the two-year window. The next
                // save, two years and a day back, falls just outside it.
                var saved = Phone.Request("/be?function=PointSystemEdit&action=save&TrafficOffenceDate=" + Phone.Iso(DateTime.Now.AddMonths(-3)) + "&Road=Nathan+Road&Points=3&FixedPenalty=320");
                Assert.Equal("ok", (string)saved["status"]);
                Phone.Request("/be?function=PointSystemEdit&action=save&TrafficOffenceDate=" + Phone.Iso(DateTime.Now.AddYears(-2).AddDays(-1)) + "&Road=Old+Road&Points=5");

                var listing = Phone.Request("/be?function=PointSystemListing");
                Assert.Contains("<h3>Nathan Road</h3>", (string)listing["html"]);
                // Removing the backslashes gives <li id="1" class="inactive">. The older offence,
                // second in the list, is still listed but marked inactive.
                Assert.Contains("<li id=\\\"1\\\" class=\\\"inactive\\\">".Replace("\\", ""), (string)listing["html"]);
                // Both offences count as items (2), but only the recent offence's 3 points are
                // summed. The old 5 points are left out.
                Assert.Contains("$('#PointSystemItems').text('2');$('#PointSystemAmount').text('3');", (string)listing["js"]);

                // An edit, or a save past the list's end, with empty Points is dropped and the listing stays whole.
                Phone.Request("/be?function=PointSystemEdit&action=save&id=0&TrafficOffenceDate=" + Phone.Iso(DateTime.Now.AddMonths(-3)) + "&Road=Nathan+Road&Points=");
                Phone.Request("/be?function=PointSystemEdit&action=save&id=9&TrafficOffenceDate=" + Phone.Iso(DateTime.Now) + "&Road=Argyle+Street&Points=");
                Assert.Contains("$('#PointSystemItems').text('2');$('#PointSystemAmount').text('3');", (string)Phone.Request("/be?function=PointSystemListing")["js"]);
            }
            finally
            {
                // The offences are kept in a static list, so deleting the stored file alone would
                // leave them in place for the next test.
                MyAppActivity.TrafficOffences.items.Clear();
                Phone.CleanStorage("TrafficOffences.xml");
            }
        }

        [Fact]
        public void SpeedIsDistanceOverTime()
        {
            var speedometer = new Speedometer();
            var now = DateTime.Now;
            speedometer.Tracks.Add(new Speedometer.Track(22.3000, 114.1700) { Taken = now.AddSeconds(-2.5) });
            // 0.000899322 degrees of latitude is 100 m; 100 m in 3 s is 120 km/h.
            speedometer.Tracks.Add(new Speedometer.Track(22.3000 + 0.000899322, 114.1700) { Taken = now.AddSeconds(0.5) });
            // Tracks taken 2.5 s before and 0.5 s after now are 3 s apart. kmh is compared to one
            // decimal place.
            Assert.Equal(120, speedometer.kmh(), 1);
            Assert.Equal(GPS.KmToMiles(120), speedometer.mph(), 1);

            speedometer.Tracks[0].Taken = speedometer.Tracks[1].Taken;
            // When both tracks have the same timestamp, no time has passed, and kmh reports -1.
            Assert.Equal(-1, speedometer.kmh());
        }

        [Fact]
        public void UploadToSilentServerEndsWithErrorAfterTimeout()
        {
            // Port 0 lets the system pick a free port. Nothing ever reads or answers the request
            // sent to it.
            var silent = new TcpListener(IPAddress.Loopback, 0);
            silent.Start();
            string host = App.ApiHost;
            try
            {
                App.ApiHost = "localhost:" + ((IPEndPoint)silent.LocalEndpoint).Port;
                var upload = new Uploader();
                upload.wc.Timeout = 500;
                upload.wc.UploadDataAsync(new Uri(App.GetApiUrl("/Upload")), new byte[] { 1, 2, 3 });
                var clock = Stopwatch.StartNew();
                while (!upload.Error && clock.ElapsedMilliseconds < 20000) Thread.Sleep(50);
                Assert.True(upload.Error);
                Assert.True(clock.ElapsedMilliseconds < 10000);
            }
            finally
            {
                App.ApiHost = host;
                silent.Stop();
            }
        }
    }
}
