// Stand-in for the app's API server (App.ApiHost), which can't be had here. It serves HTTPS on
// loopback with a certificate it makes, and computes every answer from the request and its own small
// data file (data.json): places, gas stations and prices, journey times, news, cameras, coupons.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;

namespace ApiServer
{
    public static class Server
    {
        const string Subject = "CN=localhost, O=API server stand-in";
        static readonly string[] Grades = { "Regular", "Midgrade", "Premium", "Diesel" };

        static JsonObject data;
        /// <summary>What was sent to keep: settings backups by kind and user, Facebook sign-ups, uploads.</summary>
        public static readonly ConcurrentDictionary<string, string> Kept = new ConcurrentDictionary<string, string>();

        static void Main(string[] args)
        {
            Console.WriteLine("API server stand-in at " + StartTrusted(args.Length > 0 ? int.Parse(args[0]) : 0));
            Console.ReadLine();
        }

        /// <summary>Starts the server on a loopback port (0: any free one), its certificate trusted as a root of this user; "localhost:PORT".</summary>
        public static string StartTrusted(int port = 0)
        {
            var certificate = MakeCertificate();
            using (var store = new X509Store(StoreName.Root, StoreLocation.CurrentUser))
            {
                store.Open(OpenFlags.ReadWrite);
                store.RemoveRange(store.Certificates.Find(X509FindType.FindBySubjectDistinguishedName, Subject, false));
                store.Add(X509CertificateLoader.LoadCertificate(certificate.Export(X509ContentType.Cert)));
            }
            data = JsonNode.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "data.json"))).AsObject();

            var builder = WebApplication.CreateSlimBuilder();
            builder.Logging.ClearProviders();
            builder.WebHost.ConfigureKestrel(k => k.Listen(IPAddress.Loopback, port, l => l.UseHttps(certificate)));
            var app = builder.Build();
            Map(app);
            app.StartAsync().Wait();
            return "localhost:" + new Uri(app.Urls.First()).Port;
        }

        static X509Certificate2 MakeCertificate()
        {
            using var key = RSA.Create(2048);
            var request = new CertificateRequest(Subject, key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            request.CertificateExtensions.Add(new X509BasicConstraintsExtension(true, false, 0, true));
            var names = new SubjectAlternativeNameBuilder();
            names.AddDnsName("localhost");
            names.AddIpAddress(IPAddress.Loopback);
            request.CertificateExtensions.Add(names.Build());
            using var made = request.CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddYears(1));
            return X509CertificateLoader.LoadPkcs12(made.Export(X509ContentType.Pfx), null);
        }

        static void Map(WebApplication app)
        {
            app.MapGet("/Nearby", (HttpRequest r) => Places(Within(data["Places"].AsArray().Concat(Stations()), LatLng(r), 3, r.Query["type"], ""), LatLng(r)));
            app.MapGet("/PlacesByRadius", (HttpRequest r) => Places(Within(data["Places"].AsArray().Concat(Stations()), LatLng(r), Number(r.Query["r"]), r.Query["type"], r.Query["subtype"]), LatLng(r)));
            app.MapGet("/GasPrices", (HttpRequest r) => GasPrices(LatLng(r), r.Query["grade"]));
            app.MapGet("/FuelPrices", () => new JsonObject { ["Prices"] = new JsonArray(new[] { "Regular", "Premium", "Diesel" }.Select((grade, i) => (JsonNode)FuelPrices(grade, i)).ToArray()) });
            app.MapGet("/RunningText", (HttpRequest r) => RunningText(r));
            app.MapGet("/PelleDor/RunningText", (HttpRequest r) => RunningText(r));
            app.MapGet("/JourneyTimeIndicators", (HttpRequest r) => new JsonObject
            {
                ["JourneyTimeIndicators"] = new JsonArray(data["JourneyTimeIndicators"].AsArray().Where(i => string.IsNullOrEmpty(r.Query["LocationId"]) || (string)i["LocationId"] == r.Query["LocationId"]).Select(i => i.DeepClone()).ToArray())
            });
            app.MapGet("/SpecialTrafficNewsMessages", () => new JsonObject { ["SpecialTrafficNewsMessages"] = data["SpecialTrafficNews"].DeepClone() });
            app.MapGet("/SnapshotImageNearby", (HttpRequest r) => SnapshotImageNearby(LatLng(r)));
            app.MapPost("/Coupons", () => new JsonObject
            {
                ["value"] = string.Concat(data["Coupons"].AsArray().Select(c => "<li id=\"Coupon_" + c["Id"] + "\"><h3>" + WebUtility.HtmlEncode((string)c["Title"]) + "</h3><p>STR_DETAILS</p></li>"))
            });
            app.MapMethods("/Vote/Place", new[] { "GET", "POST" }, (HttpRequest r) => Vote(r.Query["ll"], r.Query["option"]));
            app.MapPost("/Api/Data/Backup", async (HttpRequest r) => await Keep("Data/" + r.Query["type"] + "/" + r.Query["user"], r, "xml"));
            app.MapPost("/Api/Account/Backup", async (HttpRequest r) => await Keep("Account/" + r.Query["type"] + "/" + r.Query["user"], r, "data"));
            app.MapMethods("/Api/Account/Signup/Facebook", new[] { "GET", "POST" }, (HttpRequest r) =>
            {
                Kept["Facebook/" + r.Query["UserId"]] = r.Query["AccessToken"];
                return Results.Json(new { status = "ok" });
            });
            app.MapGet("/Api/UI/Place/Details", (HttpRequest r) => Results.Content(PlaceDetails(r), "text/html"));
            app.MapGet("/Api/UI/Coupons/{id}", (string id) => Results.Content(Page(data["Coupons"].AsArray().Where(c => "Coupon_" + c["Id"] == id).Select(c => "<h1>" + WebUtility.HtmlEncode((string)c["Title"]) + "</h1><p>" + WebUtility.HtmlEncode((string)c["Text"]) + "</p>")), "text/html"));
            app.MapGet("/Api/UI/Insurance/HK_Android", () => Results.Content(Page(new[] { "<h1>STR_AUTO_INSURANCE</h1>" }.Concat(data["Insurance"].AsArray().Select(i => "<h3>" + WebUtility.HtmlEncode((string)i["Company"]) + "</h3><p>" + WebUtility.HtmlEncode((string)i["Text"]) + "</p><p>" + i["Phone"] + "</p>"))), "text/html"));
            app.MapPost("/Upload", async (HttpRequest r) => Results.Content(await Upload(r), "application/xml"));
        }

        static double Number(string s) => double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out double d) ? d : 0;
        static double[] LatLng(HttpRequest r) => ((string)r.Query["ll"] ?? "").Split(',').Select(Number).Concat(new double[] { 0, 0 }).Take(2).ToArray();
        static string Key(JsonNode place) => ((double)place["Lat"]).ToString("0.000000", CultureInfo.InvariantCulture) + "," + ((double)place["Lng"]).ToString("0.000000", CultureInfo.InvariantCulture);

        /// <summary>Great-circle distance in km.</summary>
        static double Km(double[] from, JsonNode place)
        {
            double dLat = ((double)place["Lat"] - from[0]) * Math.PI / 180, dLng = ((double)place["Lng"] - from[1]) * Math.PI / 180;
            double a = Math.Pow(Math.Sin(dLat / 2), 2) + Math.Cos(from[0] * Math.PI / 180) * Math.Cos((double)place["Lat"] * Math.PI / 180) * Math.Pow(Math.Sin(dLng / 2), 2);
            return 6371 * 2 * Math.Asin(Math.Min(1, Math.Sqrt(a)));
        }

        /// <summary>The gas stations as places of type gasstation, their brand the subtype.</summary>
        static IEnumerable<JsonNode> Stations() => data["GasStations"].AsArray().Select(s =>
        {
            var place = s.DeepClone();
            place["Type"] = "gasstation";
            place["Subtype"] = (string)s["Brand"];
            return place;
        });

        static IEnumerable<JsonNode> Within(IEnumerable<JsonNode> places, double[] ll, double km, string type, string subtype)
            => places.Where(p => Km(ll, p) <= km && (string.IsNullOrEmpty(type) || (string)p["Type"] == type) && (string.IsNullOrEmpty(subtype) || (string)p["Subtype"] == subtype)).OrderBy(p => Km(ll, p));

        static JsonObject Places(IEnumerable<JsonNode> places, double[] ll) => new JsonObject
        {
            ["Places"] = new JsonArray(places.Select(p => (JsonNode)new JsonObject
            {
                ["Title"] = (string)p["Title"], ["Subtitle"] = (string)p["Subtitle"], ["Type"] = (string)p["Type"], ["Subtype"] = (string)p["Subtype"],
                ["Lat"] = (double)p["Lat"], ["Lng"] = (double)p["Lng"], ["Phone"] = (string)p["Phone"] ?? "", ["Url"] = (string)p["Url"] ?? "",
                ["Ui"] = "", ["Details"] = (string)p["Details"] ?? "", ["Html"] = "", ["VoteYes"] = (int)p["VoteYes"], ["VoteNo"] = (int)p["VoteNo"],
            }).ToArray())
        };

        /// <summary>Stations within 5 km, cheapest first for the grade; Details holds "price,updated" for each grade.</summary>
        static JsonObject GasPrices(double[] ll, string grade)
        {
            int g = Math.Max(0, Array.IndexOf(Grades, grade));
            var stations = Within(Stations(), ll, 5, "", "").OrderBy(s => (string)s["Prices"][Grades[g]] == "" ? double.MaxValue : Number((string)s["Prices"][Grades[g]])).ToList();
            var list = Places(stations, ll);
            for (int i = 0; i < stations.Count; i++)
            {
                int minutes = (int)stations[i]["Updated"];
                string updated = minutes < 60 ? minutes + " min" : minutes / 60 + " hr";
                list["Places"][i]["Details"] = string.Join("\t", Grades.Select(x => (string)stations[i]["Prices"][x] == "" ? "," : stations[i]["Prices"][x] + "," + updated));
            }
            return list;
        }

        static JsonObject FuelPrices(string grade, int index)
        {
            var prices = new JsonObject { ["Grade"] = grade };
            foreach (var brand in data["FuelPrices"].AsObject())
                prices[brand.Key] = (double)brand.Value[index];
            return prices;
        }

        static JsonObject RunningText(HttpRequest r)
        {
            string text = (string)data["RunningText"];
            if (r.Query["RealTimeFuelPrice"] == "on")
                text += " " + string.Join(" ", data["FuelPrices"].AsObject().Select(b => b.Key + " $" + ((double)b.Value[0]).ToString("0.00", CultureInfo.InvariantCulture)));
            return new JsonObject { ["RunningText"] = text };
        }

        static JsonObject SnapshotImageNearby(double[] ll) => new JsonObject
        {
            ["Places"] = new JsonArray(data["Cameras"].AsArray().Where(c => Km(ll, c) <= 3).OrderBy(c => Km(ll, c)).Select(c => (JsonNode)new JsonObject
            {
                ["Type"] = "traffic", ["Subtype"] = "trafficcam", ["Lat"] = (double)c["Lat"], ["Lng"] = (double)c["Lng"],
                ["Title"] = (string)c["Title"], ["Subtitle"] = Math.Round(Km(ll, c), 1) + " km", ["Details"] = (string)c["Code"],
            }).ToArray())
        };

        /// <summary>Option 1 is a vote for the place, any other against it.</summary>
        static IResult Vote(string ll, string option)
        {
            lock (data)
            {
                var place = data["Places"].AsArray().Concat(data["GasStations"].AsArray()).FirstOrDefault(p => Key(p) == ll);
                if (place == null) return Results.NotFound();
                string count = option == "1" ? "VoteYes" : "VoteNo";
                place[count] = (int)place[count] + 1;
                return Results.Json(new { status = "ok", VoteYes = (int)place["VoteYes"], VoteNo = (int)place["VoteNo"] });
            }
        }

        static async System.Threading.Tasks.Task<IResult> Keep(string key, HttpRequest r, string field)
        {
            var form = await r.ReadFormAsync();
            if (string.IsNullOrEmpty(form[field])) return Results.BadRequest();
            Kept[key] = form[field];
            return Results.Json(new { status = "ok" });
        }

        static string PlaceDetails(HttpRequest r)
        {
            double[] ll = LatLng(r);
            var place = data["Places"].AsArray().Concat(Stations()).OrderBy(p => Km(ll, p)).FirstOrDefault(p => Km(ll, p) < 0.05);
            if (place == null) return Page(new[] { "<h1>STR_NO_DATA</h1>" });
            double[] my = ((string)r.Query["myll"] ?? "").Split(',').Select(Number).Concat(new double[] { 0, 0 }).Take(2).ToArray();
            double km = Km(my, place);
            string distance = r.Query["units"] == "US" ? (km * 0.621371192).ToString("0.0", CultureInfo.InvariantCulture) + " STR_MILE" : km.ToString("0.0", CultureInfo.InvariantCulture) + " STR_KM";
            return Page(new[]
            {
                "<h1 class=\"" + WebUtility.HtmlEncode(r.Query["icon"]) + "\">" + WebUtility.HtmlEncode((string)place["Title"]) + "</h1>",
                "<p>" + WebUtility.HtmlEncode((string)place["Subtitle"]) + "</p>",
                "<p>STR_LOCATION: " + Key(place) + " (" + distance + ")</p>",
                (string)place["Phone"] != "" ? "<p><a href=\"javascript:Telephone('" + place["Phone"] + "')\">" + place["Phone"] + "</a></p>" : "",
            });
        }

        static string Page(IEnumerable<string> body) => "<div class=\"pageBody\"><div class=\"headerWrapper\"><div class=\"ui-btn headerBtnBack\" onclick=\"Back()\"></div></div>" + string.Concat(body) + "</div>";

        /// <summary>Keeps a file (multipart) or the request's bytes, and answers with the UploadedFile XML.</summary>
        static async System.Threading.Tasks.Task<string> Upload(HttpRequest r)
        {
            byte[] bytes;
            string name = "data.bin";
            using (var buffer = new MemoryStream())
            {
                if (r.HasFormContentType && (await r.ReadFormAsync()).Files.Count > 0)
                {
                    var file = r.Form.Files[0];
                    name = file.FileName;
                    await file.CopyToAsync(buffer);
                }
                else
                    await r.Body.CopyToAsync(buffer);
                bytes = buffer.ToArray();
            }
            string key = Convert.ToHexString(SHA1.HashData(bytes)).ToLowerInvariant();
            Kept["Upload/" + key] = Convert.ToBase64String(bytes);
            return "<?xml version=\"1.0\" encoding=\"utf-8\"?><UploadedFile><Size>" + bytes.Length + "</Size><Key>" + key + "</Key><Filename>" + WebUtility.HtmlEncode(name) +
                "</Filename><PreviewUrl>https://" + r.Host + "/Upload/" + key + "</PreviewUrl></UploadedFile>";
        }
    }
}
