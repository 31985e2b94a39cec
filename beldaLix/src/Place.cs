/*
 * Describes a map place by its coordinates, yes and no vote counts, and display text. LatLng turns
 * the position into a single comma-joined string.
 */
using System;
using System.Json;
using System.Xml.Serialization;

using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.Webkit;

namespace beldaLix {
    public class Place {
        public double Lat, Lng;
        public int VoteYes, VoteNo;
        /// <summary>
        /// Formats both values with six decimals in invariant culture, so the decimal separator is
        /// always a dot; for example 1.5 and -2 give "1.500000,-2.000000".
        /// </summary>
        public string LatLng() {
            return Lat.ToString("0.000000", System.Globalization.CultureInfo.InvariantCulture) + "," + Lng.ToString("0.000000", System.Globalization.CultureInfo.InvariantCulture);
        }
        public string Title = "";
        public string Subtitle = "";
        public string Type = "";
        public string Subtype = "";
        public string Phone = "";
        public string Url = "";
        public string Ui = "";
        public string Details = "";
        public string Html = "";
    }
}
