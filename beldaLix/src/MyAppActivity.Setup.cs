using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using Android.Webkit;
using Android.Widget;
using Xamarin.Facebook;
using beldaLix;
using SQLite;
using System;
using System.IO;
using System.Collections.Generic;
using System.Json;
using System.Linq;
using System.Text;
using Uri = Android.Net.Uri;
using Path = System.IO.Path;
using Task = System.Threading.Tasks.Task;

namespace beldaLix
{
  public partial class MyAppActivity: iActivity
  {
    /// <summary>
    /// As a static constructor this runs once, before the first instance is created or any static
    /// member is used, so every field filled here is ready before InitBE2 or ListingApi can run.
    /// Any exception thrown in here surfaces as a TypeInitializationException and leaves the type
    /// unusable for the rest of the process.
    /// </summary>
    static MyAppActivity()
    {
      ProductPremiumMembershipMontly = "";
      ProductPremiumMembershipYearly = "";
      App.AppId = "pelledor";
      // These three codes are written out again in the language check further down. A language
      // added here but not there would be reset to zh-hk on the next start.
      App.Languages = new List<string> { "zh-hk", "zh-cn", "en-us" };
      App.PlayStore = "https://play.google.com/store/apps/details?id=com.beldalix.drivers";

  		// Status uses the two-argument Table.Load overload, so nothing records whether Status.xml
  		// existed; only the settings file gets the first-run check below.
  		App.Status = (DriversAppStatus)Table.Load("Status.xml", typeof(DriversAppStatus));
	  	// The exists flag reports whether Settings.xml was present; the checks below use it to tell a
	  	// first run from a saved choice.
	  	bool exists = false;
	  	App.Settings = (PelleDorSettings)Table.Load("Settings.xml", typeof(PelleDorSettings), ref exists);
      if (exists)
      {
        // The saved country and language are copied into App before the validation, so the
        // condition below tests what was stored in Settings.xml.
        App.Country = App.Settings.Country;
        App.Language = App.Settings.Language;
        ((PelleDorSettings)App.Settings).Units = DriversAppSettings.MeasurementUnits.Imperial; // always use the Imperial Units for HK and CN
      }
      // Trace: a saved Country of HK with Language en-us passes and is kept. A saved Country of
      // CN, a Language of fr-fr, or no file at all falls through to the reset. When exists is
      // false the || short-circuits, so the country and language are not compared at all.
      if (!exists || App.Country != "HK" || (App.Language != "zh-hk" && App.Language != "zh-cn" && App.Language != "en-us"))
      {
        // The chained assignment writes the same value into App and into the settings object, so
        // the copy in memory and the one about to be saved agree.
        App.Country = App.Settings.Country = "HK";
        App.Language = App.Settings.Language = "zh-hk";
        ((PelleDorSettings)App.Settings).Units = DriversAppSettings.MeasurementUnits.Imperial; // always use the Imperial Units for HK and CN
        // Only this branch persists the settings. In the branch that keeps a saved choice, the
        // Imperial units are assigned in memory and this constructor makes no save call.
        App.Save();
      }

      // These tables load after the region check, each from its own XML file, and whether the
      // files existed is not checked here.
      Vehicles = (Items<Vehicle>)Table.Load("Vehicles.xml", typeof(Items<Vehicle>));
      Todos = (Items<Todo>)Table.Load("Todos.xml", typeof(Items<Todo>));
      TrafficOffences = (Items<TrafficOffence>)Table.Load("TrafficOffences.xml", typeof(Items<TrafficOffence>));

      // Keys are either a single category such as parking, or a subtype followed by a space and
      // its category, such as meter parking. The empty key maps to an entry whose Style and Class
      // are both empty. Subtype entries carry either an empty Style or gasstation as Style, with
      // the specific kind added to Class. Each string added to the toolbars below also appears
      // here as a key, spelled identically.
      Icons.Add("", new IconStyle() { Style = "", Class = "" });
      Icons.Add("traffic", new IconStyle() { Style = "green", Class = "traffic" });
      Icons.Add("parking", new IconStyle() { Style = "blue", Class = "parking" });
      Icons.Add("gasstation", new IconStyle() { Style = "red", Class = "gasstation" });
      Icons.Add("carservice", new IconStyle() { Style = "yellow", Class = "carservice" });
      Icons.Add("dining", new IconStyle() { Style = "orange", Class = "dining" });
      Icons.Add("attraction", new IconStyle() { Style = "green", Class = "attraction" });
      Icons.Add("facility", new IconStyle() { Style = "green", Class = "facility" });
      Icons.Add("pet", new IconStyle() { Style = "purple", Class = "pet" });
      Icons.Add("police", new IconStyle() { Style = "blue", Class = "police" });
      Icons.Add("hospital", new IconStyle() { Style = "red", Class = "hospital" });
      Icons.Add("carpark parking", new IconStyle() { Style = "blue", Class = "carpark" });
      Icons.Add("meter parking", new IconStyle() { Style = "blue", Class = "meter" });
      Icons.Add("meters parking", new IconStyle() { Style = "blue", Class = "meter" });
      Icons.Add("trafficcam traffic", new IconStyle() { Style = "", Class = "trafficcam" });
      Icons.Add("speedcam traffic", new IconStyle() { Style = "", Class = "speedcam" });
      Icons.Add("redlightcam traffic", new IconStyle() { Style = "", Class = "redlightcam" });
      Icons.Add("combocam traffic", new IconStyle() { Style = "", Class = "combocam" });
      Icons.Add("tunnel traffic", new IconStyle() { Style = "", Class = "tunnel" });
      Icons.Add("speedmappanel traffic", new IconStyle() { Style = "", Class = "speedmappanel" });
      Icons.Add("caltex gasstation", new IconStyle() { Style = "gasstation", Class = "gasstation caltex" });
      Icons.Add("shell gasstation", new IconStyle() { Style = "gasstation", Class = "gasstation shell" });
      Icons.Add("sinopec gasstation", new IconStyle() { Style = "gasstation", Class = "gasstation sinopec" });
      Icons.Add("eco gasstation", new IconStyle() { Style = "gasstation", Class = "gasstation eco" });
      Icons.Add("esso gasstation", new IconStyle() { Style = "gasstation", Class = "gasstation esso" });
      Icons.Add("fesco gasstation", new IconStyle() { Style = "gasstation", Class = "gasstation fesco" });
      Icons.Add("petrochina gasstation", new IconStyle() { Style = "gasstation", Class = "gasstation petrochina" });
      Icons.Add("pool facility", new IconStyle() { Style = "", Class = "pool" });
      Icons.Add("beach facility", new IconStyle() { Style = "", Class = "beach" });
      Icons.Add("library facility", new IconStyle() { Style = "", Class = "library" });
      Icons.Add("toilet facility", new IconStyle() { Style = "", Class = "toilet" });

      // NearbyToolbar takes ten single-word category keys in this order. The subtype toolbars that
      // follow hold two-word keys whose last word is the category.
      NearbyToolbar.Add("parking");
      NearbyToolbar.Add("gasstation");
      NearbyToolbar.Add("traffic");
      NearbyToolbar.Add("carservice");
      NearbyToolbar.Add("dining");
      NearbyToolbar.Add("attraction");
      NearbyToolbar.Add("facility");
      NearbyToolbar.Add("pet");
      NearbyToolbar.Add("police");
      NearbyToolbar.Add("hospital");
      // TrafficToolbar takes four camera keys and leaves out the tunnel traffic and speedmappanel
      // traffic entries that have styles above.
      TrafficToolbar.Add("speedcam traffic");
      TrafficToolbar.Add("redlightcam traffic");
      TrafficToolbar.Add("combocam traffic");
      TrafficToolbar.Add("trafficcam traffic");

      // All seven gas station subtype keys go into GasStationToolbar in the same order in which
      // they were added to Icons.
      GasStationToolbar.Add("caltex gasstation");
      GasStationToolbar.Add("shell gasstation");
      GasStationToolbar.Add("sinopec gasstation");
      GasStationToolbar.Add("eco gasstation");
      GasStationToolbar.Add("esso gasstation");
      GasStationToolbar.Add("fesco gasstation");
      GasStationToolbar.Add("petrochina gasstation");
      // Both meter parking and meters parking map to Class meter in Icons, but only meter parking
      // is added to ParkingToolbar.
      ParkingToolbar.Add("carpark parking");
      ParkingToolbar.Add("meter parking");

      // Each snapshot list, one per area named by its field, is filled with fixed identifier
      // strings in the order written, and nothing here checks for duplicates. The seven lists
      // receive 32, 49, 17, 26, 18, 24 and 8 entries in turn.
      TrafficSnapshotImagesHKI.Add("H429F");
      TrafficSnapshotImagesHKI.Add("H421F");
      TrafficSnapshotImagesHKI.Add("H210F");
      TrafficSnapshotImagesHKI.Add("H422F2");
      TrafficSnapshotImagesHKI.Add("H904F");
      TrafficSnapshotImagesHKI.Add("H216F");
      TrafficSnapshotImagesHKI.Add("H305F");
      TrafficSnapshotImagesHKI.Add("H106F");
      TrafficSnapshotImagesHKI.Add("H110F");
      TrafficSnapshotImagesHKI.Add("H703F");
      TrafficSnapshotImagesHKI.Add("H138F");
      TrafficSnapshotImagesHKI.Add("H207F");
      TrafficSnapshotImagesHKI.Add("H204F");
      TrafficSnapshotImagesHKI.Add("H222F");
      TrafficSnapshotImagesHKI.Add("H215F");
      TrafficSnapshotImagesHKI.Add("H214F");
      TrafficSnapshotImagesHKI.Add("H201F");
      TrafficSnapshotImagesHKI.Add("H802F");
      TrafficSnapshotImagesHKI.Add("H801F");
      TrafficSnapshotImagesHKI.Add("H803F");
      TrafficSnapshotImagesHKI.Add("H307F");
      TrafficSnapshotImagesHKI.Add("H903F");
      TrafficSnapshotImagesHKI.Add("H107F");
      TrafficSnapshotImagesHKI.Add("H130F");
      TrafficSnapshotImagesHKI.Add("H132F2");
      TrafficSnapshotImagesHKI.Add("H109F");
      TrafficSnapshotImagesHKI.Add("H108F");
      TrafficSnapshotImagesHKI.Add("H209F");
      TrafficSnapshotImagesHKI.Add("H422F1");
      TrafficSnapshotImagesHKI.Add("H401F");
      TrafficSnapshotImagesHKI.Add("H203F");
      TrafficSnapshotImagesHKI.Add("H702F");

      TrafficSnapshotImagesKLN.Add("K202F");
      TrafficSnapshotImagesKLN.Add("K209F");
      TrafficSnapshotImagesKLN.Add("K104F");
      TrafficSnapshotImagesKLN.Add("K106F");
      TrafficSnapshotImagesKLN.Add("K109F");
      TrafficSnapshotImagesKLN.Add("K221F");
      TrafficSnapshotImagesKLN.Add("K305F");
      TrafficSnapshotImagesKLN.Add("K802F");
      TrafficSnapshotImagesKLN.Add("TK110F");
      TrafficSnapshotImagesKLN.Add("K627F");
      TrafficSnapshotImagesKLN.Add("K107F");
      TrafficSnapshotImagesKLN.Add("K108F");
      TrafficSnapshotImagesKLN.Add("K613F");
      TrafficSnapshotImagesKLN.Add("K404F");
      TrafficSnapshotImagesKLN.Add("K325F");
      TrafficSnapshotImagesKLN.Add("K814F");
      TrafficSnapshotImagesKLN.Add("K812F");
      TrafficSnapshotImagesKLN.Add("K813F");
      TrafficSnapshotImagesKLN.Add("K621F");
      TrafficSnapshotImagesKLN.Add("K809F2");
      TrafficSnapshotImagesKLN.Add("K810F");
      TrafficSnapshotImagesKLN.Add("K602F");
      TrafficSnapshotImagesKLN.Add("K804F");
      TrafficSnapshotImagesKLN.Add("K505F");
      TrafficSnapshotImagesKLN.Add("K614F");
      TrafficSnapshotImagesKLN.Add("K508F");
      TrafficSnapshotImagesKLN.Add("K405F");
      TrafficSnapshotImagesKLN.Add("K205F");
      TrafficSnapshotImagesKLN.Add("TK101F");
      TrafficSnapshotImagesKLN.Add("TK105F");
      TrafficSnapshotImagesKLN.Add("K506F");
      TrafficSnapshotImagesKLN.Add("K521F");
      TrafficSnapshotImagesKLN.Add("K123F");
      TrafficSnapshotImagesKLN.Add("K409F");
      TrafficSnapshotImagesKLN.Add("K408F");
      TrafficSnapshotImagesKLN.Add("K102F");
      TrafficSnapshotImagesKLN.Add("K101F");
      TrafficSnapshotImagesKLN.Add("K607F");
      TrafficSnapshotImagesKLN.Add("K811F");
      TrafficSnapshotImagesKLN.Add("TK904F");
      TrafficSnapshotImagesKLN.Add("K111F");
      TrafficSnapshotImagesKLN.Add("K112F");
      TrafficSnapshotImagesKLN.Add("K502F");
      TrafficSnapshotImagesKLN.Add("K816F");
      TrafficSnapshotImagesKLN.Add("K914F");
      TrafficSnapshotImagesKLN.Add("K911F");
      TrafficSnapshotImagesKLN.Add("K901F");
      TrafficSnapshotImagesKLN.Add("K931F");
      TrafficSnapshotImagesKLN.Add("K952F");

      TrafficSnapshotImagesTsuenWan.Add("TW117F");
      TrafficSnapshotImagesTsuenWan.Add("TW109F");
      TrafficSnapshotImagesTsuenWan.Add("SM936F");
      TrafficSnapshotImagesTsuenWan.Add("TW701F");
      TrafficSnapshotImagesTsuenWan.Add("TC101F");
      TrafficSnapshotImagesTsuenWan.Add("TC302F");
      TrafficSnapshotImagesTsuenWan.Add("TW102F");
      TrafficSnapshotImagesTsuenWan.Add("TW108F");
      TrafficSnapshotImagesTsuenWan.Add("TW105F");
      TrafficSnapshotImagesTsuenWan.Add("TW116F");
      TrafficSnapshotImagesTsuenWan.Add("TC104F");
      TrafficSnapshotImagesTsuenWan.Add("TW121F");
      TrafficSnapshotImagesTsuenWan.Add("TW120F");
      TrafficSnapshotImagesTsuenWan.Add("TW103F");
      TrafficSnapshotImagesTsuenWan.Add("TW112F");
      TrafficSnapshotImagesTsuenWan.Add("TS102F");
      TrafficSnapshotImagesTsuenWan.Add("TS104F");

      TrafficSnapshotImagesTuenMun.Add("TI101F");
      TrafficSnapshotImagesTuenMun.Add("YL111F");
      TrafficSnapshotImagesTuenMun.Add("YL106F");
      TrafficSnapshotImagesTuenMun.Add("YL101F");
      TrafficSnapshotImagesTuenMun.Add("TM103F");
      TrafficSnapshotImagesTuenMun.Add("RT115F");
      TrafficSnapshotImagesTuenMun.Add("TM118F");
      TrafficSnapshotImagesTuenMun.Add("TC604F");
      TrafficSnapshotImagesTuenMun.Add("TR101F");
      TrafficSnapshotImagesTuenMun.Add("TR111F");
      TrafficSnapshotImagesTuenMun.Add("TR119F");
      TrafficSnapshotImagesTuenMun.Add("TR108F");
      TrafficSnapshotImagesTuenMun.Add("TR107F");
      TrafficSnapshotImagesTuenMun.Add("TR116F");
      TrafficSnapshotImagesTuenMun.Add("TR114F");
      TrafficSnapshotImagesTuenMun.Add("TR105F");
      TrafficSnapshotImagesTuenMun.Add("TC612F");
      TrafficSnapshotImagesTuenMun.Add("RT116F");
      TrafficSnapshotImagesTuenMun.Add("TM101F");
      TrafficSnapshotImagesTuenMun.Add("SW109F");
      TrafficSnapshotImagesTuenMun.Add("SW113F");
      TrafficSnapshotImagesTuenMun.Add("SW112F");
      TrafficSnapshotImagesTuenMun.Add("SW111F");
      TrafficSnapshotImagesTuenMun.Add("SW108F");
      TrafficSnapshotImagesTuenMun.Add("SW103F");
      TrafficSnapshotImagesTuenMun.Add("TL103F");

      TrafficSnapshotImagesTaiPo.Add("BC702F");
      TrafficSnapshotImagesTaiPo.Add("TP113F");
      TrafficSnapshotImagesTaiPo.Add("FH104F");
      TrafficSnapshotImagesTaiPo.Add("FH107F");
      TrafficSnapshotImagesTaiPo.Add("FH106F");
      TrafficSnapshotImagesTaiPo.Add("FH706F");
      TrafficSnapshotImagesTaiPo.Add("NH101F");
      TrafficSnapshotImagesTaiPo.Add("NH109F");
      TrafficSnapshotImagesTaiPo.Add("TP114F");
      TrafficSnapshotImagesTaiPo.Add("BC103F");
      TrafficSnapshotImagesTaiPo.Add("BC101F");
      TrafficSnapshotImagesTaiPo.Add("BC102F");
      TrafficSnapshotImagesTaiPo.Add("NH113F");
      TrafficSnapshotImagesTaiPo.Add("NH115F");
      TrafficSnapshotImagesTaiPo.Add("TP105F");
      TrafficSnapshotImagesTaiPo.Add("TP112F");
      TrafficSnapshotImagesTaiPo.Add("TP102F");
      TrafficSnapshotImagesTaiPo.Add("TL102F");

      TrafficSnapshotImagesShaTin.Add("ST115F");
      TrafficSnapshotImagesShaTin.Add("ST725F");
      TrafficSnapshotImagesShaTin.Add("ST922F");
      TrafficSnapshotImagesShaTin.Add("ST731F");
      TrafficSnapshotImagesShaTin.Add("ST732F");
      TrafficSnapshotImagesShaTin.Add("ST112F");
      TrafficSnapshotImagesShaTin.Add("ST117F");
      TrafficSnapshotImagesShaTin.Add("ST119F");
      TrafficSnapshotImagesShaTin.Add("ST715F");
      TrafficSnapshotImagesShaTin.Add("ST106F");
      TrafficSnapshotImagesShaTin.Add("ST721F");
      TrafficSnapshotImagesShaTin.Add("SM933F");
      TrafficSnapshotImagesShaTin.Add("SM934F");
      TrafficSnapshotImagesShaTin.Add("ST109F");
      TrafficSnapshotImagesShaTin.Add("ST114F");
      TrafficSnapshotImagesShaTin.Add("ST703F");
      TrafficSnapshotImagesShaTin.Add("ST712F1");
      TrafficSnapshotImagesShaTin.Add("ST714F");
      TrafficSnapshotImagesShaTin.Add("ST942F");
      TrafficSnapshotImagesShaTin.Add("TH110F");
      TrafficSnapshotImagesShaTin.Add("TH114F");
      TrafficSnapshotImagesShaTin.Add("TH101F");
      TrafficSnapshotImagesShaTin.Add("ST701F");
      TrafficSnapshotImagesShaTin.Add("TS105F");

      TrafficSnapshotImagesLanTau.Add("TC551F");
      TrafficSnapshotImagesLanTau.Add("TC573F");
      TrafficSnapshotImagesLanTau.Add("NL126F");
      TrafficSnapshotImagesLanTau.Add("NL124F");
      TrafficSnapshotImagesLanTau.Add("NL121F");
      TrafficSnapshotImagesLanTau.Add("NL128F");
      TrafficSnapshotImagesLanTau.Add("PB106F");
      TrafficSnapshotImagesLanTau.Add("TC560F");
    }

    /// <summary>
    /// Stores the resource id of the marker_setlocation drawable in a field, then calls
    /// SetWebViewDebug and FacebookSdkInit in that order. Unlike the static constructor, this runs
    /// per instance.
    /// </summary>
    public void InitBE2()
    {
      marker_setlocation = Resource.Drawable.marker_setlocation;
      SetWebViewDebug();

      FacebookSdkInit("YOUR_FACEBOOK_APP_ID");
    }

    /// <summary>
    /// The params list carries the output buffer. list[0] must be a StringBuilder: any other type
    /// throws InvalidCastException, an empty list throws IndexOutOfRangeException, and a null first
    /// item fails at Append. JsonValue.Load parses the whole reader as one JSON document, and
    /// malformed input surfaces as an exception rather than a false return, so whenever parsing
    /// succeeds the method returns true.
    /// </summary>
    public bool ListingApi(StreamReader reader, params object[] list)
    {
      JsonValue root = JsonValue.Load(reader);
      StringBuilder result = (StringBuilder)list[0];
      // GetJsonString fetches the value field, which is passed through Translate and appended.
      // Repeated calls with the same builder therefore add to its text rather than replace it.
      result.Append(Translate(GetJsonString("value", root)));
      return true;
    }
  }
}
