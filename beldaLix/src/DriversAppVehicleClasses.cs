/*
 * Record types for a vehicle's logbook: fuel fill-ups, expenses, maintenance, traffic tickets and
 * to-dos. Each is a set of public fields with strings defaulting to empty. Amounts, prices and
 * odometer readings are kept as text, not as numbers.
 */
using System;
using System.Json;
using System.Xml.Serialization;

namespace beldaLix {
    public class FuelConsumption {
        public DateTime Date;
        public string Brand = "";
        public string Odometer = "";
        /// <summary>
        /// XmlSerializer skips this field, so mpg reads back as 0 after XML deserialization.
        /// </summary>
        [XmlIgnore]
        public double mpg = 0;
        /// <summary>
        /// A new fill-up counts as a full tank unless set otherwise.
        /// </summary>
        public bool FullTank = true;
        public string Amount = "";
        public string Price = "";
        public string Discount = "";
        public string TotalSale = "";
    }

    public class Expense {
        public DateTime Date;
        public string Category = "";
        public string Amount = "";
        public string Location = "";
        public string Note = "";
    }

    public class Maintenance {
        public DateTime Date;
        public string Category = "";
        public string Odometer = "";
        public string Amount = "";
        public string Location = "";
        public string Note = "";
    }

    /// <summary>
    /// A traffic ticket record, with the plate, ticket number, violation code, fine and points.
    /// </summary>
    public class PointSystem {
        public DateTime Date;
        public string LicensePlate = "";
        public string TicketNo = "";
        public string Location = "";
        public string Violation = "";
        public string ViolationCode = "";
        public string Fine = "";
        public string Points = "";
    }

    public class Todo {
        public DateTime Date;
        public string Title = "";
        public string Location = "";
        public string Note = "";
    }
}
