/*
 * Covers the support libraries: reading a reverse-geocoder JSON reply through its data contract,
 * language files and language lookup, and the upload manager. The language-file test uses a
 * temporary file, the other language tests use the running app's data, and the upload test
 * restores App.ApiHost in its finally block.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using GoogleReverseGeocoder;
using Xunit;

namespace beldaLix.Tests
{
    public class LibraryTests
    {
        [Fact]
        public void ReverseGeocoderReplyGivesAddressAndLocation()
        {
            string reply = "{\"status\":\"OK\",\"results\":[{\"formatted_address\":\"Star Street, Wan Chai\",\"geometry\":{\"location_type\":\"ROOFTOP\",\"location\":{\"lat\":22.2770,\"lng\":114.1680}}," +
                "\"types\":[\"street_address\"],\"address_components\":[{\"long_name\":\"Wan Chai\",\"short_name\":\"WC\",\"types\":[\"locality\"]}]}]}";
            // The reply is passed straight to DataContractJsonSerializer, so only the data
            // contract types are exercised, with no network call.
            var response = (GoogleGeoCodeResponse)new DataContractJsonSerializer(typeof(GoogleGeoCodeResponse)).ReadObject(new MemoryStream(Encoding.UTF8.GetBytes(reply)));
            Assert.Equal("OK", response.status);
            Assert.Equal("Star Street, Wan Chai", response.results[0].formatted_address);
            // Coordinates come back as the reply's text, keeping the trailing zero of 22.2770.
            Assert.Equal("22.2770", response.results[0].geometry.location.lat);
            Assert.Equal("114.1680", response.results[0].geometry.location.lng);
            Assert.Equal("WC", response.results[0].address_components[0].short_name);
        }

        [Fact]
        public void LanguageFileListsLanguagesWithDefaultLanguageKeysAndLoads()
        {
            string file = Path.GetTempFileName();
            // fr-fr comes first in the file. en-us holds an extra STR_B entry and an element named
            // x that is not a text.
            File.WriteAllText(file, "<?xml version=\"1.0\" encoding=\"utf-8\"?><language><fr-fr name=\"French\" display=\"Français\"><STR_A>a</STR_A></fr-fr><en-us name=\"English\" display=\"English\"><STR_A>a</STR_A><STR_B>b</STR_B><x>not a text</x></en-us></language>");
            try
            {
                List<string> ids = new List<string>(), names = new List<string>(), displays = new List<string>(), keys = new List<string>();
                Assert.True(Language.GetLanguages(file, ref ids, ref names, ref displays, ref keys));
                // Ids, names and display names follow the file's order, with one entry per
                // language.
                Assert.Equal(new[] { "fr-fr", "en-us" }, ids);
                Assert.Equal(new[] { "French", "English" }, names);
                Assert.Equal(new[] { "Français", "English" }, displays);
                // The key list matches the STR_ elements of en-us, and x is not included.
                Assert.Equal(new[] { "STR_A", "STR_B" }, keys);

                var loaded = new List<Dictionary<string, string>>();
                Assert.True(Language.LoadLanguage(file, ref loaded));
                // After loading, the en-us dictionary gives the text for STR_B, which fr-fr does
                // not define.
                Assert.Equal("b", Language.GetLanguage("en-us", ref loaded)["STR_B"]);
            }
            finally { File.Delete(file); }
        }

        [Fact]
        public void InitialCapitalsForEnglishOnly()
        {
            Assert.NotNull(Phone.Activity);
            // For en-us, each word of the text starts with a capital letter.
            Assert.Equal("Your Parking Has Expired.", new Language { CurrentLanguage = "en-us" }.GetStringInitialCapital("STR_PARKING_EXPIRED"));
            // For zh-hk, the text is returned exactly as GetString gives it.
            Assert.Equal(Language.GetString("STR_PARKING_EXPIRED", "zh-hk"), new Language { CurrentLanguage = "zh-hk" }.GetStringInitialCapital("STR_PARKING_EXPIRED"));
        }

        [Fact]
        public void LanguageByCountryMatchesSuffixOrFallsBackToEnglish()
        {
            Assert.NotNull(Phone.Activity);
            Assert.Equal("zh-hk", Language.GetLanguageByCountry("HK"));
            // The country code matches regardless of case. Unknown and empty codes fall back to
            // en-us.
            Assert.Equal("zh-cn", Language.GetLanguageByCountry("cn"));
            Assert.Equal("en-us", Language.GetLanguageByCountry("FR"));
            Assert.Equal("en-us", Language.GetLanguageByCountry(""));
        }

        [Fact]
        public void UploadGetsServerReplyBadUrlFailsAndPollingIsSafe()
        {
            Assert.NotNull(Phone.Activity);
            var uploads = new UploadManager();
            Assert.True(uploads.UploadData(Encoding.UTF8.GetBytes("12345"), "/Upload", "photo", "progress"));
            var upload = uploads.Uploaders[0];
            var clock = Stopwatch.StartNew();
            while (!upload.Completed && !upload.Error && clock.ElapsedMilliseconds < 10000) Thread.Sleep(20);
            Assert.True(upload.Completed);
            // Size is the 5 bytes of "12345".
            Assert.Equal(5, upload.file.Size);
            Assert.Equal("8cb2237d0679ca88db6464eac60da96345513964", upload.file.Key);

            string host = App.ApiHost;
            try
            {
                App.ApiHost = "no such host:port";
                // An unusable host makes UploadData return false, and no uploader is added to the
                // list.
                Assert.False(uploads.UploadData(new byte[] { 1 }, "/Upload", "photo", "progress"));
                Assert.Single(uploads.Uploaders);

                // Polling while another thread starts uploads.
                App.ApiHost = "localhost:1";
                // 1000 uploads are started on another thread while this thread keeps calling
                // IsUploading. The test passes if neither side throws, and Wait rethrows any
                // exception raised in the task.
                var starting = Task.Run(() => { for (int i = 0; i < 1000; i++) uploads.UploadData(new byte[] { 1 }, "/Upload", "photo", "progress"); });
                while (!starting.IsCompleted) uploads.IsUploading();
                starting.Wait();
            }
            finally { App.ApiHost = host; }
        }
    }
}
