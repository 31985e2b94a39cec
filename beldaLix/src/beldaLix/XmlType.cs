/*
 * Stores app settings and account state as XML files in isolated storage, sends form-encoded POST
 * requests to a web API, and keeps app-wide static state. Each Table subclass comes from Load,
 * which deserializes an existing file, or else creates, saves and returns a new instance of the
 * requested type. Save serializes again using the stored Type and Filename, so both must be set;
 * Load and LoadXml set them. App keeps Status and Settings, and its properties read and write
 * through them, returning "" while they are unset. Api.Query builds its URL with App.GetApiUrl and
 * passes the response reader to a callback whose bool becomes the result.
 */
using System;
using System.IO.IsolatedStorage;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using System.Collections.Generic;
using System.Net;
using System.Text;

namespace beldaLix
{
	public class XmlType
	{
		/// <summary>
		/// The serializer is built from the runtime type, so subclass fields are written. Fields
		/// marked XmlIgnore are left out.
		/// </summary>
		public string ToXml()
		{
			StringWriter st = new StringWriter ();
			XmlSerializer serializer = new XmlSerializer (this.GetType ());
			serializer.Serialize (st, this);
			return st.ToString ();
		}
	}
	public class Table : XmlType
	{
		/// <summary>
		/// When this is false, every table's Save writes nothing and still reports success.
		/// </summary>
		[XmlIgnore]
		public static bool SaveToFile = true;

		/// <summary>
		/// Save builds its serializer from this type, not from the declared class. It is XmlIgnore,
		/// so Load and LoadXml have to set it again after deserializing.
		/// </summary>
		[XmlIgnore]
		public Type Type = typeof(Table);
		[XmlIgnore]
		public string Filename = "";
		public string Version = "";

		/// <summary>
		/// Parses a string rather than storage, with DTDs prohibited and no resolver, so external
		/// entities are not fetched. Any failure, such as malformed XML or a result that is not a
		/// Table, returns null. The filename is only recorded for a later Save.
		/// </summary>
		public static Table LoadXml(string filename, string data, Type type)
		{
			using (TextReader reader = new StringReader (data))
			{
				try
				{
					using (XmlReader xmlReader = XmlReader.Create (reader, new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null }))
					{
						var table = (Table)(new XmlSerializer (type)).Deserialize (xmlReader);
						table.Type = type;
						table.Filename = filename;
						return table;
					}
				}
				catch
				{
				}
			}
			return null;
		}

		public static Table Load(string filename, Type type)
		{
			bool exists = false;
			return Table.Load (filename, type, ref exists);
		}

		/// <summary>
		/// If the file is missing or cannot be deserialized, a new instance of type is created with
		/// its parameterless constructor, saved (this overwrites an unreadable file) and returned
		/// with exists set to false. The type must derive from Table, or the cast throws.
		/// </summary>
		public static Table Load(string filename, Type type, ref bool exists)
		{
			using (IsolatedStorageFile storage = IsolatedStorageFile.GetUserStoreForApplication ())
			{
				if (storage.FileExists (filename))
				{
					try
					{
						using (StreamReader reader = new StreamReader (storage.OpenFile (filename, FileMode.Open)))
						{
							var table = (Table)(new XmlSerializer (type)).Deserialize (reader);
							table.Type = type;
							table.Filename = filename;
							exists = true;
							return table;
						}
					}
					catch
					{
					}
				}
			}
			Table newTable = (Table)Activator.CreateInstance(type);
			newTable.Type = type;
			newTable.Filename = filename;
			newTable.Save ();
			exists = false;
			return newTable;
		}

