/*
 * Estimates speed from recent position fixes. Add stamps each fix with the current time and
 * appends it, and Clean drops fixes older than three seconds from the front of the list. kmh
 * divides the distance between the oldest and newest remaining fixes by the time between them, and
 * mph converts that result. The methods here lock Tracks while they read or change it.
 */
using System;
using System.Collections.Generic;

namespace beldaLix
{
    public class Speedometer
    {
        public class Track
        {
            public double Latitude;
            public double Longitude;
            public double kmh;
            public DateTime Taken;
            
            public Track(double lat, double lng)
            {
                Latitude = lat;
                Longitude = lng;
                Taken = DateTime.Now;
            }
        }

        private int TrackTimeMax = 3000; // 3 seconds
        public List<Track> Tracks = new List<Track>();

        /// <summary>
        /// Counts the leading tracks older than TrackTimeMax and removes them in one call. It stops
        /// at the first recent track, which relies on Add appending tracks in time order.
        /// </summary>
        public void Clean()
        {
            lock (Tracks)
            {
                int c = 0;
                for (int i = 0; i < Tracks.Count; i++)
                {
                    var tr = Tracks[i];
                    if ((DateTime.Now - tr.Taken).TotalMilliseconds <= TrackTimeMax)
                        break;
                    c++;
                }
                if (c > 0)
                {
                    Tracks.RemoveRange(0, c); // delete from begin
                }
            }
        }

        public void Add(double lat, double lng)
        {
            lock (Tracks)
            {
                Tracks.Add(new Track(lat, lng));
            }
            Clean();
        }

        /// <summary>
        /// Returns -1 when fewer than two fixes remain. For example, 0.01 km covered in 2 seconds
        /// gives 0.01 / (2 / 3600) = 18 km/h.
        /// </summary>
        public double kmh()
        {
            Clean();

            lock (Tracks)
            {
                if(Tracks.Count >= 2)
                {
                    var newest = Tracks[Tracks.Count - 1];
                    var oldest = Tracks[0];
                    // Distance between the newest and oldest track in the window over the time
                    // between them; two tracks taken at the same time give no estimate.
                    double hours = (newest.Taken - oldest.Taken).TotalHours;
                    if (hours > 0)
                        return GPS.Distance(newest.Latitude, newest.Longitude, oldest.Latitude, oldest.Longitude, DistanceType.Kilometers) / hours;
                }
            }

            return -1;
        }

        /// <summary>
        /// Passes -1 through as the no-estimate result instead of converting it.
        /// </summary>
        public double mph()
        {
            double km = kmh();
            if (km == -1)
                return -1;

            return GPS.KmToMiles(km);
        }
    }
}
