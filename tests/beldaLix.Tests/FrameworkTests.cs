/*
 * Checks the page framework: screen templates filled from stored data and settings, /ui and /be
 * replies, and the helpers that build request scripts, read dates from page values and escape text
 * for JSON. Tests that save data or change settings undo those changes in finally blocks.
 */
using System;
using System.Collections.Generic;
using System.Json;
using Xunit;

namespace beldaLix.Tests
{
    public class FrameworkTests
    {
        [Fact]
        public void ScreenHasVariablesAndTextsSubstituted()
        {
            Assert.NotNull(Phone.Activity);
            var settings = (DriversAppSettings)App.Settings;
            var units = settings.Units;
            try
            {
                Phone.Request("/be?function=VehicleEdit&action=save&LicensePlate=UI1&Make=BMW");
                // Imperial, the units every country but US and CA gets, is the metric system here.
                settings.Units = DriversAppSettings.MeasurementUnits.Imperial;
                // Rendering the same vehicle under each unit setting shows that the distance label
                // follows Settings.Units at the time of the request.
                string metric = (string)Phone.Request("/ui?name=VehicleEdit&key1=UI1")["html"];
                settings.Units = DriversAppSettings.MeasurementUnits.USCustomary;
                string usCustomary = (string)Phone.Request("/ui?name=VehicleEdit&key1=UI1")["html"];

                // The stored make is preselected, while the other makes remain plain options.
                Assert.Contains("value=\"BMW\" selected=\"selected\">", metric);
                Assert.Contains("value=\"Audi\" >", metric);
                Assert.DoesNotContain("VAR_", metric);
                Assert.DoesNotContain("STR_", metric);
                Assert.Contains("<small>" + App.lang.GetString("STR_KM") + "</small>", metric);
                Assert.Contains("<small>" + App.lang.GetString("STR_MILE") + "</small>", usCustomary);
            }
            finally
            {
                // Settings are shared by all tests, so the original units are restored even if an
                // assertion failed.
                settings.Units = units;
                Phone.Request("/be?function=VehicleEdit&action=delete&LicensePlate=UI1");
            }
        }

        [Fact]
        public void UnknownScreenFails()
        {
            Assert.Equal("failed", (string)Phone.Request("/ui?name=NoSuchScreen")["status"]);
        }

        [Fact]
        public void VehicleSavedThroughPageRequestLoadsBack()
        {
            try
            {
                // The plate arrives as "ab 12-3" because + decodes to a space. In the model name,
                // %20 also decodes to a space.
                var saved = Phone.Request("/be?function=VehicleEdit&action=save&LicensePlate=ab+12-3&Make=Honda&Model=Jazz%20RS&InsuranceAgentName=Mr+O%27Brien+%22Ben%22");
                Assert.Equal("ok", (string)saved["status"]);

                // Loading by AB123 finds the vehicle, so the plate is stored upper-cased with the
                // space and hyphen removed.
                string js = (string)Phone.Request("/be?function=LoadVehicle&LicensePlate=AB123")["js"];
                Assert.Contains("Vehicle.Make = 'Honda';", js);
                Assert.Contains("Vehicle.Model = 'Jazz RS';", js);
                // Values are written inside single quotes, so the apostrophe is escaped and the
                // double quotes are left as they are.
                Assert.Contains("Vehicle.InsuranceAgentName = 'Mr O\\'Brien \"Ben\"';", js);

                // Reading Vehicles.xml directly shows the save reached storage and not only
                // memory.
                var stored = (Items<Vehicle>)Table.Load("Vehicles.xml", typeof(Items<Vehicle>));
                Assert.Contains(stored.items, v => v.LicensePlate == "AB123" && v.Model == "Jazz RS");
            }
            finally
            {
                Phone.Request("/be?function=VehicleEdit&action=delete&LicensePlate=AB123");
                Phone.CleanStorage("Vehicles.xml");
            }
        }

        [Fact]
        public void RequestScriptRunsReplyThenSuccessOrError()
        {
            string js = Phone.Activity.j("/be?function=Settings&\" + form + \"", "function:'Map',id:'M'", "Back();", "Retry();");
            // The expected script evaluates any js in the reply before branching on status, so the
            // reply's script runs on both success and failure.
            Assert.Equal("$.ajax({url: \"/be?function=Settings&\" + form + \"\", data: {function:'Map',id:'M'}, dataType: 'json', cache: false, success: function (j) { if (j.js) eval(j.js); if (j.status == 'ok') { Back(); } else { Retry(); } }});", js);
        }

        [Fact]
        public void DateFromPageIsLocalAndMissingIsNow()
        {
            var a = Phone.Activity;
            var q = new Dictionary<string, string> { { "d", "2026-03-01T10:30:00.000Z" }, { "bad", "soon" } };
            // A value ending in Z is read as UTC and returned in local time.
            Assert.Equal(new DateTime(2026, 3, 1, 10, 30, 0, DateTimeKind.Utc).ToLocalTime(), a.GetDateTimeValue("d", q));
            Assert.True((DateTime.Now - a.GetDateTimeValue("none", q)).TotalSeconds < 5);
            // A missing key and an unparseable value both fall back to the current time, checked
            // to within 5 s.
            Assert.True((DateTime.Now - a.GetDateTimeValue("bad", q)).TotalSeconds < 5);
        }

        [Fact]
        public void JsonJSEscapesQuotesBackslashesAndLineBreaks()
        {
            string text = "say \"hi\"\\\r\n\tend";
            string escaped = Phone.Activity.GetJsonJS(text);
            // Quote, backslash, carriage return, line feed and tab each become their two-character
            // escapes.
            Assert.Equal("say \\\"hi\\\"\\\\\\r\\n\\tend", escaped);
            // Parsing the escaped text as a JSON string must give back the original text exactly.
            Assert.Equal(text, (string)JsonValue.Parse("\"" + escaped + "\""));
        }
    }
}
