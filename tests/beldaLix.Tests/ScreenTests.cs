/*
 * Renders the app's screens and checks the listing and report scripts against saved fuel, expense
 * and maintenance entries. Most tests run inside WithVehicle, which first saves a vehicle with the
 * given plate and then, however the test ends, deletes it and removes Vehicles.xml and
 * Settings.xml. Figures are read from the html and js parts of Phone.Request replies, so the
 * expected texts follow the app's exact markup and number formats.
 */
using System;
using System.Globalization;
using Xunit;

namespace beldaLix.Tests
{
    public class ScreenTests
    {
        /// <summary>
        /// Returns only the js part of a /be reply, which these tests use to read counts and
        /// totals.
        /// </summary>
        static string Js(string query) => (string)Phone.Request("/be?" + query)["js"];

        /// <summary>
        /// The vehicle is saved with only a plate. The finally block cleans up even when the test
        /// fails, so a failed test never leaves a vehicle behind for the next one.
        /// </summary>
        static void WithVehicle(string plate, Action test)
        {
            try
            {
                Phone.Request("/be?function=VehicleEdit&action=save&LicensePlate=" + plate);
                test();
            }
            finally
            {
                Phone.Request("/be?function=VehicleEdit&action=delete&LicensePlate=" + plate);
                Phone.CleanStorage("Vehicles.xml", "Settings.xml");
            }
        }

        [Theory]
        [InlineData("Home", "id=\"NearbyListing\"", "function:'RunningText'")]
        [InlineData("ParkingAssistant", "name=\"DateTimePickerCarParkExpire\"", "name=\"MeterAlertTime\"")]
        [InlineData("FuelConsumption", "id=\"FuelConsumptionTotalSaleAvgMPG\"", "function:'FuelConsumptionListing',LicensePlate:'SCR1'")]
        [InlineData("Expense", "id=\"ExpenseAmount\"", "function:'ExpenseListing',LicensePlate:'SCR1'")]
        [InlineData("Maintenance", "id=\"MaintenanceAmount\"", "function:'MaintenanceListing',LicensePlate:'SCR1'")]
        [InlineData("ExpenseEdit", "name=\"ExpenseDate\"", "<option value=\"Wash\" >")]
        [InlineData("MaintenanceEdit", "name=\"Odometer\"", "<option value=\"TiresRotation\" >")]
        [InlineData("Reports", "id=\"ReportsAvgCostPerL\"", "<option value=\"SCR1\" selected=\"selected\">SCR1</option>")]
        [InlineData("Login", "id=\"btnFacebookLogin\"", "function:'Facebook',action:'Login'")]
        public void NewScreenOpensTranslatedWithItsFields(string screen, string field, string other)
        {
            WithVehicle("SCR1", () =>
            {
                // key1 selects the test vehicle and key2 is -1. Every screen opened this way must
                // be fully translated and must show no delete button.
                var reply = Phone.Request("/ui?name=" + screen + "&key1=SCR1&key2=-1");
                Assert.Equal("ok", (string)reply["status"]);
                string html = (string)reply["html"];
                Assert.DoesNotContain("STR_", html);
                Assert.DoesNotContain("VAR_", html);
                Assert.Contains(field, html);
                Assert.Contains(other, html);
                Assert.DoesNotContain("id=\"btnDelete", html);
            });
        }

        [Theory]
        [InlineData("JourneyTimeIndicators")]
        [InlineData("SpeedMapPanel")]
        [InlineData("TrafficSnapshotImageBookmark")]
        [InlineData("TrafficSnapshotImageNearby")]
        [InlineData("TrafficSnapshotImage")]
        public void TrafficFooterDateClosesAsItOpens(string screen)
        {
            // A <dev> closed by </div> ends the screen's div there and lets its footer out.
            string html = (string)Phone.Request("/ui?name=" + screen + "&key1=K02")["html"];
            Assert.Contains("<dev id=\"LastUpdatedDate\">-</dev>", html);
        }

        [Fact]
        public void RunningCountdownShowsAgainWhenParkingScreenOpens()
        {
            try
            {
                // The countdown starts now, with a one-hour meter and a 15-minute alert.
                Phone.Request("/be?function=ParkingAssistant&action=MeterCountDownStart&DateTimePickerMeterStart=" + Phone.Iso(DateTime.Now) + "&MeterTime=1+HR&MeterAlertTime=15+MIN");
                Assert.Contains("StartMeterCountdown(new Date(", (string)Phone.Request("/ui?name=ParkingAssistant")["html"]);
                // Stopping uses the ParkingCountDownStop action. After that, reopening the screen
                // no longer restarts the countdown.
                Phone.Request("/be?function=ParkingAssistant&action=ParkingCountDownStop");
                Assert.DoesNotContain("StartMeterCountdown(new Date(", (string)Phone.Request("/ui?name=ParkingAssistant")["html"]);
            }
            finally { Phone.CleanStorage("Settings.xml"); }
        }

