/*
 * Part of the main activity, plus two background services that raise parking alerts.
 * StopParkingAssistant acts only when the shared App.Settings hold a CarPark or Meter session: it
 * cancels the alarms that target both services, resets the parking type to None, saves, and backs
 * the settings up to the server when a user is set. The alert service reports the minutes left
 * until ExpireDate, while the notification service always reports expiry. The remaining types are
 * plain holders for places, fuel prices and offences, and an adapter that routes Facebook SDK
 * callbacks to C# delegates.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.Graphics;
using Android.Locations;
using Android.Webkit;
using System.Json;
using System.Web;
using System.Security.Cryptography;
using Xamarin.Facebook;

namespace beldaLix
{
	public partial class MyAppActivity : iActivity
	{
		#region Nearby
		public List<Place> NearbyPlaces = new List<Place>();
		#endregion

		#region Fuel
		public List<Place> GasStations = new List<Place>();
		#endregion

		public string Type = "";
		public string Subtype = "";

		#region Snapshot
		public class PelleDorSettings: DriversAppSettings {
			public List<string> TrafficSnapshotImageBookmarks = new List<string>();
		}
		#endregion

		#region Facebook
		void Fb() {
					FacebookLogin();

		}

		/// <summary>
		/// Bridges the Java IFacebookCallback interface to assignable C# delegates. Each handler is
		/// copied to a local before the null check, so a handler cleared between the check and the
		/// call cannot be invoked as null.
		/// </summary>
		class FacebookCallback<TResult> : Java.Lang.Object, IFacebookCallback where TResult : Java.Lang.Object
		{
			public Action HandleCancel { get; set; }
			public Action<FacebookException> HandleError { get; set; }
			public Action<TResult> HandleSuccess { get; set; }

			public void OnCancel()
			{
				var handleCancel = HandleCancel;
				if (handleCancel != null) { handleCancel(); }
			}

			public void OnError(FacebookException error)
			{
				var handleError = HandleError;
				if (handleError != null) { handleError(error); }
			}

			public void OnSuccess(Java.Lang.Object result)
			{
				var handleSuccess = HandleSuccess;
				// The SDK passes a Java peer object, so it is converted with JavaCast rather than
				// a C# cast before it reaches the typed handler.
				if (handleSuccess != null) { handleSuccess(result.JavaCast<TResult>()); }
			}
		}
		#endregion

		#region Fuel
		/// <summary>
		/// One price per brand, each defaulting to zero until assigned.
		/// </summary>
		public class FuelPrice {
			public decimal Sinopec = 0.0m;
			public decimal Esso = 0.0m;
			public decimal PetroChina = 0.0m;
			public decimal Shell = 0.0m;
			public decimal Caltex = 0.0m;
		}
		#endregion

		#region Offences
		public class TrafficOffence: PointSystem {
			public string Transaction = "";
			public string FixedPenalty = "";
			public string Road = "";
			public string Code = "";
			public string Officer = "";
			public string Unit = "";
		}
		#endregion

		#region ParkingAssistant
		void StopParkingAssistant()
		{
			// For any other parking type nothing is cancelled and the settings stay as they are.
			if(((DriversAppSettings)App.Settings).ParkingAssistant.Parking == DriversAppSettings.ParkingAssistantSettings.ParkingType.CarPark ||
			   ((DriversAppSettings)App.Settings).ParkingAssistant.Parking == DriversAppSettings.ParkingAssistantSettings.ParkingType.Meter)
			{
				var alarmManager = GetSystemService(Context.AlarmService) as AlarmManager;
						
				var intent = new Intent(this, typeof(ParkingAssistantAlertService));
				// AlarmManager.Cancel matches alarms by an equal Intent and request code, so a
				// fresh Intent for the same service with code 0 removes an alarm set that way.
				alarmManager.Cancel(PendingIntent.GetService(this, 0, intent, PendingIntentFlags.CancelCurrent));
							
				intent = new Intent(this, typeof(ParkingAssistantNotificationService));
				alarmManager.Cancel(PendingIntent.GetService(this, 0, intent, PendingIntentFlags.CancelCurrent));		

				((DriversAppSettings)App.Settings).ParkingAssistant.Parking = DriversAppSettings.ParkingAssistantSettings.ParkingType.None;
				// Saved right after the reset, so the stored settings show no active parking
				// session.
				App.Settings.Save();
	
				// An empty user skips the backup. Otherwise the settings are sent as XML in a
				// URL-encoded form field named xml.
				if(App.User != "") { HttpWebRequestAsync("/Api/Data/Backup?type=Settings", "xml=" + HttpUtility.UrlEncode(App.Settings.ToXml())); }
			}					
		}
		#endregion
	}

	[Service]
	public class ParkingAssistantAlertService : IntentService
	{
		/// <summary>
		/// Created during construction, so it is bound to the looper of the thread that builds the
		/// service. OnHandleIntent runs on a worker thread, and posting moves the notification work
		/// onto that looper.
		/// </summary>
		Android.OS.Handler handler = new Android.OS.Handler();

		protected override void OnHandleIntent(Intent intent)
		{ 
			handler.Post(() => {
			
			// Adding 0.5 before the int cast rounds to the nearest minute for non-negative spans,
			// e.g. 4 min 40 s gives 5; anything under 30 s, or past the expiry, gives 0 or less,
			// which shows the expired text instead.
			int carParkAlertTime = (int)((((DriversAppSettings)App.Settings).ParkingAssistant.ExpireDate - System.DateTime.Now).TotalMinutes + 0.5);
			
			string title = App.lang.GetString("STR_PARKING_ALERT");
			string text  = string.Format(App.lang.GetString("STR_PARKING_EXPIRING_TIME"), carParkAlertTime);	
			if(carParkAlertTime <= 0) { text = App.lang.GetString("STR_PARKING_EXPIRED"); }
			
			var resultIntent = new Intent(this, typeof(MyAppActivity));
			resultIntent.AddFlags(ActivityFlags.NewTask | ActivityFlags.SingleTop);
			// CancelCurrent replaces any earlier pending intent with request code 0 for this
			// activity Intent.
			var pendingIntent = PendingIntent.GetActivity(this, 0, resultIntent, PendingIntentFlags.CancelCurrent);
			
			var builder = new Notification.Builder(this)
				.SetContentIntent(pendingIntent)
				.SetContentTitle(title)
				.SetContentText(text)
				.SetDefaults(NotificationDefaults.Sound | NotificationDefaults.Vibrate)
				.SetSmallIcon(Resource.Drawable.icon);
			
			var notification = builder.Build();
			// Android reads the array as alternating off and on times in milliseconds: wait 100,
			// vibrate 200, wait 300, and so on, ending with 1000 on.
			notification.Vibrate = new long[] { 100, 200, 300, 400, 500, 600, 700, 800, 900, 1000 };
			notification.LedOnMS = 1000;
			notification.LedOffMS = 2000;
			// Insistent repeats the sound and vibration until the user responds, and AutoCancel
			// removes the notification when it is tapped. The LED blinks 1 s on and 2 s off.
			notification.Flags = NotificationFlags.ShowLights | NotificationFlags.Insistent | NotificationFlags.AutoCancel;
		
			var manager = GetSystemService(Context.NotificationService) as NotificationManager;
			// Id 0 makes a later alert replace this one, while the expiry notification uses id 1,
			// so both can show at once.
			manager.Notify(0, notification);				
			});
		}
	}

	[Service]
	public class ParkingAssistantNotificationService : IntentService
	{
		Android.OS.Handler handler = new Android.OS.Handler();

		protected override void OnHandleIntent(Intent intent)
		{ 
			handler.Post(() => {
			
			string title = App.lang.GetString("STR_PARKING_ALERT");
			// No time is calculated here, so the text always says the parking has expired.
			string text  = App.lang.GetString("STR_PARKING_EXPIRED");	
			
			var resultIntent = new Intent(this, typeof(MyAppActivity));
			resultIntent.AddFlags(ActivityFlags.NewTask | ActivityFlags.SingleTop);
			var pendingIntent = PendingIntent.GetActivity(this, 0, resultIntent, PendingIntentFlags.CancelCurrent);
			
			var builder = new Notification.Builder(this)
				.SetContentIntent(pendingIntent)
				.SetContentTitle(title)
				.SetContentText(text)
				.SetDefaults(NotificationDefaults.Sound | NotificationDefaults.Vibrate)
				.SetSmallIcon(Resource.Drawable.icon);
			
			var notification = builder.Build();
			notification.Vibrate = new long[] { 100, 200, 300, 400, 500, 600, 700, 800, 900, 1000 };
			notification.LedOnMS = 1000;
			notification.LedOffMS = 2000;
			notification.Flags = NotificationFlags.ShowLights | NotificationFlags.Insistent | NotificationFlags.AutoCancel;
		
			var manager = GetSystemService(Context.NotificationService) as NotificationManager;
			// Id 1 keeps this separate from the countdown alert posted with id 0.
			manager.Notify(1, notification);				
			});
		}
	}
}
