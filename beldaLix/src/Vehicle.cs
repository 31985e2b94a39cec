/*
 * Holds one vehicle's registration, purchase and insurance details as strings, along with lists of
 * its fuel, expense and maintenance entries from the logbook record types.
 */
using Android.Graphics;
using System.Collections.Generic;
using System.Json;
using System.Xml.Serialization;

namespace beldaLix {
    public class Vehicle {
        public string State = "";
        public string LicensePlate = "";
        public string Make = "";
        public string Model = "";
        public string Year = "";
        public string Color = "";
        public string Odometer = "";
        public string VIN = "";
        public string PurchasePrice = "";
        /// <summary>
        /// Purchase and insurance dates are plain strings, unlike the DateTime fields in the
        /// logbook entries.
        /// </summary>
        public string PurchaseDate = "";
        public string InsuranceCompany = "";
        public string InsurancePolicyNumber = "";
        public string InsuranceExpirationDate = "";
        public string InsuranceAgentName = "";
        public string InsuranceAgentPhoneNo = "";
        public string InsuranceClaimPhoneNo = "";
        /// <summary>
        /// Each list starts empty rather than null, so entries can be added to a new Vehicle right
        /// away.
        /// </summary>
        public List<FuelConsumption> FuelConsumptions = new List<FuelConsumption>();
        public List<Expense> Expenses = new List<Expense>();
        public List<Maintenance> Maintenances = new List<Maintenance>();

        /// <summary>
        /// XmlSerializer needs a public parameterless constructor like this one to create the
        /// object.
        /// </summary>
        public Vehicle() {}
    }
}
