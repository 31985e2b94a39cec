/*
 * Holds one map point as plain settable data: a title and subtitle, a type and subtype, and a
 * latitude and longitude, all set together by the constructor.
 */
using System;

namespace beldaLix
{
    public class Marker
    {
        public string Title { get; set; }
        public string Subtitle { get; set; }
        public string Type { get; set; }
        public string Subtype { get; set; }
        public double Lat { get; set; }
        public double Lng { get; set; }

        public Marker(string title, string subtitle, string type, string subtype, double lat, double lng)
        {
            Title = title;
            Subtitle = subtitle;
            Type = type;
            Subtype = subtype;
            Lat = lat;
            Lng = lng;
        }
    }
}
