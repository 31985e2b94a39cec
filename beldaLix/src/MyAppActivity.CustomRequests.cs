/*
 * Handles in-app requests to the "/be" path, choosing a branch by the "function" query value. Some
 * branches change stored settings or traffic offence records; others fetch JSON from the app's API
 * and turn it into a response. Every response is a JSON string with a status field. Listing
 * branches add "html" and "js" fields, whose text goes through GetJsonJS, and the js field carries
 * jQuery statements for the page to run. The write branches save through App.Save or
 * TrafficOffences.Save, and the listing branches read the shared TrafficOffences.items list and
 * App.Settings. EncodeJsString escapes API text before it is spliced into single-quoted script
 * strings.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Collections;
using System.Collections.Generic;
using Android.App;
using Android.Runtime;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.Widget;
using Android.Graphics;
using Android.Locations;
using Android.OS;
using Android.Views;

using System.Web;
using System.Json;
using System.Linq;
using beldaLix;

namespace beldaLix
{
    public partial class MyAppActivity : iActivity
    {
        /// <summary>
        /// Returns "{\"status\":\"failed\"}" when an exception escapes a branch. Returns an empty
        /// string when url is not "/be" or function matches no branch. Otherwise it returns a
        /// status JSON string, which most listing branches build themselves and return directly.
        /// The q dictionary holds the request values, read through GetStringValue, GetIntValue and
        /// GetDateTimeValue.
        /// </summary>
        public string HandleRequestCustom(string url, IDictionary<string, string> q)
        {
            // Only the Settings and PointSystemEdit branches set this flag, and they reach the
            // shared "ok" return at the end of the method.
            bool success = false;
            try
            {
                if (url == "/be")
                {
                    string function = GetStringValue("function", q);
                    if (function == "Settings")
                    {
                        // The language goes both to the running App and to the stored settings
                        // object, so the Reload below renders with it and App.Save writes it out.
                        // The fuel-price flag is true only when the submitted value is exactly
                        // "on", as a checked HTML checkbox sends; any other value gives false.
                        App.Language = App.Settings.Language = GetStringValue("lang", q);
                        ((PelleDorSettings)App.Settings).RealTimeFuelPrice = GetStringValue("RealTimeFuelPrice", q) == "on";
                        // Settings are saved locally before the backup call, so a failed or slow
                        // backup does not lose the change.
                        App.Save();
                        // The settings are backed up only when App.User is non-empty. They are
                        // serialised with ToXml, URL-encoded and posted as the form field "data".
                        if (App.User != "")
                        {
                            HttpWebRequestAsync("/Api/Account/Backup?type=Settings", "data=" + HttpUtility.UrlEncode(App.Settings.ToXml()));
                        }
                        // Reloads so the page is redrawn with the new language and options before
                        // the "ok" status is returned.
                        Reload();
                        success = true;
                    }
                    else if (function == "PointSystemEdit")
                    {
                        string action = GetStringValue("action", q);
                        // -1 marks "no id supplied". A save without an id always appends a new
                        // record rather than editing one.
                        int id = -1;
                        if (q.ContainsKey("id"))
                        {
                            id = GetIntValue("id", q);
                        }
                        TrafficOffence offence = null;

                        // A save always builds a fresh record from the form fields first. That
                        // record is then either appended or copied into an existing entry.
                        if (action == "save")
                        {
                            offence = new TrafficOffence();
                            offence.Date = GetDateTimeValue("TrafficOffenceDate", q);
                            offence.LicensePlate = GetStringValue("LicensePlate", q);
                            offence.Transaction = GetStringValue("Transaction", q);
                            offence.Code = GetStringValue("Code", q);
                            offence.FixedPenalty = GetStringValue("FixedPenalty", q);
                            offence.Points = GetStringValue("Points", q);
                            offence.Road = GetStringValue("Road", q);
                            offence.Location = GetStringValue("Location", q);
                            offence.Officer = GetStringValue("Officer", q);
                            offence.Unit = GetStringValue("Unit", q);
                            // The edit path needs both an id and a non-empty Points value. The
                            // else branch handles saves without an id.
                            if (id != -1 && offence.Points != "")
                            {
                                TrafficOffence editedOffence = null;
                                // Only the upper bound is checked here. For example, with 3 stored
                                // records, id 1 edits the second record, while id 5 leaves
                                // editedOffence null and the form is appended as a new record.
                                if (id < TrafficOffences.items.Count())
                                {
                                    editedOffence = TrafficOffences.items[id];
                                }
                                if (editedOffence == null)
                                {
                                    TrafficOffences.items.Add(offence);
                                }
                                else
                                {
                                    // The fields are copied into the existing object instead of
                                    // replacing it in the list. The entry keeps its position until
                                    // the re-sort below.
                                    editedOffence.Date = offence.Date;
                                    editedOffence.LicensePlate = offence.LicensePlate;
                                    editedOffence.Transaction = offence.Transaction;
                                    editedOffence.Code = offence.Code;
                                    editedOffence.FixedPenalty = offence.FixedPenalty;
                                    editedOffence.Points = offence.Points;
                                    editedOffence.Road = offence.Road;
                                    editedOffence.Location = offence.Location;
                                    editedOffence.Officer = offence.Officer;
                                    editedOffence.Unit = offence.Unit;
                                }
                            }
                            else
                            {
                                // A record with empty Points, new or edited, is dropped without an
                                // error. The listing later calls int.Parse on Points, so an empty
                                // value would make that parse throw.
                                if (offence.Points != "")
                                {
                                    TrafficOffences.items.Add(offence);
                                }
                            }
                        }
                        else if (action == "delete")
                        {
                            // As with editing, only an id below Count is removed. An id at or past
                            // the end leaves the list unchanged.
                            if (id < TrafficOffences.items.Count())
                            {
                                TrafficOffences.items.RemoveAt(id);
                            }
                        }
                        // The list is re-sorted newest first after every action, including unknown
                        // ones. The listing writes each record's position in this sorted order as
                        // its li id, and that position is what the edit and delete paths index by.
                        // Records with equal dates keep their relative order, because
                        // OrderByDescending is stable.
                        TrafficOffences.items = TrafficOffences.items.OrderByDescending(x => x.Date).ToList();
                        // The sorted list is persisted, so the stored order matches the order the
                        // listing shows.
                        TrafficOffences.Save();
                        success = true;
                    }
                    else if (function == "PointSystemListing")
                    {
                        StringBuilder sb = new StringBuilder();
                        // A non-empty list gives rows plus counter updates. An empty list gives no
                        // html and script that swaps in the empty-state panel.
                        if (TrafficOffences.items.Count > 0)
                        {
                            sb.Append("{\"status\":\"ok\",\"html\":\"");
                            int amt = 0;
                            StringBuilder sbl = new StringBuilder();
                            int index = 0;
                            foreach (TrafficOffence offence in TrafficOffences.items)
                            {
                                bool active = false;
                                // A record counts as active for two years from its date. One dated
                                // 23 months ago is active. One dated two years and a day ago is
                                // shown greyed with the "inactive" class, and its points are not
                                // added to the total.
                                if (offence.Date.AddYears(2) > DateTime.Now)
                                {
                                    // Only active records add to the running points total, which
                                    // the js field reports below.
                                    amt += int.Parse(offence.Points);
                                    active = true;
                                }
                                // The li id is the zero-based position in TrafficOffences.items,
                                // matching the index the edit and delete actions expect.
                                sbl.Append("<li id=\"" + index + "\"");
                                if (!active)
                                {
                                    sbl.Append(" class=\"inactive\"");
                                }
                                sbl.Append("><span class=\"dateBlock\">");
                                // The date block shows the record's day number, with a localised
                                // month name from GetMonth and the year beneath it.
                                sbl.Append("<h4>" + offence.Date.Day + "</h4>");
                                sbl.Append("<small><strong>" + GetMonth(offence.Date) + "</strong> " + offence.Date.Year + "</small></span>");
                                // Road, Points and FixedPenalty are user-entered, so each is
                                // HTML-encoded before going into the markup.
                                sbl.Append("<h3>" + WebUtility.HtmlEncode(offence.Road) + "</h3>");
                                // The points value is shown for inactive records too, even though
                                // it is left out of the total. The fixed penalty gets a literal
                                // "$" prefix.
                                sbl.Append("<p class=\"ui-li-aside\"><strong>" + WebUtility.HtmlEncode(offence.Points) + "</strong><small> " + App.lang.GetString("STR_POINTSYSTEM_RECORD_2") + "</small><small class=\"subInfo red\">$" + WebUtility.HtmlEncode(offence.FixedPenalty) + "</small></p>");
                                sbl.Append("</li>");
                                index++;
                            }
                            // All rows are built in a separate builder, then passed through
                            // GetJsonJS as one block into the html string.
                            sb.Append(GetJsonJS(sbl.ToString()));
                            sb.Append("\",\"js\":\"");
                            // The item count includes inactive records, but the amount sums only
                            // active ones. For example, three records where two active ones carry
                            // 3 and 2 points give 3 items and an amount of 5.
                            sb.Append("$('#PointSystemItems').text('" + TrafficOffences.items.Count + "');$('#PointSystemAmount').text('" + amt + "');");
                            sb.Append("\"}");
                        }
                        else
                        {
                            sb.Append("{\"status\":\"ok\",\"html\":\"");
                            sb.Append("\",\"js\":\"");
                            // Hides the list, shows the empty panel, and adds the slide-up classes
                            // after a 10 ms timeout, so the panel is visible before the animation
                            // classes are applied.
                            sb.Append("$('#PointSystemContent').hide();$('#PointSystemEmpty').show();setTimeout(function () { $('#PointSystemEmptyMessageWrapper').addClass('slideup in');$('#PointSystemEmptyMessage').css('visibility', 'visible');}, 10);");
                            // Both counters are reset to zero, so stale values from an earlier
                            // listing are not left on the page.
                            sb.Append("$('#PointSystemItems').text('0');$('#PointSystemAmount').text('0');");
                            sb.Append("\"}");
                        }
                        return sb.ToString();
                    }
                    else if (function == "JourneyTimeIndicator")
                    {
                        // The requested LocationId is passed on as the API's LocationId parameter.
                        // The reply's own ids then decide which indicators are written.
                        string LocationId = GetStringValue("LocationId", q);
                        StringBuilder sb = new StringBuilder();
                        sb.Append("{\"status\":\"ok\",\"html\":\"");
                        StringBuilder sboutput = new StringBuilder();
                        // Any network or JSON failure is swallowed here. The response still
                        // carries status "ok", with whatever statements were built before the
                        // failure, or with no statements at all.
                        try
                        {
                            HttpWebRequest request = (HttpWebRequest)HttpWebRequest.Create(App.GetApiUrl("/JourneyTimeIndicators?LocationId=" + LocationId));
                            request.Timeout = Api.HttpWebRequestTimeout;
                            request.AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate;
                            using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                            {
                                using (StreamReader reader = new StreamReader(response.GetResponseStream()))
                                {
                                    // Reads the whole reply body as JSON and walks its
                                    // "JourneyTimeIndicators" array. Each element is cast to
                                    // JsonObject.
                                    JsonValue json = JsonValue.Load(reader);
                                    JsonValue list = json["JourneyTimeIndicators"];
                                    foreach (JsonObject item in list)
                                    {
                                        // The variable is reused to hold each item's own id, which
                                        // selects the group of page indicators to update.
                                        LocationId = GetJsonString("LocationId", item);
                                        // These ids all drive the same CH, EH and WH indicators.
                                        // If the reply lists several of them, each appends
                                        // statements for the same elements, and the last one to
                                        // run on the page wins.
                                        if (LocationId == "H1" || LocationId == "H2" || LocationId == "H3" || LocationId == "H11" || LocationId == "K01" || LocationId == "K02" || LocationId == "K03" || LocationId == "K04" || LocationId == "K05" || LocationId == "K06")
                                        {
                                            // Time strings come from the API and go inside
                                            // single-quoted jQuery arguments, so they are escaped.
                                            // Colour codes are not escaped, because they are only
                                            // compared with "1", "2" and "3" and only fixed class
                                            // names are written.
                                            string CH_Time = EncodeJsString(GetJsonString("CH_Time", item));
                                            string EH_Time = EncodeJsString(GetJsonString("EH_Time", item));
                                            string WH_Time = EncodeJsString(GetJsonString("WH_Time", item));
                                            string CH_Color = GetJsonString("CH_Color", item);
                                            string EH_Color = GetJsonString("EH_Color", item);
                                            string WH_Color = GetJsonString("WH_Color", item);
                                            sboutput.Append("$('#CHIndicator').text('" + CH_Time + "');");
                                            // All three colour classes are removed before one is
                                            // added, so an earlier colour never lingers. A colour
                                            // code other than 1 to 3 leaves the indicator with no
                                            // colour class.
                                            sboutput.Append("$('#CHIndicator').removeClass('red').removeClass('green').removeClass('yellow');");
                                            string color = "";
                                            // Colour codes map as follows: "1" is red, "2" is
                                            // yellow and "3" is green.
                                            if (CH_Color == "1") color = "red";
                                            else if (CH_Color == "2") color = "yellow";
                                            else if (CH_Color == "3") color = "green";
                                            if (color != "") sboutput.Append("$('#CHIndicator').addClass('" + color + "');");

                                            sboutput.Append("$('#EHIndicator').text('" + EH_Time + "');");
                                            sboutput.Append("$('#EHIndicator').removeClass('red').removeClass('green').removeClass('yellow');");
                                            color = "";
                                            if (EH_Color == "1") color = "red";
                                            else if (EH_Color == "2") color = "yellow";
                                            else if (EH_Color == "3") color = "green";
                                            if (color != "") sboutput.Append("$('#EHIndicator').addClass('" + color + "');");

                                            sboutput.Append("$('#WHIndicator').text('" + WH_Time + "');");
                                            sboutput.Append("$('#WHIndicator').removeClass('red').removeClass('green').removeClass('yellow');");
                                            color = "";
                                            if (WH_Color == "1") color = "red";
                                            else if (WH_Color == "2") color = "yellow";
                                            else if (WH_Color == "3") color = "green";
                                            if (color != "") sboutput.Append("$('#WHIndicator').addClass('" + color + "');");

                                        }
                                        else if (LocationId == "SJ1")
                                        {
                                            // SJ1 writes the LRT, TSCA and SMT indicators. The LRT
                                            // and TSCA indicators are also written by SJ2 and SJ3,
                                            // so when several of these are present, the one listed
                                            // last decides what is shown.
                                            string LRT_Time = EncodeJsString(GetJsonString("LRT_Time", item));
                                            string TSCA_Time = EncodeJsString(GetJsonString("TSCA_Time", item));
                                            string SMT_Time = EncodeJsString(GetJsonString("SMT_Time", item));
                                            string LRT_Color = GetJsonString("LRT_Color", item);
                                            string TSCA_Color = GetJsonString("TSCA_Color", item);
                                            string SMT_Color = GetJsonString("SMT_Color", item);
                                            sboutput.Append("$('#LRTIndicator').text('" + LRT_Time + "');");
                                            sboutput.Append("$('#LRTIndicator').removeClass('red').removeClass('green').removeClass('yellow');");
                                            string color = "";
                                            if (LRT_Color == "1") color = "red";
                                            else if (LRT_Color == "2") color = "yellow";
                                            else if (LRT_Color == "3") color = "green";
                                            if (color != "") sboutput.Append("$('#LRTIndicator').addClass('" + color + "');");

                                            // The same clear-then-colour pattern repeats for each
                                            // indicator, with the same 1, 2, 3 code mapping.
                                            sboutput.Append("$('#TSCAIndicator').text('" + TSCA_Time + "');");
                                            sboutput.Append("$('#TSCAIndicator').removeClass('red').removeClass('green').removeClass('yellow');");
                                            color = "";
                                            if (TSCA_Color == "1") color = "red";
                                            else if (TSCA_Color == "2") color = "yellow";
                                            else if (TSCA_Color == "3") color = "green";
                                            if (color != "") sboutput.Append("$('#TSCAIndicator').addClass('" + color + "');");

                                            sboutput.Append("$('#SMTIndicator').text('" + SMT_Time + "');");
                                            sboutput.Append("$('#SMTIndicator').removeClass('red').removeClass('green').removeClass('yellow');");
                                            color = "";
                                            if (SMT_Color == "1") color = "red";
                                            else if (SMT_Color == "2") color = "yellow";
                                            else if (SMT_Color == "3") color = "green";
                                            if (color != "") sboutput.Append("$('#SMTIndicator').addClass('" + color + "');");
                                        }
                                        else if (LocationId == "SJ2" || LocationId == "SJ3")
                                        {
                                            // SJ2 and SJ3 share one layout of TCT, LRT and TSCA
                                            // indicators. When both appear, the later item's
                                            // statements overwrite the earlier ones on the page.
                                            string TCT_Time = EncodeJsString(GetJsonString("TCT_Time", item));
                                            string LRT_Time = EncodeJsString(GetJsonString("LRT_Time", item));
                                            string TSCA_Time = EncodeJsString(GetJsonString("TSCA_Time", item));
                                            string TCT_Color = GetJsonString("TCT_Color", item);
                                            string LRT_Color = GetJsonString("LRT_Color", item);
                                            string TSCA_Color = GetJsonString("TSCA_Color", item);
                                            sboutput.Append("$('#TCTIndicator').text('" + TCT_Time + "');");
                                            sboutput.Append("$('#TCTIndicator').removeClass('red').removeClass('green').removeClass('yellow');");
                                            string color = "";
                                            if (TCT_Color == "1") color = "red";
                                            else if (TCT_Color == "2") color = "yellow";
                                            else if (TCT_Color == "3") color = "green";
                                            if (color != "") sboutput.Append("$('#TCTIndicator').addClass('" + color + "');");

                                            sboutput.Append("$('#LRTIndicator').text('" + LRT_Time + "');");
                                            sboutput.Append("$('#LRTIndicator').removeClass('red').removeClass('green').removeClass('yellow');");
                                            color = "";
                                            if (LRT_Color == "1") color = "red";
                                            else if (LRT_Color == "2") color = "yellow";
                                            else if (LRT_Color == "3") color = "green";
                                            if (color != "") sboutput.Append("$('#LRTIndicator').addClass('" + color + "');");

                                            sboutput.Append("$('#TSCAIndicator').text('" + TSCA_Time + "');");
                                            sboutput.Append("$('#TSCAIndicator').removeClass('red').removeClass('green').removeClass('yellow');");
                                            color = "";
                                            if (TSCA_Color == "1") color = "red";
                                            else if (TSCA_Color == "2") color = "yellow";
                                            else if (TSCA_Color == "3") color = "green";
                                            if (color != "") sboutput.Append("$('#TSCAIndicator').addClass('" + color + "');");

                                        }
                                        else if (LocationId == "SJ4")
                                        {
                                            // SJ4 drives two indicators, TKTL and TKTM, each with
                                            // its own time and colour code.
                                            string TKTL_Time = EncodeJsString(GetJsonString("TKTL_Time", item));
                                            string TKTM_Time = EncodeJsString(GetJsonString("TKTM_Time", item));
                                            string TKTL_Color = GetJsonString("TKTL_Color", item);
                                            string TKTM_Color = GetJsonString("TKTM_Color", item);
                                            sboutput.Append("$('#TKTLIndicator').text('" + TKTL_Time + "');");
                                            sboutput.Append("$('#TKTLIndicator').removeClass('red').removeClass('green').removeClass('yellow');");
                                            string color = "";
                                            if (TKTL_Color == "1") color = "red";
                                            else if (TKTL_Color == "2") color = "yellow";
                                            else if (TKTL_Color == "3") color = "green";
                                            if (color != "") sboutput.Append("$('#TKTLIndicator').addClass('" + color + "');");

                                            sboutput.Append("$('#TKTMIndicator').text('" + TKTM_Time + "');");
                                            sboutput.Append("$('#TKTMIndicator').removeClass('red').removeClass('green').removeClass('yellow');");
                                            color = "";
                                            if (TKTM_Color == "1") color = "red";
                                            else if (TKTM_Color == "2") color = "yellow";
                                            else if (TKTM_Color == "3") color = "green";
                                            if (color != "") sboutput.Append("$('#TKTMIndicator').addClass('" + color + "');");
                                        }
                                        else if (LocationId == "SJ5")
                                        {
                                            // SJ5 drives the TWTM and TWCP indicators in the same
                                            // way.
                                            string TWTM_Time = EncodeJsString(GetJsonString("TWTM_Time", item));
                                            string TWCP_Time = EncodeJsString(GetJsonString("TWCP_Time", item));
                                            string TWTM_Color = GetJsonString("TWTM_Color", item);
                                            string TWCP_Color = GetJsonString("TWCP_Color", item);
                                            sboutput.Append("$('#TWTMIndicator').text('" + TWTM_Time + "');");
                                            sboutput.Append("$('#TWTMIndicator').removeClass('red').removeClass('green').removeClass('yellow');");
                                            string color = "";
                                            if (TWTM_Color == "1") color = "red";
                                            else if (TWTM_Color == "2") color = "yellow";
                                            else if (TWTM_Color == "3") color = "green";
                                            if (color != "") sboutput.Append("$('#TWTMIndicator').addClass('" + color + "');");

                                            sboutput.Append("$('#TWCPIndicator').text('" + TWCP_Time + "');");
                                            sboutput.Append("$('#TWCPIndicator').removeClass('red').removeClass('green').removeClass('yellow');");
                                            color = "";
                                            if (TWCP_Color == "1") color = "red";
                                            else if (TWCP_Color == "2") color = "yellow";
                                            else if (TWCP_Color == "3") color = "green";
                                            if (color != "") sboutput.Append("$('#TWCPIndicator').addClass('" + color + "');");
                                        }
                                        
                                    }
                                }
                            }
                        }
                        catch (Exception)
                        {

                        }

                        // The html field stays empty for this function. Everything the page needs
                        // is in the js statements.
                        sb.Append("\",\"js\":\"");
                        sb.Append(GetJsonJS(sboutput.ToString()));
                        sb.Append("\"}");

                        return sb.ToString();
                    }
                    else if (function == "JourneyTimeIndicatorNT")
                    {
                        // Unlike the branch above, this one applies no filter on the reply's ids.
                        // Every returned item writes the CH, EH and WH indicators, so with several
                        // items the last one's values are what the page ends up showing.
                        string LocationId = GetStringValue("LocationId", q);
                        StringBuilder sb = new StringBuilder();
                        sb.Append("{\"status\":\"ok\",\"html\":\"");
                        StringBuilder sboutput = new StringBuilder();
                        int count = 0;
                        // Failures are swallowed, as in the branch above. The response is still
                        // "ok", carrying only the statements built before the error.
                        try
                        {
                            HttpWebRequest request = (HttpWebRequest)HttpWebRequest.Create(App.GetApiUrl("/JourneyTimeIndicators?LocationId=" + LocationId));
                            request.Timeout = Api.HttpWebRequestTimeout;
                            request.AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate;
                            using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                            {
                                using (StreamReader reader = new StreamReader(response.GetResponseStream()))
                                {
                                    JsonValue json = JsonValue.Load(reader);
                                    JsonValue list = json["JourneyTimeIndicators"];
                                    foreach (JsonObject item in list)
                                    {
                                        // The times are escaped for the single-quoted script
                                        // strings, while the colour codes are only compared
                                        // against "1" to "3".
                                        string CH_Time = EncodeJsString(GetJsonString("CH_Time", item));
                                        string EH_Time = EncodeJsString(GetJsonString("EH_Time", item));
                                        string WH_Time = EncodeJsString(GetJsonString("WH_Time", item));
                                        string CH_Color = GetJsonString("CH_Color", item);
                                        string EH_Color = GetJsonString("EH_Color", item);
                                        string WH_Color = GetJsonString("WH_Color", item);
                                        sboutput.Append("$('#CHIndicator').text('" + CH_Time + "');");
                                        // Each indicator has all colour classes cleared, then gets
                                        // one added only for a recognised code.
                                        sboutput.Append("$('#CHIndicator').removeClass('red').removeClass('green').removeClass('yellow');");
                                        string color = "";
                                        if (CH_Color == "1") color = "red";
                                        else if (CH_Color == "2") color = "yellow";
                                        else if (CH_Color == "3") color = "green";
                                        if (color != "") sboutput.Append("$('#CHIndicator').addClass('" + color + "');");

                                        sboutput.Append("$('#EHIndicator').text('" + EH_Time + "');");
                                        sboutput.Append("$('#EHIndicator').removeClass('red').removeClass('green').removeClass('yellow');");
                                        color = "";
                                        if (EH_Color == "1") color = "red";
                                        else if (EH_Color == "2") color = "yellow";
                                        else if (EH_Color == "3") color = "green";
                                        if (color != "") sboutput.Append("$('#EHIndicator').addClass('" + color + "');");

                                        sboutput.Append("$('#WHIndicator').text('" + WH_Time + "');");
                                        sboutput.Append("$('#WHIndicator').removeClass('red').removeClass('green').removeClass('yellow');");
                                        color = "";
                                        if (WH_Color == "1") color = "red";
                                        else if (WH_Color == "2") color = "yellow";
                                        else if (WH_Color == "3") color = "green";
                                        if (color != "") sboutput.Append("$('#WHIndicator').addClass('" + color + "');");

                                        count++;
                                    }
                                }
                            }
                        }
                        catch (Exception)
                        {

                        }

                        // As above, the html field is empty and the indicator updates travel in
                        // the js field.
                        sb.Append("\",\"js\":\"");
                        sb.Append(GetJsonJS(sboutput.ToString()));
                        sb.Append("\"}");

                        return sb.ToString();
                    }
                    else if (function == "SpecialTrafficNewsListing")
                    {
                        // Builds a list of news rows from the API. If no row is produced, a single
                        // placeholder row is shown.
                        StringBuilder sb = new StringBuilder();
                        sb.Append("{\"status\":\"ok\",\"html\":\"");
                        StringBuilder sboutput = new StringBuilder();
                        int count = 0;
                        try
                        {
                            // This request takes no query parameters. The whole
                            // "SpecialTrafficNewsMessages" array is listed in reply order.
                            HttpWebRequest request = (HttpWebRequest)HttpWebRequest.Create(App.GetApiUrl("/SpecialTrafficNewsMessages"));
                            request.Timeout = Api.HttpWebRequestTimeout;
                            request.AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate;
                            using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                            {
                                using (StreamReader reader = new StreamReader(response.GetResponseStream()))
                                {
                                    JsonValue json = JsonValue.Load(reader);
                                    JsonValue list = json["SpecialTrafficNewsMessages"];
                                    foreach (JsonObject item in list)
                                    {
                                        // Row ids are zero-based positions in the reply, and the
                                        // heading id is "Text" plus that position, for example
                                        // "Text0" and "Text1".
                                        sboutput.Append("<li id=\"" + count + "\"><span class=\"dateBlock\">");
                                        // The date block shows today's date for every row, not a
                                        // date taken from the item. The item's ReferenceDate text
                                        // appears under the message instead.
                                        sboutput.Append("<h4>" + DateTime.Now.Day + "</h4>");
                                        sboutput.Append("<small><strong>" + GetMonth(DateTime.Now) + "</strong> " + DateTime.Now.Year + "</small></span>");
                                        sboutput.Append("<h3 id=\"Text" + count + "\">");
                                        // Message text and ReferenceDate come from the API, so
                                        // both are HTML-encoded before going into the markup.
                                        sboutput.Append(WebUtility.HtmlEncode(GetJsonString("Text", item)));
                                        sboutput.Append("<p>" + WebUtility.HtmlEncode(GetJsonString("ReferenceDate", item)) + "</p>");
                                        sboutput.Append("</h3>");
                                        sboutput.Append("</li>");
                                        count++;
                                    }
                                }
                            }
                        }
                        catch (Exception)
                        {

                        }
                        // A count of zero covers both an empty array and a failure before the
                        // first item. A failure after some items keeps those rows and adds no
                        // placeholder.
                        if (count == 0)
                        {
                            sboutput.Append("<li><span class=\"dateBlock\">");
                            sboutput.Append("<h4>" + DateTime.Now.Day + "</h4>");
                            sboutput.Append("<small><strong>" + GetMonth(DateTime.Now) + "</strong> " + DateTime.Now.Year + "</small></span>");
                            sboutput.Append("<h3>");
                            // The placeholder row carries today's date and the localised no-news
                            // string.
                            sboutput.Append(App.lang.GetString("STR_TRAFFIC_NO_NEWS"));
                            sboutput.Append("</h3>");
                            sboutput.Append("</li>");
                        }
                        // Only the html field is filled here. The js field is left empty.
                        sb.Append(GetJsonJS(sboutput.ToString()));
                        sb.Append("\",\"js\":\"");

                        sb.Append("\"}");

                        return sb.ToString();
                    }
                    else if (function == "TrafficSnapshotImageBookmark")
                    {
                        string id = GetStringValue("id", q);
                        string action = GetStringValue("action", q);
                        // The check-then-add and the save below run while holding the list's own
                        // monitor. This serialises them against any other code that locks the same
                        // list.
                        lock (((PelleDorSettings)App.Settings).TrafficSnapshotImageBookmarks)
                        {
                            if (action == "add")
                            {
                                // Adding an id that is already bookmarked does nothing, so the
                                // list never holds duplicates.
                                if (((PelleDorSettings)App.Settings).TrafficSnapshotImageBookmarks.IndexOf(id) == -1)
                                {
                                    ((PelleDorSettings)App.Settings).TrafficSnapshotImageBookmarks.Add(id);
                                }
                            }
                            else if (action == "remove")
                            {
                                ((PelleDorSettings)App.Settings).TrafficSnapshotImageBookmarks.Remove(id);
                            }
                            // Settings are saved inside the lock for every action, including
                            // unrecognised ones.
                            App.Save();
                        }
                        // Always reports "ok" with no html or js. Only an exception escaping this
                        // branch turns it into "failed".
                        return "{\"status\":\"ok\"}";
                    }
                    else if (function == "SnapshotImageNearby")
                    {
                        // 0.0 on either axis stands for "no position". GetCurrentLocation fills
                        // these values through its ref parameters.
                        double lat = 0.0;
                        double lon = 0.0;

                        StringBuilder sb = new StringBuilder();
                        sb.Append("{\"status\":\"ok\",\"html\":\"");
                        StringBuilder sboutput = new StringBuilder();

                        // The current location is only requested when the SearchNearby setting is
                        // on. Otherwise both coordinates stay at zero and the check below ends the
                        // branch.
                        if (((DriversAppSettings)App.Settings).SearchNearby)
                        {
                            GetCurrentLocation(ref lat, ref lon);
                        }
                        // A coordinate of exactly zero counts as no fix. The bare "ok" reply has
                        // no html field, so the page gets nothing to list.
                        if (lat == 0.0 || lon == 0.0)
                        {
                            return "{\"status\":\"ok\"}";
                        }

                        // StartLoading is paired with the StopLoading call after the try. Because
                        // the catch absorbs every exception, StopLoading is reached whether or not
                        // the request succeeds.
                        StartLoading();
                        try
                        {
                            // Coordinates are sent with six decimals, for example 22.3193 becomes
                            // "22.319300", whatever the current culture's decimal separator.
                            HttpWebRequest request = (HttpWebRequest)HttpWebRequest.Create(App.GetApiUrl("/SnapshotImageNearby?ll=" + LatLng(lat, lon)));
                            request.Timeout = Api.HttpWebRequestTimeout;
                            request.AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate;
                            using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                            {
                                using (StreamReader reader = new StreamReader(response.GetResponseStream()))
                                {
                                    JsonValue json = JsonValue.Load(reader);
                                    JsonValue list = json["Places"];
                                    foreach (JsonObject item in list)
                                    {
                                        // Each entry of the "Places" array fills a Place object.
                                        // Only Details is used in the markup below.
                                        Place place = new Place();
                                        place.Type = GetJsonString("Type", item);
                                        place.Subtype = GetJsonString("Subtype", item);
                                        place.Lat = GetJsonDouble("Lat", item);
                                        place.Lng = GetJsonDouble("Lng", item);
                                        place.Title = GetJsonString("Title", item);
                                        place.Subtitle = GetJsonString("Subtitle", item);
                                        place.Details = GetJsonString("Details", item);
                                        // Details is HTML-encoded once and reused for the element
                                        // ids and the image file name. The caption's language key
                                        // is "STR_TRAFFIC_SNAPSHOTS_" followed by the raw,
                                        // unencoded Details.
                                        string details = WebUtility.HtmlEncode(place.Details);
                                        sboutput.Append("<li id=\"" + details + "\"><span id=\"" + details + "\"></span><div id=\"" + details + "\" class=\"snapshots\"><img id=\"snapshot" + details + "\" src=\"http://tdcctv.data.one.gov.hk/" + details + ".JPG?'+d.getTime()\" class=\"thumbfitScreen thumbnail\"><span class=\"thumbDesc\">" + App.lang.GetString("STR_TRAFFIC_SNAPSHOTS_" + place.Details) + "</div></li>");

                                    }
                                }
                            }
                            // The flag is cleared on success and set on any exception, not only on
                            // timeouts. Other code can read it after this call.
                            bConnectionTimeout = false;
                        }
                        catch (Exception)
                        {
                            bConnectionTimeout = true;
                        }

                        StopLoading();

                        // The rows go into the html field, and the js field is left empty. On
                        // failure the html is whatever rows were built before the error.
                        sb.Append(GetJsonJS(sboutput.ToString()));
                        sb.Append("\",\"js\":\"");

                        sb.Append("\"}");

                        return sb.ToString();
                    }
                    else if (function == "Coupons")
                    {
                        StringBuilder sb = new StringBuilder();
                        // Api.Query is given ListingApi and the builder wrapped in an object
                        // array. The builder's text is read as soon as Query returns.
                        Api.Query("/Coupons", "", ListingApi, new object[] { sb });
                        StringBuilder json = new StringBuilder();
                        json.Append("{\"status\":\"ok\",\"html\":\"");
                        // The listing text goes through Translate before GetJsonJS places it in
                        // the html string.
                        json.Append(GetJsonJS(Translate(sb.ToString())));
                        json.Append("\",\"js\":\"");
                        // The script calls SetCouponsListing with j.html only when the page
                        // defines that function, so pages without it run nothing.
                        json.Append("if (typeof(SetCouponsListing)=='function')SetCouponsListing(j.html);");
                        json.Append("\"}");
                        return json.ToString();
                    }
                }
            }
            catch (Exception)
            {
                // Any exception not caught inside a branch ends here. This includes failures in
                // saving, in the settings casts, in index lookups and in int.Parse during the
                // listing.
                return "{\"status\":\"failed\"}";
            }
            // Reached only by the Settings and PointSystemEdit branches. Every other handled
            // function has already returned.
            if (success)
            {
                return "{\"status\":\"ok\"}";
            }
            // An empty string means the request was not handled. The Settings and PointSystemEdit
            // branches set success, and unknown functions fall through to here.
            return "";
        }

        private static string EncodeJsString(string value)
        {
            // Null and empty input are returned unchanged. When a null is concatenated into the
            // script, C# treats it as empty text.
            if (string.IsNullOrEmpty(value)) return value;
            StringBuilder sb = new StringBuilder(value.Length);
            foreach (char c in value)
            {
                if (char.IsLetterOrDigit(c) || c == ' ' || c == '.' || c == ':' || c == '-') sb.Append(c);
                else sb.Append("\\u").Append(((int)c).ToString("x4"));
            }
            // The result holds no quote, backslash or newline characters, so it cannot end the
            // surrounding '...' argument early.
            return sb.ToString();
        }
    }
}
