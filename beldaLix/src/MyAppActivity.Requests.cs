using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.IO;
using System.Runtime.CompilerServices;
using System.Xml.Serialization;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Data;
using System.Json;
using System.Web;

using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.Net;

using System.Net.Security;

using Xamarin.Facebook.Login;
using Android.Gms.Maps.Model;

namespace beldaLix
{
	#region MyAppActivity

	public partial class MyAppActivity : iActivity
	{
		#region Request
		/// <summary>
		/// Returns a JSON string when this class or the base handler answers the request, and an
		/// empty string otherwise. Several branches block on HTTP calls, and the parking branches
		/// queue work on the UI thread, so the JSON can be returned before that queued work has
		/// run.
		/// </summary>
		public override string HandleRequest(string url, IDictionary<string, string> q)
		{
			// Set by branches that changed state without building their own JSON. When true,
			// `BaseHandleRequest` is skipped and the reply is {"status":"ok"}.
			bool bReload = false;

			// Any exception in any branch turns into {"status":"failed"}. Examples are a bad
			// `int.Parse`, a missing comma in "ll", or an index beyond a list.
			try
			{
				// Custom requests

				string strCustomResult = HandleRequestCustom(url, q);
				// The custom handler sees every request first, including "/be". A non-empty answer
				// from it overrides any built-in function of the same name.
				if (strCustomResult != "") return strCustomResult;

				// UI Elements

				if (url == "/be")
				{
					// An unknown or empty function matches no branch, leaves `bReload` false, and
					// falls through to `BaseHandleRequest`.
					string function = GetStringValue("function", q);

					if (function == "Map")
					{
						string action = GetStringValue("action", q);
						if (action == "GetMapMarkers")
						{
							// Only remembers the marker filter on the activity and returns
							// nothing. The request then continues to `BaseHandleRequest`, which
							// gets the same query.
							Type = GetStringValue("Type", q);
							Subtype = GetStringValue("Subtype", q);
						}
					}
					else if (function == "CurrentLocation")
					{
						// The callback name from the query is placed as-is into the returned
						// script as the function to call.
						string CurrentLocationCallback = GetStringValue("CurrentLocationCallback", q);

						double Lat = 0, Lng = 0;
						// Both coordinates start at 0 and are passed by reference, so
						// `GetCurrentLocation` can overwrite them.
						GetCurrentLocation(ref Lat, ref Lng);

						StringBuilder sbJs = new StringBuilder();
						sbJs.Append("{\"status\":\"ok\",\"js\":\"");
						// The script calls the callback with the `LatLng` value and a quoted
						// "lat,lng" text. For a callback named cb this gives
						// cb(<LatLng>,'<Lat>,<Lng>');.
						sbJs.Append(CurrentLocationCallback + "(" + iActivity.LatLng(Lat, Lng) + ",'" + iActivity.Lat(Lat) + "," + iActivity.Lng(Lng) + "');");
						sbJs.Append("\"}");

						return sbJs.ToString();
					}

					// Settings

					else if (function == "Settings")
					{
						string Country = GetStringValue("country", q);
						string MeasurementUnits = GetStringValue("MeasurementUnits", q);

						// A country change clears `State` on every vehicle, applies the country,
						// and saves the vehicles. Language and units from the same form are
						// ignored in this case, so changing country and language in one submit
						// applies only the country.
						if (App.Country != Country)		// Set country
						{
							foreach (Vehicle v in Vehicles.items) v.State = "";

							SetCountry(Country);
			
							Vehicles.Save();
						}
						else
						{
							// The same "lang" value updates both the saved settings and the
							// running `App.Language`.
							App.Settings.Language = App.Language = GetStringValue("lang", q);

							// Any value other than "ImperialUnits", including a missing one,
							// selects `USCustomary`. This branch never selects Metric.
							if (MeasurementUnits == "ImperialUnits") (App.Settings as DriversAppSettings).Units = DriversAppSettings.MeasurementUnits.Imperial;
							else (App.Settings as DriversAppSettings).Units = DriversAppSettings.MeasurementUnits.USCustomary;
						}

                        (App.Settings as DriversAppSettings).RealTimeFuelPrice = GetStringValue("RealTimeFuelPrice", q) == "on";

						// Saving comes before the backup so the XML sent below includes the
						// changes just made.
						App.Settings.Save();

						// Backup happens only when someone is signed in. The settings are sent as
						// URL-encoded XML in a form field named xml, on an async request whose
						// result is not awaited.
						if (App.User != "") HttpWebRequestAsync("/Api/Data/Backup?type=Settings", "xml=" + HttpUtility.UrlEncode(App.Settings.ToXml()));

						// `bReload` makes this request answer {"status":"ok"} and skip the base
						// handler.
						Reload();

						bReload = true;
					}
						
					// Facebook

					else if (function == "Facebook")
					{
						string action = GetStringValue("action", q);

						if (action == "Login")
						{
							// Login is started on the UI thread and not awaited, so this request
							// answers "ok" before the login outcome is known.
							RunOnUiThread (() => {
								FacebookLogin ();
							});

							bReload = true;
						}
					}

					// Vehicle

					else if (function == "LoadVehicle")
					{
						// The plate is matched exactly, so case and spaces must agree.
						// `VehicleEdit` matches more loosely.
						string LicensePlate = GetStringValue("LicensePlate", q);

						Vehicle loadVehicle = null;
						foreach (Vehicle v in Vehicles.items)
							if (v.LicensePlate == LicensePlate)
							{
								loadVehicle = v;

								// Loading a vehicle also makes it the default vehicle. Settings
								// are written only when the default actually changes.
								if ((App.Settings as DriversAppSettings).DefaultVehicle != loadVehicle.LicensePlate) {
									(App.Settings as DriversAppSettings).DefaultVehicle = loadVehicle.LicensePlate;
									App.Settings.Save ();
								}

								break;
							}

						StringBuilder sbJs = new StringBuilder();
						sbJs.Append("{\"status\":\"ok\",\"js\":\"");
						// An unknown plate is not an error. The script blanks every `Vehicle`
						// field instead.
						if (loadVehicle != null)
						{
							// Every value goes through `GetJsonJSString` because it sits in a
							// single-quoted script string inside the JSON "js" string.
							sbJs.Append("Vehicle.State = '" + GetJsonJSString(loadVehicle.State) + "';");
							sbJs.Append("Vehicle.LicensePlate = '" + GetJsonJSString(loadVehicle.LicensePlate) + "';");
							sbJs.Append("Vehicle.Make = '" + GetJsonJSString(loadVehicle.Make) + "';");
							sbJs.Append("Vehicle.Model = '" + GetJsonJSString(loadVehicle.Model) + "';");
							sbJs.Append("Vehicle.Year = '" + GetJsonJSString(loadVehicle.Year) + "';");
							sbJs.Append("Vehicle.Color = '" + GetJsonJSString(loadVehicle.Color) + "';");
							sbJs.Append("Vehicle.Odometer = '" + GetJsonJSString(loadVehicle.Odometer) + "';");
							sbJs.Append("Vehicle.VIN = '" + GetJsonJSString(loadVehicle.VIN) + "';");
							sbJs.Append("Vehicle.PurchasePrice = '" + GetJsonJSString(loadVehicle.PurchasePrice) + "';");
							sbJs.Append("Vehicle.PurchaseDate = '" + GetJsonJSString(loadVehicle.PurchaseDate) + "';");
							sbJs.Append("Vehicle.InsuranceCompany = '" + GetJsonJSString(loadVehicle.InsuranceCompany) + "';");
							sbJs.Append("Vehicle.InsurancePolicyNumber = '" + GetJsonJSString(loadVehicle.InsurancePolicyNumber) + "';");
							sbJs.Append("Vehicle.InsuranceExpirationDate = '" + GetJsonJSString(loadVehicle.InsuranceExpirationDate) + "';");
							sbJs.Append("Vehicle.InsuranceAgentName = '" + GetJsonJSString(loadVehicle.InsuranceAgentName) + "';");
							sbJs.Append("Vehicle.InsuranceAgentPhoneNo = '" + GetJsonJSString(loadVehicle.InsuranceAgentPhoneNo) + "';");
							sbJs.Append("Vehicle.InsuranceClaimPhoneNo = '" + GetJsonJSString(loadVehicle.InsuranceClaimPhoneNo) + "';");
						}
						else
						{
							sbJs.Append("Vehicle.State = '';");
							sbJs.Append("Vehicle.LicensePlate = '';");
							sbJs.Append("Vehicle.Make = '';");
							sbJs.Append("Vehicle.Model = '';");
							sbJs.Append("Vehicle.Year = '';");
							sbJs.Append("Vehicle.Color = '';");
							sbJs.Append("Vehicle.Odometer = '';");
							sbJs.Append("Vehicle.VIN = '';");
							sbJs.Append("Vehicle.PurchasePrice = '';");
							sbJs.Append("Vehicle.PurchaseDate = '';");
							sbJs.Append("Vehicle.InsuranceCompany = '';");
							sbJs.Append("Vehicle.InsurancePolicyNumber = '';");
							sbJs.Append("Vehicle.InsuranceExpirationDate = '';");
							sbJs.Append("Vehicle.InsuranceAgentName = '';");
							sbJs.Append("Vehicle.InsuranceAgentPhoneNo = '';");
							sbJs.Append("Vehicle.InsuranceClaimPhoneNo = '';");
						}
						sbJs.Append("\"}");

						return sbJs.ToString();
					}
					else if (function == "VehicleEdit")
					{
						string action = GetStringValue("action", q);

						Vehicle saveVehicle = null;

						// A save either updates an existing vehicle or adds a new one. Unknown
						// actions only re-save the list and echo nothing, since `saveVehicle`
						// stays null.
						if (action == "save")
						{
							// "LicensePlateOrg" is the plate as it was before editing. It lets a
							// plate change find and rename the stored vehicle instead of adding a
							// second one.
							string PrevLicensePlate = GetStringValue("LicensePlateOrg", q);

							saveVehicle = new Vehicle();
							saveVehicle.State = GetStringValue("State", q);
							// Plates are upper-cased, then every character that is not a Unicode
							// letter or decimal digit is removed. For example "ab-12 3" becomes
							// "AB123".
							saveVehicle.LicensePlate = Regex.Replace(GetStringValue("LicensePlate", q).ToUpper(), @"[^\p{L}\p{Nd}]", "");
							saveVehicle.Make = GetStringValue("Make", q);
							saveVehicle.Model = GetStringValue("Model", q);
							saveVehicle.Year = GetStringValue("Year", q);
							saveVehicle.Color = GetStringValue("Color", q);
							saveVehicle.Odometer = GetStringValue("Odometer", q);
							saveVehicle.VIN = GetStringValue("VIN", q);
							saveVehicle.PurchasePrice = GetStringValue("PurchasePrice", q);
							saveVehicle.PurchaseDate = GetStringValue("PurchaseDate", q);
							saveVehicle.InsuranceCompany = GetStringValue("InsuranceCompany", q);
							saveVehicle.InsurancePolicyNumber = GetStringValue("InsurancePolicyNumber", q);
							saveVehicle.InsuranceExpirationDate = GetStringValue("InsuranceExpirationDate", q);
							saveVehicle.InsuranceAgentName = GetStringValue("InsuranceAgentName", q);
							saveVehicle.InsuranceAgentPhoneNo = GetStringValue("InsuranceAgentPhoneNo", q);
							saveVehicle.InsuranceClaimPhoneNo = GetStringValue("InsuranceClaimPhoneNo", q);

							// A plate that is empty after cleaning stores nothing. The unsaved
							// values are still echoed below, and the default vehicle becomes an
							// empty plate.
							if (saveVehicle.LicensePlate != "")
							{
								Vehicle existVehicle = null;
						        // Comparison ignores spaces and case and checks both the new and
						        // the previous plate. The first vehicle in list order that matches
						        // either one is the one overwritten.
						        foreach (Vehicle v in Vehicles.items)
							        if (v.LicensePlate.Replace(" ","").ToUpper() == saveVehicle.LicensePlate.Replace(" ", "").ToUpper() || v.LicensePlate.Replace(" ","").ToUpper() == PrevLicensePlate.Replace(" ","").ToUpper())
							        {
								        existVehicle = v;
								        break;
							        }

								// Updating in place keeps the vehicle's position in the list. It
								// also keeps any data not copied here, such as its fuel, expense
								// and maintenance lists.
								if (existVehicle == null) Vehicles.Insert(saveVehicle);
								else
								{
									existVehicle.State = saveVehicle.State;
									existVehicle.LicensePlate = saveVehicle.LicensePlate;
									existVehicle.Make = saveVehicle.Make;
									existVehicle.Model = saveVehicle.Model;
									existVehicle.Year = saveVehicle.Year;
									existVehicle.Color = saveVehicle.Color;
									existVehicle.Odometer = saveVehicle.Odometer;
									existVehicle.VIN = saveVehicle.VIN;
									existVehicle.PurchasePrice = saveVehicle.PurchasePrice;
									existVehicle.PurchaseDate = saveVehicle.PurchaseDate;
									existVehicle.InsuranceCompany = saveVehicle.InsuranceCompany;
									existVehicle.InsurancePolicyNumber = saveVehicle.InsurancePolicyNumber;
									existVehicle.InsuranceExpirationDate = saveVehicle.InsuranceExpirationDate;
									existVehicle.InsuranceAgentName = saveVehicle.InsuranceAgentName;
									existVehicle.InsuranceAgentPhoneNo = saveVehicle.InsuranceAgentPhoneNo;
									existVehicle.InsuranceClaimPhoneNo = saveVehicle.InsuranceClaimPhoneNo;
								}
							}
						}
						else if (action == "delete")
						{
							// Deletion matches the plate exactly as sent, with no cleaning. An
							// unmatched plate removes nothing.
							string LicensePlate = GetStringValue("LicensePlate", q);

							foreach (Vehicle v in Vehicles.items)
								if (v.LicensePlate == LicensePlate)
								{
									saveVehicle = v;
									break;
								}

							// After a deletion, the first remaining vehicle is echoed back and
							// becomes the default. With none left, the blank branch below clears
							// the default.
							if (saveVehicle != null)
							{
								Vehicles.items.Remove(saveVehicle);
								saveVehicle = null;
							}

							if (Vehicles.items.Count > 0) saveVehicle = Vehicles.items[0];
						}

						// The vehicle list is saved for every action, including delete and unknown
						// actions.
						Vehicles.Save();

						// Return data

						StringBuilder sbJs = new StringBuilder();
						sbJs.Append("{\"status\":\"ok\",\"js\":\"");
						// On success the script fills `Vehicle`, then rebuilds two parallel arrays
						// of all plates and states, then makes the echoed vehicle the default.
						if (saveVehicle != null)
						{
							sbJs.Append("Vehicle.State = '" + GetJsonJSString(saveVehicle.State) + "';");
							sbJs.Append("Vehicle.LicensePlate = '" + GetJsonJSString(saveVehicle.LicensePlate) + "';");
							sbJs.Append("Vehicle.Make = '" + GetJsonJSString(saveVehicle.Make) + "';");
							sbJs.Append("Vehicle.Model = '" + GetJsonJSString(saveVehicle.Model) + "';");
							sbJs.Append("Vehicle.Year = '" + GetJsonJSString(saveVehicle.Year) + "';");
							sbJs.Append("Vehicle.Color = '" + GetJsonJSString(saveVehicle.Color) + "';");
							sbJs.Append("Vehicle.Odometer = '" + GetJsonJSString(saveVehicle.Odometer) + "';");
							sbJs.Append("Vehicle.VIN = '" + GetJsonJSString(saveVehicle.VIN) + "';");
							sbJs.Append("Vehicle.PurchasePrice = '" + GetJsonJSString(saveVehicle.PurchasePrice) + "';");
							sbJs.Append("Vehicle.PurchaseDate = '" + GetJsonJSString(saveVehicle.PurchaseDate) + "';");
							sbJs.Append("Vehicle.InsuranceCompany = '" + GetJsonJSString(saveVehicle.InsuranceCompany) + "';");
							sbJs.Append("Vehicle.InsurancePolicyNumber = '" + GetJsonJSString(saveVehicle.InsurancePolicyNumber) + "';");
							sbJs.Append("Vehicle.InsuranceExpirationDate = '" + GetJsonJSString(saveVehicle.InsuranceExpirationDate) + "';");
							sbJs.Append("Vehicle.InsuranceAgentName = '" + GetJsonJSString(saveVehicle.InsuranceAgentName) + "';");
							sbJs.Append("Vehicle.InsuranceAgentPhoneNo = '" + GetJsonJSString(saveVehicle.InsuranceAgentPhoneNo) + "';");
							sbJs.Append("Vehicle.InsuranceClaimPhoneNo = '" + GetJsonJSString(saveVehicle.InsuranceClaimPhoneNo) + "';");

							// Builds a script array literal in list order, with a comma before
							// every item after the first. Two vehicles give new
							// Array('AB1','CD2'). Plates are inserted without escaping.
							sbJs.Append("LicensePlates = new Array(");
							int i = 0;
							foreach (Vehicle v in Vehicles.items)
							{
								if (i > 0) sbJs.Append(",");
								sbJs.Append("'");
								sbJs.Append(v.LicensePlate);
								sbJs.Append("'");
								i++;
							}
							sbJs.Append(");");

							// Same order and length as `LicensePlates`, so index n in both arrays
							// describes the same vehicle.
							sbJs.Append("LicensePlatesState = new Array(");
							i = 0;
							foreach (Vehicle v in Vehicles.items)
							{
								if (i > 0) sbJs.Append(",");
								sbJs.Append("'");
								sbJs.Append(GetJsonJSString(v.State));
								sbJs.Append("'");
								i++;
							}
							sbJs.Append(");");

							// Saving or deleting makes the echoed vehicle the default. Settings
							// are written only on a change.
							if ((App.Settings as DriversAppSettings).DefaultVehicle != saveVehicle.LicensePlate) 
							{
								(App.Settings as DriversAppSettings).DefaultVehicle = saveVehicle.LicensePlate;
								App.Settings.Save();
							}
						}
						else
						{
							sbJs.Append("Vehicle.State = '';");
							sbJs.Append("Vehicle.LicensePlate = '';");
							sbJs.Append("Vehicle.Make = '';");
							sbJs.Append("Vehicle.Model = '';");
							sbJs.Append("Vehicle.Year = '';");
							sbJs.Append("Vehicle.Color = '';");
							sbJs.Append("Vehicle.Odometer = '';");
							sbJs.Append("Vehicle.VIN = '';");
							sbJs.Append("Vehicle.PurchasePrice = '';");
							sbJs.Append("Vehicle.PurchaseDate = '';");
							sbJs.Append("Vehicle.InsuranceCompany = '';");
							sbJs.Append("Vehicle.InsurancePolicyNumber = '';");
							sbJs.Append("Vehicle.InsuranceExpirationDate = '';");
							sbJs.Append("Vehicle.InsuranceAgentName = '';");
							sbJs.Append("Vehicle.InsuranceAgentPhoneNo = '';");
							sbJs.Append("Vehicle.InsuranceClaimPhoneNo = '';");

							// With no vehicle to show, both arrays are set to null rather than
							// empty, and the stored default is cleared.
							sbJs.Append("LicensePlates = null;");
							sbJs.Append("LicensePlatesState = null;");

							if ((App.Settings as DriversAppSettings).DefaultVehicle != "")
							{
								(App.Settings as DriversAppSettings).DefaultVehicle = "";
								App.Settings.Save();
							}
						}
						sbJs.Append("\"}");

						return sbJs.ToString();
					}

					// Park Assist

					else if (function == "ParkingAssistant")
					{
						string action = GetStringValue("action", q);

						// Starts a car-park countdown. The start and expiry times come from the
						// picker fields.
						if (action == "CarParkCountDownStart")
						{
							(App.Settings as DriversAppSettings).ParkingAssistant.StartDate = GetDateTimeValue ("DateTimePickerCarParkStart", q);
							(App.Settings as DriversAppSettings).ParkingAssistant.ExpireDate = GetDateTimeValue("DateTimePickerCarParkExpire", q);

							// A start more than 3 hours ahead is reset to now. The next check then
							// resets any start still in the future, so after both checks the start
							// is never later than now.
							TimeSpan span = (App.Settings as DriversAppSettings).ParkingAssistant.StartDate.Subtract(DateTime.Now);
							if (span.TotalHours > 3) (App.Settings as DriversAppSettings).ParkingAssistant.StartDate = DateTime.Now;
							if ((App.Settings as DriversAppSettings).ParkingAssistant.StartDate > DateTime.Now)
								(App.Settings as DriversAppSettings).ParkingAssistant.StartDate = DateTime.Now;

							span = (App.Settings as DriversAppSettings).ParkingAssistant.ExpireDate.Subtract(DateTime.Now);
							// The expiry must be at least one second and at most 72 hours ahead.
							// Otherwise the script shows a message. The start and expiry already
							// written into settings stay in memory but are not saved on this path.
							if (span.TotalSeconds < 1 || span.TotalHours > 72) return @"{""status"":""failed"",""js"":""MessageBox('" + t("STR_SET_EXPIRE_DATE") + @"');""}";
							
							(App.Settings as DriversAppSettings).ParkingAssistant.AlertTime = GetStringValue("CarParkAlertTime", q);
							int CarParkAlertTimeMin = 0;
							// Alert text ending in " MIN" counts minutes and text ending in " HR"
							// counts hours times 60, so "15 MIN" gives 15 and "2 HR" gives 120.
							// Any other text gives 0, meaning no early alert. A non-numeric number
							// part makes `int.Parse` throw, and the request fails.
							if ((App.Settings as DriversAppSettings).ParkingAssistant.AlertTime.EndsWith(" MIN")) CarParkAlertTimeMin = int.Parse((App.Settings as DriversAppSettings).ParkingAssistant.AlertTime.Replace(" MIN", ""));
							else if ((App.Settings as DriversAppSettings).ParkingAssistant.AlertTime.EndsWith(" HR")) CarParkAlertTimeMin = int.Parse((App.Settings as DriversAppSettings).ParkingAssistant.AlertTime.Replace(" HR", "")) * 60;

							// "ll" is "lat,lng". `TryParse` writes 0 into a coordinate it cannot
							// parse. A value with no comma makes the second index throw, and the
							// request fails.
							string ll = GetStringValue ("ll", q);
							if (ll != "")
							{
								string[] coordArr = ll.Split (',');
								double.TryParse (coordArr [0], out (App.Settings as DriversAppSettings).ParkingAssistant.Lat);
								double.TryParse (coordArr [1], out (App.Settings as DriversAppSettings).ParkingAssistant.Lng);
							}

							(App.Settings as DriversAppSettings).ParkingAssistant.Level = GetStringValue("ParkingLevel", q);
							(App.Settings as DriversAppSettings).ParkingAssistant.Notes = GetStringValue("ParkingNotes", q);

							// The early-alert moment is the alert lead before expiry. An expiry of
							// 18:00 with "15 MIN" gives 17:45.
							DateTime Expiring = (App.Settings as DriversAppSettings).ParkingAssistant.ExpireDate.AddMinutes(-CarParkAlertTimeMin);

                            // Alarms, saving, backup and the toast run later on the UI thread,
                            // using the captured alert minutes and `Expiring`. The JSON below is
                            // built and returned without waiting for them.
                            RunOnUiThread
                            (() =>
                                {
                                    // Two cases are handled below. If more time is left than the
                                    // alert lead, two alarms are set: the alert service at
                                    // `Expiring` and the notification service at expiry. Otherwise
                                    // only the alert service is set, at expiry. With 10 minutes
                                    // left and "15 MIN", only the single expiry alarm is set.
                                    AlarmManager alarmManager = GetSystemService(AlarmService) as AlarmManager;

                                    if (CarParkAlertTimeMin > 0)
                                    {
                                        TimeSpan timeLeft = (App.Settings as DriversAppSettings).ParkingAssistant.ExpireDate.Subtract(DateTime.Now);
                                        if (timeLeft.TotalMinutes > CarParkAlertTimeMin)
                                        {
                                            Intent alarmIntent = new Intent(this, typeof(ParkingAssistantAlertService));
                                            // The cancelled and the scheduled `PendingIntent` use
                                            // the same request code 0 and the same intent. This
                                            // replaces any alarm left from an earlier countdown
                                            // for that service instead of adding a second one.
                                            alarmManager.Cancel(PendingIntent.GetService(this, 0, alarmIntent, PendingIntentFlags.UpdateCurrent));
                                            // Trigger time is `App.CurrentTimeMillis()` plus the
                                            // milliseconds from `DateTime.Now` to the target.
                                            // `RtcWakeup` lets the alarm wake the device.
                                            alarmManager.Set(AlarmType.RtcWakeup, App.CurrentTimeMillis() + (long)(Expiring.Subtract(DateTime.Now).TotalMilliseconds), PendingIntent.GetService(this, 0, alarmIntent, PendingIntentFlags.UpdateCurrent));

                                            alarmIntent = new Intent(this, typeof(ParkingAssistantNotificationService));
                                            alarmManager.Cancel(PendingIntent.GetService(this, 0, alarmIntent, PendingIntentFlags.UpdateCurrent));
                                            alarmManager.Set(AlarmType.RtcWakeup, App.CurrentTimeMillis() + (long)((App.Settings as DriversAppSettings).ParkingAssistant.ExpireDate.Subtract(DateTime.Now).TotalMilliseconds), PendingIntent.GetService(this, 0, alarmIntent, PendingIntentFlags.UpdateCurrent));
                                        }
                                        else
                                        {
                                            Intent alarmIntent = new Intent(this, typeof(ParkingAssistantAlertService));
                                            alarmManager.Cancel(PendingIntent.GetService(this, 0, alarmIntent, PendingIntentFlags.UpdateCurrent));
                                            alarmManager.Set(AlarmType.RtcWakeup, App.CurrentTimeMillis() + (long)((App.Settings as DriversAppSettings).ParkingAssistant.ExpireDate.Subtract(DateTime.Now).TotalMilliseconds), PendingIntent.GetService(this, 0, alarmIntent, PendingIntentFlags.UpdateCurrent));
                                        }
                                    }
                                    else
                                    {
                                        Intent alarmIntent = new Intent(this, typeof(ParkingAssistantAlertService));
                                        alarmManager.Cancel(PendingIntent.GetService(this, 0, alarmIntent, PendingIntentFlags.UpdateCurrent));
                                        alarmManager.Set(AlarmType.RtcWakeup, App.CurrentTimeMillis() + (long)((App.Settings as DriversAppSettings).ParkingAssistant.ExpireDate.Subtract(DateTime.Now).TotalMilliseconds), PendingIntent.GetService(this, 0, alarmIntent, PendingIntentFlags.UpdateCurrent));
                                    }

                                    (App.Settings as DriversAppSettings).ParkingAssistant.Parking = DriversAppSettings.ParkingAssistantSettings.ParkingType.CarPark;
                                    // Settings are saved only after the parking type has been set
                                    // to `CarPark`, so stored state reflects an active car-park
                                    // timer.
                                    App.Settings.Save();

                                    if (App.User != "") HttpWebRequestAsync("/Api/Data/Backup?type=Settings", "xml=" + HttpUtility.UrlEncode(App.Settings.ToXml()));

                                    // The toast confirms the timer from the UI thread, after the
                                    // alarms are set.
                                    Toast.MakeText (this, t ("STR_PARKING_ALERT_STARTED"), ToastLength.Short).Show ();
                                });

							StringBuilder sbJs = new StringBuilder();
							sbJs.Append("{\"status\":\"ok\",\"js\":\"");
							// The countdown script gets the clamped start and the expiry as
							// `GetJSDate` values, read from settings when the reply is built.
							sbJs.Append("StartCarparkCountdown(" + GetJSDate((App.Settings as DriversAppSettings).ParkingAssistant.StartDate) + ", " + GetJSDate((App.Settings as DriversAppSettings).ParkingAssistant.ExpireDate) + ");");
							sbJs.Append("\"}");

							return sbJs.ToString();
						}

						else if (action == "MeterCountDownStart")
						{
							(App.Settings as DriversAppSettings).ParkingAssistant.StartDate = GetDateTimeValue ("DateTimePickerMeterStart", q);

							// This is the car-park rule with a 2-hour limit. Again, any future
							// start ends up as now.
							TimeSpan span = (App.Settings as DriversAppSettings).ParkingAssistant.StartDate.Subtract(DateTime.Now);
							if (span.TotalHours > 2) (App.Settings as DriversAppSettings).ParkingAssistant.StartDate = DateTime.Now;
							if ((App.Settings as DriversAppSettings).ParkingAssistant.StartDate > DateTime.Now)
								(App.Settings as DriversAppSettings).ParkingAssistant.StartDate = DateTime.Now;
														
							(App.Settings as DriversAppSettings).ParkingAssistant.MeterTime = GetStringValue("MeterTime", q);
							int parkingTime = 0;
							// The meter duration is parsed with the same " MIN" and " HR" rule as
							// the alert time. An unrecognised format gives 0 minutes, so expiry
							// equals start.
							if ((App.Settings as DriversAppSettings).ParkingAssistant.MeterTime.EndsWith(" MIN")) parkingTime = int.Parse((App.Settings as DriversAppSettings).ParkingAssistant.MeterTime.Replace(" MIN", ""));
							else if ((App.Settings as DriversAppSettings).ParkingAssistant.MeterTime.EndsWith(" HR")) parkingTime = int.Parse((App.Settings as DriversAppSettings).ParkingAssistant.MeterTime.Replace(" HR", "")) * 60;

							(App.Settings as DriversAppSettings).ParkingAssistant.AlertTime = GetStringValue("MeterAlertTime", q);
							int CarParkAlertTimeMin = 0;
							if ((App.Settings as DriversAppSettings).ParkingAssistant.AlertTime.EndsWith(" MIN")) CarParkAlertTimeMin = int.Parse((App.Settings as DriversAppSettings).ParkingAssistant.AlertTime.Replace(" MIN", ""));
							else if ((App.Settings as DriversAppSettings).ParkingAssistant.AlertTime.EndsWith(" HR")) CarParkAlertTimeMin = int.Parse((App.Settings as DriversAppSettings).ParkingAssistant.AlertTime.Replace(" HR", "")) * 60;

							(App.Settings as DriversAppSettings).ParkingAssistant.ExpireDate = (App.Settings as DriversAppSettings).ParkingAssistant.StartDate.AddMinutes(parkingTime);
							// Expiry is start plus the meter duration, and the alert moment is
							// that minus the alert lead. Start 14:00 with "1 HR" and "10 MIN"
							// gives expiry 15:00 and alert 14:50.
							DateTime Expiring = (App.Settings as DriversAppSettings).ParkingAssistant.ExpireDate.AddMinutes(-CarParkAlertTimeMin);

							string ll = GetStringValue ("ll", q);
							if (ll != "")
							{
								string[] coordArr = ll.Split (',');
								double.TryParse (coordArr [0], out (App.Settings as DriversAppSettings).ParkingAssistant.Lat);
								double.TryParse (coordArr [1], out (App.Settings as DriversAppSettings).ParkingAssistant.Lng);
							}

							(App.Settings as DriversAppSettings).ParkingAssistant.Level = GetStringValue("ParkingLevel", q);
							(App.Settings as DriversAppSettings).ParkingAssistant.Notes = GetStringValue("ParkingNotes", q);

							// Because the start is never in the future, a meter time that has
							// already run out gives a past expiry and is refused here. The
							// in-memory settings keep the new values without being saved.
							if ((App.Settings as DriversAppSettings).ParkingAssistant.ExpireDate < DateTime.Now) return @"{""status"":""failed"",""js"":""MessageBox('" + t("STR_SET_START_DATE") + @"');""}";

                            // Scheduling works as in the car-park case, with the same two
                            // services, request codes and intents, so starting a meter replaces
                            // any car-park alarms. The only difference is that the parking type is
                            // stored as `Meter`.
                            RunOnUiThread
                            (() =>
                            {
                                AlarmManager alarmManager = GetSystemService(AlarmService) as AlarmManager;

                                if (CarParkAlertTimeMin > 0)
                                {
                                    TimeSpan timeLeft = (App.Settings as DriversAppSettings).ParkingAssistant.ExpireDate.Subtract(DateTime.Now);
                                    if (timeLeft.TotalMinutes > CarParkAlertTimeMin)
                                    {
                                        Intent alarmIntent = new Intent(this, typeof(ParkingAssistantAlertService));
                                        alarmManager.Cancel(PendingIntent.GetService(this, 0, alarmIntent, PendingIntentFlags.UpdateCurrent));
                                        alarmManager.Set(AlarmType.RtcWakeup, App.CurrentTimeMillis() + (long)(Expiring.Subtract(DateTime.Now).TotalMilliseconds), PendingIntent.GetService(this, 0, alarmIntent, PendingIntentFlags.UpdateCurrent));

                                        alarmIntent = new Intent(this, typeof(ParkingAssistantNotificationService));
                                        alarmManager.Cancel(PendingIntent.GetService(this, 0, alarmIntent, PendingIntentFlags.UpdateCurrent));
                                        alarmManager.Set(AlarmType.RtcWakeup, App.CurrentTimeMillis() + (long)((App.Settings as DriversAppSettings).ParkingAssistant.ExpireDate.Subtract(DateTime.Now).TotalMilliseconds), PendingIntent.GetService(this, 0, alarmIntent, PendingIntentFlags.UpdateCurrent));
                                    }
                                    else
                                    {
                                        Intent alarmIntent = new Intent(this, typeof(ParkingAssistantAlertService));
                                        alarmManager.Cancel(PendingIntent.GetService(this, 0, alarmIntent, PendingIntentFlags.UpdateCurrent));
                                        alarmManager.Set(AlarmType.RtcWakeup, App.CurrentTimeMillis() + (long)((App.Settings as DriversAppSettings).ParkingAssistant.ExpireDate.Subtract(DateTime.Now).TotalMilliseconds), PendingIntent.GetService(this, 0, alarmIntent, PendingIntentFlags.UpdateCurrent));
                                    }
                                }
                                else
                                {
                                    Intent alarmIntent = new Intent(this, typeof(ParkingAssistantAlertService));
                                    alarmManager.Cancel(PendingIntent.GetService(this, 0, alarmIntent, PendingIntentFlags.UpdateCurrent));
                                    alarmManager.Set(AlarmType.RtcWakeup, App.CurrentTimeMillis() + (long)((App.Settings as DriversAppSettings).ParkingAssistant.ExpireDate.Subtract(DateTime.Now).TotalMilliseconds), PendingIntent.GetService(this, 0, alarmIntent, PendingIntentFlags.UpdateCurrent));
                                }

                                (App.Settings as DriversAppSettings).ParkingAssistant.Parking = DriversAppSettings.ParkingAssistantSettings.ParkingType.Meter;
                                App.Settings.Save();

                                if (App.User != "") HttpWebRequestAsync("/Api/Data/Backup?type=Settings", "xml=" + HttpUtility.UrlEncode(App.Settings.ToXml()));

                                Toast.MakeText(this, t("STR_PARKING_ALERT_STARTED"), ToastLength.Short).Show();
                            });

							StringBuilder sbJs = new StringBuilder();
							sbJs.Append("{\"status\":\"ok\",\"js\":\"");
							// The reply starts the meter countdown in the page with the same start
							// and expiry values stored in settings.
							sbJs.Append("StartMeterCountdown(" + GetJSDate((App.Settings as DriversAppSettings).ParkingAssistant.StartDate) + ", " + GetJSDate((App.Settings as DriversAppSettings).ParkingAssistant.ExpireDate) + ");");
							sbJs.Append("\"}");

							return sbJs.ToString();
						}
						else if (action == "ParkingCountDownStop")
						{
							// Stopping runs on the UI thread and only acts when a car-park or
							// meter timer is recorded. It cancels both services' alarms with
							// `PendingIntent`s equal to the ones used to set them, marks parking
							// `None`, saves, and backs up.
							RunOnUiThread(
								() => 
								{
									if ((App.Settings as DriversAppSettings).ParkingAssistant.Parking == DriversAppSettings.ParkingAssistantSettings.ParkingType.CarPark
                                    || (App.Settings as DriversAppSettings).ParkingAssistant.Parking == DriversAppSettings.ParkingAssistantSettings.ParkingType.Meter)
									{
										AlarmManager alarmManager = GetSystemService(AlarmService) as AlarmManager;

										Intent alarmIntent = new Intent(this, typeof(ParkingAssistantAlertService));
										alarmManager.Cancel (PendingIntent.GetService(this, 0, alarmIntent, PendingIntentFlags.UpdateCurrent));
										alarmIntent = new Intent(this, typeof(ParkingAssistantNotificationService));
										alarmManager.Cancel (PendingIntent.GetService(this, 0, alarmIntent, PendingIntentFlags.UpdateCurrent));

										(App.Settings as DriversAppSettings).ParkingAssistant.Parking = DriversAppSettings.ParkingAssistantSettings.ParkingType.None;
										App.Settings.Save();

                                        if (App.User != "") HttpWebRequestAsync("/Api/Data/Backup?type=Settings", "xml=" + HttpUtility.UrlEncode(App.Settings.ToXml()));
									}
								}
							);

							// The reply is "ok" right away, before the queued stop has run.
							bReload = true;
						}
					}

					// Gas Prices

					else if (function == "GasPrices")
					{
						// The chosen grade is remembered in settings, written only on a change. An
						// empty grade is stored too and is shown as Regular below.
						string gradeSelected = GetStringValue("grade", q);
						if ((App.Settings as DriversAppSettings).GasGrade != gradeSelected)
						{
							(App.Settings as DriversAppSettings).GasGrade = gradeSelected;		// Remember the selected fuel grade
							App.Settings.Save();
						}

						StringBuilder sbJs = new StringBuilder();
						// This reply carries the station list in "html" and an empty "js".
						sbJs.Append("{\"status\":\"ok\",\"html\":\"");
						
						StringBuilder sbHtml = new StringBuilder();

						double Lat = 0, Lng = 0;
						GetCurrentLocation(ref Lat, ref Lng);

						// The blocking price request sits between `StartLoading` and
						// `StopLoading`. Its errors are swallowed, so `StopLoading` always runs.
						StartLoading ();

						try 
						{
							// The price request sends the current position and the raw grade text.
							// The query values are not URL-encoded.
							HttpWebRequest req = (HttpWebRequest)HttpWebRequest.Create(App.GetApiUrl("/GasPrices?ll=" + LatLng(Lat, Lng) + "&grade=" + gradeSelected));
							req.Timeout = Api.HttpWebRequestTimeout;
							req.AutomaticDecompression = DecompressionMethods.Deflate | DecompressionMethods.GZip;

							using (HttpWebResponse Response = (HttpWebResponse)req.GetResponse()) 
							{
								using (StreamReader sr = new StreamReader(Response.GetResponseStream())) 
								{
									// The body must be a JSON object whose "Places" member is an
									// array of place objects.
									JsonValue j = JsonValue.Load(sr);
										
									JsonValue list = j["Places"];

									// `GasStations` is shared with the "Place" branch, which locks
									// the same list. If the request fails before this point, the
									// previous results stay cached and are rendered again below.
									lock (GasStations)
									{
										GasStations.Clear();

										foreach (JsonObject item in (JsonArray)list) 
										{
		                                    Place place = new Place ();
											place.Type = GetJsonString ("Type", item);
											place.Subtype = GetJsonString ("Subtype", item);
											place.Lat = GetJsonDouble ("Lat", item);
											place.Lng = GetJsonDouble ("Lng", item);
											place.Phone = GetJsonString ("Phone", item);
											place.Url = GetJsonString ("Url", item);
											place.Title = GetJsonString ("Title", item);
											place.Subtitle = GetJsonString ("Subtitle", item);
											place.Ui = GetJsonString ("Ui", item);
											place.Details = GetJsonString ("Details", item);
											place.Html = GetJsonString ("Html", item);
                                            place.VoteYes = GetJsonInt ("VoteYes", item);
                                            place.VoteNo = GetJsonInt ("VoteNo", item);
										
											GasStations.Add (place);
										}
									}
								}
							}
						} 
						catch {}

						StopLoading ();

						// Rendering reads the cached list by index. The row id is that index,
						// which the "Place" branch uses to find the station.
						if (GasStations.Count > 0)
						{
							for (int i = 0; i< GasStations.Count; i++) 
							{
								Place place = GasStations[i];

								string subtype = place.Subtype;
								// The subtype "76" is swapped for "seventysix" only to build the
								// icon lookup key.
								if (place.Subtype == "76") subtype = "seventysix";
								
								// Create Icon

								IconStyle icon = Icons[""];
								// The icon is chosen by the most specific key first: lowercase
								// "subtype type", then the type alone, else the default entry
								// under "". Subtype "76" with type "GasStation" looks up
								// "seventysix gasstation".
								if (Icons.ContainsKey((subtype.ToLower() + " " + place.Type.ToLower()))) icon = Icons[subtype.ToLower() + " " + place.Type.ToLower()];
								else if (Icons.ContainsKey(place.Type.ToLower())) icon = Icons[place.Type.ToLower()];

								// The gas-station class gets an extra "gasstationA" class placed
								// in front of it.
								if (icon.Class == "gasstation") icon.Class = "gasstationA gasstation";

								// Create listing item .......

								int gradeIndex = 0;
								// Grade selects a position in the tab-separated price data. An
								// unknown grade stays at 0, the same as Regular.
								if (gradeSelected == "Regular" || gradeSelected == "") gradeIndex = 0;
								else if (gradeSelected == "Midgrade") gradeIndex = 1;
								else if (gradeSelected == "Premium") gradeIndex = 2;
								else if (gradeSelected == "Diesel") gradeIndex = 3;

								// `Details` is expected to hold tab-separated entries in grade
								// order, each a price and an update text separated by a comma. A
								// station with fewer entries than the chosen grade needs makes the
								// indexer throw, and the whole reply fails.
								string[] prices = place.Details.Split('\t');
								string[] prices2 = prices[gradeIndex].Split(',');

								// An empty price shows as "-.--" and its update time as "-".
								string lowestPrice = (prices2[0] != "") ? prices2[0] : "-.--";
								string lastUpdated = (prices2[0] != "") ? prices2[1] : "-";

								// Distance is computed in kilometres, converted by `KmMiles`, and
								// truncated, not rounded, to one decimal. For example 2.37 becomes
								// 2.3.
								double distanceToCenter = GPS.Distance(Lat, Lng, place.Lat, place.Lng, DistanceType.Kilometers);

								int voteLeft = 0;
								int voteRight = 0;

								// Percentages are truncated. With 3 yes and 1 no votes the split
								// is 75/25, with 2 and 1 it is 66/34, and with no votes it is
								// 50/50. Only the yes share sets the bar height.
								if (place.VoteYes > 0) 
								{
									voteLeft = (int)(((double)place.VoteYes / (double)(place.VoteYes + place.VoteNo)) * 100);
									voteRight = 100 - voteLeft;
								}
								else if (place.VoteNo > 0)
								{
									voteRight = (int)(((double)place.VoteNo / (double)(place.VoteNo + place.VoteYes)) * 100);
									voteLeft = 100 - voteRight;
								}
								else
								{
									voteLeft = voteRight = 50;
								}

								// Output for html

								sbHtml.Append(@"<li id=""" + i + @"""><span class=""dateBlock"">");
								sbHtml.Append(@"<span class=""listingGasPriceWrapper"">");
								sbHtml.Append(@"<h4><span class=""unit"">$</span><span class=""price"">$" + lowestPrice + @"</span><span class=""sup""><span class=""up"">9</span><span class=""down"">10</span></span></h4>");
								sbHtml.Append(@"</span><small><strong>" + lastUpdated + @"</strong> ago</small></span>");

								sbHtml.Append(@"<span class=""gasStationSmallIconBlock alignWithTitle " + icon.Class + @"""></span>");
								sbHtml.Append(@"<h3>" + HttpUtility.HtmlEncode(place.Title) + @"</h3><p>" + HttpUtility.HtmlEncode(place.Subtitle) + @"</p>");
								sbHtml.Append(@"<small class=""meterIndicator"">" + string.Format("{0:0.0}", Math.Truncate(KmMiles(distanceToCenter) * 10) / 10) + @" <span>" + t("STR_KM_MILE") + @"</span></small>");
								// The element id is built from the place's coordinates with
								// commas, minus signs and dots turned into "_", so the page can
								// find this vote bar again.
								sbHtml.Append(@"<span class=""listingRatingPercentageBar""><span id=""GasStation_Vote_" + place.LatLng ().Replace(",", "_").Replace("-", "_").Replace(".", "_") + @""" style=""height: " + voteLeft + @"%;"" class=""correct""></span></span>");					
 
								sbHtml.Append(@"</li>");
							}
						}
						else
						{
							// With no stations, one placeholder row shows today's day, month and
							// year.
							sbHtml.Append(@"<li><span class=""dateBlock noPrice"">");
							sbHtml.Append(@"<h4 style=""color:#fff;font-family: 'HelveticaNeue','HiraKakuProN', sans-serif;"">" + DateTime.Now.Day + @"</h4>");
							sbHtml.Append(@"<small><strong style=""color:#f30"">" + GetMonth(DateTime.Now) + @"</strong> " + DateTime.Now.Year + @"</small></span>");
							sbHtml.Append(@"<h3>" + t("STR_NO_GAS_PRICE") + @"</h3>");
		                    sbHtml.Append(@"</li>");
						}
						
						// The HTML is escaped once for the JSON string.
						sbJs.Append(GetJsonJS(sbHtml.ToString()));
						sbJs.Append("\",\"js\":\"");

						sbJs.Append("\"}");

						return sbJs.ToString();
					}

					// FuelConsumption

					else if (function == "FuelConsumptionEdit")
					{
						// Fuel entries belong to one vehicle, found by exact plate. An unknown
						// plate fails the request.
						string action = GetStringValue("action", q);
						string LicensePlate = GetStringValue("LicensePlate", q);
						Vehicle vehicle = null;
						foreach (Vehicle v in Vehicles.items)
							if (v.LicensePlate == LicensePlate)
							{
								vehicle = v;
								break;
							}

						if (vehicle == null) return "{\"status\":\"failed\"}";

						// Get Id

						int Id = -1;
						// Without an id, -1 means a new entry. A given id is a position in the
						// vehicle's date-sorted list, the same number the listing writes into each
						// row id.
						if (q.ContainsKey("id")) Id = GetIntValue("id", q);

						// Save and Delete
						
						FuelConsumption fuelConsumption = null;
						if (action == "save")
						{
							fuelConsumption = new FuelConsumption();
							fuelConsumption.Date = GetDateTimeValue ("FuelConsumptionDate", q);
							fuelConsumption.Brand = GetStringValue("Brand", q);
							fuelConsumption.Odometer = GetStringValue("Odometer", q).Trim();
							fuelConsumption.FullTank = GetStringValue("FullTank", q) == "yes";
							fuelConsumption.Amount = GetStringValue("FuelAmount", q).Trim();
							fuelConsumption.Price = GetStringValue("FuelPrice", q).Trim();
							fuelConsumption.Discount = GetStringValue("Discount", q).Trim();
							fuelConsumption.TotalSale = GetStringValue("TotalSale", q).Trim();

							// Fuel amount is required. On save, a new entry without an id is
							// stored only if `TotalSale` is also non-empty.
							if (fuelConsumption.Amount == "") return "{\"status\":\"failed\"}";		// Must input fuel amount

							// An id at or beyond the end of the list is appended as a new entry
							// rather than refused. A negative id other than -1 makes the indexer
							// throw, and the request fails.
							if (Id != -1)
							{
								FuelConsumption editedFuelConsumption = null;
								if (Id < vehicle.FuelConsumptions.Count()) editedFuelConsumption = vehicle.FuelConsumptions[Id];

								if (editedFuelConsumption == null) vehicle.FuelConsumptions.Add(fuelConsumption);
								else
								{
									editedFuelConsumption.Date = fuelConsumption.Date;
									editedFuelConsumption.Brand = fuelConsumption.Brand;
									editedFuelConsumption.Odometer = fuelConsumption.Odometer;
									editedFuelConsumption.FullTank = fuelConsumption.FullTank;
									editedFuelConsumption.Amount = fuelConsumption.Amount;
									editedFuelConsumption.Price = fuelConsumption.Price;
									editedFuelConsumption.Discount = fuelConsumption.Discount;
									editedFuelConsumption.TotalSale = fuelConsumption.TotalSale;
								}
							}
							else if (fuelConsumption.TotalSale != "") vehicle.FuelConsumptions.Add(fuelConsumption);
						}
						else if (action == "delete")
						{
							// Deletion removes by position. An id at or beyond the end removes
							// nothing.
							if (Id < vehicle.FuelConsumptions.Count()) vehicle.FuelConsumptions.RemoveAt(Id);
						}

						// The list is re-sorted newest first after every change, so positions stay
						// the same as in the listing rows.
						vehicle.FuelConsumptions = vehicle.FuelConsumptions.OrderByDescending (i => i.Date).ToList ();
						Vehicles.Save();

						bReload = true;
					}
					else if (function == "FuelConsumptionListing")
					{
						// Renders the vehicle's fuel list and summary totals, computing
						// consumption per full-tank interval.
						string LicensePlate = GetStringValue("LicensePlate", q);
						Vehicle vehicle = null;
						foreach (Vehicle v in Vehicles.items)
							if (v.LicensePlate == LicensePlate)
							{
								vehicle = v;
								break;
							}

						if (vehicle == null) return "{\"status\":\"failed\"}";

						StringBuilder sbJs = new StringBuilder();
						if (vehicle.FuelConsumptions.Count > 0)
						{
							double totalUnit = 0;
							decimal totalSale = 0;
							double lastOdometer = 0;
							
							sbJs.Append("{\"status\":\"ok\",\"html\":\"");

							// A date-sorted copy is used for display. It holds the same objects,
							// so the `mpg` values set in the next loop show up in it.
							List<FuelConsumption> fuelConsumptions = vehicle.FuelConsumptions.OrderByDescending (i => i.Date).ToList ();

							// Calculate L/100km

							double lastTotalDistance = 0;
							double updateMPG = 0;

							// Walks the stored list from the end, which is oldest first. The first
							// full tank sets the baseline odometer. Fuel logged after it adds up,
							// and the next full tank gets (odometer - baseline) / fuel since
							// baseline, then becomes the new baseline. Example: full at 1000,
							// partial 20, full 30 at 1500 gives 500 / 50 = 10.
							for (int i = vehicle.FuelConsumptions.Count - 1; i >= 0 ; i--) 
							{
								FuelConsumption fuelConsumption = vehicle.FuelConsumptions[i];
								fuelConsumption.mpg = 0;

								double odometer = 0;
								double.TryParse(fuelConsumption.Odometer, out odometer);

								double liter = 0;
								double.TryParse(fuelConsumption.Amount, out liter);

								// Fuel is counted only after a baseline exists, so fills before
								// the first full tank never enter a result. The current fill's
								// amount is included.
								if (lastTotalDistance != 0) updateMPG += liter;

								if (fuelConsumption.FullTank) 
								{
									if (lastTotalDistance == 0) lastTotalDistance = odometer;
									else
									{
										// A reading that is not higher than the baseline gives no
										// value for this row, but it still becomes the baseline
										// and resets the fuel count.
										if (odometer > lastTotalDistance && updateMPG > 0) fuelConsumption.mpg = (odometer - lastTotalDistance) / updateMPG;
										lastTotalDistance = odometer;
										updateMPG = 0;
									}
								}
							}

							StringBuilder sbHtml = new StringBuilder();

							int index = 0;
							int cMPG = 0;
							double totalMPG = 0;

							foreach (FuelConsumption fuelConsumption in fuelConsumptions) 
							{
								double odometer = 0;
								double.TryParse(fuelConsumption.Odometer, out odometer);

								decimal amount = 0m;
								// `TotalSale` feeds both the overall sum and the unit price. An
								// unparsable sale leaves `amount` at 0, so that row's price per
								// unit stays 0.
								if (decimal.TryParse(fuelConsumption.TotalSale, out amount)) totalSale += amount;

								double liter = 0;
								double pricePerLitre = 0;
								if (double.TryParse(fuelConsumption.Amount, out liter)) 
								{
									totalUnit += liter;

									// The unit price is sale divided by amount. A sale of 60 for
									// 40 units gives 1.5.
									if ((amount != 0m) && (liter != 0)) pricePerLitre = (double)amount / liter;
								}
	
								sbHtml.Append(@"<li id=""" + index + @"""><span class=""dateBlock"">");

								sbHtml.Append(@"<h4>" + fuelConsumption.Date.Day + @"</h4>");
	
								// The brand's lowercase name becomes an icon class. Empty and
								// "Others" get no icon.
								if (fuelConsumption.Brand != "" && fuelConsumption.Brand != "Others") sbHtml.Append(@"<span class=""gasStationSmallIconBlock gasstation " + fuelConsumption.Brand.ToLower() + @"""></span>");
								sbHtml.Append(@"<small><strong>" + GetMonth(fuelConsumption.Date) + @"</strong> " + fuelConsumption.Date.Year + @"</small></span>");
								
								sbHtml.Append(@"<h3>" + fuelConsumption.Amount + @" <small>" + t("STR_LITER_GALLON") + @"</small></h3>");
								sbHtml.Append(@"<p class=""shift""><small class=""subInfo""><strong>" + ((fuelConsumption.mpg != 0) ? string.Format("{0:0.0}", fuelConsumption.mpg) : "-") + @"</strong> " + t("STR_KMPERL_MGA") + @"</small></p>");
								sbHtml.Append(@"<p class=""ui-li-aside""><small>$ </small><strong>" + fuelConsumption.TotalSale + @"</strong><small class=""subInfo"">$ <i>" + pricePerLitre.ToString("0.##") + @"</i> /" + t("STR_LITER_GALLON") + @"</small></p>");
	
								sbHtml.Append(@"</li>");
	
								lastOdometer = odometer;

								if (fuelConsumption.mpg != 0) 
								{
									totalMPG += fuelConsumption.mpg;
									cMPG++;
								}

								index++;
							}

							// Averages the rows that have a consumption value. With exactly one
							// value, the sum already is the average.
							if (cMPG > 1) totalMPG = totalMPG / cMPG;

							sbJs.Append(GetJsonJS(sbHtml.ToString()));
							sbJs.Append(@""",""js"":""");
							// Sets the average, entry count, total fuel and total sale text in the
							// page after the list is inserted.
							sbJs.Append("$('#FuelConsumptionTotalSaleAvgMPG').text('" + ((totalMPG != 0) ? string.Format("{0:0.0}", totalMPG) : "-") + "');" +
								"$('#FuelConsumptionItems').text('" + vehicle.FuelConsumptions.Count + "');$('#FuelConsumptionAmount').text('" + totalUnit.ToString("0.##") + "');$('#FuelConsumptionTotalSale').text('" + totalSale.ToString("0.##") + "');");
							sbJs.Append(@"""}");
						}
						else
						{
							// An empty list hides the content and shows the empty block. The
							// animation classes are added 10 ms later, inside `setTimeout`.
							sbJs.Append("{\"status\":\"ok\",\"html\":\"\",\"js\":\"");
							sbJs.Append("$('#FuelConsumptionContent').hide();" +
								"$('#FuelConsumptionEmpty').show();" +
								"setTimeout(function () { " +
									"$('#FuelConsumptionEmptyMessageWrapper').addClass('slideup in');" +
									"$('#FuelConsumptionEmptyMessage').css('visibility', 'visible');" +
									"}, 10);");
							sbJs.Append("$('#FuelConsumptionTotalSaleAvgMPG').text('-');$('#FuelConsumptionItems').text('0');$('#FuelConsumptionAmount').text('0');$('#FuelConsumptionTotalSale').text('0.0');");
							sbJs.Append(@"""}");
						}
						
						return sbJs.ToString();
					}

					// Expense

					else if (function == "ExpenseEdit")
					{
						// Expenses follow the fuel pattern: found by exact plate, id as list
						// position, and -1 or an id past the end meaning a new entry.
						string action = GetStringValue("action", q);
						string LicensePlate = GetStringValue("LicensePlate", q);
						Vehicle vehicle = null;
						foreach (Vehicle v in Vehicles.items)
							if (v.LicensePlate == LicensePlate)
							{
								vehicle = v;
								break;
							}
						
						if (vehicle == null) return "{\"status\":\"failed\"}";
						
						// Get Id
						
						int Id = -1;
						if (q.ContainsKey("id")) Id = GetIntValue("id", q);
					
						// Save and Delete
						
						Expense expense = null;
						if (action == "save")
						{
							expense = new Expense();
							expense.Date = GetDateTimeValue ("ExpenseDate", q);
							expense.Category = GetStringValue("Category", q);
							expense.Amount = GetStringValue("Amount", q).Trim();
							expense.Location = GetStringValue("Location", q);
							expense.Note = GetStringValue("Note", q);

							// Amount is required. Because of this check, the later non-empty test
							// for new entries always holds.
							if (expense.Amount == "") return "{\"status\":\"failed\"}";		// Must input amount
							
							if (Id != -1)
							{
								Expense editedExpense = null;
								if (Id < vehicle.Expenses.Count()) editedExpense = vehicle.Expenses[Id];
								
								if (editedExpense == null) vehicle.Expenses.Add(expense);
								else
								{
									editedExpense.Date = expense.Date;
									editedExpense.Category = expense.Category;
									editedExpense.Amount = expense.Amount;
									editedExpense.Location = expense.Location;
									editedExpense.Note = expense.Note;
								}
							}
							else if (expense.Amount != "") vehicle.Expenses.Add(expense);
						}
						else if (action == "delete")
						{
							if (Id < vehicle.Expenses.Count()) vehicle.Expenses.RemoveAt(Id);
						}

						// Newest first after every change, matching the positions the listing
						// writes as row ids.
						vehicle.Expenses = vehicle.Expenses.OrderByDescending (i => i.Date).ToList ();
						Vehicles.Save();
						
						bReload = true;
					}
					else if (function == "ExpenseListing")
					{
						string LicensePlate = GetStringValue("LicensePlate", q);
						Vehicle vehicle = null;
						foreach (Vehicle v in Vehicles.items)
							if (v.LicensePlate == LicensePlate)
							{
								vehicle = v;
								break;
							}
						
						if (vehicle == null) return "{\"status\":\"failed\"}";
						
						StringBuilder sbJs = new StringBuilder();
						if (vehicle.Expenses.Count > 0)
						{
							double totalAmount = 0;
							
							sbJs.Append("{\"status\":\"ok\",\"html\":\"");
							
							StringBuilder sbHtml = new StringBuilder();
							
							int i = 0;
							// Rows come out in stored order, already newest first from the last
							// edit, so each row id is the position `ExpenseEdit` expects.
							foreach (Expense expense in vehicle.Expenses) 
							{
								sbHtml.Append(@"<li id=""" + i + @"""><span class=""dateBlock"">");
								sbHtml.Append(@"<h4>" + expense.Date.Day + @"</h4>");
								sbHtml.Append(@"<small><strong>" + GetMonth(expense.Date) + @"</strong> " + expense.Date.Year + @"</small></span>");

								string type = "";
								// A category outside this list gives an empty heading.
								switch (expense.Category)
								{
									case "Parking": type = t("STR_EXPENSETYPE_PARKING"); break;
									case "Toll": type = t("STR_EXPENSETYPE_TOLL"); break;
									case "Wash": type = t("STR_EXPENSETYPE_WASHANDWAX"); break;
									case "Decoration": type = t("STR_EXPENSETYPE_DECORATION"); break;
									case "Inspection": type = t("STR_EXPENSETYPE_INSPECTION"); break;
									case "Insurance": type = t("STR_EXPENSETYPE_INSURANCE"); break;
									case "LicenseFee": type = t("STR_EXPENSETYPE_LICENSEFEE"); break;
									case "Fine": type = t("STR_EXPENSETYPE_FINE"); break;
									case "Misc": type = t("STR_EXPENSETYPE_MISCELLANEOUS"); break;
								}
								sbHtml.Append(@"<h3>" + type + @"</h3>");
								sbHtml.Append(@"<p>" + HttpUtility.HtmlEncode(expense.Location) + @"</p>");
								sbHtml.Append(@"<p class=""ui-li-aside""><small>$ </small><strong>" + HttpUtility.HtmlEncode(expense.Amount) + @"</strong></p>");
								sbHtml.Append(@"</li>");
								
								double amount = 0;
								// Only amounts that parse as numbers are added. Others still
								// appear as rows.
								if (double.TryParse(expense.Amount, out amount)) totalAmount += amount;
								
								i++;
							}
							
							sbJs.Append(GetJsonJS(sbHtml.ToString()));
							sbJs.Append(@""",""js"":""");
							sbJs.Append("$('#ExpenseItems').text('" + vehicle.Expenses.Count + "');$('#ExpenseAmount').text('" + totalAmount.ToString("0.##") + "');");
							sbJs.Append(@"""}");
						}
						else
						{
							sbJs.Append("{\"status\":\"ok\",\"html\":\"\",\"js\":\"");
							sbJs.Append("$('#ExpenseContent').hide();" +
								"$('#ExpenseEmpty').show();" +
								"setTimeout(function () { " +
								"$('#ExpenseEmptyMessageWrapper').addClass('slideup in');" +
								"$('#ExpenseEmptyMessage').css('visibility', 'visible');" +
								"}, 10);");
							sbJs.Append("$('#ExpenseItems').text('0');$('#ExpenseAmount').text('0.0');");
							sbJs.Append(@"""}");
						}
						
						return sbJs.ToString();
					}

					// PointSystem

					else if (function == "PointSystemEdit")
					{
						// Tickets are kept in one global list, not per vehicle. The plate is only
						// a stored field.
						string action = GetStringValue("action", q);
						
						// Get Id
						
						int Id = -1;
						// The id rules are the same as for fuel: no id means new, and an id past
						// the end is appended. A new entry without an id is kept only when `Fine`
						// is non-empty, and no field is required.
						if (q.ContainsKey("id")) Id = GetIntValue("id", q);
						
						// Save and Delete
						
						PointSystem pointSystem = null;
						if (action == "save")
						{
							pointSystem = new PointSystem();
							pointSystem.Date = GetDateTimeValue ("PointSystemDate", q);
							pointSystem.LicensePlate = GetStringValue("LicensePlate", q);
							pointSystem.TicketNo = GetStringValue("TicketNo", q);
							pointSystem.Location = GetStringValue("Location", q);
							pointSystem.Violation = GetStringValue("Violation", q);
							pointSystem.ViolationCode = GetStringValue("ViolationCode", q);
							pointSystem.Fine = GetStringValue("Fine", q);
							pointSystem.Points = GetStringValue("Points", q);
							
							if (Id != -1)
							{
								PointSystem editedPointSystem = null;
								if (Id < PointSystems.items.Count()) editedPointSystem = PointSystems.items[Id];
								
								if (editedPointSystem == null) PointSystems.items.Add(pointSystem);
								else
								{
									editedPointSystem.Date = pointSystem.Date;
									editedPointSystem.LicensePlate = pointSystem.LicensePlate;
									editedPointSystem.TicketNo = pointSystem.TicketNo;
									editedPointSystem.Location = pointSystem.Location;
									editedPointSystem.Violation = pointSystem.Violation;
									editedPointSystem.ViolationCode = pointSystem.ViolationCode;
									editedPointSystem.Fine = pointSystem.Fine;
									editedPointSystem.Points = pointSystem.Points;
								}
							}
							else if (pointSystem.Fine != "") PointSystems.items.Add(pointSystem);
						}
						else if (action == "delete")
						{
							if (Id < PointSystems.items.Count()) PointSystems.items.RemoveAt(Id);
						}
						
						// The global list is re-sorted newest first after every change and then
						// saved.
						PointSystems.items = PointSystems.items.OrderByDescending (i => i.Date).ToList ();
						PointSystems.Save();
						
						bReload = true;
					}
					else if (function == "PointSystemListing")
					{
						StringBuilder sbJs = new StringBuilder();
						if (PointSystems.items.Count > 0)
						{
							sbJs.Append("{\"status\":\"ok\",\"html\":\"");
							
							decimal totalAmount = 0;
							
							StringBuilder sbHtml = new StringBuilder();
							
							int i = 0;
							foreach (PointSystem pointSystem in PointSystems.items) 
							{
								decimal fine = 0;
								// Fines that parse as decimals are summed. The total is later
								// written with the default decimal formatting, not "0.##".
								if (decimal.TryParse(pointSystem.Fine, out fine)) totalAmount += fine;

								sbHtml.Append(@"<li id=""" + i + @"""");
								sbHtml.Append(@"><span class=""dateBlock"">");
								sbHtml.Append(@"<h4>" + pointSystem.Date.Day + @"</h4>");
								sbHtml.Append(@"<small><strong>" + GetMonth(pointSystem.Date) + @"</strong> " + pointSystem.Date.Year + @"</small></span>");
								sbHtml.Append(@"<h3>" + HttpUtility.HtmlEncode(pointSystem.Location) + @"</h3>");
								sbHtml.Append(@"<p class=""ui-li-aside""><strong>$" + HttpUtility.HtmlEncode(pointSystem.Fine) + @"</strong><small class=""subInfo red"">" + HttpUtility.HtmlEncode(pointSystem.Points) + " " + t("STR_POINTS") + @"</small></p>");
								sbHtml.Append(@"</li>");

								i++;
							}
							
							sbJs.Append(GetJsonJS(sbHtml.ToString()));
							sbJs.Append(@""",""js"":""");
							sbJs.Append("$('#PointSystemItems').text('" + PointSystems.items.Count + "');$('#PointSystemAmount').text('" + totalAmount + "');");
							sbJs.Append(@"""}");
						}
						else
						{
							sbJs.Append("{\"status\":\"ok\",\"html\":\"\",\"js\":\"");
							sbJs.Append("$('#PointSystemContent').hide();" +
								"$('#PointSystemEmpty').show();" +
								"setTimeout(function () { " +
								"$('#PointSystemEmptyMessageWrapper').addClass('slideup in');" +
								"$('#PointSystemEmptyMessage').css('visibility', 'visible');" +
								"}, 10);");
							sbJs.Append("$('#PointSystemItems').text('0');$('#PointSystemAmount').text('0');");
							sbJs.Append(@"""}");
						}
						
						return sbJs.ToString();
					}

					// Maintenance

					else if (function == "MaintenanceEdit")
					{
						string action = GetStringValue("action", q);
						string LicensePlate = GetStringValue("LicensePlate", q);
						Vehicle vehicle = null;
						foreach (Vehicle v in Vehicles.items)
							if (v.LicensePlate == LicensePlate)
							{
								vehicle = v;
								break;
							}
						
						if (vehicle == null) return "{\"status\":\"failed\"}";
						
						// Get Id
						
						int Id = -1;
						if (q.ContainsKey("id")) Id = GetIntValue("id", q);
						
						// Save and Delete
						
						Maintenance maintenance = null;
						if (action == "save")
						{
							maintenance = new Maintenance();
							maintenance.Date = GetDateTimeValue ("MaintenanceDate", q);
							maintenance.Category = GetStringValue("Category", q);
							maintenance.Odometer = GetStringValue("Odometer", q).Trim();
							maintenance.Amount = GetStringValue("Amount", q).Trim();
							maintenance.Location = GetStringValue("Location", q);
							maintenance.Note = GetStringValue("Note", q);
							if (maintenance.Amount == "") return "{\"status\":\"failed\"}";		// Must input amount
							
							if (Id != -1)
							{
								Maintenance editedMaintenance = null;
								if (Id < vehicle.Maintenances.Count()) editedMaintenance = vehicle.Maintenances[Id];
								
								if (editedMaintenance == null) vehicle.Maintenances.Add(maintenance);
								else
								{
									editedMaintenance.Date = maintenance.Date;
									editedMaintenance.Category = maintenance.Category;
									editedMaintenance.Odometer = maintenance.Odometer;
									editedMaintenance.Amount = maintenance.Amount;
									editedMaintenance.Location = maintenance.Location;
									editedMaintenance.Note = maintenance.Note;
								}
							}
							else if (maintenance.Amount != "") vehicle.Maintenances.Add(maintenance);
						}
						else if (action == "delete")
						{
							if (Id < vehicle.Maintenances.Count()) vehicle.Maintenances.RemoveAt(Id);
						}

						vehicle.Maintenances = vehicle.Maintenances.OrderByDescending (i => i.Date).ToList ();
						Vehicles.Save();
						
						bReload = true;
					}
					else if (function == "MaintenanceListing")
					{
						string LicensePlate = GetStringValue("LicensePlate", q);
						Vehicle vehicle = null;
						foreach (Vehicle v in Vehicles.items)
							if (v.LicensePlate == LicensePlate)
							{
								vehicle = v;
								break;
							}
						
						if (vehicle == null) return "{\"status\":\"failed\"}";
						
						StringBuilder sbJs = new StringBuilder();
						if (vehicle.Maintenances.Count > 0)
						{
							double totalAmount = 0;
							
							sbJs.Append("{\"status\":\"ok\",\"html\":\"");
							
							StringBuilder sbHtml = new StringBuilder();

							int i = 0;
							foreach (Maintenance maintenance in vehicle.Maintenances) 
							{
								string type = "";
								switch (maintenance.Category)
								{
									case "MotorOil": type = t("STR_SERVICETYPE_MOTOROIL"); break;
									case "TransmissionOil": type = t("STR_SERVICETYPE_TRANSMISSIONOIL"); break;
									case "AirConSystem": type = t("STR_SERVICETYPE_AIRCONSYS"); break;
									case "AirFilter": type = t("STR_SERVICETYPE_AIRFILTER"); break;
									case "Coolant": type = t("STR_SERVICETYPE_COOLANT"); break;
									case "Battery": type = t("STR_SERVICETYPE_BATTERY"); break;
									case "BrakeDiscPad": type = t("STR_SERVICETYPE_BRAKEDISCPAD"); break;
									case "BrakeFluid": type = t("STR_SERVICETYPE_BRAKEFLUID"); break;
									case "BrakeCheck": type = t("STR_SERVICETYPE_BRAKECHECK"); break;
									case "Inspection": type = t("STR_SERVICETYPE_INSPECTION"); break;
									case "Refrigerant": type = t("STR_SERVICETYPE_REFRIGERANT"); break;
									case "SparkPlug": type = t("STR_SERVICETYPE_SPARKPLUG"); break;
									case "Suspension": type = t("STR_SERVICETYPE_SUSPENSION"); break;
									case "Tires": type = t("STR_SERVICETYPE_TIRES"); break;
									case "TiresRotation": type = t("STR_SERVICETYPE_TIRESROTATION"); break;
									case "TirePressure": type = t("STR_SERVICETYPE_TIREPRESSURE"); break;
									case "WheelAlignment": type = t("STR_SERVICETYPE_WHEELALIGNMENT"); break;
									case "WindsheildWipers": type = t("STR_SERVICETYPE_WINDSHEILDWIPERS"); break;
									case "Others": type = t("STR_SERVICETYPE_OTHERS"); break;
								}

								sbHtml.Append(@"<li id=""" + i + @"""><span class=""dateBlock"">");
								sbHtml.Append(@"<h4>" + maintenance.Date.Day + @"</h4>");
								sbHtml.Append(@"<small><strong>" + GetMonth(maintenance.Date) + @"</strong> " + maintenance.Date.Year + @"</small></span>");
								sbHtml.Append(@"<h3>" + type + @"</h3>");
								sbHtml.Append(@"<p>" + HttpUtility.HtmlEncode(maintenance.Location) + @"</p>");
								sbHtml.Append(@"<p class=""ui-li-aside""><small>$ </small><strong>" + HttpUtility.HtmlEncode(maintenance.Amount) + @"</strong></p>");
								sbHtml.Append(@"</li>");
								
								double amount = 0;
								if (double.TryParse(maintenance.Amount, out amount)) totalAmount += amount;

								i++;
							}

							sbJs.Append(GetJsonJS(sbHtml.ToString()));
							sbJs.Append(@""",""js"":""");
							sbJs.Append(@"$('#MaintenanceItems').text('" + vehicle.Maintenances.Count + @"');");
							sbJs.Append(@"$('#MaintenanceAmount').text('" + totalAmount.ToString("0.##") + @"');");
							sbJs.Append(@"""}");
						}
						else
						{
							sbJs.Append("{\"status\":\"ok\",\"html\":\"\",\"js\":\"");
							sbJs.Append(@"$('#MaintenanceContent').hide();");
							sbJs.Append(@"$('#MaintenanceEmpty').show();");
							sbJs.Append(@"$('#MaintenanceItems').text('0');");
							sbJs.Append(@"$('#MaintenanceAmount').text('0');");
							sbJs.Append(@"$('#MaintenanceTotalSale').text('0.0');");
							sbJs.Append(@"""}");
						}
						
						return sbJs.ToString();
					}

					// Todo

					else if (function == "TodoEdit")
					{
						// The id is read with no presence check, unlike the other edit branches.
						string action = GetStringValue("action", q);

						// Get Id
						
						int Id = GetIntValue("id", q);
						
						// Save and Delete
						
						Todo todo = null;
						if (action == "save")
						{
							todo = new Todo();
							todo.Date = GetDateTimeValue ("TodoDate", q);
							todo.Title = GetStringValue("Title", q);
							todo.Location = GetStringValue("Location", q);
							todo.Note = GetStringValue("Note", q);
							// Title is required. The same id rules apply: -1 or an id past the end
							// adds a new to-do.
							if (todo.Title == "") return "{\"status\":\"failed\"}";		// Must input title
							
							if (Id != -1)
							{
								Todo editedTodo = null;
								if (Id < Todos.items.Count()) editedTodo = Todos.items[Id];
								
								if (editedTodo == null) Todos.items.Add(todo);
								else
								{
									editedTodo.Date = todo.Date;
									editedTodo.Title = todo.Title;
									editedTodo.Location = todo.Location;
									editedTodo.Note = todo.Note;
								}
							}
							else if (todo.Title != "") Todos.items.Add(todo);
						}
						else if (action == "delete")
						{
							if (Id < Todos.items.Count()) Todos.items.RemoveAt(Id);
						}

						// To-dos are sorted oldest first, unlike the other lists, which are newest
						// first.
						Todos.items = Todos.items.OrderBy (i => i.Date).ToList ();
						Todos.Save();
						
						bReload = true;
					}
					else if (function == "TodoListing")
					{
						// This reply's "js" is always empty. With no items the "html" is empty as
						// well.
						StringBuilder sbJs = new StringBuilder();
						if (Todos.items.Count > 0)
						{
							sbJs.Append("{\"status\":\"ok\",\"html\":\"");

							StringBuilder sbHtml = new StringBuilder();
							
							int i = 0;
							foreach (Todo todo in Todos.items) 
							{
								sbHtml.Append(@"<li id=""" + i + @"""><span class=""dateBlock"">");
								sbHtml.Append(@"<h4>" + todo.Date.Day + @"</h4>");
								sbHtml.Append(@"<small><strong>" + GetMonth(todo.Date) + @"</strong> " + todo.Date.Year + @"</small></span>");
								sbHtml.Append(@"<h3>" + HttpUtility.HtmlEncode(todo.Title) + @"</h3>");
								sbHtml.Append(@"<p>" + HttpUtility.HtmlEncode(todo.Location) + @"</p>");
								sbHtml.Append(@"</li>");
								
								i++;
							}

							sbJs.Append(GetJsonJS(sbHtml.ToString()));
							sbJs.Append(@""",""js"":""");
							sbJs.Append(@"""}");
						}
						else
						{
							sbJs.Append("{\"status\":\"ok\",\"html\":\"\",\"js\":\"");
							sbJs.Append(@"""}");
						}
						
						return sbJs.ToString();
					}

					// Reports

					else if (function == "Reports")
					{
						// A report covers one vehicle and the calendar month of `ReportDate`. An
						// unknown plate leaves every total at zero.
						string LicensePlate = GetStringValue("LicensePlate", q);
						DateTime ReportDate = GetDateTimeValue("ReportDate", q);

						Vehicle vehicle = null;
						foreach (Vehicle v in Vehicles.items)
							if (v.LicensePlate == LicensePlate)
							{
								vehicle = v;
								break;
							}

						StringBuilder sbJs = new StringBuilder();

						decimal totalFuelExpense = 0m;
						decimal totalMaintenanceExpense = 0m;

						decimal totalParkingExpense = 0m;
						decimal totalTollExpense = 0m;
						decimal totalWashExpense = 0m;
						decimal totalDecorationExpense = 0m;
						decimal totalInspectionExpense = 0m;
						decimal totalInsuranceExpense = 0m;
						decimal totalLicenseFeeExpense = 0m;
						decimal totalFineExpense = 0m;
						decimal totalMiscExpense = 0m;

						decimal totalExpense = 0m;

						double totalFuelLitre = 0;
						
						double totalDistance = 0;
						double firstOdometer = 0;
						double lastOdometer = 0;

						double kmperlitre = 0d;
						decimal pricePerKm = 0m;
						decimal pricePerLitre = 0m;

						if (vehicle != null) 
						{
							// The month's fuel entries come newest first. The first parsed
							// odometer becomes `lastOdometer`, and each later one overwrites
							// `firstOdometer`, which ends as the oldest. Readings 1500, 1200, 1000
							// give 1500 and 1000.
							List<FuelConsumption> fuelConsumptions = (from i in vehicle.FuelConsumptions orderby i.Date descending 
							                                          where i.Date.Year == ReportDate.Year && i.Date.Month == ReportDate.Month select i).ToList();

							foreach (FuelConsumption fuelConsumption in fuelConsumptions) 
							{
								decimal price = 0m;
								if (decimal.TryParse(fuelConsumption.TotalSale, out price)) totalFuelExpense += price;

								double litre = 0d;
								if (double.TryParse(fuelConsumption.Amount, out litre)) totalFuelLitre += litre;

								double odometer = 0;
								if (double.TryParse(fuelConsumption.Odometer, out odometer)) 
								{
									// A reading of 0 in first position leaves `lastOdometer`
									// unset, so the next reading takes that place.
									if (lastOdometer == 0) lastOdometer = odometer;
									else firstOdometer = odometer;
								}
							}

							List<Expense> expenses = (from i in vehicle.Expenses orderby i.Date descending 
							                          where i.Date.Year == ReportDate.Year && i.Date.Month == ReportDate.Month select i).ToList();

							foreach (Expense expense in expenses) 
							{
								decimal price = 0m;
								if (decimal.TryParse(expense.Amount, out price)) 
								{
									// Each known category goes to its own total. Every parsed
									// amount, known category or not, also goes into
									// `totalExpense`.
									if (expense.Category == "Parking") totalParkingExpense += price;
									else if (expense.Category == "Toll") totalTollExpense += price;
									else if (expense.Category == "Wash") totalWashExpense += price;
									else if (expense.Category == "Decoration") totalDecorationExpense += price;
									else if (expense.Category == "Inspection") totalInspectionExpense += price;
									else if (expense.Category == "Insurance") totalInsuranceExpense += price;
									else if (expense.Category == "LicenseFee") totalLicenseFeeExpense += price;
									else if (expense.Category == "Fine") totalFineExpense += price;
									else if (expense.Category == "Misc") totalMiscExpense += price;

									totalExpense += price;
								}
							}

							List<Maintenance> maintenances = (from i in vehicle.Maintenances orderby i.Date descending 
							                                  where i.Date.Year == ReportDate.Year && i.Date.Month == ReportDate.Month select i).ToList();

							foreach (Maintenance maintenance in maintenances) 
							{
								decimal price = 0m;
								if (decimal.TryParse(maintenance.Amount, out price)) totalMaintenanceExpense += price;
							}

							// At least two odometer readings are needed. A drop in readings gives
							// 0 rather than a negative distance.
							if (lastOdometer != 0 && firstOdometer != 0) totalDistance = Math.Max(lastOdometer - firstOdometer, 0);

							// Total expense is fuel, plus all categorised expenses, plus
							// maintenance.
							totalExpense = totalFuelExpense + totalExpense + totalMaintenanceExpense;

							// Derived averages are computed only when their divisor is positive.
							// Distance 500, 40 litres and fuel cost 60 give 12.5 per litre, 0.12
							// per unit of distance and 1.5 per litre.
							if (totalDistance > 0 && totalFuelLitre > 0) kmperlitre = totalDistance / totalFuelLitre;

							if (totalFuelExpense > 0m && totalDistance > 0) pricePerKm = totalFuelExpense / (decimal)totalDistance;
							if (totalFuelExpense > 0m && totalFuelLitre > 0) pricePerLitre = totalFuelExpense / (decimal)totalFuelLitre;
						}

						sbJs.Append("{\"status\":\"ok\",\"html\":\"");
						sbJs.Append(@""",""js"":""");
						// Money totals use the default decimal `ToString`, while the derived
						// figures use "0.##" or "--" when missing.
						sbJs.Append("$('#ReportsFuelExpense').text('" + totalFuelExpense + "');");
						sbJs.Append("$('#ReportsMaintenanceExpense').text('" + totalMaintenanceExpense + "');");
						sbJs.Append("$('#ReportsExpenseParking').text('" + totalParkingExpense + "');");
						sbJs.Append("$('#ReportsExpenseToll').text('" + totalTollExpense + "');");
						sbJs.Append("$('#ReportsExpenseWash').text('" + totalWashExpense + "');");
						sbJs.Append("$('#ReportsExpenseDecoration').text('" + totalDecorationExpense + "');");
						sbJs.Append("$('#ReportsExpenseInspection').text('" + totalInspectionExpense + "');");
						sbJs.Append("$('#ReportsExpenseInsurance').text('" + totalInsuranceExpense + "');");
						sbJs.Append("$('#ReportsExpenseLicenseFee').text('" + totalLicenseFeeExpense + "');");
						sbJs.Append("$('#ReportsExpenseFine').text('" + totalFineExpense + "');");
						sbJs.Append("$('#ReportsExpenseMisc').text('" + totalMiscExpense + "');");
						sbJs.Append("$('#ReportsTotalExpense').text('" + totalExpense + "');");
						sbJs.Append("$('#ReportsTotalFuelExpense').text('" + totalFuelExpense + "');");
						sbJs.Append("$('#ReportsTotalFuelAmount').text('" + totalFuelLitre.ToString("0.##") + "');");
						sbJs.Append("$('#ReportsTotalDistanceDriven').text('" + ((totalDistance > 0) ? totalDistance.ToString("0.##") : "--") + "');");
						sbJs.Append("$('#ReportsAvgKMPerL').text('" + ((kmperlitre > 0) ? kmperlitre.ToString("0.##") : "--") + "');");
						sbJs.Append("$('#ReportsAvgCostPerKM').text('" + ((pricePerKm > 0m) ? pricePerKm.ToString("0.##") : "--") + "');");
						sbJs.Append("$('#ReportsAvgCostPerL').text('" + pricePerLitre.ToString("0.##") + "');");
						sbJs.Append(@"""}");

						return sbJs.ToString();
					}

					// Show usage, promotions, or events within running text

					else if (function == "RunningText")
					{
						try 
						{
							// The "pelledor" app id uses a different path. Both paths send the
							// real-time fuel price setting as on or off.
							string Url = "/RunningText?RealTimeFuelPrice=" + ((App.Settings as DriversAppSettings).RealTimeFuelPrice ? "on" : "off");
							if (App.AppId == "pelledor") Url = "/PelleDor/RunningText" + "?RealTimeFuelPrice=" + ((App.Settings as DriversAppSettings).RealTimeFuelPrice ? "on" : "off");
							HttpWebRequest req = (HttpWebRequest)HttpWebRequest.Create(App.GetApiUrl(Url));
							req.Timeout = Api.HttpWebRequestTimeout;
							req.AutomaticDecompression = DecompressionMethods.Deflate | DecompressionMethods.GZip;

							using (HttpWebResponse Response = (HttpWebResponse)req.GetResponse()) 
							{
								using (StreamReader sr = new StreamReader(Response.GetResponseStream())) 
								{
									JsonValue j = JsonValue.Load(sr);

									// Any failure, including a missing "RunningText", falls back
									// to {"status":"ok"} with no html.
									string text = (string)j["RunningText"];

									StringBuilder sbJs = new StringBuilder();
									sbJs.Append("{\"status\":\"ok\",\"html\":\"");
									sbJs.Append(GetJsonJS(text));
									sbJs.Append("\"}");

									return sbJs.ToString();
								}
							}
						} 
						catch {}	

						return "{\"status\":\"ok\"}";
					}

					// Find place

					else if (function == "Place")
					{
						// Turns a row of a cached listing into an action script. The row is found
						// by the number in its id.
						string action = GetStringValue("action", q);
						string listingId = GetStringValue("id", q);

						List<Place> list = null;
						string type = GetStringValue("type", q);
						// Only "Nearby" and "GasStations" pick a list. Any other type answers "ok"
						// with no script.
						if (type == "Nearby") list = NearbyPlaces;
						else if (type == "GasStations") list = GasStations;

						double Lat = 0, Lng = 0;
						GetCurrentLocation(ref Lat, ref Lng);

						int index = -1;
						// Non-digit characters other than the dot are removed from the id, so a
						// nearby row id such as "3rspud" becomes 3.
						int.TryParse(Regex.Replace(listingId, "[^0-9.]", ""), out index);
						if (list == null || index < 0 || index >= list.Count) return "{\"status\":\"ok\"}";

						StringBuilder sbJs = new StringBuilder();
						sbJs.Append("{\"status\":\"ok\",\"html\":\"");

						StringBuilder sb = new StringBuilder();
						// The same lock is held by the fetch branches while they refill the list,
						// so the indexed place cannot be swapped out during this read.
						lock(list)
						{
							Place place = list[index];

							// Each action becomes one script call. The place's coordinates, phone
							// or URL are inserted directly into it.
							if (action == "Route") sb.Append(@"Route('', '" + LatLng(place.Lat, place.Lng) + "');");
							else if (action == "StreetView") sb.Append(@"UI('StreetView', '" + LatLng(place.Lat, place.Lng) + "');");
							else if (action == "Call") sb.Append(@"Telephone('" + place.Phone + "');");
							else if (action == "Url") sb.Append(@"Url('" + place.Url + "');");
							else if (action == "Details")
							{
								// Display Place/<name> HTML.

								if (place.Details.StartsWith("/")) sb.Append(@"UI('" + place.Details + "');");
								else
								{
									string ll = LatLng (place.Lat, place.Lng);
									string myll = LatLng (Lat, Lng);

									string units = "";
									// Only `USCustomary` adds "units=US". Imperial and Metric add
									// nothing.
									if ((App.Settings as DriversAppSettings).Units == DriversAppSettings.MeasurementUnits.USCustomary) units = "&units=US";

									string subtype = place.Subtype;
									if (place.Subtype == "76") subtype = "seventysix";

									// Create Icon

									string myIcon = "&icon=marker";
									string myIconStyle = "";

									if (Icons.ContainsKey((subtype.ToLower() + " " + place.Type.ToLower())))
									{
										IconStyle icon = Icons[subtype.ToLower() + " " + place.Type.ToLower()];
										// The icon class is URL-encoded as UTF-8. Only the
										// type-only match below also turns "+" into "%20".
										myIcon = "&icon=" + HttpUtility.UrlEncode(icon.Class, Encoding.UTF8);
									}
									else if (Icons.ContainsKey(place.Type.ToLower()))
									{
										IconStyle icon = Icons[place.Type.ToLower()];
										myIcon = "&icon=" + HttpUtility.UrlEncode(icon.Class, Encoding.UTF8).Replace("+", "%20");
									}

									sb.Append(@"UI('/Api/UI/Place/Details?ll=" + ll + @"&myll=" + myll + units + myIcon + myIconStyle + @"');");
								}
							}
						}
						sbJs.Append(@""",""js"":""");
						// The action script goes in "js" and "html" is left empty.
						sbJs.Append(GetJsonJS(sb.ToString()));
						sbJs.Append("\"}");

						return sbJs.ToString();
					}

					// Do voting

					else if (function == "Vote")
					{
						string type = GetStringValue("type", q);

						StringBuilder sbJs = new StringBuilder();
						sbJs.Append("{\"status\":\"ok\",\"html\":\"");

						StringBuilder sb = new StringBuilder();

						if (type == "Place")
						{
							string ll = GetStringValue("ll", q);
							int option = GetIntValue("option", q);

							// The vote is sent without awaiting the reply, with `ll` and option in
							// the URL unencoded. The reply is always "ok" with empty fields.
							HttpWebRequestAsync("/Vote/Place?ll=" + ll + "&option=" + option, "");
						}

						sbJs.Append(@""",""js"":""");
						sbJs.Append(GetJsonJS(sb.ToString()));
						sbJs.Append("\"}");

						return sbJs.ToString();
					}

					// Handler for Nearby listing

					else if (function == "Nearby")
					{
						// A `force` of 1 always refetches. A `force` above 0 is also passed on as
						// 1 to the page's listing function.
						string type = GetStringValue("type", q);
						int force = GetIntValue("force", q);

						double Lat = 0, Lng = 0;

						StringBuilder sbJs = new StringBuilder();
						sbJs.Append("{\"status\":\"ok\",\"html\":\"");

						StringBuilder sb = new StringBuilder();

						// If user turns off location services, stop filling the listing again until user chooses to reload
						if ((App.Settings as DriversAppSettings).SearchNearby)
						{
							// When nearby search is off, the coordinates stay 0 and the
							// location-off row is shown.
							GetCurrentLocation(ref Lat, ref Lng);		
						}
						// A 0 in either coordinate counts as having no location.
						if (Lat == 0 || Lng == 0)
						{
							sb.Append(@"<li class=""listingNoInfoBtn""><span class=""dateBlock IconNoLocation""></span><span class=""listingNoInfo"">" + t("STR_LOCATION_SERVICES") + @" <strong>" + t("STR_OFF") + @"</strong></span></li>");
							
							sbJs.Append(GetJsonJS(sb.ToString())); 
							sbJs.Append("\",\"js\":\"");
							// The script passes the reply's html (`j.html`) and the 1 or 0 flag to
							// `SetNearbyListing`.
							sbJs.Append(@"SetNearbyListing(j.html, " + ((force > 0) ? "1" : "0") + @");");
							sbJs.Append("\"}");
							
							return sbJs.ToString();
						}

						int count = 0;
						// Without force, a refetch happens only after moving more than 0.01 miles
						// (about 16 m) from the last successful fetch. Otherwise the reply is a
						// bare "ok" and the page keeps its listing.
						if ((force == 1) || (GPS.Distance(Lat, Lng, LatitudeLast, LongitudeLast, DistanceType.Miles) > 0.01))
						{
							if (force == 1) 
							{
								lock(NearbyPlaces)
								{
									// A forced refresh empties the cache first, so a failed fetch
									// leaves nothing behind and the retry row can show.
									NearbyPlaces.Clear();
								}
							}

							try 
							{
								HttpWebRequest req = (HttpWebRequest)HttpWebRequest.Create(App.GetApiUrl("/Nearby?ll="+LatLng(Lat,Lng)+"&type="+type));
								req.Timeout = Api.HttpWebRequestTimeout;
								req.AutomaticDecompression = DecompressionMethods.Deflate | DecompressionMethods.GZip;

								using (HttpWebResponse Response = (HttpWebResponse)req.GetResponse()) 
								{
									using (StreamReader sr = new StreamReader(Response.GetResponseStream())) 
									{
										JsonValue j = JsonValue.Load(sr);
										
										JsonValue list = j["Places"];

										lock (NearbyPlaces)
										{
											// The cache is refilled under the same lock the
											// "Place" branch takes, so row numbers and list
											// positions change together.
											NearbyPlaces.Clear();

											foreach (JsonObject item in (JsonArray)list) 
											{
			                                    Place place = new Place ();
												place.Type = GetJsonString ("Type", item);
												place.Subtype = GetJsonString ("Subtype", item);
                                                place.Lat = GetJsonDouble ("Lat", item);
												place.Lng = GetJsonDouble ("Lng", item);
												place.Phone = GetJsonString ("Phone", item);
												place.Url = GetJsonString ("Url", item);
												place.Title = GetJsonString ("Title", item);
												place.Subtitle = GetJsonString ("Subtitle", item);
												place.Ui = GetJsonString ("Ui", item);
												place.Details = GetJsonString ("Details", item);
												place.Html = GetJsonString ("Html", item);
                                                place.VoteYes = GetJsonInt ("VoteYes", item);
                                                place.VoteNo = GetJsonInt ("VoteNo", item);

												string subtype = place.Subtype;
												if (place.Subtype == "76") subtype = "seventysix";

												// Create Icon

												IconStyle icon = Icons[""];
												// Custom places add their own HTML verbatim and are
												// counted in `count` so they do not count as
												// results. They still take a list position.
												if (place.Type == "custom")
												{
                                                    count++;

													sb.Append (place.Html);
													NearbyPlaces.Add(place);

													continue;
												}
												else
												{
													if (Icons.ContainsKey((subtype.ToLower() + " " + place.Type.ToLower()))) icon = Icons[subtype.ToLower() + " " + place.Type.ToLower()];
													else if (Icons.ContainsKey(place.Type.ToLower())) icon = Icons[place.Type.ToLower()];
												}

												// The id starts with the place's position in
												// `NearbyPlaces`, which counts custom entries too.
												// It then adds "rs", "p" if there is a phone, "u" if
												// there is a URL, and "d". The fourth entry with a
												// phone gives "3rspd".
												string listingId = NearbyPlaces.Count + "rs";	// (r)esult, (s)earch
												if (place.Phone != "") listingId += "p";		// phone no.
												if (place.Url != "") listingId += "u";			// has url
												listingId += "d";								// (d)rive

                                                double distanceToCenter = GPS.Distance(Lat, Lng, place.Lat, place.Lng, DistanceType.Kilometers);
                                                string Meter = String.Format("{0:0.0}", Math.Truncate(KmMiles(distanceToCenter) * 10) / 10);
                                                string MeterTitle = t("STR_KM_MILE");
                                                // With metric units under 1 km, the distance is
                                                // scaled to metres, passed through `KmMiles` again,
                                                // and shown with no decimals. For example 0.42 km
                                                // gives 420.
                                                if ((App.Settings as DriversAppSettings).Units == DriversAppSettings.MeasurementUnits.Metric && distanceToCenter < 1)
                                                {
                                                    distanceToCenter = distanceToCenter * 1000;
                                                    Meter = String.Format("{0:0}", Math.Truncate(KmMiles(distanceToCenter) * 10) / 10);
                                                    MeterTitle = t("STR_M");
                                                }

												int voteLeft = 0;
												int voteRight = 0;

                                                if (place.VoteYes > 0) 
												{
													voteLeft = (int)(((double)place.VoteYes / (double)(place.VoteYes + place.VoteNo)) * 100);
													voteRight = 100 - voteLeft;
												}
                                                else if (place.VoteNo > 0)
												{
													voteRight = (int)(((double)place.VoteNo / (double)(place.VoteNo + place.VoteYes)) * 100);
													voteLeft = 100 - voteRight;
												}
												else
												{
													voteLeft = voteRight = 50;
												}

												sb.Append(@"<li id=""" + listingId + @""">");
												
												sb.Append(@"<span class=""adjacentIconBlock " + icon.Class + @"""></span>");
												// Ampersands are removed from the title before HTML
												// encoding.
												sb.Append(@"<h3>" + HttpUtility.HtmlEncode(place.Title.Replace("&","")) + @"</h3>");
												sb.Append(@"<p>" + HttpUtility.HtmlEncode(place.Subtitle) + @"</p>");
												sb.Append(@"<small class=""meterIndicator"">" + Meter + @" <span>" + MeterTitle + @"</span></small>");
												sb.Append(@"<span class=""listingRatingPercentageBar""><span id=""Place_Vote_" + place.LatLng ().Replace(",", "_").Replace("-", "_").Replace(".", "_") + @""" style=""height: " + voteLeft + @"%;"" class=""correct""></span></span>");
								
												sb.Append(@"</li>");

												NearbyPlaces.Add(place);
											}

											// The last position is updated only after a full
											// successful parse. A failed fetch keeps the old one,
											// so the next request tries again.
											LatitudeLast = Lat;
											LongitudeLast = Lng;
										} 
									}
								}

								// Any exception, not only a timeout, sets the flag. It keeps its
								// value between requests.
								bConnectionTimeout = false;
							} 
							catch (Exception) 
							{
								bConnectionTimeout = true;	
							}
						}
						else
						{
							return "{\"status\":\"ok\"}";
						}

						// Custom entries are subtracted, so a list with only custom rows still
						// gets a status row. The retry row appears only on a forced failed fetch,
						// and the "0 places" row appears otherwise.
						if (bConnectionTimeout && force == 1 && NearbyPlaces.Count - count == 0)
						{
							sb.Append(@"<li class=""listingNoInfoBtn""><span class=""dateBlock IconNoConnection""></span><span class=""listingNoInfo"">" + t("STR_NO_INTERNET") + @" <strong>" + t("STR_RETRY") + @"</strong></span></li>");
						}
						else if (NearbyPlaces.Count - count == 0)
						{
							sb.Append(@"<li><span class=""dateBlock IconNoEntry""></span><span class=""listingNoInfo"">" + t("STR_PLACES_NEARBY") + @" <strong>0</strong></span></li>");
						}
						
						sbJs.Append(GetJsonJS(sb.ToString()));
						sbJs.Append("\",\"js\":\"");
						sbJs.Append(@"SetNearbyListing(j.html, " + ((force > 0) ? "1" : "0") + @");");
						sbJs.Append("\"}");
						
						return sbJs.ToString();
					}
				}

				// The base handler runs only when no branch set `bReload`. Its non-empty answer is
				// returned as-is.
				if (!bReload)
				{
					string str = BaseHandleRequest (url, q);
					if (str != "") return str;
				}
			}
			catch
			{
				// A failure anywhere above, in any branch, gives this status.
				return "{\"status\":\"failed\"}";
			}

			// "ok" confirms a state change. An empty string tells the caller that nothing handled
			// the request.
			if (bReload) return "{\"status\":\"ok\"}";
			else return "";
		}

		/// <summary>
		/// Escapes text to sit inside a quoted script string ('...') that is itself inside a JSON
		/// string.
		/// </summary>
		string GetJsonJSString(string text)
		{
			// Backslashes are doubled before quotes are escaped, so the backslashes added for
			// quotes are not doubled again. For example O'Neil becomes O\'Neil, and `GetJsonJS`
			// then escapes the result for the JSON layer.
			return GetJsonJS(text.Replace("\\", "\\\\").Replace("'", "\\'"));
		}

		#endregion
	}

	#endregion
}