        [Fact]
        public void FuelRateForEachStretchBetweenFullTanks()
        {
            WithVehicle("FUEL1", () =>
            {
                string save = "/be?function=FuelConsumptionEdit&action=save&id=-1&LicensePlate=FUEL1&TotalSale=100";
                // The fills, in order: 9800 km not full, then full tanks at 10000, 10500 and 11100
                // km.
                Phone.Request(save + "&FuelConsumptionDate=2026-11-01T08:00:00.000Z&Odometer=9800&FullTank=no&FuelAmount=10");
                Phone.Request(save + "&FuelConsumptionDate=2026-11-05T08:00:00.000Z&Odometer=10000&FullTank=yes&FuelAmount=40.1");
                Phone.Request(save + "&FuelConsumptionDate=2026-11-09T08:00:00.000Z&Odometer=10500&FullTank=yes&FuelAmount=35.2");
                Phone.Request(save + "&FuelConsumptionDate=2026-11-12T08:00:00.000Z&Odometer=11100&FullTank=yes&FuelAmount=40");

                var listing = Phone.Request("/be?function=FuelConsumptionListing&LicensePlate=FUEL1");
                string html = (string)listing["html"], rate = "</strong> " + App.lang.GetString("STR_KMPERL");
                Assert.Contains("<h3>40 <small>" + App.lang.GetString("STR_LITER") + "</small>", html);
                // A rate needs a full tank before it. 11100 - 10500 = 600 km on 40 L gives 15.0,
                // and 10500 - 10000 = 500 km on 35.2 L gives 14.2.
                Assert.Contains("<strong>15.0" + rate, html);
                Assert.Contains("<strong>14.2" + rate, html);
                // The not-full fill and the first full tank, which has no earlier full tank, both
                // show - instead of a rate.
                Assert.Equal(2, html.Split("<strong>-" + rate).Length - 1);
                // The amount sums every fill: 10 + 40.1 + 35.2 + 40 = 125.3.
                Assert.Contains("$('#FuelConsumptionAmount').text('125.3');", (string)listing["js"]);

                // The newest fill, edited to not full, loses its figure.
                Phone.Request(save.Replace("id=-1", "id=0") + "&FuelConsumptionDate=2026-11-12T08:00:00.000Z&Odometer=11100&FullTank=no&FuelAmount=40");
                html = (string)Phone.Request("/be?function=FuelConsumptionListing&LicensePlate=FUEL1")["html"];
                Assert.DoesNotContain("<strong>15.0" + rate, html);
                // With the 11100 fill no longer full, the 15.0 stretch loses its full end and
                // 11100 shows -, making three dashes. The 14.2 rate remains.
                Assert.Equal(3, html.Split("<strong>-" + rate).Length - 1);
            });
        }

        [Fact]
        public void ListingsTotalOnlyAmountsThatParse()
        {
            WithVehicle("SUM1", () =>
            {
                // abc is saved as an entry, but it does not parse as an amount.
                foreach (string amount in new[] { "120.1", "abc", "30.2" })
                {
                    Phone.Request("/be?function=ExpenseEdit&action=save&id=-1&LicensePlate=SUM1&ExpenseDate=2026-12-01T08:00:00.000Z&Category=Toll&Amount=" + amount);
                    Phone.Request("/be?function=MaintenanceEdit&action=save&id=-1&LicensePlate=SUM1&MaintenanceDate=2026-12-01T08:00:00.000Z&Category=Tires&Amount=" + amount);
                }
                // All three entries are counted, but only 120.1 + 30.2 = 150.3 is summed.
                Assert.Equal("$('#ExpenseItems').text('3');$('#ExpenseAmount').text('150.3');", Js("function=ExpenseListing&LicensePlate=SUM1"));
                Assert.Equal("$('#MaintenanceItems').text('3');$('#MaintenanceAmount').text('150.3');", Js("function=MaintenanceListing&LicensePlate=SUM1"));
            });
        }

        [Fact]
        public void MonthlyReportCountsOnlyThatMonth()
        {
            WithVehicle("REP1", () =>
            {
                string fuel = "/be?function=FuelConsumptionEdit&action=save&id=-1&LicensePlate=REP1&FullTank=yes&TotalSale=300";
                // An October fill at 900 km comes before the November fill at 1000 km.
                Phone.Request(fuel + "&FuelConsumptionDate=2026-10-20T08:00:00.000Z&Odometer=900&FuelAmount=20");
                Phone.Request(fuel + "&FuelConsumptionDate=2026-11-03T08:00:00.000Z&Odometer=1000&FuelAmount=40.1");
                Phone.Request("/be?function=ExpenseEdit&action=save&id=-1&LicensePlate=REP1&ExpenseDate=2026-11-10T08:00:00.000Z&Category=Parking&Amount=50");
                Phone.Request("/be?function=ExpenseEdit&action=save&id=-1&LicensePlate=REP1&ExpenseDate=2026-10-10T08:00:00.000Z&Category=Parking&Amount=70");

                string november = Js("function=Reports&LicensePlate=REP1&ReportDate=2026-11-01T00:00:00.000Z");
                // Only November entries count: 300 of fuel plus 50 of parking makes 350. The
                // October fill and the 70 of parking are left out.
                Assert.Contains("$('#ReportsFuelExpense').text('300');", november);
                Assert.Contains("$('#ReportsExpenseParking').text('50');", november);
                Assert.Contains("$('#ReportsTotalExpense').text('350');", november);
                // With a single November fill, no distance is known and -- is shown, even though
                // the October fill exists.
                Assert.Contains("$('#ReportsTotalDistanceDriven').text('--');", november);

                Phone.Request(fuel + "&FuelConsumptionDate=2026-11-20T08:00:00.000Z&Odometer=1250&FuelAmount=35.2");
                november = Js("function=Reports&LicensePlate=REP1&ReportDate=2026-11-01T00:00:00.000Z");
                // The second November fill gives 1250 - 1000 = 250 km, and the fuel totals 40.1 +
                // 35.2 = 75.3.
                Assert.Contains("$('#ReportsTotalDistanceDriven').text('250');", november);
                Assert.Contains("$('#ReportsTotalFuelAmount').text('75.3');", november);
            });
        }
    }
}
