/*
 * Holds the drivers app's user preferences as public fields, with a nested class for the
 * parking-assistant state. The constructor records the concrete settings type in the base class's
 * Type field. Before a save, Saving re-tags the parking start and expiry times as UTC and returns
 * true.
 */
using System;
using System.Json;
using System.Xml.Serialization;

namespace beldaLix {
    public class DriversAppSettings : Settings {
        public enum MeasurementUnits {
            None = -1,
            Imperial = 0,
            USCustomary = 1,
            Metric = Imperial
        };

        public string DefaultVehicle = "", GasGrade = "Regular", Map = "";
        /// <summary>
        /// Starts as None (-1), which is not any real unit.
        /// </summary>
        public MeasurementUnits Units = MeasurementUnits.None;
        public bool RealTimeFuelPrice = true;
        public bool SearchNearby = true;
        public ParkingAssistantSettings ParkingAssistant = new ParkingAssistantSettings();

        public DriversAppSettings() {
            // Stores this class's runtime type in the Type member inherited from Settings.
            Type = typeof(DriversAppSettings);
        }

        public override bool Saving() {
            // SpecifyKind changes only the Kind tag and not the clock value, so 09:00 stays 09:00,
            // now marked as UTC.
            ParkingAssistant.StartDate = DateTime.SpecifyKind(ParkingAssistant.StartDate, DateTimeKind.Utc);
            ParkingAssistant.ExpireDate = DateTime.SpecifyKind(ParkingAssistant.ExpireDate, DateTimeKind.Utc);

            return true;
        }

        public class ParkingAssistantSettings {
            public enum ParkingType {
                None = 0,
                CarPark = 1,
                Meter = 2
            }

            public ParkingType Parking;
            public DateTime StartDate;
            public DateTime ExpireDate;
            public string MeterTime = "1 HR", AlertTime = "15 MIN", Level = "", Notes = "";
            /// <summary>
            /// The parked position as latitude and longitude.
            /// </summary>
            public double Lat, Lng;
        }
    }
}
