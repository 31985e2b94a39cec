/*
 * Account status for the drivers app, extending Status with a join date and email, membership and
 * tour-version strings.
 */
using System;
using System.Json;
using System.Xml.Serialization;

namespace beldaLix {
    public class DriversAppStatus : Status {
        public DateTime JoinDate;
        public string Email = "";
        public string Membership = "";
        public string TourVersion = "";

        public DriversAppStatus() {
        }
    }
}
