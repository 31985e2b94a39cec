// An example of the framework library's calls that the app does not make: Speedometer, uploads,
// the reverse-geocoder reply types and Language's file and lookup calls.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Threading;
using beldaLix;
using GoogleReverseGeocoder;

static class Example
{
    static void Main()
    {
        // Speedometer: two positions 30 m apart, one second between them.
        var speedometer = new Speedometer();
        speedometer.Add(22.3193, 114.1694);
        Thread.Sleep(1000);
        // 0.00027 degrees of latitude is about 30 m (0.00027 × 111.2 km per degree), and 30 m in
        // one second is 108 km/h, about 67.1 mph.
        speedometer.Add(22.3193 + 0.00027, 114.1694);
        Console.WriteLine("speed: " + speedometer.kmh().ToString("0.0") + " km/h, " + speedometer.mph().ToString("0.0") + " mph");

        // Uploads to the API server stand-in.
        App.ApiHost = ApiServer.Server.StartTrusted();
        string path = Path.Combine(Path.GetTempPath(), "example-upload.txt");
        File.WriteAllText(path, "odometer 12345");
        var uploads = new UploadManager();
        // Both uploads are started before the loop below and may run at the same time.
        Console.WriteLine("upload file started: " + uploads.UploadFile(path, "/Upload", "photo1", "progress1"));
        Console.WriteLine("upload data started: " + uploads.UploadData(Encoding.UTF8.GetBytes("fuel 40 L"), "/Upload", "photo2", "progress2"));
        // Polls at most 100 times, 100 ms apart, so it waits up to about 10 s and stops as soon as
        // nothing is uploading.
        for (int i = 0; i < 100 && uploads.IsUploading(); i++)
        {
            Thread.Sleep(100);
            // The caller marks the progress it has shown.
            foreach (var u in uploads.Uploaders) u.progress.CurrentPercentage = u.progress.ProgressPercentage;
        }
        Console.WriteLine("uploading: " + uploads.IsUploading());
        foreach (var u in uploads.Uploaders)
            Console.WriteLine(u.PhotoID + ": completed " + u.Completed + ", " + u.file.Filename + " " + u.file.Size + " bytes, key " + u.file.Key);

        // An upload to a server that never answers ends with Error after the client's timeout.
        var silent = new TcpListener(IPAddress.Loopback, 0);
        silent.Start();
        var stalled = new Uploader();
        // The timeout is 2000 ms, while the loop below allows up to 10 s for Error to be set.
        stalled.wc.Timeout = 2000;
        stalled.wc.UploadDataAsync(new Uri("https://localhost:" + ((IPEndPoint)silent.LocalEndpoint).Port + "/Upload"), new byte[] { 1 });
        // The loop leaves as soon as Error is set, so the printed value shows whether the timeout
        // fired within the 10 s.
        for (int i = 0; i < 100 && !stalled.Error; i++) Thread.Sleep(100);
        Console.WriteLine("silent server, 2 s timeout: error " + stalled.Error);
        silent.Stop();

        // A reverse-geocoder reply read with DataContractJsonSerializer.
        string reply = "{\"status\":\"OK\",\"results\":[{\"formatted_address\":\"Sai Yee Street, Mong Kok, Hong Kong\",\"types\":[\"route\"]," +
            "\"geometry\":{\"location_type\":\"GEOMETRIC_CENTER\",\"location\":{\"lat\":22.3193,\"lng\":114.1694}}," +
            "\"address_components\":[{\"long_name\":\"Mong Kok\",\"short_name\":\"Mong Kok\",\"types\":[\"neighborhood\"]}]}]}";
        // The serializer matches the JSON member names, such as formatted_address and
        // location_type, to the reply types' members of the same names.
        var response = (GoogleGeoCodeResponse)new DataContractJsonSerializer(typeof(GoogleGeoCodeResponse)).ReadObject(new MemoryStream(Encoding.UTF8.GetBytes(reply)));
        Console.WriteLine("geocoder: " + response.status + ", " + response.results[0].formatted_address + " at " + response.results[0].geometry.location.lat + "," + response.results[0].geometry.location.lng);

        // Language: the app's language file.
        string file = Path.Combine(AppContext.BaseDirectory, "Assets", "Language.xml");
        List<string> ids = new List<string>(), names = new List<string>(), displays = new List<string>(), keys = new List<string>();
        Language.GetLanguages(file, ref ids, ref names, ref displays, ref keys);
        Console.WriteLine("languages: " + string.Join(", ", ids) + " (" + string.Join(", ", displays) + "), " + keys.Count + " texts in " + Language.DefaultLanguage);
        Language.LoadLanguage(File.ReadAllText(file));
        Console.WriteLine("loaded: " + Language.GetLanguageCount() + "; for HK: " + Language.GetLanguageByCountry("HK") + " (" + Language.GetLanguageDisplayName(Language.GetLanguageByCountry("HK")) + "); for FR: " + Language.GetLanguageByCountry("FR"));
        foreach (string id in new[] { "en-us", "zh-hk" })
        {
            // Each pass builds its own Language with CurrentLanguage set, so the two lookups read
            // the same loaded texts in different languages.
            var lang = new Language { CurrentLanguage = id };
            Console.WriteLine(id + ": " + lang.GetStringInitialCapital("STR_PARKING_EXPIRED") + " | STR_PARKING_ALERT exists: " + lang.IsStringExists("STR_PARKING_ALERT") + ", STR_NOT_THERE exists: " + lang.IsStringExists("STR_NOT_THERE"));
        }
    }
}