		/// <summary>
		/// Returns true without writing when SaveToFile is off. Returns false when Saving() vetoes
		/// the save or any storage or serialization error occurs.
		/// </summary>
		public virtual bool Save()
		{
			if (!Table.SaveToFile)
				return true;
			if (!Saving ())
				return false;
			using (IsolatedStorageFile storage = IsolatedStorageFile.GetUserStoreForApplication ())
			{
				try
				{
					// OpenOrCreate does not truncate the file. Without this delete, a shorter
					// document written over a longer one would keep the old trailing bytes and
					// leave invalid XML.
					if (storage.FileExists (Filename))
						storage.DeleteFile (Filename);
					using (TextWriter writer = new StreamWriter (storage.OpenFile (this.Filename, FileMode.OpenOrCreate)))
					{
						XmlSerializer serializer = new XmlSerializer (Type);
						serializer.Serialize (writer, this);
					}
				}
				catch
				{
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Lets a subclass refuse or prepare a save; returning false makes Save return false
		/// without touching the file.
		/// </summary>
		public virtual bool Saving()
		{
			return true;
		}
	}

	public class Status : Table
	{
		public string UUID = "";
		public string Login = "";
		public string Name = "";
		public string User = "";
		public string Auth = "";
		public DateTime LastSync = new DateTime();
		public List<string> PurchasedProducts = new List<string>();
	}

	public class Settings : Table
	{
		public string Country = "US";
		public string Language = "en-us";
		public override bool Saving()
		{
			return true;
		}
	}

	public class Items<T> : Table
	{
		public List<T> items = new List<T> ();
		public void Insert(T item)
		{
			items.Add (item);
		}
		/// <summary>
		/// Remove drops only the first element equal to item, by reference for classes. The item is
		/// then appended, so it moves to the end; when nothing matches, this acts like Insert.
		/// </summary>
		public void Update(T item)
		{
			Delete (item);
			items.Add (item);
		}
		public bool Delete(T item)
		{
			return items.Remove (item);
		}
	}

	public class Api
	{
		/// <summary>
		/// Timeout in milliseconds, used for both the response wait and stream reads and writes:
		/// 12000 is 12 seconds.
		/// </summary>
		public static int HttpWebRequestTimeout = 12000;
		public static string LastException = "";
		public delegate bool ApiFunction (StreamReader reader, params Object[] list);
		/// <summary>
		/// Returns true only when the status is OK and the callback returns true. A non-OK status
		/// that does not throw returns false and leaves LastException empty.
		/// </summary>
		public static bool Query(string uri, string post, ApiFunction f, params Object[] list)
		{
			bool result = false;
			try
			{
				// Cleared first, so an error from an earlier call does not remain after this one
				// succeeds.
				LastException = "";
				HttpWebRequest request = (HttpWebRequest)WebRequest.Create (App.GetApiUrl (uri));
				request.AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate;
				request.Timeout = HttpWebRequestTimeout;
				request.ReadWriteTimeout = HttpWebRequestTimeout;
				// construct post string
				byte[] bytes = Encoding.UTF8.GetBytes (post);
				request.Method = "POST";
				// The length counts UTF-8 bytes, not characters: "é" is one character but two
				// bytes.
				request.ContentLength = bytes.Length;
				request.ContentType = "application/x-www-form-urlencoded";
				request.Headers.Add ("Accept-Encoding", "gzip,deflate,sdch");
				using (Stream reqStream = request.GetRequestStream ())
				{
					reqStream.Write (bytes, 0, bytes.Length);
					reqStream.Close ();
				}
				using (HttpWebResponse resp = (HttpWebResponse)request.GetResponse ())
				{
					if (resp.StatusCode == System.Net.HttpStatusCode.OK) {
						using (Stream respStream = resp.GetResponseStream ())
						{
							using (StreamReader reader = new StreamReader (respStream))
							{
								result = f (reader, list);
							}
						}
					}
				}
			}
			catch (Exception e)
			{
				LastException = e.ToString ();
				result = false;
			}
			return result;
		}
		public string type = "";
		public string status = "";
		public string value = "";
	};
	public class App
	{
		public static string Kernel = "3.0";
		public static string PackageName = "";
		public static string Copyright = "Sample Software Ltd.";
		public static string Website = "";
		public static string PlayStore = "";
		public static string AppStore = "";
		public static string PlayStoreS = "";
		public static string AppStoreS = "";
		public static string AppName = "";
		public static string AppId = "";
		public static string ApiHost = "api.sample-software.example";
		public static string Version = "1.0";
		public static bool LightContent = false;
		public static bool GoogleMap = true;
		public static bool LocationService = true;
		public static bool Notification = false;
		public static bool FullPageAd = false;
		public static string AdmobId = "";
		public static string GoogleMapsApiKey = "";
		public static Android.Graphics.Color BackgroundColor = Android.Graphics.Color.Black;

		public static List<string> Countries = new List<string> ();

		/// <summary>
		/// Both stay null until they are assigned. The accessors below return "" while they are
		/// null, and setters do nothing.
		/// </summary>
		public static Status Status = null;
		public static Settings Settings = null;

		public static Language lang = new Language();
		public static List<string> Languages = new List<string>();

		private static readonly DateTime Jan1st1970 = new DateTime (1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
		public static string OS = "Android";
		public static iActivity Activity = null;

		/// <summary>
		/// On first read, an empty Status.UUID is filled from the activity. The value is then kept
		/// in Status and written by its next Save.
		/// </summary>
		public static string UUID
		{
			get
			{
				if (App.Status == null) {
					return "";
				}
				if ((App.Activity != null) && (App.Status.UUID == "")) {
					App.Status.UUID = App.Activity.GetUUID ();
				}
				return App.Status.UUID;
			}
		}
		public static string Login
		{
			get
			{
				if (App.Status == null)
					return "";
				return App.Status.Login;
			}
			set
			{
				if (App.Status != null)
					App.Status.Login = value;
			}
		}
		public static string Name
		{
			get
			{
				if (App.Status == null)
					return "";
				return App.Status.Name;
			}
			set
			{
				if (App.Status != null)
					App.Status.Name = value;
			}
		}
		public static string User
		{
			get
			{
				if (App.Status == null)
					return "";
				return App.Status.User;
			}
			set
			{
				if (App.Status != null)
					App.Status.User = value;
			}
		}
		public static string Auth
		{
			get
			{
				if (App.Status == null)
					return "";
				return App.Status.Auth;
			}
			set
			{
				if (App.Status != null)
					App.Status.Auth = value;
			}
		}
		/// <summary>
		/// Both Status and Settings must be assigned before calling this. The bool results of both
		/// saves are ignored.
		/// </summary>
		public static void Save()
		{
			App.Status.Save ();
			App.Settings.Save ();
		}
		public static void SetBackgroundColor(int red, int green, int blue)
		{
			BackgroundColor = Android.Graphics.Color.Rgb (red, green, blue);
		}

		public static string Country {
			get {
				if (Settings == null)
					return "";
				return Settings.Country;
			}
			set {
				if (Settings != null)
					Settings.Country = value;
			}
		}

		/// <summary>
		/// Reads the lang object, not Settings.Language.
		/// </summary>
		public static string Language {
			get {
				if (lang == null)
					return "";
				return lang.CurrentLanguage;
			}
			set {
				if (lang != null)
					lang.CurrentLanguage = value;
			}
		}
		public static string GetDirectoryName()
		{
			return System.IO.Path.GetDirectoryName (System.Reflection.Assembly.GetExecutingAssembly ().GetName ().CodeBase.Replace ("file:///", ""));
		}
		public static string GetOS()
		{
			return OS;
		}
		public static string GetOSVersion()
		{
			return Android.OS.Build.VERSION.Sdk;
		}
		/// <summary>
		/// Refreshes Version from the package manager on each call. If that throws, for example
		/// when Activity is null, the previous value (default "1.0") is kept.
		/// </summary>
		public static string GetVersion()
		{
			try {
				Version = Activity.PackageManager.GetPackageInfo (PackageName, Android.Content.PM.PackageInfoFlags.MetaData).VersionName;
			}
			catch
			{
			}
			return Version;
		}
		/// <summary>
		/// Only the language code is compared, plus the country for "CN". For example, zh-TW falls
		/// through to defLang, and a French locale with defLang "" gives "zh-hk".
		/// </summary>
		public static string GetDefaultLanguage(string defLang)
		{
			string result = "zh-hk";
			Java.Util.Locale def = Java.Util.Locale.Default;
			if (def.Language == Java.Util.Locale.English.Language)
				result = "en-us";
			else if (def.Language == Java.Util.Locale.SimplifiedChinese.Language && def.Country == "CN")
				result = "zh-cn";
			else if (defLang != "")
				result = defLang;
			return result;
		}
		/// <summary>
		/// Each asset file is loaded on its own; a missing or failing one is skipped silently.
		/// </summary>
		public static void LoadLanguage()
		{
			try
			{
				using (StreamReader sr = new StreamReader (App.Activity.Assets.Open ("_Language.xml")))
				{
					beldaLix.Language.LoadLanguage (sr.ReadToEnd ());
				}
			}
			catch
			{
			}
			try
			{
				using (StreamReader sr = new StreamReader (App.Activity.Assets.Open ("Language.xml")))
				{
					beldaLix.Language.LoadLanguage (sr.ReadToEnd ());
				}
			}
			catch
			{
			}

			if (beldaLix.Language.Languages.Count > 0)
			{
				foreach (var sl in beldaLix.Language.Languages)
				{
					if (sl ["language"] == Language)
						break;
				}
			}
		}
		/// <summary>
		/// Returns "" on any failure, which looks the same as an empty asset.
		/// </summary>
		public static string ReadString (string path)
		{
			try
			{
				using (StreamReader sr = new StreamReader (App.Activity.Assets.Open (path)))
				{
					return sr.ReadToEnd ();
				}
			}
			catch
			{
			}
			return "";
		}
		public static string GetApiUrl (string uri, string app)
		{
			return "https://" + ApiHost + uri + (uri.IndexOf('?') == -1 ? '?' : '&') + "app=" + app + "&kernel=" + App.Kernel + "&ver=" + GetVersion () + "&os=" + GetOS () + "&uuid=" + UUID + "&login=" + System.Web.HttpUtility.UrlEncode (Login) + "&user=" + System.Web.HttpUtility.UrlEncode (User) + "&auth=" + System.Web.HttpUtility.UrlEncode (Auth) + "&country=" + Country + "&lang=" + Language;
		}
		public static string GetApiUrl (string uri)
		{
			return GetApiUrl (uri, AppId);
		}
		/// <summary>
		/// Milliseconds since the Unix epoch in UTC.
		/// </summary>
		public static long CurrentTimeMillis()
		{
			return (long)(DateTime.UtcNow - Jan1st1970).TotalMilliseconds;
		}
	}
}
