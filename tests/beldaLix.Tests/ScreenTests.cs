using System;
using System.Globalization;
using Xunit;

namespace beldaLix.Tests
{
    public class ScreenTests
    {
        static string Js(string query) => (string)Phone.Request("/be?" + query)["js"];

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
                var reply = Phone.Request("/ui?name=" + screen + "&key1=SCR1&key2=-1");
                Assert.Equal("ok", (string)reply["status"]);
                string html = (string)reply["html"];
                Assert.DoesNotContain("STR_", html);
                Assert.DoesNotContain("VAR_", html);
                Assert.Contains(field, html);
                Assert.Contains(other, html);
            });
        }

        [Fact]
        public void RunningCountdownShowsAgainWhenParkingScreenOpens()
        {
            try
            {
                Phone.Request("/be?function=ParkingAssistant&action=MeterCountDownStart&DateTimePickerMeterStart=" + Phone.Iso(DateTime.Now) + "&MeterTime=1+HR&MeterAlertTime=15+MIN");
                Assert.Contains("StartMeterCountdown(new Date(", (string)Phone.Request("/ui?name=ParkingAssistant")["html"]);
                Phone.Request("/be?function=ParkingAssistant&action=ParkingCountDownStop");
                Assert.DoesNotContain("StartMeterCountdown(new Date(", (string)Phone.Request("/ui?name=ParkingAssistant")["html"]);
            }
            finally { Phone.CleanStorage("Settings.xml"); }
        }

        [Fact]
        public void FuelRateOnlyForFullTankAfterEarlierFullTank()
        {
            WithVehicle("FUEL1", () =>
            {
                string save = "/be?function=FuelConsumptionEdit&action=save&id=-1&LicensePlate=FUEL1&TotalSale=100";
                Phone.Request(save + "&FuelConsumptionDate=2026-11-01T08:00:00.000Z&Odometer=1000&FullTank=no&FuelAmount=10");
                Phone.Request(save + "&FuelConsumptionDate=2026-11-05T08:00:00.000Z&Odometer=1100&FullTank=yes&FuelAmount=20");
                Phone.Request(save + "&FuelConsumptionDate=2026-11-09T08:00:00.000Z&Odometer=1300&FullTank=no&FuelAmount=15");
                Phone.Request(save + "&FuelConsumptionDate=2026-11-12T08:00:00.000Z&Odometer=1500&FullTank=yes&FuelAmount=25");

                string html = (string)Phone.Request("/be?function=FuelConsumptionListing&LicensePlate=FUEL1")["html"];
                string rate = "</strong> " + Phone.Activity.t("STR_KMPERL_MGA");
                Assert.Contains("<h3>25 <small>", html);
                Assert.Contains("<strong>10.0" + rate, html);
                Assert.Equal(3, html.Split("<strong>-" + rate).Length - 1);
            });
        }

        [Fact]
        public void ListingsTotalOnlyAmountsThatParse()
        {
            WithVehicle("SUM1", () =>
            {
                foreach (string amount in new[] { "120.5", "abc", "30" })
                {
                    Phone.Request("/be?function=ExpenseEdit&action=save&id=-1&LicensePlate=SUM1&ExpenseDate=2026-12-01T08:00:00.000Z&Category=Toll&Amount=" + amount);
                    Phone.Request("/be?function=MaintenanceEdit&action=save&id=-1&LicensePlate=SUM1&MaintenanceDate=2026-12-01T08:00:00.000Z&Category=Tires&Amount=" + amount);
                }
                Assert.Equal("$('#ExpenseItems').text('3');$('#ExpenseAmount').text('150.5');", Js("function=ExpenseListing&LicensePlate=SUM1"));
                Assert.Equal("$('#MaintenanceItems').text('3');$('#MaintenanceAmount').text('150.5');", Js("function=MaintenanceListing&LicensePlate=SUM1"));
            });
        }

        [Fact]
        public void MonthlyReportCountsOnlyThatMonth()
        {
            WithVehicle("REP1", () =>
            {
                string fuel = "/be?function=FuelConsumptionEdit&action=save&id=-1&LicensePlate=REP1&FullTank=yes&FuelAmount=20&TotalSale=300";
                Phone.Request(fuel + "&FuelConsumptionDate=2026-10-20T08:00:00.000Z&Odometer=900");
                Phone.Request(fuel + "&FuelConsumptionDate=2026-11-03T08:00:00.000Z&Odometer=1000");
                Phone.Request("/be?function=ExpenseEdit&action=save&id=-1&LicensePlate=REP1&ExpenseDate=2026-11-10T08:00:00.000Z&Category=Parking&Amount=50");
                Phone.Request("/be?function=ExpenseEdit&action=save&id=-1&LicensePlate=REP1&ExpenseDate=2026-10-10T08:00:00.000Z&Category=Parking&Amount=70");

                string november = Js("function=Reports&LicensePlate=REP1&ReportDate=2026-11-01T00:00:00.000Z");
                Assert.Contains("$('#ReportsFuelExpense').text('300');", november);
                Assert.Contains("$('#ReportsExpenseParking').text('50');", november);
                Assert.Contains("$('#ReportsTotalExpense').text('350');", november);
                Assert.Contains("$('#ReportsTotalDistanceDriven').text('--');", november);

                Phone.Request(fuel + "&FuelConsumptionDate=2026-11-20T08:00:00.000Z&Odometer=1250");
                Assert.Contains("$('#ReportsTotalDistanceDriven').text('250');", Js("function=Reports&LicensePlate=REP1&ReportDate=2026-11-01T00:00:00.000Z"));
            });
        }
    }
}
