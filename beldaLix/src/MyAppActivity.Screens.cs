/*
 * Builds the complete markup for one app screen, picked by name, as a single string of HTML with
 * an embedded jQuery script, and returns it. Each branch works in the same order: it first gives
 * values to VAR_ tokens through SetVariable, taken from settings, stored vehicles and records, or
 * the q arguments; then it appends a script that defines page hooks such as OnCreateUI, OnShowUI,
 * OnLeaveUI and BackUI; finally it appends the header, body and footer markup, which carries those
 * VAR_ tokens and STR_ string keys. Screens reach one another through the names their scripts pass
 * to UI and UIReplace. Edit screens name listing loaders such as LoadUIPointSystem in the callback
 * text they pass for save and delete, so those function names must stay in step across branches.
 */
using System;
using System.Linq;
using System.Text;
using System.Collections.Generic;
using System.Net;
using Android.App;
using Android.Content.PM;

namespace beldaLix
{
	public partial class MyAppActivity : iActivity
	{
		/// <summary>
		/// Picks a branch by exact, case-sensitive comparison of UI, trying the branches in order;
		/// a name that matches none appends nothing. Values in q are read by key. Comparing the
		/// scripts' UI calls with the reads below, key1 and key2 hold the first and second
		/// arguments a screen was opened with. For example, UI('FuelConsumptionEdit', plate, -1)
		/// reaches the fuel edit branch with the plate in key1 and -1 in key2.
		/// </summary>
		public override string GetMyUI (string UI, IDictionary<string, string> q, ref string script)
		{
			// One builder collects the whole screen. Every branch only appends to it, and the
			// single return at the end turns it into the result, so nothing leaves the method
			// until the chosen branch has finished.
			StringBuilder UIHtml = new StringBuilder();

			// Both map screens share this branch. bGasStations switches the header title, the
			// footer tab bar, the map's bottom offset and the marker Type sent with GetMapMarkers.
			// The map id inside the script is the UI name itself, so a GasStations map and a
			// Parkings map are separate ids, and each screen creates, shows, hides and removes
			// only its own.
			if (UI == "GasStations" || UI == "Parkings")
			{
				// Parkings is the same map screen for parking places, without the gas prices tab bar.
				bool bGasStations = UI == "GasStations";
				// Each toolbar entry is read twice below. Its first space-separated word is the
				// type used in button ids, the click handler's argument and the STR_ label, while
				// the whole entry is the key into Icons. For an entry 'abc def', the type is
				// 'abc', the button id is btnGSabc and the label key is STR_ABC; an entry with no
				// space is its own type.
				List<string> toolbar = bGasStations ? GasStationToolbar : ParkingToolbar;
				// CurrentGSType starts at 'all', matching the btnGSall button that the markup
				// below renders already selected. Because of this, the first call to
				// SetGasStationsMapType removes the selected class from the correct button before
				// marking the new one.
				UIHtml.Append(@"
<script>
var CurrentGSType = 'all';
");
				// bMapCreated is a page-level flag that makes OnShowUI create the map only once.
				// Every later showing of the screen takes the Show path instead of creating a
				// second map over the first.
				UIHtml.Append(@"
var bMapCreated = false;
");
				// On its first run, OnShowUI creates the map below the header and the type bar,
				// with a bottom offset of FooterHeight when the footer is drawn and 0 otherwise.
				// It then waits 1000 ms before ShowLocation, whose callback MapCallback reapplies
				// CurrentGSType so that markers load for whatever type is selected by then.
				// OnLeaveUI only hides the map, while BackUI removes it and returns false.
				// SetGasStationsMapType moves the selected class from the old button to the new
				// one before storing the type, and it sends an empty Subtype for 'all'.
				UIHtml.Append(@"
function MapCallback()
{
    SetGasStationsMapType(CurrentGSType);
}

function OnCreateUI()
{
    countWrapperWidth('#NearbyMapTypes>ul');
}

function OnShowUI()
{
    if (bMapCreated)
    {
        "+ j("/be", "function:'Map',id:'" + UI + "',action:'Show'", "") + @"
        return;
    }

    " + j("/be", "function:'Map',id:'" + UI + "',action:'Create',left:0,top:NavigationBarHeight+TypesToolbar,right:0,bottom:" + (bGasStations ? "FooterHeight" : "0"), "") + @"

    setTimeout(function () { /*Delay for google map*/
        " + j("/be", "function:'Map',id:'" + UI + "',action:'ShowLocation',ll:'',callback:'MapCallback'", "") + @"
    }, 1000);

    bMapCreated = true;
}

function OnLeaveUI()
{
" + j("/be", "function:'Map',id:'" + UI + "',action:'Hide'", "") + @"
}

function BackUI()
{
    " + j("/be", "function:'Map',id:'" + UI + "',action:'Remove'", "") + @"
    return false;
}

function SetGasStationsMapType(type)
{
    $('#btnGS' + CurrentGSType).removeClass('selected');
    $('#btnGS' + type).addClass('selected');
    CurrentGSType = type;
    var subtype = type;
    if (subtype == 'all')
        subtype = '';
    " + j("/be", "function:'Map',id:'" + UI + "',action:'GetMapMarkers',Type:'" + (bGasStations ? "gasstation" : "parking") + "',Subtype:subtype", "") + @"
}

$(function(){
	$('#btnBackGasStations').click(function(){
		Back();
	});

	$('#btnTabBarGasPrices').click(function(){
		UIReplace('GasPrices');
	});
    
    $('#btnGSall').click(function(){
        SetGasStationsMapType('all');
    });
");
				// Writes one click handler per toolbar entry into the ready function, in the same
				// order as the buttons the later loop emits. btnGSall is bound separately above
				// because 'all' is not an entry of the toolbar list.
				foreach (var entry in toolbar)
				{
					// Split(' ')[0] takes the text before the first space. Both loops use the same
					// expression, so a handler's selector and its button's id always agree.
					string type = entry.Split(' ')[0];
					// The type is pasted verbatim into a selector and into a single-quoted script
					// string. For type 'abc', this writes a handler on $('#btnGSabc') that calls
					// SetGasStationsMapType('abc').
					UIHtml.Append(@"
    $('#btnGS"+type+@"').click(function(){
        SetGasStationsMapType('"+type+@"');
    });
");
				}
				// Closes the ready function and the script before the visible markup starts. The
				// header declares the btnBackGasStations element bound above, and the 'all' button
				// comes first, carrying the selected class that matches the initial CurrentGSType.
				UIHtml.Append(@"
});
</script>
<div class=""headerWrapper"">
    <div data-role=""header"" class=""pageHeader"" data-theme=""b"">
        <div class=""ui-btn ui-btn-a ui-btn-left headerImgBtn headerBtnBack"" id=""btnBackGasStations""></div>
        <h1>" + (bGasStations ? "STR_GASSTATIONS" : "STR_PARKINGS") + @"</h1>
    </div>
</div>
<div class=""adjacentWrapper shift"" id=""NearbyMapTypes"" style=""-webkit-overflow-scrolling: touch;overflow-x:scroll;"">
    <ul>
        <li><div class=""btnall selected"" id=""btnGSall""><span>STR_TYPE_OVERVIEW</span></div></li>
");
				// This second pass over the same list renders the type buttons, so their order on
				// screen is the list's order and matches the handlers written earlier.
				foreach (var entry in toolbar)
				{
					string type = entry.Split(' ')[0];
					// Icons is indexed by the whole entry string, not by the shortened type. Two
					// entries that share a first word can therefore still carry different styles.
					IconStyle icon = Icons[entry];
					// Each button gets the class btn plus the type followed by the icon's Style,
					// the id btnGS plus the type, and the label key STR_ plus the type in upper
					// case. For type 'abc', that gives class 'btnabc', id btnGSabc and label
					// STR_ABC.
					UIHtml.Append(@"<li><div class=""btn"+type+@" "+icon.Style+@""" id=""btnGS"+type+@"""><span>STR_"+type.ToUpper()+@"</span></div></li>");
				}
				// The body's footer class follows the same flag as the footer below: withFooter
				// only when the gas-prices tab bar is drawn, so the content area leaves room for
				// it.
				UIHtml.Append(@"
    </ul>
</div>
<div class=""pageBody withHeader " + (bGasStations ? "withFooter" : "withoutFooter") + @""">
    <div data-role=""content"" class=""contentBody"">
    </div>
</div>
");
				// Only the gas stations screen draws the two-tab footer. The script binds
				// btnTabBarGasPrices on both screens, but on Parkings the selector matches no
				// element, so that binding does nothing there.
				if (bGasStations)
					UIHtml.Append(@"
<footer>
    <div class=""footerTabBar two gasStation"">
        <ul>
            <li><div id=""btnTabBarGasStations"" class=""tabBarBtn01 selected""><span>STR_GASSTATIONS</span></div></li>
            <li><div id=""btnTabBarGasPrices"" class=""tabBarBtn02""><span>STR_GAS_PRICES</span></div></li>
        </ul>
    </div>
</footer>
");
			}
			else if (UI == "Traffic")
			{
				// The traffic hub is fixed markup, and its ready function calls OnCreateUI
				// directly. The five tab buttons call UI with a second argument from 'UI1' to
				// 'UI5'; the other hub screens send the same screen with the same argument. The
				// four tiles open JourneyTimeIndicators, SpeedMapPanels,
				// TrafficSnapshotImageNearby and SpecialTrafficNews, and those screens switch
				// among themselves with UIReplace instead of UI.
				UIHtml.Append (@"
<script>
function OnCreateUI()
{
}

$(function(){
    OnCreateUI();

    $('#btnTrafficTabBar01').click(function(){
        UI('Coupons', 'UI2');
	});

	$('#btnTrafficTabBar02').click(function(){
        UI('ParkingAssistant', 'UI3');
	});

	$('#btnTrafficTabBar03').click(function(){
        UI('Home', 'UI1');
	});

	$('#btnTrafficTabBar04').click(function(){
        UI('Traffic', 'UI4');
	});

	$('#btnTrafficTabBar05').click(function(){
        UI('Features', 'UI5');
    });

    $('#btnJourneyTimeIndicators').click(function(){
		UI('JourneyTimeIndicators');
	});

	$('#btnSpeedMapPanels').click(function(){
		UI('SpeedMapPanels');
	});

    $('#btnTrafficSnapshotImages').click(function(){
		UI('TrafficSnapshotImageNearby');
	});

    $('#btnSpecialTrafficNews').click(function(){
		UI('SpecialTrafficNews');
	});
});
</script>
<div class=""headerWrapper"">
    <div data-role=""header"" class=""pageHeader"" data-theme=""b"">
        <h1>STR_TRAFFIC</h1>
    </div>
</div>
<div id=""ScrollContent"" class=""pageBody withHeader withFooter"">
    <div data-role=""content"">
        <div class=""thumbs two"">
            <div class=""indexBtn01"" id=""btnJourneyTimeIndicators""><strong></strong><span>STR_TRAFFIC_CROSSHARBOR</span></div>
            <div class=""indexBtn02"" id=""btnSpeedMapPanels""><strong></strong><span>STR_TRAFFIC_SPEED_MAP_PANEL</span></div>
            <div class=""indexBtn03"" id=""btnTrafficSnapshotImages""><strong></strong><span>STR_TRAFFIC_SNAPSHOT_IMAGES</span></div>
            <div class=""indexBtn04"" id=""btnSpecialTrafficNews""><strong></strong><span>STR_SPECIALNEWS</span></div>
        </div>
    </div>
</div>
<footer class=""footer"">
    <div class=""footerTabBar"">
        <ul>
            <li><div id=""btnTrafficTabBar01"" class=""tabBarBtn01""><span>STR_COUPONS</span></div></li>
            <li><div id=""btnTrafficTabBar02"" class=""tabBarBtn02""><span>STR_PARKINGASSISTANT</span></div></li>
            <li><div id=""btnTrafficTabBar03"" class=""tabBarBtn03""></div></li>
            <li><div id=""btnTrafficTabBar04"" class=""tabBarBtn04 selected""><span>STR_TRAFFIC</span></div></li>
            <li><div id=""btnTrafficTabBar05"" class=""tabBarBtn05""><span>STR_FEATURES</span></div></li>
        </ul>
    </div>
</footer>
");
			}
			else if (UI == "NearbyMap")
			{
				// The nearby map uses the same create-once, show and hide pattern as the map
				// branch above. Every call uses the fixed map id 'NearybyMap', so the spelling
				// must match in all of them. Unlike that branch, BackUI here sends no Remove and
				// only returns false. SetNearbyMapType sends EnableTraffic with 1 only when moving
				// into 'traffic' from another type and with 0 only when leaving it, so repeated
				// taps on one button never resend the switch. 'all' is sent as an empty Type.
				UIHtml.Append(@"
<script>
var NearbyMapType = 'all';
var bNearbyMapCreated = false;

function MapCallback()
{
    SetNearbyMapType(NearbyMapType);
}

function OnCreateUI()
{
    countWrapperWidth('#NearbyMapTypes>ul');
}

function OnShowUI()
{
    if (bNearbyMapCreated)
    {
        "+ j("/be", "function:'Map',id:'NearybyMap',action:'Show'", "") + @"
        return;
    }

    " + j("/be", "function:'Map',id:'NearybyMap',action:'Create',left:0,top:NavigationBarHeight+TypesToolbar,right:0,bottom:0", "") + @"

    setTimeout(function () { /*Delay for google map*/
        " + j("/be", "function:'Map',id:'NearybyMap',action:'ShowLocation',ll:'',callback:'MapCallback'", "") + @"
    }, 1000);

    bNearbyMapCreated = true;
}

function OnLeaveUI()
{
" + j("/be", "function:'Map',id:'NearybyMap',action:'Hide'", "") + @"
}

function BackUI()
{
    return false;
}

function SetNearbyMapType(type)
{
    $('#btnNM' + NearbyMapType).removeClass('selected');
    $('#btnNM' + type).addClass('selected');

    if (type == 'traffic' && NearbyMapType != 'traffic'){
    " + j("/be", "function:'Map',id:'NearybyMap',action:'EnableTraffic',enable:1", "", "") + @"
    }
    else if (type != 'traffic' && NearbyMapType == 'traffic'){
    " + j("/be", "function:'Map',id:'NearybyMap',action:'EnableTraffic',enable:0", "", "") + @"
    }

    NearbyMapType = type;
    " + j("/be", "function:'Map',id:'NearybyMap',action:'GetMapMarkers',Type:(NearbyMapType == 'all' ? '' : NearbyMapType),Subtype:''", "") + @"
}

$(function(){
	$('#btnBackNearbyMap').click(function(){
		Back();
	});

    $('#btnNMall').click(function(){
        SetNearbyMapType('all');
    });
");
				// Binds one handler per entry of NearbyToolbar. The btnNM prefix keeps these ids
				// apart from the btnGS ids of the other map screen.
				foreach (var entry in NearbyToolbar)
				{
					// Same first-word rule as the other map screen: the text before the first
					// space is the type.
					string type = entry.Split(' ')[0];
					// Writes a handler that calls SetNearbyMapType with the type as a quoted
					// string. If an entry's type is 'traffic', this handler is also what turns the
					// traffic layer on and, by choosing another type, off.
					UIHtml.Append(@"
    $('#btnNM"+type+@"').click(function(){
        SetNearbyMapType('"+type+@"');
    });
");
				}

				// Closes the script. The header's back button calls Back, and the 'all' button
				// starts selected to match the initial NearbyMapType.
				UIHtml.Append(@"
});
</script>
<div class=""headerWrapper"">
    <div data-role=""header"" class=""pageHeader"" data-theme=""b"">
        <div class=""ui-btn ui-btn-a ui-btn-left headerImgBtn headerBtnBack"" id=""btnBackNearbyMap""></div>
        <h1>STR_PLACES_NEARBY</h1>
    </div>
</div>
<div class=""adjacentWrapper shift"" id=""NearbyMapTypes"" style=""-webkit-overflow-scrolling: touch;overflow-x:scroll;"">
    <ul>
        <li><div class=""btnall selected"" id=""btnNMall""><span>STR_TYPE_OVERVIEW</span></div></li>
");
				// Renders the type buttons in list order after the 'all' button, in the same order
				// as the handlers above.
				foreach (var entry in NearbyToolbar)
				{
					// The same first-word extraction as the handler loop, so ids and handlers pair
					// up.
					string type = entry.Split(' ')[0];
					// The style comes from Icons, keyed by the full entry rather than the type.
					IconStyle icon = Icons[entry];
					// Labels here use the STR_TYPE_ prefix, unlike the STR_ prefix of the gas
					// station and parking buttons. For type 'abc', the label key is STR_TYPE_ABC
					// and the id is btnNMabc.
					UIHtml.Append(@"<li><div class=""btn"+type+@" "+icon.Style+@""" id=""btnNM"+type+@"""><span>STR_TYPE_"+type.ToUpper()+@"</span></div></li>");
				}
				// No footer is drawn on this screen, which matches the bottom offset of 0 in the
				// Create call.
				UIHtml.Append(@"
    </ul>
</div>
<div class=""pageBody withHeader withoutFooter"">
    <div data-role=""content"" class=""contentBody"">
    </div>
</div>
");
			}
			else if (UI == "Settings")
			{
				// VAR_NAME carries App.Name into the Account row, where the markup shows it in the
				// SettingsUsername element.
				SetVariable("VAR_NAME", App.Name);

				// Marks the current language by giving a value only to that language's token. The
				// option loop further down writes one such token into every option, and the others
				// get no value here.
				foreach (string lang in App.Languages)
				{
					// The comparison is exact and case-sensitive. When App.Language matches no
					// entry, no option gets a value and the select shows its first option.
					if (App.Language == lang)
					{
						// Builds the token name by turning hyphens into underscores and
						// upper-casing, so 'en-US' becomes VAR_SELECTED_EN_US. The option loop
						// applies the same conversion. The value is the full attribute text placed
						// inside the option tag.
						SetVariable("VAR_SELECTED_" + lang.Replace('-', '_').ToUpper(), "selected=\"selected\"");
					}
				}
				// App.Settings is cast before reading RealTimeFuelPrice; if it is not of that
				// type, the cast throws InvalidCastException. Exactly one of the two slider tokens
				// gets a value, which decides the option the slider starts on.
				if (((PelleDorSettings)App.Settings).RealTimeFuelPrice)
				{
					// A bare selected attribute is enough to mark the 'on' option as chosen.
					SetVariable("VAR_SELECTED_REALTIMEFUELPRICE_ON", "selected");
				}
				else
				{
					// Marks the 'off' option; the 'on' token gets no value in this case.
					SetVariable("VAR_SELECTED_REALTIMEFUELPRICE_OFF", "selected");
				}

				// BackUI returns true only after closing an open context menu, so the first back
				// press closes the menu and a second one leaves the screen. While User is empty,
				// the account and backup rows both go to Login; otherwise the account row opens
				// the logout menu. The serialize() call on SettingsForm sits between escaped
				// quotes inside the first argument of j. It is therefore page script evaluated on
				// click, sending the fields as they are at that moment rather than anything known
				// when C# built the string.
				UIHtml.Append(@"
<script>
function OnCreateUI()
{
}

function BackUI()
{
    if (ContextMenuID != null)
    {
        HideContextMenu();
        return true;
    }
    return false;
}

$(function(){
	$('#btnAccount').click(function(){
        if (User != '')
            ShowContextMenu('AccountContextMenu');
        else
    		UI('Login');
	});

	$('#LogoutContextMenu').click(function(){
        HideContextMenu();
        LogoffDriver();
        UI('Login');
	});

	$('#CancelAccountContextMenu').click(function(){
        HideContextMenu();
	});

	$('#btnBackupRestore').click(function(){
        if (User != '')
		    UI('BackupRestore');
        else
    		UI('Login');
	});

	$('#btnAbout').click(function(){
		UI('About');
	});

	$('#btnSupportUs').click(function(){
		UI('SupportUs');
	});

	$('#btnAdvertiseWithUs').click(function(){
		UI('AdvertiseWithUs');
	});

	$('#btnTellAFriend').click(function(){
        Share('STR_TELLAFRIEND', '香港車主 HK Drivers\\n\\nIOS:\\n" + App.AppStore + @"\\n\\nGoogle Play:\\n" + App.PlayStore + @"');
    });

    $('#btnSaveSettings').click(function(){
    " + j("/be?function=Settings&\" + $('#SettingsForm').serialize() + \"", "", "") + @"
    });
	$('#btnBackSettings').click(function(){
        Back();
	});
});
</script>

<div class=""contextMenuWrapper"" id=""AccountContextMenu"">
    <div class=""contextMenu"">
        <div class=""contextMenuInner"">
            <button class=""ui-btn ui-btn-d"" id=""LogoutContextMenu"">STR_LOGOUT</button>
            <button class=""ui-btn ui-btn-c btnCancel"" id=""CancelAccountContextMenu"">STR_CANCEL</button></div>
    </div>
</div>
<div class=""contextMenuWrapper"" id=""ShareContextMenu"">
    <div class=""contextMenu"">
        <div class=""contextMenuInner"">
            <button class=""ui-btn ui-btn-d"" id=""whatsAppShareContextMenu"">WhatsApp</button>
            <button class=""ui-btn ui-btn-d"" id=""messageShareContextMenu"">STR_MESSAGE</button>
            <button class=""ui-btn ui-btn-d"" id=""emailShareContextMenu"">STR_EMAIL</button>
            <button class=""ui-btn ui-btn-c btnCancel"" id=""CancelShareContextMenu"">STR_CANCEL</button></div>
    </div>
</div>

<div class=""headerWrapper"">
    <div data-role=""header"" class=""pageHeader"" data-theme=""b"">
        <div class=""ui-btn ui-btn-a ui-btn-left headerImgBtn headerBtnBack"" id=""btnBackSettings""></div>
        <h1>STR_SETTINGS</h1>
        <div class=""ui-btn ui-btn-right ui-btn-active"" id=""btnSaveSettings"">STR_SAVE</div>
    </div>
</div>
<div id=""ScrollContent"" class=""pageBody withHeader withoutFooter"">
    <div data-role=""content"" class=""contentBody"">
        <div>
            <form id=""SettingsForm"">
                <ul data-role=""listview"" data-inset=""true"">
                    <li class=""androidSelect hasPressState"" id=""Li1"">
                        <h3>STR_LANGUAGE</h3>
                            <select name=""lang"" id=""language"">
");
				// Writes one option per language, in App.Languages order. The value is the
				// language as stored, the token uses the underscore form, and the label key keeps
				// any hyphen. So 'en-US' yields value en-US, token VAR_SELECTED_EN_US and label
				// STR_LANG_NAME_EN-US.
				foreach (string lang in App.Languages)
				{
					UIHtml.Append(@"<option value=""" + lang + @""" VAR_SELECTED_" + lang.Replace('-', '_').ToUpper() + @">STR_LANG_NAME_" + lang.ToUpper()+@"</option>");
				}
				// The field names lang and RealTimeFuelPrice are the keys carried by the save
				// button's serialized query. The two slider options hold the tokens set above. The
				// remaining rows are only navigation targets for handlers bound in the script.
				UIHtml.Append(@"
                            </select>
                    </li>
                    <li id=""btnAccount"">
                        <div class=""ui-btn ui-btn-icon-right ui-icon-carat-r pseudoListviewInsetBtn"">
                            <h3>STR_ACCOUNT</h3>
                            <p class=""ui-li-aside"" id=""SettingsUsername"">VAR_NAME</p>
                        </div>
                    </li>
                    <li id=""btnBackupRestore"">
                        <div class=""ui-btn ui-btn-icon-right ui-icon-carat-r pseudoListviewInsetBtn"">
                            <h3>STR_BACKUP_RESTORE</h3>
                        </div>
                    </li>
                </ul>
                <ul data-role=""listview"" data-inset=""true"">
                    <li data-role=""fieldcontain"">
                        <h3>STR_SHOW_GAS_PRICES</h3>
                        <select name=""RealTimeFuelPrice"" id=""RealTimeFuelPrice"" data-role=""slider"" data-mini=""true"" data-theme=""e"">
                            <option value=""off"" VAR_SELECTED_REALTIMEFUELPRICE_OFF>STR_OFF</option>
                            <option value=""on"" VAR_SELECTED_REALTIMEFUELPRICE_ON>STR_ON</option>
                        </select>
                    </li>
                </ul>
                <ul data-role=""listview"" data-inset=""true"">
                    <li id=""btnTellAFriend"">
                        <div class=""ui-btn ui-btn-icon-right ui-icon-carat-r pseudoListviewInsetBtn"">
                            <h3>STR_TELLAFRIEND</h3>
                        </div>
                    </li>
                    <li id=""btnSupportUs"">
                        <div class=""ui-btn ui-btn-icon-right ui-icon-carat-r pseudoListviewInsetBtn"">
                            <h3>STR_SETTINGS_RATING_BTN</h3>
                        </div>
                    </li>
<!--
                    <li id=""btnWhatsAppContactUs"">
                        <div class=""ui-btn ui-btn-icon-right ui-icon-carat-r pseudoListviewInsetBtn"">
                            <h3>WhatsApp STR_US</h3>
                            <p class=""ui-li-aside"">5555 0100</p>
                        </div>
                    </li>
-->
                    <li id=""btnAdvertiseWithUs"">
                        <div class=""ui-btn ui-btn-icon-right ui-icon-carat-r pseudoListviewInsetBtn"">
                            <h3>STR_ADVERTISE_WITH_US</h3>
                        </div>
                    </li>
                    <li id=""btnAbout"">
                        <div class=""ui-btn ui-btn-icon-right ui-icon-carat-r pseudoListviewInsetBtn"">
                            <h3>STR_ABOUT</h3>
                        </div>
                    </li>
                </ul>

            </form>
        </div>
    </div>
</div>
");
			}
			else if (UI == "About")
			{
                SetVariable("VAR_YEAR", DateTime.Now.Year.ToString());
                // VAR_VERSION takes App.GetVersion's result and fills the Version heading.
                SetVariable("VAR_VERSION", App.GetVersion());

				// The script binds back and two buttons that open outside pages through Url. The
				// second button's link statement is appended separately below, between the two
				// halves of its handler.
				UIHtml.Append(@"
<script>
function OnCreateUI()
{
}

$(function(){
	$('#btnBackAbout').click(function(){
		Back();
	});

	$('#btnWebsite').click(function(){
        Url('http://www.pelledor.example');
	});

	$('#btnFacebook').click(function(){
");
				// This statement is the body of the btnFacebook handler that the previous append
				// opened and the next one closes.
				UIHtml.Append(@"Url('http://www.facebook.com/PelleDor');");
				// Closes that handler, the ready function and the script, then draws the icon
				// block that carries the version and year tokens.
				UIHtml.Append(@"
	});
});
</script>
  <div data-role=""header"" class=""pageHeader short"" data-theme=""b""><div class=""ui-btn ui-btn-a ui-btn-left headerImgBtn headerBtnBack"" id=""btnBackAbout""></div><h1>STR_ABOUT</h1></div>
  <div id=""ScrollContent"" class=""pageBody withHeader withoutFooter short"">
    <div data-role=""content"" class=""bigIconOutterWrapper"">
      <div class=""bigIconWrapper about"">
        <div class=""bigIconBlock appIcon""></div>
        <div class=""bigIconBlock appTextLogo""><span></span></div>
        <h2>Version VAR_VERSION</h2>
        <p class=""desc"">Copyright ©VAR_YEAR HK Drivers Ltd.<br>All rights reserved.</p>
                    <p class=""desc"">Traffic data of Cross-Harbour, Speed Map Panel, Traffic Snapshot<br>
                        and Special News are provided by Data One.</p>
      </div>
        <div class=""contentBody"">
            <button class=""ui-btn ui-btn-d ui-corner-all"" id=""btnWebsite"">www.pelledor.example</button>
            <button class=""ui-btn ui-btn-g ui-corner-all"" id=""btnFacebook""><span class=""iconFacebook""></span>Facebook</button>
        </div>
    </div>
  </div>
");
			}
			else if (UI == "AdvertiseWithUs")
			{
				// This screen's back button reuses the id btnBackAbout, and its handler is bound
				// under that same id, so the two must be changed together. The details button
				// opens an outside page through Url.
				UIHtml.Append(@"
<script>
function OnCreateUI()
{
}

$(function(){
	$('#btnBackAbout').click(function(){
		Back();
	});

	$('#btnAdvertise').click(function(){
        Url('http://www.pelledor.example/advertise');
	});
});
</script>
  <div data-role=""header"" class=""pageHeader short"" data-theme=""b""><div class=""ui-btn ui-btn-a ui-btn-left headerImgBtn headerBtnBack"" id=""btnBackAbout""></div><h1>STR_ADVERTISE_WITH_US</h1></div>
  <div id=""ScrollContent"" class=""pageBody withHeader withoutFooter short"">
    <div data-role=""content"" class=""bigIconOutterWrapper"">
                <div class=""bigIconWrapper"">
                    <div class=""bigIconBlock advertiseWithUs""></div>
                    <h2>STR_ADVERTISE_WITH_US</h2>
                    <p class=""desc"">STR_ADVERTISE_WITH_US_TEXT</p>
                </div>
                <div class=""contentBody"">
                    <button class=""ui-btn ui-btn-d ui-corner-all"" id=""btnAdvertise"">STR_DETAILS</button>
                </div>
    </div>
  </div>
");
			}
			else if (UI == "SupportUs")
			{
				// Two buttons, one opening the app's store page and one opening a social page,
				// each through Url. As on the About screen, the link statements are appended
				// between the halves of their handlers.
				UIHtml.Append(@"
<script>
function OnCreateUI()
{
}

$(function(){
	$('#btnBackSupportUs').click(function(){
		Back();
	});

	$('#btnRateThisApp').click(function(){
");
				// Body of the btnRateThisApp handler.
				UIHtml.Append(@"Url('https://play.google.com/store/apps/details?id=com.example.pelledor');");
				// Closes the rating handler and opens the btnLikeUs handler.
				UIHtml.Append (@"
	});

	$('#btnLikeUs').click(function(){
");
				// Body of the btnLikeUs handler.
				UIHtml.Append(@"Url('http://www.facebook.com/PelleDor');");
				// Closes the last handler and the script, then draws the rating block and its two
				// buttons.
				UIHtml.Append(@"
	});
});
</script>
  <div data-role=""header"" class=""pageHeader short"" data-theme=""b""><div class=""ui-btn ui-btn-a ui-btn-left headerImgBtn headerBtnBack"" id=""btnBackSupportUs""></div><h1>STR_SETTINGS_RATING</h1></div>
  <div id=""ScrollContent"" class=""pageBody withHeader withoutFooter short"">
    <div data-role=""content"" class=""bigIconOutterWrapper"">
                <div class=""bigIconWrapper"">
                    <div class=""bigIconBlock rateUs""></div>
                    <h2>STR_SETTINGS_RATE_US</h2>
                    <p class=""desc"">STR_SETTINGS_RATING_MSG</p>
                </div>
                <div class=""contentBody"">
                    <button class=""ui-btn ui-btn-d ui-corner-all"" id=""btnRateThisApp"">STR_SETTINGS_RATING_BTN</button>
                    <button class=""ui-btn ui-btn-g ui-corner-all"" id=""btnLikeUs""><span class=""iconFacebook""></span>STR_SETTINGS_FB_LIKE_BTN</button>
                </div>
    </div>
  </div>
");
			}
			else if (UI == "VehicleEdit")
			{
				// curVehicle stays null unless key1 names a stored vehicle. A null at the check
				// below turns this into an add form.
				Vehicle curVehicle = null;
				// licensePlate only drives the lookup. The form itself is filled from curVehicle,
				// not from this variable.
				string licensePlate = "";
				// Both checks are needed: a key1 that is absent or empty skips the lookup entirely
				// and leads to the add form.
				if (q.ContainsKey ("key1") && GetStringValue ("key1", q) != "") {
					// The requested plate as given, compared below exactly as it is.
					licensePlate = GetStringValue ("key1", q);
					// Linear scan with an exact, case-sensitive match. The first vehicle with that
					// plate wins, and the loop stops there.
					foreach (Vehicle v in Vehicles.items) {
						if (v.LicensePlate == licensePlate) {
							curVehicle = v;
							break;
						}
					}
				}
				// The title starts as the add key and becomes the edit key only when a vehicle was
				// found.
				string pageTitle = "STR_ADD_CAR";
				if (curVehicle == null) {
					// An unknown plate gets the same new Vehicle as no plate at all. The screen
					// then opens as an add form, and the hidden LicensePlateOrg field below holds
					// the new Vehicle's plate, not the requested one.
					curVehicle = new Vehicle ();
					pageTitle = "STR_ADD_CAR";
				} else {
					// Found vehicles get the edit title. The delete button further down also
					// appears for them, since they carry a plate.
					pageTitle = "STR_EDIT_CAR";
				}

				// Stored dates are strings. DateTime.Parse reads them with the current culture and
				// throws FormatException on text it cannot read. The token receives a script call
				// that runs at the end of the ready function, so a stored date shows as soon as
				// the page is ready.
				if (!String.IsNullOrEmpty (curVehicle.PurchaseDate)) {
					SetVariable ("VAR_UPDATEPURCHASEDATE", "UpdatePurchaseDate(" + GetJSDate (DateTime.Parse (curVehicle.PurchaseDate)) + ");");
				} else {
					// Without a stored date, the call passes no argument. That makes
					// UpdatePurchaseDate clear the hidden field and show a non-breaking space.
					SetVariable ("VAR_UPDATEPURCHASEDATE", "UpdatePurchaseDate();");
				}
				// Same pattern for the insurance expiry date, with its own token and update
				// function.
				if (!String.IsNullOrEmpty (curVehicle.InsuranceExpirationDate)) {
					SetVariable ("VAR_UPDATEINSURANCEEXPIRATIONDATE", "UpdateInsuranceExpirationDate(" + GetJSDate (DateTime.Parse (curVehicle.InsuranceExpirationDate)) + ");");
				} else {
					// With no stored expiry date, the field is cleared in the same way.
					SetVariable ("VAR_UPDATEINSURANCEEXPIRATIONDATE", "UpdateInsuranceExpirationDate();");
				}

				// At most one make token gets a value. Each token is the make in upper case with
				// spaces turned into underscores, and it must match the token written into that
				// make's option in the markup below. A Make outside this chain leaves every token
				// without a value, so the empty first option shows.
				if (curVehicle.Make == "Acura") {
					SetVariable ("VAR_SELECTED_ACURA", "selected=\"selected\"");
				} else if (curVehicle.Make == "Alfa Romeo") {
					SetVariable ("VAR_SELECTED_ALFA_ROMEO", "selected=\"selected\"");
				} else if (curVehicle.Make == "Audi") {
					SetVariable ("VAR_SELECTED_AUDI", "selected=\"selected\"");
				} else if (curVehicle.Make == "Aston Martin") {
					SetVariable ("VAR_SELECTED_ASTON_MARTIN", "selected=\"selected\"");
				} else if (curVehicle.Make == "Bentley") {
					SetVariable ("VAR_SELECTED_BENTLEY", "selected=\"selected\"");
				} else if (curVehicle.Make == "BMW") {
					SetVariable ("VAR_SELECTED_BMW", "selected=\"selected\"");
				} else if (curVehicle.Make == "Bugatti") {
					SetVariable ("VAR_SELECTED_BUGATTI", "selected=\"selected\"");
				} else if (curVehicle.Make == "Buick") {
					SetVariable ("VAR_SELECTED_BUICK", "selected=\"selected\"");
				} else if (curVehicle.Make == "Chery") {
					SetVariable ("VAR_SELECTED_CHERY", "selected=\"selected\"");
				} else if (curVehicle.Make == "Citroen") {
					SetVariable ("VAR_SELECTED_CITROEN", "selected=\"selected\"");
				} else if (curVehicle.Make == "Daihatsu") {
					SetVariable ("VAR_SELECTED_DAIHATSU", "selected=\"selected\"");
				} else if (curVehicle.Make == "Daewoo") {
					SetVariable ("VAR_SELECTED_DAEWOO", "selected=\"selected\"");
				} else if (curVehicle.Make == "Englon") {
					SetVariable ("VAR_SELECTED_ENGLON", "selected=\"selected\"");
				} else if (curVehicle.Make == "Ferrari") {
					SetVariable ("VAR_SELECTED_FERRARI", "selected=\"selected\"");
				} else if (curVehicle.Make == "Fiat") {
					SetVariable ("VAR_SELECTED_FIAT", "selected=\"selected\"");
				} else if (curVehicle.Make == "Ford") {
					SetVariable ("VAR_SELECTED_FORD", "selected=\"selected\"");
				} else if (curVehicle.Make == "Geely") {
					SetVariable ("VAR_SELECTED_GEELY", "selected=\"selected\"");
				} else if (curVehicle.Make == "Honda") {
					SetVariable ("VAR_SELECTED_HONDA", "selected=\"selected\"");
				} else if (curVehicle.Make == "Hummer") {
					SetVariable ("VAR_SELECTED_HUMMER", "selected=\"selected\"");
				} else if (curVehicle.Make == "Hyundai") {
					SetVariable ("VAR_SELECTED_HYUNDAI", "selected=\"selected\"");
				} else if (curVehicle.Make == "Infiniti") {
					SetVariable ("VAR_SELECTED_INFINITI", "selected=\"selected\"");
				} else if (curVehicle.Make == "Isuzu") {
					SetVariable ("VAR_SELECTED_ISUZU", "selected=\"selected\"");
				} else if (curVehicle.Make == "Jaguar") {
					SetVariable ("VAR_SELECTED_JAGUAR", "selected=\"selected\"");
				} else if (curVehicle.Make == "Jeep") {
					SetVariable ("VAR_SELECTED_JEEP", "selected=\"selected\"");
				} else if (curVehicle.Make == "Kia") {
					SetVariable ("VAR_SELECTED_KIA", "selected=\"selected\"");
				} else if (curVehicle.Make == "Lamborghini") {
					SetVariable ("VAR_SELECTED_LAMBORGHINI", "selected=\"selected\"");
				} else if (curVehicle.Make == "Land Rover") {
					SetVariable ("VAR_SELECTED_LAND_ROVER", "selected=\"selected\"");
				} else if (curVehicle.Make == "Lexus") {
					SetVariable ("VAR_SELECTED_LEXUS", "selected=\"selected\"");
				} else if (curVehicle.Make == "Lotus") {
					SetVariable ("VAR_SELECTED_LOTUS", "selected=\"selected\"");
				} else if (curVehicle.Make == "Maserati") {
					SetVariable ("VAR_SELECTED_MASERATI", "selected=\"selected\"");
				} else if (curVehicle.Make == "Maybach") {
					SetVariable ("VAR_SELECTED_MAYBACH", "selected=\"selected\"");
				} else if (curVehicle.Make == "Mazda") {
					SetVariable ("VAR_SELECTED_MAZDA", "selected=\"selected\"");
				} else if (curVehicle.Make == "McLaren") {
					SetVariable ("VAR_SELECTED_MCLAREN", "selected=\"selected\"");
				} else if (curVehicle.Make == "Mercedes-Benz") {
					SetVariable ("VAR_SELECTED_MERCEDES-BENZ", "selected=\"selected\"");
				} else if (curVehicle.Make == "Mini") {
					SetVariable ("VAR_SELECTED_MINI", "selected=\"selected\"");
				} else if (curVehicle.Make == "Mitsubish") {
					SetVariable ("VAR_SELECTED_MITSUBISH", "selected=\"selected\"");
				} else if (curVehicle.Make == "Nissan") {
					SetVariable ("VAR_SELECTED_NISSAN", "selected=\"selected\"");
				} else if (curVehicle.Make == "Opel") {
					SetVariable ("VAR_SELECTED_OPEL", "selected=\"selected\"");
				} else if (curVehicle.Make == "Peugeot") {
					SetVariable ("VAR_SELECTED_PEUGEOT", "selected=\"selected\"");
				} else if (curVehicle.Make == "Porsche") {
					SetVariable ("VAR_SELECTED_PORSCHE", "selected=\"selected\"");
				} else if (curVehicle.Make == "Renault") {
					SetVariable ("VAR_SELECTED_RENAULT", "selected=\"selected\"");
				} else if (curVehicle.Make == "Rolls Royce") {
					SetVariable ("VAR_SELECTED_ROLLS_ROYCE", "selected=\"selected\"");
				} else if (curVehicle.Make == "Saab") {
					SetVariable ("VAR_SELECTED_SAAB", "selected=\"selected\"");
				} else if (curVehicle.Make == "Smart") {
					SetVariable ("VAR_SELECTED_SMART", "selected=\"selected\"");
				} else if (curVehicle.Make == "SsangYong") {
					SetVariable ("VAR_SELECTED_SSANGYONG", "selected=\"selected\"");
				} else if (curVehicle.Make == "Subaru") {
					SetVariable ("VAR_SELECTED_SUBARU", "selected=\"selected\"");
				} else if (curVehicle.Make == "Suzuki") {
					SetVariable ("VAR_SELECTED_SUZUKI", "selected=\"selected\"");
				} else if (curVehicle.Make == "Tesla") {
					SetVariable ("VAR_SELECTED_TESLA", "selected=\"selected\"");
				} else if (curVehicle.Make == "Toyota") {
					SetVariable ("VAR_SELECTED_TOYOTA", "selected=\"selected\"");
				} else if (curVehicle.Make == "Volkswagen") {
					SetVariable ("VAR_SELECTED_VOLKSWAGEN", "selected=\"selected\"");
				} else if (curVehicle.Make == "Volvo") {
					SetVariable ("VAR_SELECTED_VOLVO", "selected=\"selected\"");
				} else if (curVehicle.Make == "BIKE_Harley-Davidson") {
					SetVariable ("VAR_SELECTED_BIKE_HARLEY_DAVIDSON", "selected=\"selected\"");
				} else if (curVehicle.Make == "BIKE_Honda") {
					SetVariable ("VAR_SELECTED_BIKE_HONDA", "selected=\"selected\"");
				} else if (curVehicle.Make == "BIKE_Kawasaki") {
					SetVariable ("VAR_SELECTED_BIKE_KAWASAKI", "selected=\"selected\"");
				} else if (curVehicle.Make == "BIKE_Suzuki") {
					SetVariable ("VAR_SELECTED_BIKE_SUZUKI", "selected=\"selected\"");
				} else if (curVehicle.Make == "BIKE_Yamaha") {
					SetVariable ("VAR_SELECTED_BIKE_YAMAHA", "selected=\"selected\"");
				} else if (curVehicle.Make == "BIKE_Aeon") {
					SetVariable ("VAR_SELECTED_BIKE_AEON", "selected=\"selected\"");
				} else if (curVehicle.Make == "BIKE_Aprilia") {
					SetVariable ("VAR_SELECTED_BIKE_APRILIA", "selected=\"selected\"");
				} else if (curVehicle.Make == "BIKE_Bajaj") {
					SetVariable ("VAR_SELECTED_BIKE_BAJAJ", "selected=\"selected\"");
				} else if (curVehicle.Make == "BIKE_Benelli") {
					SetVariable ("VAR_SELECTED_BIKE_BENELLI", "selected=\"selected\"");
				} else if (curVehicle.Make == "BIKE_Bimota") {
					SetVariable ("VAR_SELECTED_BIKE_BIMOTA", "selected=\"selected\"");
				} else if (curVehicle.Make == "BIKE_BMW") {
					SetVariable ("VAR_SELECTED_BIKE_BMW", "selected=\"selected\"");
				} else if (curVehicle.Make == "BIKE_Buell") {
					SetVariable ("VAR_SELECTED_BIKE_BUELL", "selected=\"selected\"");
				} else if (curVehicle.Make == "BIKE_Cagiva") {
					SetVariable ("VAR_SELECTED_BIKE_CAGIVA", "selected=\"selected\"");
				} else if (curVehicle.Make == "BIKE_Cfmoto") {
					SetVariable ("VAR_SELECTED_BIKE_CFMOTO", "selected=\"selected\"");
				} else if (curVehicle.Make == "BIKE_Dachangjiang") {
					SetVariable ("VAR_SELECTED_BIKE_DACHANGJIANG", "selected=\"selected\"");
				} else if (curVehicle.Make == "BIKE_Daelim") {
					SetVariable ("VAR_SELECTED_BIKE_DAELIM", "selected=\"selected\"");
				} else if (curVehicle.Make == "BIKE_Derbi") {
					SetVariable ("VAR_SELECTED_BIKE_DERBI", "selected=\"selected\"");
				} else if (curVehicle.Make == "BIKE_Ducati") {
					SetVariable ("VAR_SELECTED_BIKE_DUCATI", "selected=\"selected\"");
				} else if (curVehicle.Make == "BIKE_EVT") {
					SetVariable ("VAR_SELECTED_BIKE_EVT", "selected=\"selected\"");
				} else if (curVehicle.Make == "BIKE_Gilera") {
					SetVariable ("VAR_SELECTED_BIKE_GILERA", "selected=\"selected\"");
				} else if (curVehicle.Make == "BIKE_Hartford") {
					SetVariable ("VAR_SELECTED_BIKE_HARTFORD", "selected=\"selected\"");
				} else if (curVehicle.Make == "BIKE_Huasha") {
					SetVariable ("VAR_SELECTED_BIKE_HUASHA", "selected=\"selected\"");
				} else if (curVehicle.Make == "BIKE_Husqvarna") {
					SetVariable ("VAR_SELECTED_BIKE_HUSQVARNA", "selected=\"selected\"");
				} else if (curVehicle.Make == "BIKE_Hyosung") {
					SetVariable ("VAR_SELECTED_BIKE_HYOSUNG", "selected=\"selected\"");
				} else if (curVehicle.Make == "BIKE_Italjet") {
					SetVariable ("VAR_SELECTED_BIKE_ITALJET", "selected=\"selected\"");
				} else if (curVehicle.Make == "BIKE_KTM") {
					SetVariable ("VAR_SELECTED_BIKE_KTM", "selected=\"selected\"");
				} else if (curVehicle.Make == "BIKE_KYMCO") {
					SetVariable ("VAR_SELECTED_BIKE_KYMCO", "selected=\"selected\"");
				} else if (curVehicle.Make == "BIKE_Lambretta") {
					SetVariable ("VAR_SELECTED_BIKE_LAMBRETTA", "selected=\"selected\"");
				} else if (curVehicle.Make == "BIKE_Megelli") {
					SetVariable ("VAR_SELECTED_BIKE_MEGELLI", "selected=\"selected\"");
				} else if (curVehicle.Make == "BIKE_Malaguti") {
					SetVariable ("VAR_SELECTED_BIKE_MALAGUTI", "selected=\"selected\"");
				} else if (curVehicle.Make == "BIKE_Motegi") {
					SetVariable ("VAR_SELECTED_BIKE_MOTEGI", "selected=\"selected\"");
				} else if (curVehicle.Make == "BIKE_Moto Guzzi") {
					SetVariable ("VAR_SELECTED_BIKE_MOTO_GUZZI", "selected=\"selected\"");
				} else if (curVehicle.Make == "BIKE_Moto Morini") {
					SetVariable ("VAR_SELECTED_BIKE_MOTO_MORINI", "selected=\"selected\"");
				} else if (curVehicle.Make == "BIKE_MV Agusta") {
					SetVariable ("VAR_SELECTED_BIKE_MV_AGUSTA", "selected=\"selected\"");
				} else if (curVehicle.Make == "BIKE_Peugeot") {
					SetVariable ("VAR_SELECTED_BIKE_PEUGEOT", "selected=\"selected\"");
				} else if (curVehicle.Make == "BIKE_PGO") {
					SetVariable ("VAR_SELECTED_BIKE_PGO", "selected=\"selected\"");
				} else if (curVehicle.Make == "BIKE_Piaggio") {
					SetVariable ("VAR_SELECTED_BIKE_PIAGGIO", "selected=\"selected\"");
				} else if (curVehicle.Make == "BIKE_Royal Enfield") {
					SetVariable ("VAR_SELECTED_BIKE_ROYAL_ENFIELD", "selected=\"selected\"");
				} else if (curVehicle.Make == "BIKE_SYM") {
					SetVariable ("VAR_SELECTED_BIKE_SYM", "selected=\"selected\"");
				} else if (curVehicle.Make == "BIKE_TGB") {
					SetVariable ("VAR_SELECTED_BIKE_TGB", "selected=\"selected\"");
				} else if (curVehicle.Make == "BIKE_Triumph") {
					SetVariable ("VAR_SELECTED_BIKE_TRIUMPH", "selected=\"selected\"");
				} else if (curVehicle.Make == "BIKE_Vespa") {
					SetVariable ("VAR_SELECTED_BIKE_VESPA", "selected=\"selected\"");
				}

				// A Year of "" picks VAR_SELECTED_YEAR_0000, the token on the blank first option.
				// Any other Year selects the option whose token ends in it, so Year "1950" selects
				// the last option from the loop below. A null Year is not equal to "" and
				// concatenates as nothing, giving a token that no option carries.
				SetVariable ("VAR_SELECTED_YEAR_" + (curVehicle.Year != "" ? curVehicle.Year : "0000"), "selected=\"selected\"");
				
				// BackUI calls VehicleEditClosed only if some page script has defined it, then
				// returns false. Each date setter keeps three views in step: the Date object for
				// the picker, an ISO string in the hidden field that serialize() sends, and the
				// formatted text on screen. Save stops on an empty LicensePlate. Save and delete
				// both pass 'Back();LoadUIHome();', which names the Home screen's loader. The
				// .right fields clear on focus and get LastValue back on blur if left empty. The
				// two VAR_ tokens run last, after every handler is bound.
				UIHtml.Append(@"
<script>
function OnCreateUI()
{
}

function BackUI()
{
    if (typeof VehicleEditClosed == 'function')
        VehicleEditClosed();
    return false;
}

var dtPurchaseDate = null;
function UpdatePurchaseDate(dt)
{
    if (dt != undefined)
    {
        dtPurchaseDate = dt;
        $('#PurchaseDate').val(dt.toISOString());
        $('#PurchaseDateDisplay').text(dateFormat(dt, 'mmmm d, yyyy'));
    }
    else
    {
        dtPurchaseDate = null;
        $('#PurchaseDate').val('');
        $('#PurchaseDateDisplay').html('&nbsp;');
    }
}

var dtInsuranceExpirationDate = null;
function UpdateInsuranceExpirationDate(dt)
{
    if (dt != undefined)
    {
        dtInsuranceExpirationDate = dt;
        $('#InsuranceExpirationDate').val(dt.toISOString());
        $('#InsuranceExpirationDateDisplay').text(dateFormat(dt, 'mmmm d, yyyy'));
    }
    else
    {
        dtInsuranceExpirationDate = null;
        $('#InsuranceExpirationDate').val('');
        $('#InsuranceExpirationDateDisplay').html('&nbsp;');
    }
}

function DeleteVehicle()
{
    " + j("/be?function=VehicleEdit&action=delete&\" + $('#VehicleEditForm').serialize() + \"", "", "Back();LoadUIHome();") + @"
}

$(function(){
	$('#btnPurchaseDate').click(function(){
		DatePicker(dtPurchaseDate, 'UpdatePurchaseDate');
	});

	$('#btnInsuranceExpirationDate').click(function(){
		DatePicker(dtInsuranceExpirationDate, 'UpdateInsuranceExpirationDate');
	});

	$('#btnBackVehicleEdit').click(function(){
        Back();
	});

	$('#btnVehicleSave').click(function(){
        if ($('#LicensePlate').val() == '')
        {
            MessageBox('STR_INPUT_MISSING STR_LICENSEPLATE');
            return;
        }

        " + j("/be?function=VehicleEdit&action=save&\" + $('#VehicleEditForm').serialize() + \"", "", "Back();LoadUIHome();") + @"
	});

	$('#btnDeleteVehicle').click(function(){
        Confirmation('STR_DELETE_RECORD', 'STR_DELETE', 'STR_CANCEL', 'DeleteVehicle()');
	});

    $('.right').focus(function() {
        LastValue = $(this).val();
        $(this).val('');
    });

    $('.right').blur(function() {
        if ($(this).val() == '')
            $(this).val(LastValue);
    });

    VAR_UPDATEPURCHASEDATE
    VAR_UPDATEINSURANCEEXPIRATIONDATE
});
</script>
<div class=""headerWrapper"">
    <div data-role=""header"" class=""pageHeader"" data-theme=""b"">
        <div class=""ui-btn ui-btn-a ui-btn-left headerImgBtn headerBtnBack"" id=""btnBackVehicleEdit""></div>
        <h1>"+pageTitle+@"</h1>
        <div class=""ui-btn ui-btn-right ui-btn-active"" id=""btnVehicleSave"">STR_SAVE</div>
    </div>
</div>
<div id=""ScrollContent"" class=""pageBody withHeader withoutFooter"">
    <div data-role=""content"" class=""contentBody"">
        <div>
            <form id=""VehicleEditForm"">
                <input id=""LicensePlateOrg"" name=""LicensePlateOrg"" value=""" + WebUtility.HtmlEncode(curVehicle.LicensePlate) + @""" type=""hidden"" />
                <ul data-role=""listview"" data-inset=""true"">
                    <li class=""inputWithBreak"">
                        <h3 class=""extendFull"">STR_LICENSEPLATE</h3>
                        <input id=""LicensePlate"" name=""LicensePlate"" value=""" + WebUtility.HtmlEncode(curVehicle.LicensePlate) + @""" type=""text"" placeholder=""--""/>
                    </li>
                    <li class=""androidSelect hasPressState"">
                        <h3>STR_CARMAKE</h3>
                            <select name=""Make"" id=""Make"">
                                <option value=""""></option>
                                <option value=""Acura"" VAR_SELECTED_ACURA>STR_CAR_BRAND_ACURA</option>
                                <option value=""Alfa Romeo"" VAR_SELECTED_ALFA_ROMEO>STR_CAR_BRAND_ALFA_ROMEO</option>
                                <option value=""Audi"" VAR_SELECTED_AUDI>STR_CAR_BRAND_AUDI</option>
                                <option value=""Aston Martin"" VAR_SELECTED_ASTON_MARTIN>STR_CAR_BRAND_ASTON_MARTIN</option>
                                <option value=""Bentley"" VAR_SELECTED_BENTLEY>STR_CAR_BRAND_BENTLEY</option>
                                <option value=""BMW"" VAR_SELECTED_BMW>STR_CAR_BRAND_BMW</option>
                                <option value=""Bugatti"" VAR_SELECTED_BUGATTI>STR_CAR_BRAND_BUGATTI</option>
                                <option value=""Buick"" VAR_SELECTED_BUICK>STR_CAR_BRAND_BUICK</option>
                                <option value=""Chery"" VAR_SELECTED_CHERY>STR_CAR_BRAND_CHERY</option>
                                <option value=""Citroen"" VAR_SELECTED_CITROEN>STR_CAR_BRAND_CITROEN</option>
                                <option value=""Daihatsu"" VAR_SELECTED_DAIHATSU>STR_CAR_BRAND_DAIHATSU</option>
                                <option value=""Daewoo"" VAR_SELECTED_DAEWOO>STR_CAR_BRAND_DAEWOO</option>
                                <option value=""Englon"" VAR_SELECTED_ENGLON>STR_CAR_BRAND_ENGLON</option>
                                <option value=""Ferrari"" VAR_SELECTED_FERRARI>STR_CAR_BRAND_FERRARI</option>
                                <option value=""Fiat"" VAR_SELECTED_FIAT>STR_CAR_BRAND_FIAT</option>
                                <option value=""Ford"" VAR_SELECTED_FORD>STR_CAR_BRAND_FORD</option>
                                <option value=""Geely"" VAR_SELECTED_GEELY>STR_CAR_BRAND_GEELY</option>
                                <option value=""Honda"" VAR_SELECTED_HONDA>STR_CAR_BRAND_HONDA</option>
                                <option value=""Hummer"" VAR_SELECTED_HUMMER>STR_CAR_BRAND_HUMMER</option>
                                <option value=""Hyundai"" VAR_SELECTED_HYUNDAI>STR_CAR_BRAND_HYUNDAI</option>
                                <option value=""Infiniti"" VAR_SELECTED_INFINITI>STR_CAR_BRAND_INFINITI</option>
                                <option value=""Isuzu"" VAR_SELECTED_ISUZU>STR_CAR_BRAND_ISUZU</option>
                                <option value=""Jaguar"" VAR_SELECTED_JAGUAR>STR_CAR_BRAND_JAGUAR</option>
                                <option value=""Jeep"" VAR_SELECTED_JEEP>STR_CAR_BRAND_JEEP</option>
                                <option value=""Kia"" VAR_SELECTED_KIA>STR_CAR_BRAND_KIA</option>
                                <option value=""Lamborghini"" VAR_SELECTED_LAMBORGHINI>STR_CAR_BRAND_LAMBORGHINI</option>
                                <option value=""Land Rover"" VAR_SELECTED_LAND_ROVER>STR_CAR_BRAND_LAND_ROVER</option>
                                <option value=""Lexus"" VAR_SELECTED_LEXUS>STR_CAR_BRAND_LEXUS</option>
                                <option value=""Lotus"" VAR_SELECTED_LOTUS>STR_CAR_BRAND_LOTUS</option>
                                <option value=""Maserati"" VAR_SELECTED_MASERATI>STR_CAR_BRAND_MASERATI</option>
                                <option value=""Maybach"" VAR_SELECTED_MAYBACH>STR_CAR_BRAND_MAYBACH</option>
                                <option value=""Mazda"" VAR_SELECTED_MAZDA>STR_CAR_BRAND_MAZDA</option>
                                <option value=""McLaren"" VAR_SELECTED_MCLAREN>STR_CAR_BRAND_MCLAREN</option>
                                <option value=""Mercedes-Benz"" VAR_SELECTED_MERCEDES-BENZ>STR_CAR_BRAND_MERCEDES_BENZ</option>
                                <option value=""Mini"" VAR_SELECTED_MINI>STR_CAR_BRAND_MINI</option>
                                <option value=""Mitsubish"" VAR_SELECTED_MITSUBISH>STR_CAR_BRAND_MITSUBISH</option>
                                <option value=""Nissan"" VAR_SELECTED_NISSAN>STR_CAR_BRAND_NISSAN</option>
                                <option value=""Opel"" VAR_SELECTED_OPEL>STR_CAR_BRAND_OPEL</option>
                                <option value=""Peugeot"" VAR_SELECTED_PEUGEOT>STR_CAR_BRAND_PEUGEOT</option>
                                <option value=""Porsche"" VAR_SELECTED_PORSCHE>STR_CAR_BRAND_PORSCHE</option>
                                <option value=""Renault"" VAR_SELECTED_RENAULT>STR_CAR_BRAND_RENAULT</option>
                                <option value=""Rolls Royce"" VAR_SELECTED_ROLLS_ROYCE>STR_CAR_BRAND_ROLLS_ROYCE</option>
                                <option value=""Saab"" VAR_SELECTED_SAAB>STR_CAR_BRAND_SAAB</option>
                                <option value=""Smart"" VAR_SELECTED_SMART>STR_CAR_BRAND_SMART</option>
                                <option value=""SsangYong"" VAR_SELECTED_SSANGYONG>STR_CAR_BRAND_SSANGYONG</option>
                                <option value=""Subaru"" VAR_SELECTED_SUBARU>STR_CAR_BRAND_SUBARU</option>
                                <option value=""Suzuki"" VAR_SELECTED_SUZUKI>STR_CAR_BRAND_SUZUKI</option>
                                <option value=""Tesla"" VAR_SELECTED_TESLA>STR_CAR_BRAND_TESLA</option>
                                <option value=""Toyota"" VAR_SELECTED_TOYOTA>STR_CAR_BRAND_TOYOTA</option>
                                <option value=""Volkswagen"" VAR_SELECTED_VOLKSWAGEN>STR_CAR_BRAND_VOLKSWAGEN</option>
                                <option value=""Volvo"" VAR_SELECTED_VOLVO>STR_CAR_BRAND_VOLVO</option>

                                <!-- MOTORCYCLE -->

                                <option value=""BIKE_Harley-Davidson"" VAR_SELECTED_BIKE_HARLEY_DAVIDSON>STR_CAR_BRAND_BIKE_HARLEY_DAVIDSON</option>
                                <option value=""BIKE_Honda"" VAR_SELECTED_BIKE_HONDA>STR_CAR_BRAND_BIKE_HONDA</option>
                                <option value=""BIKE_Kawasaki"" VAR_SELECTED_BIKE_KAWASAKI>STR_CAR_BRAND_BIKE_KAWASAKI</option>
                                <option value=""BIKE_Suzuki"" VAR_SELECTED_BIKE_SUZUKI>STR_CAR_BRAND_BIKE_SUZUKI</option>
                                <option value=""BIKE_Yamaha"" VAR_SELECTED_BIKE_YAMAHA>STR_CAR_BRAND_BIKE_YAMAHA</option>
                                <option value=""BIKE_Aeon"" VAR_SELECTED_BIKE_AEON>STR_CAR_BRAND_BIKE_AEON</option>
                                <option value=""BIKE_Aprilia"" VAR_SELECTED_BIKE_APRILIA>STR_CAR_BRAND_BIKE_APRILIA</option>
                                <option value=""BIKE_Bajaj"" VAR_SELECTED_BIKE_BAJAJ>STR_CAR_BRAND_BIKE_BAJAJ</option>
                                <option value=""BIKE_Benelli"" VAR_SELECTED_BIKE_BENELLI>STR_CAR_BRAND_BIKE_BENELLI</option>
                                <option value=""BIKE_Bimota"" VAR_SELECTED_BIKE_BIMOTA>STR_CAR_BRAND_BIKE_BIMOTA</option>
                                <option value=""BIKE_BMW"" VAR_SELECTED_BIKE_BMW>STR_CAR_BRAND_BIKE_BMW</option>
                                <option value=""BIKE_Buell"" VAR_SELECTED_BIKE_BUELL>STR_CAR_BRAND_BIKE_BUELL</option>
                                <option value=""BIKE_Cagiva"" VAR_SELECTED_BIKE_CAGIVA>STR_CAR_BRAND_BIKE_CAGIVA</option>
                                <option value=""BIKE_Cfmoto"" VAR_SELECTED_BIKE_CFMOTO>STR_CAR_BRAND_BIKE_CFMOTO</option>
                                <option value=""BIKE_Daelim"" VAR_SELECTED_BIKE_DAELIM>STR_CAR_BRAND_BIKE_DAELIM</option>
                                <option value=""BIKE_Derbi"" VAR_SELECTED_BIKE_DERBI>STR_CAR_BRAND_BIKE_DERBI</option>
                                <option value=""BIKE_Ducati"" VAR_SELECTED_BIKE_DUCATI>STR_CAR_BRAND_BIKE_DUCATI</option>
                                <option value=""BIKE_EVT"" VAR_SELECTED_BIKE_EVT>STR_CAR_BRAND_BIKE_EVT</option>
                                <option value=""BIKE_Gilera"" VAR_SELECTED_BIKE_GILERA>STR_CAR_BRAND_BIKE_GILERA</option>
                                <option value=""BIKE_Hartford"" VAR_SELECTED_BIKE_HARTFORD>STR_CAR_BRAND_BIKE_HARTFORD</option>
                                <option value=""BIKE_Huasha"" VAR_SELECTED_BIKE_HUASHA>STR_CAR_BRAND_BIKE_HUASHA</option>
                                <option value=""BIKE_Husqvarna"" VAR_SELECTED_BIKE_HUSQVARNA>STR_CAR_BRAND_BIKE_HUSQVARNA</option>
                                <option value=""BIKE_Hyosung"" VAR_SELECTED_BIKE_HYOSUNG>STR_CAR_BRAND_BIKE_HYOSUNG</option>
                                <option value=""BIKE_Italjet"" VAR_SELECTED_BIKE_ITALJET>STR_CAR_BRAND_BIKE_ITALJET</option>
                                <option value=""BIKE_KTM"" VAR_SELECTED_BIKE_KTM>STR_CAR_BRAND_BIKE_KTM</option>
                                <option value=""BIKE_KYMCO"" VAR_SELECTED_BIKE_KYMCO>STR_CAR_BRAND_BIKE_KYMCO</option>
                                <option value=""BIKE_Lambretta"" VAR_SELECTED_BIKE_LAMBRETTA>STR_CAR_BRAND_BIKE_LAMBRETTA</option>
                                <option value=""BIKE_Megelli"" VAR_SELECTED_BIKE_MEGELLI>STR_CAR_BRAND_BIKE_MEGELLI</option>
                                <option value=""BIKE_Malaguti"" VAR_SELECTED_BIKE_MALAGUTI>STR_CAR_BRAND_BIKE_MALAGUTI</option>
                                <option value=""BIKE_Motegi"" VAR_SELECTED_BIKE_MOTEGI>STR_CAR_BRAND_BIKE_MOTEGI</option>
                                <option value=""BIKE_Moto Guzzi"" VAR_SELECTED_BIKE_MOTO_GUZZI>STR_CAR_BRAND_BIKE_MOTO_GUZZI</option>
                                <option value=""BIKE_Moto Morini"" VAR_SELECTED_BIKE_MOTO_MORINI>STR_CAR_BRAND_BIKE_MOTO_MORINI</option>
                                <option value=""BIKE_MV Agusta"" VAR_SELECTED_BIKE_MV_AGUSTA>STR_CAR_BRAND_BIKE_MV_AGUSTA</option>
                                <option value=""BIKE_Peugeot"" VAR_SELECTED_BIKE_PEUGEOT>STR_CAR_BRAND_BIKE_PEUGEOT</option>
                                <option value=""BIKE_PGO"" VAR_SELECTED_BIKE_PGO>STR_CAR_BRAND_BIKE_PGO</option>
                                <option value=""BIKE_Piaggio"" VAR_SELECTED_BIKE_PIAGGIO>STR_CAR_BRAND_BIKE_PIAGGIO</option>
                                <option value=""BIKE_Royal Enfield"" VAR_SELECTED_BIKE_ROYAL_ENFIELD>STR_CAR_BRAND_BIKE_ROYAL_ENFIELD</option>
                                <option value=""BIKE_SYM"" VAR_SELECTED_BIKE_SYM>STR_CAR_BRAND_BIKE_SYM</option>
                                <option value=""BIKE_TGB"" VAR_SELECTED_BIKE_TGB>STR_CAR_BRAND_BIKE_TGB</option>
                                <option value=""BIKE_Triumph"" VAR_SELECTED_BIKE_TRIUMPH>STR_CAR_BRAND_BIKE_TRIUMPH</option>
                                <option value=""BIKE_Vespa"" VAR_SELECTED_BIKE_VESPA>STR_CAR_BRAND_BIKE_VESPA</option>
                            </select>
                    </li>
                    <li class=""inputWithBreak"">
                        <h3 class=""extendFull"">STR_CARMODEL</h3>
                        <input id=""Model"" name=""Model"" value=""" + WebUtility.HtmlEncode(curVehicle.Model) + @""" type=""text"" placeholder=""--"" />
                    </li>
                    <li class=""androidSelect hasPressState"">
                        <h3>STR_CARYEAR</h3>
                            <select name=""Year"" id=""Year"">
                                <option value="""" VAR_SELECTED_YEAR_0000></option>");
				// Years run from the device's current year down to 1950 inclusive, newest first. A
				// current year Y therefore gives Y minus 1950 plus 1 options after the blank one.
				// A stored Year outside that range matches no option.
				for (int year = (DateTime.Now.Year); year >= 1950; year--) {
					// The value, the token suffix and the visible text are all the same year
					// number, so the token set from curVehicle.Year lines up with exactly one
					// option.
					UIHtml.Append (@"<option value=""" + year + @""" VAR_SELECTED_YEAR_" + year + @">" + year + @"</option>");
				}
				// Every text field is filled from curVehicle through WebUtility.HtmlEncode, so a
				// quote in stored text is written as &quot; and stays inside the value attribute.
				// The two date rows carry empty hidden inputs, which the update calls queued at
				// the end of the ready function then fill.
				UIHtml.Append(@"
                            </select>
                    </li>
                    <li>
                        <h3>STR_COLOR</h3>
                        <p class=""ui-li-aside"">
                            <input id=""Color"" name=""Color"" value=""" + WebUtility.HtmlEncode(curVehicle.Color) + @""" type=""text"" class=""right"" placeholder=""--"" />
                        </p>
                    </li>
                    <li>
                        <h3>STR_ODOMETER <small>STR_KM_MILE</small></h3>
                        <p class=""ui-li-aside"">
                            <input id=""Odometer"" name=""Odometer"" value=""" + WebUtility.HtmlEncode(curVehicle.Odometer) + @"""  class=""right"" placeholder=""--""/>
                    </p>   
                    </li>
                </ul>
                <ul data-role=""listview"" data-inset=""true"">
                    <li>
                        <h3>STR_VIN</h3>
                        <p class=""ui-li-aside"">
                            <input id=""VIN"" name=""VIN"" value=""" + WebUtility.HtmlEncode(curVehicle.VIN) + @""" type=""text""  class=""right"" placeholder=""--""/>
                        </p>   
                    </li>
                    <li>
                        <h3>STR_PURCHASE_PRICE</h3>
                        <p class=""ui-li-aside"">
                            <input id=""PurchasePrice"" name=""PurchasePrice"" value=""" + WebUtility.HtmlEncode(curVehicle.PurchasePrice) + @""" type=""text""  class=""right"" placeholder=""--""/>
                        </p>   
                    </li>
                    <li class=""androidSelect"">
                        <div class=""ui-btn ui-btn-icon-right ui-icon-carat-r"" id=""btnPurchaseDate"">
                            <h3>STR_PURCHASE_DATE</h3>
                            <input type=""hidden"" name=""PurchaseDate"" id=""PurchaseDate"" value="""" >
                            <p class=""ui-li-aside"" id=""PurchaseDateDisplay""></p>
                        </div>
                    </li>
                </ul>
                <ul data-role=""listview"" data-inset=""true"">
                    <li class=""inputWithBreak"">
                        <h3 class=""extendFull"">STR_INSURANCECOMPANY</h3>
                        <input id=""InsuranceCompany"" name=""InsuranceCompany"" value=""" + WebUtility.HtmlEncode(curVehicle.InsuranceCompany) + @""" type=""text"" placeholder=""--"" />
                    </li>
                    <li class=""inputWithBreak"">
                        <h3 class=""extendFull"">STR_INSURANCEPOLICYNO</h3>
                        <input id=""InsurancePolicyNumber"" name=""InsurancePolicyNumber"" value=""" + WebUtility.HtmlEncode(curVehicle.InsurancePolicyNumber) + @""" type=""text"" placeholder=""--""  />
                    </li>
                    <li class=""androidSelect"">
                        <div class=""ui-btn ui-btn-icon-right ui-icon-carat-r"" id=""btnInsuranceExpirationDate"">
                            <h3>STR_INSURANCEEXPIRYDATE</h3>
                            <input type=""hidden"" name=""InsuranceExpirationDate"" id=""InsuranceExpirationDate"" value="""" >
                            <p class=""ui-li-aside"" id=""InsuranceExpirationDateDisplay""></p>
                        </div>
                    </li>
                    <li class=""inputWithBreak"">
                        <h3 class=""extendFull"">STR_INSURANCEAGENTNAME</h3>
                        <input id=""InsuranceAgentName"" name=""InsuranceAgentName"" value=""" + WebUtility.HtmlEncode(curVehicle.InsuranceAgentName) + @""" type=""text"" placeholder=""--"" />
                    </li>
                    <li class=""inputWithBreak"">
                        <h3>STR_INSURANCEAGENTPHONENO</h3>
                        <input id=""InsuranceAgentPhoneNo"" name=""InsuranceAgentPhoneNo"" value=""" + WebUtility.HtmlEncode(curVehicle.InsuranceAgentPhoneNo) + @""" type=""text"" placeholder=""--"" />
                    </li>
                    <li class=""inputWithBreak"">
                        <h3 class=""extendFull"">STR_INSURANCECLAIMPHONENO</h3>
                        <input id=""InsuranceClaimPhoneNo"" name=""InsuranceClaimPhoneNo"" value=""" + WebUtility.HtmlEncode(curVehicle.InsuranceClaimPhoneNo) + @""" type=""text"" placeholder=""--"" />
                    </li>
                </ul>");
				// The delete button appears only when curVehicle has a non-empty plate, which is
				// the case for a vehicle found by the lookup. Its handler asks for confirmation
				// and names DeleteVehicle as text, so renaming that function means changing the
				// string as well.
				if (!String.IsNullOrEmpty (curVehicle.LicensePlate)) {
					UIHtml.Append(@"<button class=""ui-btn ui-btn-d ui-corner-all"" id=""btnDeleteVehicle"">STR_DELETE</button>");
				}
				// Closes the form and the page body; this edit screen has no footer.
				UIHtml.Append(@"
            </form>
        </div>
    </div>
</div>
");
			}
			else if (UI == "Features")
			{
				// The tab bar repeats the 'UI1' to 'UI5' pairs used by the other hub screens, with
				// the Features tab selected. feature01 to feature03 open the three record listings
				// built by the combined listing branch, feature04 and feature05 open the two map
				// screens, and feature07, feature08, feature11 and feature12 open the screens they
				// name. feature06 dials a fixed number through Telephone with a label key.
				// feature09 passes a path-style value to UI instead of a screen name.
				UIHtml.Append(@"
<script>
function OnCreateUI()
{
}

$(function(){
    /* Preload page requires to call OnCreateUI() manually */
    OnCreateUI();

    $('#btnFeaturesHKTabBar01').click(function(){
        UI('Coupons', 'UI2');
	});

	$('#btnFeaturesHKTabBar02').click(function(){
        UI('ParkingAssistant', 'UI3');
	});

	$('#btnFeaturesHKTabBar03').click(function(){
        UI('Home', 'UI1');
	});

	$('#btnFeaturesHKTabBar04').click(function(){
        UI('Traffic', 'UI4');
	});

	$('#btnFeaturesHKTabBar05').click(function(){
        UI('Features', 'UI5');
    });

    $('#feature01').click(function(){
		UI('FuelConsumption');
	});
	$('#feature02').click(function(){
		UI('Expense');
	});
	$('#feature03').click(function(){
		UI('Maintenance');
	});
	$('#feature04').click(function(){
		UI('GasStations');
	});
	$('#feature05').click(function(){
		UI('Parkings');
	});

    $('#feature06').click(function(){
        Telephone('21234567', 'STR_CALL_TOW_SERVICE');
	});
	$('#feature07').click(function(){
		UI('PointSystem');
	});
	$('#feature08').click(function(){
		UI('Reports');
	});
	$('#feature09').click(function(){
");
				// Body of the feature09 handler. Like the coupon details opened from the Coupons
				// list, this UI argument is a path rather than a screen name.
				UIHtml.Append(@"UI('/Api/UI/Insurance/HK_Android');");
				// Closes the feature09 handler, binds the remaining tiles, and draws the tile grid
				// and the tab bar.
				UIHtml.Append(@"
	});
	$('#feature10').click(function(){
		UI('Todo');
	});
	$('#feature11').click(function(){
		UI('Information');
	});
	$('#feature12').click(function(){
		UI('Settings');
	});

});
</script>
<div class=""headerWrapper"">
    <div data-role=""header"" class=""pageHeader"" data-theme=""b"">
        <h1>STR_FEATURES</h1>
    </div>
</div>
<div id=""ScrollContent"" class=""pageBody withHeader withFooter"">
    <div data-role=""content"">
        <div class=""thumbs three"">
            <div class=""indexBtn01"" id=""feature01""><strong></strong><span>STR_RECORDFUELCOMSUMPTION</span></div>
            <div class=""indexBtn02"" id=""feature02""><strong></strong><span>STR_RECORDEXPENSE</span></div>
            <div class=""indexBtn03"" id=""feature03""><strong></strong><span>STR_RECORDMAINTENANCE</span></div>
            <div class=""indexBtn04"" id=""feature04""><strong></strong><span>STR_GASSTATIONS</span></div>
            <div class=""indexBtn05"" id=""feature05""><strong></strong><span>STR_PARKINGS</span></div>
            <div class=""indexBtn06"" id=""feature06""><strong></strong><span>STR_TOW_SERVICE</span></div>
            <div class=""indexBtn07"" id=""feature07""><strong></strong><span>STR_POINTSYSTEM_RECORDS</span></div>
            <div class=""indexBtn08"" id=""feature08""><strong></strong><span>STR_STATISTIC</span></div>
            <div class=""indexBtn09"" id=""feature09""><strong></strong><span>STR_AUTO_INSURANCE</span></div>
            <!--<div class=""indexBtn10"" id=""feature10""><strong></strong><span>STR_TODO</span></div>-->
            <div class=""indexBtn11"" id=""feature11""><strong></strong><span>STR_USEFUL_INFO</span></div>
            <div class=""indexBtn12"" id=""feature12""><strong></strong><span>STR_SETTINGS</span></div>
        </div>
    </div>
</div>
<footer class=""footer"">
    <div class=""footerTabBar"">
        <ul>
            <li><div id=""btnFeaturesHKTabBar01"" class=""tabBarBtn01 ""><span>STR_COUPONS</span></div></li>
            <li><div id=""btnFeaturesHKTabBar02"" class=""tabBarBtn02""><span>STR_PARKINGASSISTANT</span></div></li>
            <li><div id=""btnFeaturesHKTabBar03"" class=""tabBarBtn03""></div></li>
            <li><div id=""btnFeaturesHKTabBar04"" class=""tabBarBtn04""><span>STR_TRAFFIC</span></div></li>
            <li><div id=""btnFeaturesHKTabBar05"" class=""tabBarBtn05 selected""><span>STR_FEATURES</span></div></li>
        </ul>
    </div>
</footer>
");
			}
			else if (UI == "Coupons")
			{
				// OnShowUI asks for the coupon listing each time the screen is shown, not only
				// when it is created. SetCouponsListing ignores an undefined or empty reply,
				// leaving the no-data item in place. Otherwise it replaces the list, refreshes the
				// listview, and sets up lazy loading inside ScrollContent with an immediate
				// 'appear' trigger, so every image starts loading without a scroll. The click
				// handler is delegated from CouponsListing, so it keeps working after items are
				// replaced; only ids starting with Coupon_ open, using the id in the path.
				UIHtml.Append(@"
<script>
function OnCreateUI()
{
}

function OnShowUI()
{
    " + j("/be", "function:'Coupons'", "") + @"
}

function OnLeaveUI()
{
}

function SetCouponsListing(html)
{
    if (html == undefined || html == '')
		return;

	$('#CouponsListing').html(html);
	$('#CouponsListing').listview('refresh');
    CouponsLoadListingImages();
}

function CouponsLoadListingImages()
{
    if ($('#ScrollContent').length > 0)
    {
        $("".propertyPicWrapper"").lazyload({
            container: $('#ScrollContent'),
            skip_invisible: false
        });

        $("".propertyPicWrapper"").trigger('appear');
    }
}

$(function(){
    /* Preload page requires to call OnCreateUI() manually */
    OnCreateUI();

    $('#btnCouponsHKTabBar01').click(function(){
        UI('Coupons', 'UI2');
	});

	$('#btnCouponsHKTabBar02').click(function(){
        UI('ParkingAssistant', 'UI3');
	});

	$('#btnCouponsHKTabBar03').click(function(){
        UI('Home', 'UI1');
	});

	$('#btnCouponsHKTabBar04').click(function(){
        UI('Traffic', 'UI4');
	});

	$('#btnCouponsHKTabBar05').click(function(){
        UI('Features', 'UI5');
    });


    $('#CouponsListing').on('click', 'li', function(list){
        if (this.id.match('^Coupon_'))
            UI('/Api/UI/Coupons/' + this.id);
    });

});
</script>
<div class=""headerWrapper"" id=""CouponsHeaderWrapper"">
    <div data-role=""header"" class=""pageHeader"" data-theme=""b"">
        <h1>STR_COUPONS</h1>
    </div>
<!--
        <div id=""menuWrapper"" class=""menuWrapper"">
            <div class=""menuSroller"">
                <ul class=""menuList"">
                    <li><div class=""menuBarBtn01 blue selected"">All Results</div></li>
                    <li><div class=""menuBarBtn02 blue"">Bookmarked</div></li>
                </ul>
            </div>
        </div>
-->
</div>
<div id=""ScrollContent"" class=""pageBody withHeader withFooter"" style=""overflow-y: auto;"">
    <div data-role=""content"">
        <div class=""contentBody"">
            <div id=""CouponsEmpty"">
                <ul data-role=""listview"" class=""stockListView"" id=""CouponsListing"">
                    <li  class=""listingNoInfoBtn"" id=""btnCouponsEmtpyAdd""><span class=""dateBlock IconNoEntry""></span><span class=""listingNoInfo"">STR_NO_DATA</span>
                    </li>
                </ul>
            </div>

        </div>
    </div>
</div>
<footer class=""footer"">
    <div class=""footerTabBar"">
        <ul>
            <li><div id=""btnCouponsHKTabBar01"" class=""tabBarBtn01 selected""><span>STR_COUPONS</span></div></li>
            <li><div id=""btnCouponsHKTabBar02"" class=""tabBarBtn02""><span>STR_PARKINGASSISTANT</span></div></li>
            <li><div id=""btnCouponsHKTabBar03"" class=""tabBarBtn03""></div></li>
            <li><div id=""btnCouponsHKTabBar04"" class=""tabBarBtn04""><span>STR_TRAFFIC</span></div></li>
            <li><div id=""btnCouponsHKTabBar05"" class=""tabBarBtn05""><span>STR_FEATURES</span></div></li>
        </ul>
    </div>
</footer>
");
			}
			else if (UI == "PointSystem")
			{				
				// OnCreateUI loads the listing once, and the edit screen calls LoadUIPointSystem
				// again after a save or delete through the callback text it passes.
				// SetPointSystemListing skips an undefined reply but accepts an empty string,
				// which clears the list. Clicks are delegated from the listing and ignore items
				// without an id. An item's id becomes the edit screen's key1, and both add buttons
				// pass -1 for a new record.
				UIHtml.Append(@"
<script>
function OnCreateUI()
{
    LoadUIPointSystem();
}

function LoadUIPointSystem()
{
    $('#PointSystemEmpty').hide();
    $('#PointSystemContent').show();
    " + j("/be", "function:'PointSystemListing'", "SetPointSystemListing(j.html);") + @"
}

function SetPointSystemListing(html)
{
    if (html == undefined)
		return;

	$('#PointSystemListing').html(html);
	$('#PointSystemListing').listview('refresh');
}

$(function(){
	$('#btnBackPointSystem').click(function(){
		Back();
	});

    $('#btnAddNewPointSystem, #btnPointSystemEmtpyAdd').click(function(){
        UI('PointSystemEdit', -1);
    });

    $('#PointSystemListing').on('click', 'li', function(){
        if (this.id == '')
            return;

        UI('PointSystemEdit', this.id);
    });
});

</script>
<div class=""headerWrapper"">
    <div data-role=""header"" class=""pageHeader"" data-theme=""b"">
        <div class=""ui-btn ui-btn-a ui-btn-left headerImgBtn headerBtnBack"" id=""btnBackPointSystem""></div>
        <h1>STR_POINTSYSTEM_RECORD_1</h1>
        <div class=""ui-btn headerImgBtn headerBtnRight ui-btn-right headerBtnAdd"" id=""btnAddNewPointSystem""></div>
    </div>
</div>
<div id=""ScrollContent"" class=""pageBody withHeader withoutFooter"">
    <div data-role=""content"">
        <div class=""contentBody"">

            <div id=""PointSystemContent"">
                <ul data-role=""listview"" class=""plainListView thumbListView  withRightItems pseudoThumbListView indexListView"" id=""PointSystemListing"">
                </ul>
            </div>

            <div id=""PointSystemEmpty"" style=""display: none;"">
                <ul data-role=""listview"" class=""plainListView thumbListView withRightItems pseudoThumbListView indexListView"">
                    <li class=""listingNoInfoBtn"" id=""btnPointSystemEmtpyAdd""><span class=""dateBlock IconNoEntry""></span><span class=""listingNoInfo"">STR_NO_DATA<strong>STR_ADDDATA</strong></span></li>
                </ul>
            </div>

        </div>
    </div>
</div>
<footer class=""footer"">
    <div class=""footerSumWrapper"">
        <ul data-role=""listview"" class=""plainListView  thumbListView  withRightItems noBorder androidNoOffset"">
            <li><span class=""dateBlock"">
                <h5 id=""PointSystemItems""></h5>
                <small>STR_NOOFITEMS</small></span>
                <p class=""ui-li-aside""><strong id=""PointSystemAmount""></strong> <small>STR_POINTSYSTEM_POINTS</small><small class=""subInfo"">STR_POINTSYSTEM_POINTS_2YEARS</small></p>
            </li>
        </ul>
        </div>
</footer>
");
			}
			else if (UI == "PointSystemEdit")
			{
				// -1 means a new record, and it stays so when key1 is absent.
				int tid = -1;
				if (q.ContainsKey ("key1")) {
					// key1 is read as a number and used below as an index into
					// TrafficOffences.items.
					tid = GetIntValue ("key1", q);
				}
				// VAR_ID fills the hidden id input, so the index travels back with the serialized
				// form on save and delete.
				SetVariable ("VAR_ID", tid.ToString ());

				TrafficOffence trafficOffence = null;
				// Only an index below the item count loads a record. With three stored items,
				// index 2 loads the last one, while index 3 leaves every field token without a
				// value, as for a new record.
				if (tid != -1 && tid < TrafficOffences.items.Count) {
					// The record is read by position, so the index must refer to the same list
					// order the listing screen used for its item ids.
					trafficOffence = TrafficOffences.items [tid];

					// The date reaches the page as a call that runs at the end of the ready
					// function, after the date picker handler is bound.
					SetVariable ("VAR_TRAFFIC_OFFENCE_DATE", "UpdateTrafficOffenceDate(" + GetJSDate (trafficOffence.Date) + ");");
					// These text values fill the inputs' value attributes and the Location
					// textarea through their tokens.
					SetVariable ("VAR_LICENSE_PLATE", trafficOffence.LicensePlate);
					SetVariable ("VAR_TRANSACTION", trafficOffence.Transaction);
					SetVariable ("VAR_CODE", trafficOffence.Code);
					// The stored penalty is appended to the token name, so "600" gives
					// VAR_FIXEDPENALTY_600, the token on the $600 option. A value that is not one
					// of the five listed amounts matches no option, and an empty value is skipped.
					if (trafficOffence.FixedPenalty != "") {
						SetVariable ("VAR_FIXEDPENALTY_" + trafficOffence.FixedPenalty, "selected=\"selected\"");
					}
					// Same rule for points: only "3", "5" and "10" have options, so only those
					// values preselect one.
					if (trafficOffence.Points != "") {
						SetVariable ("VAR_POINTS_" + trafficOffence.Points, "selected=\"selected\"");
					}
					SetVariable ("VAR_ROAD", trafficOffence.Road);
					SetVariable ("VAR_LOCATION", trafficOffence.Location);
					SetVariable ("VAR_OFFICER", trafficOffence.Officer);
					SetVariable ("VAR_UNIT", trafficOffence.Unit);
				}

				// Save checks the date, the penalty and the points in that order. It shows a
				// message for the first empty field and sends nothing. Save and delete both pass
				// 'Back();LoadUIPointSystem();', which reloads the listing screen's content. The
				// delete button's confirmation names 'DeleteTrafficOffence()' as text, so renaming
				// that function means changing the string too. The .right fields clear on focus
				// and restore LastValue on blur when left empty.
				UIHtml.Append(@"
<script>
function OnCreateUI()
{
}

var dtTrafficOffenceDate = null;
function UpdateTrafficOffenceDate(dt)
{
    if (dt != undefined)
    {
        dtTrafficOffenceDate = dt;
        $('#TrafficOffenceDate').val(dt.toISOString());
        $('#TrafficOffenceDateDisplay').text(dateFormat(dt, 'mmmm d, yyyy'));
    }
    else
    {
        dtTrafficOffenceDate = null;
        $('#TrafficOffenceDate').val('');
        $('#TrafficOffenceDateDisplay').html('&nbsp;');
    }
}

function DeleteTrafficOffence()
{
    " + j("/be?function=PointSystemEdit&action=delete&\" + $('#TrafficOffenceEditForm').serialize() + \"", "", "Back();LoadUIPointSystem();") + @"
}

$(function(){           
	$('#btnTrafficOffenceDate').click(function(){
		DatePicker(dtTrafficOffenceDate, 'UpdateTrafficOffenceDate');
	});

	$('#btnBackTrafficOffenceEdit').click(function(){
        Back();
	});

	$('#btnSavePageTrafficOffenceEdit').click(function(){
        if ($('#TrafficOffenceDate').val() == '')
        {
            MessageBox('STR_INPUT_MISSING STR_DATE');
            return;
        }

        if ($('#FixedPenalty').val() == '')
        {
            MessageBox('STR_INPUT_MISSING STR_POINTSYSTEM_RECORD_7');
            return;
        }

        if ($('#Points').val() == '')
        {
            MessageBox('STR_INPUT_MISSING STR_POINTSYSTEM_RECORD_8');
            return;
        }

    " + j("/be?function=PointSystemEdit&action=save&\" + $('#TrafficOffenceEditForm').serialize() + \"", "", "Back();LoadUIPointSystem();") + @"
	});

	$('#btnDeleteTrafficOffence').click(function(){
        Confirmation('STR_DELETE_RECORD', 'STR_DELETE', 'STR_CANCEL', 'DeleteTrafficOffence()');
	});

    $('.right').focus(function() {
        LastValue = $(this).val();
        $(this).val('');
    });

    $('.right').blur(function() {
        if ($(this).val() == '')
            $(this).val(LastValue);
    });

    VAR_TRAFFIC_OFFENCE_DATE
});
</script>
<div class=""headerWrapper"">
    <div data-role=""header"" class=""pageHeader"" data-theme=""b"">
        <div class=""ui-btn ui-btn-a ui-btn-left headerImgBtn headerBtnBack"" id=""btnBackTrafficOffenceEdit""></div>
        <h1>STR_POINTSYSTEM_RECORD_1</h1>
        <div class=""ui-btn ui-btn-right ui-btn-active"" id=""btnSavePageTrafficOffenceEdit"">STR_SAVE</div>
    </div>
</div>
<div id=""ScrollContent"" class=""pageBody withHeader withoutFooter"">
    <div data-role=""content"" class=""contentBody"">
        <div>
            <form id=""TrafficOffenceEditForm"">
                <input type=""hidden"" name=""id"" value=""VAR_ID"">
                <ul data-role=""listview"" data-inset=""true"">
                    <li class=""androidSelect"" id=""btnTrafficOffenceDate"">
                        <div class=""ui-btn ui-btn-icon-right ui-icon-carat-r"">
                        <h3>STR_DATE</h3>
                        <input type=""hidden"" name=""TrafficOffenceDate"" id=""TrafficOffenceDate"" value="""">
                        <p class=""ui-li-aside"" id=""TrafficOffenceDateDisplay""></p>
                        </div>
                    </li>
                    <li>
                        <h3>STR_POINTSYSTEM_RECORD_4</h3>
                        <p class=""ui-li-aside"">
                            <input name=""LicensePlate"" type=""text"" id=""LicensePlate"" class=""right"" value=""VAR_LICENSE_PLATE"" placeholder=""--"" />
                        </p>
                    </li>
                    <li>
                        <h3>STR_POINTSYSTEM_RECORD_5</h3>
                        <p class=""ui-li-aside"">
                            <input name=""Transaction"" type=""text"" id=""Transaction"" class=""right"" value=""VAR_TRANSACTION"" placeholder=""--"" />
                        </p>
                    </li>
                </ul>
                <ul data-role=""listview"" data-inset=""true"">
                    <li class=""inputWithBreak"">
                        <h3 class=""extendFull"">STR_POINTSYSTEM_RECORD_6</h3>
                            <input name=""Code"" type=""text"" id=""Code"" value=""VAR_CODE"" placeholder=""--"" />
                    </li>
                    <li class=""androidSelect hasPressState"">
                        <h3>STR_POINTSYSTEM_RECORD_7</h3>
                            <select name=""FixedPenalty"" id=""FixedPenalty"">
                                <option value=""""></option>
                                <option value=""1000"" VAR_FIXEDPENALTY_1000>$1000</option>
                                <option value=""600"" VAR_FIXEDPENALTY_600>$600</option>
                                <option value=""450"" VAR_FIXEDPENALTY_450>$450</option>
                                <option value=""320"" VAR_FIXEDPENALTY_320>$320</option>
                                <option value=""230"" VAR_FIXEDPENALTY_230>$230</option>
                            </select>
                    </li>
                    <li class=""androidSelect hasPressState"">
                        <h3 class=""extendSeventy"">STR_POINTSYSTEM_RECORD_8</h3>
                            <select name=""Points"" id=""Points"">
                                <option value=""""></option>
                                <option value=""3"" VAR_POINTS_3>3 STR_POINTSYSTEM_POINTS</option>
                                <option value=""5"" VAR_POINTS_5>5 STR_POINTSYSTEM_POINTS</option>
                                <option value=""10"" VAR_POINTS_10>10 STR_POINTSYSTEM_POINTS</option>
                            </select>
                    </li>
                </ul>
                <ul data-role=""listview"" data-inset=""true"">
                    <li class=""inputWithBreak"">
                        <h3 class=""extendFull"">STR_POINTSYSTEM_RECORD_9</h3>
                            <input name=""Road"" type=""text"" id=""Road"" value=""VAR_ROAD"" placeholder=""--"" />
                    </li>
                    <li>
                        <h3>STR_LOCATION</h3>
                        <textarea id=""Location"" name=""Location""   placeholder=""--"">VAR_LOCATION</textarea>
                    </li>
                </ul>
                <ul data-role=""listview"" data-inset=""true"">
                    <li class=""inputWithBreak"">
                        <h3 class=""extendFull"">STR_POINTSYSTEM_RECORD_11</h3>
                            <input name=""Officer"" type=""text"" id=""Officer"" value=""VAR_OFFICER"" placeholder=""--"" />
                    </li>
                    <li class=""inputWithBreak"">
                        <h3 class=""extendFull"">STR_POINTSYSTEM_RECORD_12</h3>
                            <input name=""Unit"" type=""text"" id=""Unit"" value=""VAR_UNIT"" placeholder=""--"" />
                    </li>
                </ul>
");
				// Delete appears only when an index was given, so a new record cannot be deleted
				// before it has been saved.
				if (tid != -1) {
					UIHtml.Append(@"<button class=""ui-btn ui-btn-d ui-corner-all"" id=""btnDeleteTrafficOffence"">STR_DELETE</button>");
				}
				// Closes the form and the page body; edit screens have no footer.
				UIHtml.Append(@"
            </form>
        </div>
    </div>
</div>
");
			}
			else if (UI == "FuelConsumptionEdit")
			{
				// key1 is the vehicle's plate and key2 its row among that vehicle's fuel records,
				// -1 for a new one, as passed by the listing screen's add and item handlers.
				string licensePlate = GetStringValue ("key1", q);
				int tid = GetIntValue ("key2", q);
				// VAR_ID and VAR_LICENSE_PLATE go into hidden inputs, so save and delete carry
				// both the vehicle and the row.
				SetVariable ("VAR_ID", tid.ToString ());
				SetVariable ("VAR_LICENSE_PLATE", licensePlate);
				// The date token is first set to the empty call, which clears the date field. It
				// is set again below when an existing record is loaded.
				SetVariable ("VAR_FUEL_CONSUMPTIONS_DATE", "UpdateFuelConsumptionDate();");

				// Finds the first vehicle whose plate matches exactly; the loop stops there.
				Vehicle currentVehicle = null;
				foreach (Vehicle v in Vehicles.items) {
					if (v.LicensePlate == licensePlate) {
						currentVehicle = v;
						break;
					}
				}

				FuelConsumption fuelConsumption = null;
				// The row is used only when it is not -1 and is below the vehicle's count of fuel
				// records. Otherwise the form stays blank, as for a new record.
				if (tid != -1 && tid < currentVehicle.FuelConsumptions.Count) {
					fuelConsumption = currentVehicle.FuelConsumptions [tid];

					// The record's own date replaces the empty call set above.
					SetVariable ("VAR_FUEL_CONSUMPTIONS_DATE", "UpdateFuelConsumptionDate(" + GetJSDate (fuelConsumption.Date) + ");");
					SetVariable ("VAR_ODOMETER", fuelConsumption.Odometer);
					// FullTank decides which slider option token gets a value. Exactly one of the
					// two is set for an existing record, and neither is set for a new one.
					if (fuelConsumption.FullTank) {
						SetVariable ("VAR_SELECTED_FULLTANK_YES", "selected");
					} else {
						SetVariable ("VAR_SELECTED_FULLTANK_NO", "selected");
					}
					// Amount, price, discount and total fill the numeric inputs. CalcReport reads
					// amount and discount when the page is created.
					SetVariable ("VAR_AMOUNT", fuelConsumption.Amount);
					SetVariable ("VAR_PRICE", fuelConsumption.Price);
					SetVariable ("VAR_DISCOUNT", fuelConsumption.Discount);
					SetVariable ("VAR_TOTAL_SALE", fuelConsumption.TotalSale);
					// A stored brand name selects its option token. A brand outside these seven
					// cases leaves the select on its empty option.
					switch (fuelConsumption.Brand) {
						case "Caltex":
							SetVariable ("VAR_FUEL_BRAND_CALTEX", "selected=\"selected\"");
							break;
						case "PetroChina":
							SetVariable ("VAR_FUEL_BRAND_PETROCHINA", "selected=\"selected\"");
							break;
						case "Eco":
							SetVariable ("VAR_FUEL_BRAND_ECO", "selected=\"selected\"");
							break;
						case "Esso":
							SetVariable ("VAR_FUEL_BRAND_ESSO", "selected=\"selected\"");
							break;
						case "Shell":
							SetVariable ("VAR_FUEL_BRAND_SHELL", "selected=\"selected\"");
							break;
						case "Sinopec":
							SetVariable ("VAR_FUEL_BRAND_SINOPEC", "selected=\"selected\"");
							break;
						case "Fesco":
							SetVariable ("VAR_FUEL_BRAND_FESCO", "selected=\"selected\"");
							break;
					}
				}

				// The localized note is a format string whose {0} receives the result of t for the
				// unit key. String.Format throws FormatException if the localized text holds a
				// placeholder other than {0}.
				string fuelConsumptionNote = String.Format (App.lang.GetString("STR_FUELCOMSUMPTION_NOTE"), t("STR_KMPERL_MGA"));

				// CalcReport divides the discount by the fuel amount and shows two decimals, so a
				// discount of 12 on 40 liters shows 0.30. When either field is not a number or is
				// zero, it shows '-'. OnCreateUI runs it once, so an existing record shows its
				// figure, and changes to the total, amount or discount fields run it again. Save
				// checks date, amount, discount and total in that order and stops at the first
				// empty one. Both callbacks name LoadUIFuelConsumption, the loader of the listing
				// branch.
				UIHtml.Append (@"
<script>
function OnCreateUI()
{
    CalcReport();
}

var dtFuelConsumptionDate = null;
function UpdateFuelConsumptionDate(dt)
{
    if (dt != undefined)
    {
        dtFuelConsumptionDate = dt;
        $('#FuelConsumptionDate').val(dt.toISOString());
        $('#FuelConsumptionDateDisplay').text(dateFormat(dt, 'mmmm d, yyyy'));
    }
    else
    {
        dtFuelConsumptionDate = null;
        $('#FuelConsumptionDate').val('');
        $('#FuelConsumptionDateDisplay').html('&nbsp;');
    }
}

function DeleteFuelConsumption()
{
    " + j("/be?function=FuelConsumptionEdit&action=delete&\" + $('#FuelConsumptionEditForm').serialize() + \"", "", "Back();LoadUIFuelConsumption();") + @"
}

function CalcReport()
{
    var discount = parseFloat($('#FCEDiscount').val());
    var amount = parseFloat($('#FCEFuelAmount').val());
    if (!isNaN(discount) && !isNaN(amount) && discount != 0.0 && amount != 0.0)
        $('#FCEDiscountPerUnit').text((discount / amount).toFixed(2));
    else
        $('#FCEDiscountPerUnit').text('-');
}

$(function(){           
	$('#btnFuelConsumptionDate').click(function(){
		DatePicker(dtFuelConsumptionDate, 'UpdateFuelConsumptionDate');
	});

	$('#btnBackFuelConsumptionEdit').click(function(){
        Back();
	});

	$('#btnSavePageFuelConsumptionEdit').click(function(){
        if ($('#FuelConsumptionDate').val() == '')
        {
            MessageBox('STR_INPUT_MISSING STR_DATE');
            return;
        }

        if ($('#FCEFuelAmount').val() == '')
        {
            MessageBox('STR_INPUT_MISSING STR_FUELAMOUNT');
            return;
        }

        if ($('#FCEDiscount').val() == '')
        {
            MessageBox('STR_INPUT_MISSING STR_TOTAL_DISCOUNT');
            return;
        }

        if ($('#FCETotalSale').val() == '')
        {
            MessageBox('STR_INPUT_MISSING STR_TOTALAMOUNT');
            return;
        }

    " + j("/be?function=FuelConsumptionEdit&action=save&\" + $('#FuelConsumptionEditForm').serialize() + \"", "", "Back();LoadUIFuelConsumption();") + @"
	});

	$('#btnDeleteFuelConsumption').click(function(){
        Confirmation('STR_DELETE_RECORD', 'STR_DELETE', 'STR_CANCEL', 'DeleteFuelConsumption()');
	});

    $('.right').change(function() {
        if (this.id == 'FCETotalSale' || this.id == 'FCEFuelAmount' || this.id == 'FCEDiscount')
            CalcReport();
    });

    $('.right').focus(function() {
        LastValue = $(this).val();
        $(this).val('');
    });

    $('.right').blur(function() {
        if ($(this).val() == '')
            $(this).val(LastValue);
    });
/*
    var headerBtnGraphStatus = 1;
    $('#btnFootNoteFuelConsumptionEdit, #footerNoteWrapperFuelConsumptionEdit').bind('vclick swipe', function () {
        if (headerBtnGraphStatus == 0) {
            headerBtnGraphStatus = 1;
            $('#btnFootNoteFuelConsumptionEdit').removeClass('ui-btn-active');
            $('#footerNoteWrapperFuelConsumptionEdit').removeClass('in').addClass('out reverse');
            setTimeout(function () {
                $('#footerNoteWrapperFuelConsumptionEdit').hide();
            }, 200);
        } else {
            headerBtnGraphStatus = 0;
            $('#btnFootNoteFuelConsumptionEdit').addClass('ui-btn-active');
            $('#footerNoteWrapperFuelConsumptionEdit').show().addClass('slidedown in').removeClass('out reverse');
        };
    });
*/
    VAR_FUEL_CONSUMPTIONS_DATE
});
</script>
<div class=""headerWrapper"">
    <div data-role=""header"" class=""pageHeader"" data-theme=""b"">
        <div class=""ui-btn ui-btn-a ui-btn-left headerImgBtn headerBtnBack"" id=""btnBackFuelConsumptionEdit""></div>
        <h1 class=""narrow"">STR_RECORDFUELCOMSUMPTION</h1>
        <!--<a href=""#"" id=""btnFootNoteFuelConsumptionEdit"" class=""headerBtnFootNote headerImgBtn headerBtnRight ui-btn-right""></a>--><div class=""ui-btn ui-btn-right ui-btn-active"" id=""btnSavePageFuelConsumptionEdit"">STR_SAVE</div>
    </div>
</div>
<!--
<div class=""footerNoteWrapper slidedown"" id=""footerNoteWrapperFuelConsumptionEdit"" style=""display:none;"">
    <div class=""contentBody iosBodyMarginExtended"">
        <h3><sup>＊</sup>About Full Tank</h3>
                <ul class=""generalListing small"">
                    <li>Choose NO if you don't fill the tank completely.</li>
                    <li>On partial fill-ups it is not possible to calculate an accurate km/L for the trip. But the amount of fuel is summed up to the next full fill-up, so the calculations are still accurate.</li>
                    <li>The more full fill-ups you have, the better, because more detailed data is calculated and shown.</li>
                    <li>It is better to start with a full fill-up if it is totally new to you.</li>
                    <li>If you missed any fill-up between, start with adding a new record with NO full tank, it will start calculate next time and it won't affect the average km/L value.</li>
                </ul>
    </div>
</div>
-->
<div id=""ScrollContent"" class=""pageBody withHeader withoutFooter"">
    <div data-role=""content"" class=""contentBody"">
        <div>
            <form id=""FuelConsumptionEditForm"">
                <input type=""hidden"" name=""id"" value=""VAR_ID"">
                <input type=""hidden"" name=""LicensePlate"" value=""VAR_LICENSE_PLATE"">
                <ul data-role=""listview"" data-inset=""true"">
                    <li class=""androidSelect"" id=""btnFuelConsumptionDate"">
                        <div class=""ui-btn ui-btn-icon-right ui-icon-carat-r"">
                            <h3>STR_DATE</h3>
                            <input type=""hidden"" name=""FuelConsumptionDate"" id=""FuelConsumptionDate"" value="""">
                            <p class=""ui-li-aside"" id=""FuelConsumptionDateDisplay""></p>
                        </div>
                    </li>
                </ul>
                <ul data-role=""listview"" data-inset=""true"">
                    <li class=""androidSelect hasPressState"">
                        <h3>STR_GASBRAND</h3>
                        <select name=""Brand"" id=""Brand"">
                            <option value=""""></option>
                            <option value=""Caltex"" VAR_FUEL_BRAND_CALTEX>STR_CALTEX</option>
                            <option value=""Eco"" VAR_FUEL_BRAND_ECO>STR_ECO</option>
                            <option value=""Esso"" VAR_FUEL_BRAND_ESSO>STR_ESSO</option>
                            <option value=""Fesco"" VAR_FUEL_BRAND_FESCO>STR_FESCO</option>
                            <option value=""PetroChina"" VAR_FUEL_BRAND_PETROCHINA>STR_PETROCHINA</option>
                            <option value=""Shell"" VAR_FUEL_BRAND_SHELL>STR_SHELL</option>
                            <option value=""Sinopec"" VAR_FUEL_BRAND_SINOPEC>STR_SINOPEC</option>
                        </select>
                    </li>
                </ul>
                <ul data-role=""listview"" data-inset=""true"">
                    <li>
                        <h3>STR_CURRENTODOMETER <small>STR_KM_MILE</small></h3>
                        <p class=""ui-li-aside"">
                            <input name=""Odometer"" id=""FCEOdometer"" class=""right"" value=""VAR_ODOMETER""  type=""text"" placeholder=""--""/>
                        </p>
                    </li>
                </ul>
                <small class=""textAlignCenter"">" + fuelConsumptionNote + @"</h5>
                <ul data-role=""listview"" data-inset=""true"">
                    <li data-role=""fieldcontain"">
                        <h3>STR_FULL_TANK<!--<sup>＊</sup>--></h3>
                            <select name=""FullTank"" id=""FullTank"" data-role=""slider"" data-mini=""true"" data-theme=""e"">
                                <option value=""no"" VAR_SELECTED_FULLTANK_NO>STR_NO</option>
                                <option value=""yes"" VAR_SELECTED_FULLTANK_YES>STR_YES</option>
                            </select>
                    </li>
                </ul>
                <ul data-role=""listview"" data-inset=""true"">
                    <li>
                        <h3>STR_TOTALAMOUNT <small>$</small></h3>
                        <p class=""ui-li-aside"">
                            <input name=""TotalSale"" id=""FCETotalSale"" class=""right"" value=""VAR_TOTAL_SALE""  type=""text"" placeholder=""--""/>
                        </p>
                    </li>
                    <li>
                        <h3>STR_FUELAMOUNT <small>STR_LITER</small></h3>
                        <p class=""ui-li-aside"">
                            <input name=""FuelAmount"" id=""FCEFuelAmount"" class=""right"" value=""VAR_AMOUNT""  type=""text"" placeholder=""--""/>
                        </p>
                    </li>
                    <li>
                        <h3>STR_TOTAL_DISCOUNT <small>$</small></h3>
                        <p class=""ui-li-aside"">
                            <input name=""Discount"" id=""FCEDiscount"" class=""right"" value=""VAR_DISCOUNT"" type=""text"" placeholder=""--"" />
                        </p>
                    </li>
                </ul>
                <ul data-role=""listview"" data-inset=""true"" class=""indexListViewCompact readonly"">
                    <li>
                        <h3>STR_DISCOUNTPERLITER</h3>
                        <p class=""ui-li-aside""><small>$ </small><span id=""FCEDiscountPerUnit"">-</span></p>
                    </li>
                </ul>
");
				// Delete appears only for an existing row.
				if (tid != -1) {
					UIHtml.Append (@"<button class=""ui-btn ui-btn-d ui-corner-all"" id=""btnDeleteFuelConsumption"">STR_DELETE</button>");
				}
				// Closes the form and the page body.
				UIHtml.Append(@"
            </form>
        </div>
    </div>
</div>
");
			}
			else if (UI == "GasPrices")
			{                
				// The three FuelPrice objects are filled by GetGasPrices and then read field by
				// field while the chart script is built, one object per fuel grade.
				FuelPrice fuelPriceRegular = new FuelPrice();
				FuelPrice fuelPricePremium = new FuelPrice();
				FuelPrice fuelPriceDiesel = new FuelPrice();
                // The objects are passed by ref, so GetGasPrices may also replace the objects
                // themselves.
                GetGasPrices(ref fuelPriceRegular, ref fuelPricePremium, ref fuelPriceDiesel);

				// DrawChart draws one bar chart per fuel grade, with data in the same order as the
				// labels. When window.devicePixelRatio is set, each canvas's drawing size is
				// multiplied by it while its CSS size stays at the markup's 300 by 260. At ratio
				// 2, the chart is therefore drawn on 600 by 520 pixels and shown at the original
				// size. Only without that ratio do windows over 768 pixels get the larger fixed
				// sizes. Each axis runs from the first value minus 2 to that value plus 1, so 15.5
				// gives 13.5 to 16.5.
				UIHtml.Append(@"
<script>
function OnCreateUI()
{
}

function DrawChart()
{
    var windowWidth = $(window).width();
    var gutterLeft = 25;
    var gutterRight = 25;
    var gutterTop = 25;
    var gutterBottom = 25;
    var textSize = 7;
    var titleSize = 9;
    var xlabelOffset = 2;

    if (window.devicePixelRatio)
    {
        gutterTop = gutterTop * window.devicePixelRatio;
        textSize = textSize * window.devicePixelRatio;
        titleSize = titleSize * window.devicePixelRatio;
    }
    else if (windowWidth > 768) {
        gutterTop = 50;
        gutterLeft = 50;
        gutterRight = 50;
        gutterBottom = 50;
        textSize = 14;
        titleSize = 16;
        xlabelOffset = 4;
    }

    if (window.devicePixelRatio)
    {
        var barChartCanvas = $('#barChart01');
        var barChartCanvasWidth = $(barChartCanvas).attr('width');
        var barChartCanvasHeight = $(barChartCanvas).attr('height');
        var barChartCanvasCssWidth = barChartCanvasWidth;
        var barChartCanvasCssHeight = barChartCanvasHeight;
                                                
        $(barChartCanvas).attr('width', barChartCanvasWidth * window.devicePixelRatio);
        $(barChartCanvas).attr('height', barChartCanvasHeight * window.devicePixelRatio);
        $(barChartCanvas).css('width', barChartCanvasCssWidth);
        $(barChartCanvas).css('height', barChartCanvasCssHeight);
    }   

    var data01 = [" + fuelPriceRegular.Caltex + ", " + fuelPriceRegular.Shell + ", " + fuelPriceRegular.Esso + ", " + fuelPriceRegular.Sinopec + ", " + fuelPriceRegular.PetroChina + @"];
    var bar01 = new RGraph.Bar('barChart01', data01);
    bar01.Set('chart.background.grid.vlines', false);
    bar01.Set('chart.background.grid.autofit.numhlines', 10);
    bar01.Set('chart.gutter.left', gutterLeft);
    bar01.Set('chart.gutter.right', gutterRight);
    bar01.Set('chart.background.grid.color', '#333');
    bar01.Set('chart.title', '" + App.lang.GetString("STR_REGULAR_UNLEADED_GASOLINE") + @" (" + App.lang.GetString("STR_LITER") + @"/$)');
    bar01.Set('chart.title.vpos', .4);
    bar01.Set('chart.title.color', '#fff');
    bar01.Set('chart.title.size', titleSize);
    bar01.Set('gutter.top', gutterTop);
    bar01.Set('gutter.bottom', gutterBottom);
    bar01.Set('hmargin', 25);
    bar01.Set('labels', ['" + App.lang.GetString("STR_CALTEX") + @"', '" + App.lang.GetString("STR_SHELL") + @"', '" + App.lang.GetString("STR_ESSO") + @"', '" + App.lang.GetString("STR_SINOPEC") + @"', '" + App.lang.GetString("STR_PETROCHINA") + @"']);
    bar01.Set('chart.colors', ['#066', '#f90', '#30f', '#fff', '#f30']);
    bar01.Set('chart.colors.sequential', true);
    bar01.Set('chart.text.color', '#ccc');
    bar01.Set('chart.text.size', textSize);
    bar01.Set('chart.text.font', ['HiraKakuProN', 'HelveticaNeue', 'Arial']);
    bar01.Set('chart.axis.color', '#ccc');
    bar01.Set('chart.labels.above', true);
    bar01.Set('chart.labels.above.decimals', 2);
    bar01.Set('chart.labels.above.size', titleSize);
    bar01.Set('chart.xlabels.offset', xlabelOffset);
    bar01.Set('chart.units.pre', '$');
    bar01.Set('chart.ymin', " + (fuelPriceRegular.Caltex - 2) + @");
    bar01.Set('chart.ymax', " + (fuelPriceRegular.Caltex + 1) + @");
    bar01.Set('chart.ylabels', false);
    bar01.Set('chart.numyticks', 5);
    bar01.Set('chart.scale.decimals', 2);
    bar01.Set('chart.noxaxis', true);
    bar01.Set('chart.noyaxis', true);
    bar01.Set('chart.hmargin', 0);
    bar01.Set('chart.shadow', false);
    bar01.Set('chart.linewidth', 0);
    bar01.Draw();
    
    if (window.devicePixelRatio)
    {
        var barChartCanvas = $('#barChart02');
        var barChartCanvasWidth = $(barChartCanvas).attr('width');
        var barChartCanvasHeight = $(barChartCanvas).attr('height');
        var barChartCanvasCssWidth = barChartCanvasWidth;
        var barChartCanvasCssHeight = barChartCanvasHeight;
                                                
        $(barChartCanvas).attr('width', barChartCanvasWidth * window.devicePixelRatio);
        $(barChartCanvas).attr('height', barChartCanvasHeight * window.devicePixelRatio);
        $(barChartCanvas).css('width', barChartCanvasCssWidth);
        $(barChartCanvas).css('height', barChartCanvasCssHeight);
    }   

    var data02 = [" + fuelPricePremium.Caltex + ", " + fuelPricePremium.Shell + ", " + fuelPricePremium.Esso + ", " + fuelPricePremium.Sinopec + ", " + fuelPricePremium.PetroChina + @"];
    var bar02 = new RGraph.Bar('barChart02', data02);
    bar02.Set('chart.background.grid.vlines', false);
    bar02.Set('chart.background.grid.autofit.numhlines', 10);
    bar02.Set('chart.gutter.left', gutterLeft);
    bar02.Set('chart.gutter.right', gutterRight);
    bar02.Set('chart.background.grid.color', '#333');
    bar02.Set('chart.title', '" + App.lang.GetString("STR_PREMIUM_UNLEADED_GASOLINE") + @" (" + App.lang.GetString("STR_LITER") + @"/$)');
    bar02.Set('chart.title.vpos', .4);
    bar02.Set('chart.title.color', '#fff');
    bar02.Set('chart.title.size', titleSize);
    bar02.Set('gutter.top', gutterTop);
    bar02.Set('gutter.bottom', gutterBottom);
    bar02.Set('hmargin', 25);
    bar02.Set('labels', ['" + App.lang.GetString("STR_CALTEX") + @"', '" + App.lang.GetString("STR_SHELL") + @"', '" + App.lang.GetString("STR_ESSO") + @"', '" + App.lang.GetString("STR_SINOPEC") + @"', '" + App.lang.GetString("STR_PETROCHINA") + @"']);
    bar02.Set('chart.colors', ['#066', '#f90', '#30f', '#fff', '#f30']);
    bar02.Set('chart.colors.sequential', true);
    bar02.Set('chart.text.color', '#ccc');
    bar02.Set('chart.text.size', textSize);
    bar02.Set('chart.text.font', ['HiraKakuProN', 'HelveticaNeue', 'Arial']);
    bar02.Set('chart.axis.color', '#ccc');
    bar02.Set('chart.labels.above', true);
    bar02.Set('chart.labels.above.decimals', 2);
    bar02.Set('chart.labels.above.size', titleSize);
    bar02.Set('chart.xlabels.offset', xlabelOffset);
    bar02.Set('chart.units.pre', '$');
    bar02.Set('chart.ymin', " + (fuelPricePremium.Caltex - 2) + @");
    bar02.Set('chart.ymax', " + (fuelPricePremium.Caltex + 1) + @");
    bar02.Set('chart.ylabels', false);
    bar02.Set('chart.numyticks', 5);
    bar02.Set('chart.scale.decimals', 2);
    bar02.Set('chart.noxaxis', true);
    bar02.Set('chart.noyaxis', true);
    bar02.Set('chart.hmargin', 0);
    bar02.Set('chart.shadow', false);
    bar02.Set('chart.linewidth', 0);
    bar02.Draw();

    if (window.devicePixelRatio)
    {
        var barChartCanvas = $('#barChart03');
        var barChartCanvasWidth = $(barChartCanvas).attr('width');
        var barChartCanvasHeight = $(barChartCanvas).attr('height');
        var barChartCanvasCssWidth = barChartCanvasWidth;
        var barChartCanvasCssHeight = barChartCanvasHeight;
                                                
        $(barChartCanvas).attr('width', barChartCanvasWidth * window.devicePixelRatio);
        $(barChartCanvas).attr('height', barChartCanvasHeight * window.devicePixelRatio);
        $(barChartCanvas).css('width', barChartCanvasCssWidth);
        $(barChartCanvas).css('height', barChartCanvasCssHeight);
    }   

    var data03 = [" + fuelPriceDiesel.Caltex + ", " + fuelPriceDiesel.Shell + ", " + fuelPriceDiesel.Esso + ", " + fuelPriceDiesel.Sinopec + ", " + fuelPriceDiesel.PetroChina + @"];
    var bar03 = new RGraph.Bar('barChart03', data03);
    bar03.Set('chart.background.grid.vlines', false);
    bar03.Set('chart.background.grid.autofit.numhlines', 10);
    bar03.Set('chart.gutter.left', gutterLeft);
    bar03.Set('chart.gutter.right', gutterRight);
    bar03.Set('chart.background.grid.color', '#333');
    bar03.Set('chart.title', '" + App.lang.GetString("STR_DIESEL") + @" (" + App.lang.GetString("STR_LITER") + @"/$)');
    bar03.Set('chart.title.vpos', .4);
    bar03.Set('chart.title.color', '#fff');
    bar03.Set('chart.title.size', titleSize);
    bar03.Set('gutter.top', gutterTop);
    bar03.Set('gutter.bottom', gutterBottom);
    bar03.Set('hmargin', 25);
    bar03.Set('labels', ['" + App.lang.GetString("STR_CALTEX") + @"', '" + App.lang.GetString("STR_SHELL") + @"', '" + App.lang.GetString("STR_ESSO") + @"', '" + App.lang.GetString("STR_SINOPEC") + @"', '" + App.lang.GetString("STR_PETROCHINA") + @"']);
    bar03.Set('chart.colors', ['#066', '#f90', '#30f', '#fff', '#f30']);
    bar03.Set('chart.colors.sequential', true);
    bar03.Set('chart.text.color', '#ccc');
    bar03.Set('chart.text.size', textSize);
    bar03.Set('chart.text.font', ['HiraKakuProN', 'HelveticaNeue', 'Arial']);
    bar03.Set('chart.axis.color', '#ccc');
    bar03.Set('chart.labels.above', true);
    bar03.Set('chart.labels.above.decimals', 2);
    bar03.Set('chart.labels.above.size', titleSize);
    bar03.Set('chart.xlabels.offset', xlabelOffset);
    bar03.Set('chart.units.pre', '$');
    bar03.Set('chart.ymin', " + (fuelPriceDiesel.Caltex - 2) + @");
    bar03.Set('chart.ymax', " + (fuelPriceDiesel.Caltex + 1) + @");
    bar03.Set('chart.ylabels', false);
    bar03.Set('chart.numyticks', 5);
    bar03.Set('chart.scale.decimals', 2);
    bar03.Set('chart.noxaxis', true);
    bar03.Set('chart.noyaxis', true);
    bar03.Set('chart.hmargin', 0);
    bar03.Set('chart.shadow', false);
    bar03.Set('chart.linewidth', 0);
    bar03.Draw();
}

$(function(){
	$('#btnBackGasStations').click(function(){
		Back();
	});

	$('#btnTabBarGasStations').click(function(){
		UIReplace('GasStations');
	});

    var headerBtnGraphStatus = 1;
    $('#btnFootNoteGasPrices, #footerNoteWrapperGasPrices').bind('vclick swipe', function () {
        if (headerBtnGraphStatus == 0) {
            headerBtnGraphStatus = 1;
            $('#btnFootNoteGasPrices').removeClass('ui-btn-active');
            $('#footerNoteWrapperGasPrices').removeClass('in').addClass('out reverse');
            setTimeout(function () {
                $('#footerNoteWrapperGasPrices').hide();
            }, 200);
        } else {
            headerBtnGraphStatus = 0;
            $('#btnFootNoteGasPrices').addClass('ui-btn-active');
            $('#footerNoteWrapperGasPrices').show().addClass('slidedown in').removeClass('out reverse');
        };
    });

    setTimeout(function () {
        DrawChart();
    }, 100);

    $('#LastUpdatedTime').text(dateFormat(new Date(), 'h:MM:ss TT'));
    $('#LastUpdatedDate').text(', ' + dateFormat(new Date(), 'mmmm d yyyy'));
});
</script>

<div class=""headerWrapper"">
    <div data-role=""header"" class=""pageHeader"" data-theme=""b"">
        <div class=""ui-btn ui-btn-a ui-btn-left headerImgBtn headerBtnBack"" id=""btnBackGasStations""></div>
        <h1>STR_GAS_PRICES</h1>
    </div>
</div>
<div id=""ScrollContent"" class=""pageBody withHeader withFooter"">
    <div data-role=""content"" style=""text-align:center;padding-bottom:60px;"">
        <h3 style=""margin:16px 16px 0 16px;"">STR_GASPRICE_TITLE_1</h3>
        <canvas id=""barChart01"" width=""300"" height=""260"">[No canvas support]</canvas>
        <canvas id=""barChart02"" width=""300"" height=""260"">[No canvas support]</canvas>
        <canvas id=""barChart03"" width=""300"" height=""260"">[No canvas support]</canvas>
        <small class=""listDesc""><strong>STR_LASTUPDATE</strong> <span id=""LastUpdatedTime""></span><dev id=""LastUpdatedDate"">-</dev></small>
                <div class=""contentBody iosBodyMarginExtended"">
                    <h3>STR_GASPRICE_TITLE_2</h3>
                    <table class=""contentTable small withMargin"">
                        <tr>
                            <th>STR_GASPRICE_CARDNAME</th>
                            <th>STR_GASPRICE_ITEM</th>
                            <th>STR_GASPRICE_DISCOUNT</th>
                        </tr>
                       <tr class=""subTh caltex"">
                            <td colspan=""3"">STR_CALTEX</td>
                        </tr>
                        <tr>
                            <td>STR_GASPRICE_NOTE3_1</td>
                            <td>STR_GASPRICE_NOTE3_2</td>
                            <td class=""highlight"">STR_GASPRICE_NOTE3_3</td>
                        </tr>
                        <tr>
                            <td>STR_GASPRICE_NOTE9_1</td>
                            <td>STR_GASPRICE_NOTE9_2</td>
                            <td class=""highlight"">STR_GASPRICE_NOTE9_3</td>
                        </tr>
                        <tr class=""subTh shell"">
                            <td colspan=""3"">STR_SHELL</td>
                        </tr>
                        <tr>
                            <td>STR_GASPRICE_NOTE2_1</td>
                            <td>STR_GASPRICE_NOTE2_2</td>
                            <td class=""highlight"">STR_GASPRICE_NOTE2_3</td>
                        </tr>
                        <tr>
                            <td>STR_GASPRICE_NOTE8_1</td>
                            <td>STR_GASPRICE_NOTE8_2</td>
                            <td class=""highlight"">STR_GASPRICE_NOTE8_3</td>
                        </tr>
                        <tr class=""subTh esso"">
                            <td colspan=""3"">STR_ESSO</td>
                        </tr>
                        <tr>
                            <td>STR_GASPRICE_NOTE1_1</td>
                            <td>STR_GASPRICE_NOTE1_2</td>
                            <td class=""highlight"">STR_GASPRICE_NOTE1_3</td>
                        </tr>
                        <tr>
                            <td>STR_GASPRICE_NOTE7_1</td>
                            <td>STR_GASPRICE_NOTE7_2</td>
                            <td class=""highlight"">STR_GASPRICE_NOTE7_3</td>
                        </tr>
                      <tr class=""subTh sinopec"">
                            <td colspan=""3"">STR_SINOPEC</td>
                        </tr>
                        <tr>
                            <td>STR_GASPRICE_NOTE6_1</td>
                            <td>STR_GASPRICE_NOTE6_2</td>
                            <td class=""highlight"">STR_GASPRICE_NOTE6_3</td>
                        </tr>
                        <tr>
                            <td>STR_GASPRICE_NOTE11_1</td>
                            <td>STR_GASPRICE_NOTE11_2</td>
                            <td class=""highlight"">STR_GASPRICE_NOTE11_3</td>
                        </tr>
                        <tr class=""subTh petrochina"">
                            <td colspan=""3"">STR_PETROCHINA</td>
                        </tr>
                        <tr>
                            <td>STR_GASPRICE_NOTE4_1</td>
                            <td>STR_GASPRICE_NOTE4_2</td>
                            <td class=""highlight"">STR_GASPRICE_NOTE4_3</td>
                        </tr>
                        <tr>
                            <td>STR_GASPRICE_NOTE5_1</td>
                            <td>STR_GASPRICE_NOTE5_2</td>
                            <td class=""highlight"">STR_GASPRICE_NOTE5_3</td>
                        </tr>
                        <tr>
                            <td>STR_GASPRICE_NOTE10_1</td>
                            <td>STR_GASPRICE_NOTE10_2</td>
                            <td class=""highlight"">STR_GASPRICE_NOTE10_3</td>
                        </tr>
                      </table>
                </div>
    </div>
</div>
    <footer>
        <div class=""footerTabBar two gasStation"">
            <ul>
                <li><div id=""btnTabBarGasStations"" class=""tabBarBtn01""><span>STR_GASSTATIONS</span></div></li>
                <li><div id=""btnTabBarGasPrices"" class=""tabBarBtn02 selected""><span>STR_GAS_PRICES</span></div></li>
            </ul>
        </div>
    </footer>

");
			}
			else if (UI == "TrafficSpeedMap")
			{
				// The scroll handler compares each scroll position with the previous one and
				// toggles the header's withScopeBar class only on moves larger than senseSpeed.
				// Starting from 100, a move to 107 removes the class, a move to 94 adds it, and
				// 103 changes nothing. previousScroll is updated on every event. The
				// :not(:animated) filter leaves a header that is mid-animation alone. The footer
				// tabs switch to the other traffic screens with UIReplace.
				UIHtml.Append (@"
<script>
function OnCreateUI()
{
}

$(function(){
                var senseSpeed = 5;
                var previousScroll = 0;
                $('#TrafficSpeedMapScrollContent').scroll(function (event) {
                    var scroller = $(this).scrollTop();
                    if (scroller - senseSpeed > previousScroll) {
                        $('#TrafficSpeedMapHeaderWrapper').filter(':not(:animated)').removeClass('withScopeBar');
                    } else if (scroller + senseSpeed < previousScroll) {
                        $('#TrafficSpeedMapHeaderWrapper').filter(':not(:animated)').addClass('withScopeBar');
                    }
                    previousScroll = scroller;
                });
	$('#btnBackTrafficSpeed').click(function(){
        Back();
	});

	$('#btnTabBarJourneyTimeIndicators').click(function(){
		UIReplace('JourneyTimeIndicators');
	});

	$('#btnTabBarTrafficSnapshotImages').click(function(){
		UIReplace('TrafficSnapshotImageNearby');
	});

    $('#btnTabBarSpecialTrafficNews').click(function(){
		UIReplace('SpecialTrafficNews');
	});

});
</script>
<div class=""headerWrapper withScopeBar"" id=""TrafficSpeedMapHeaderWrapper"">
    <div data-role=""header"" class=""pageHeader"" data-theme=""b"">
        <div class=""ui-btn ui-btn-a ui-btn-left headerImgBtn headerBtnBack"" id=""btnBackTrafficSpeed""></div>
        <h1>STR_TRAFFIC_SPEEDMAP</h1>
        <div class=""ui-btn headerImgBtn headerBtnRight ui-btn-right headerBtnRefresh"" id=""btnRefresh""></div>
    </div>
<div id=""menuWrapper"" class=""menuWrapper"">
    <div class=""menuSroller four"">
        <ul class=""menuList"">
            <li><div class=""menuBarBtn01 selected blue"">STR_TRAFFIC_ALL</div></li>
            <li><div class=""menuBarBtn02 green"">STR_TRAFFIC_FAST</div></li>
            <li><div class=""menuBarBtn03 yellow"">STR_TRAFFIC_MODERATE</div></li>
            <li><div class=""menuBarBtn04 red"">STR_TRAFFIC_SLOW</div></li>
        </ul>
    </div>
</div>
</div>
<div id=""ScrollContent"" class=""pageBody withHeaderPlusScopeBar withFooter"">
    <div data-role=""content"" class=""contentBody"">
    </div>
</div>
<footer class=""footer"">
    <div class=""footerTabBarTraffic"">
        <ul>
            <!--<li><div id=""btnTabBarTrafficSpeed"" class=""tabBarBtn01 selected"" style=""display:none;""><span>STR_TRAFFIC_SPEEDMAP</span></div></li>-->
            <li><div id=""btnTabBarJourneyTimeIndicators"" class=""tabBarBtn01""><span>STR_TRAFFIC_CROSSHARBOR</span></div></li>
            <li><div id=""btnTabBarSpeedMapPanels"" class=""tabBarBtn04""><span>STR_TRAFFIC_SPEED_MAP_PANEL</span></div></li>
            <li><div id=""btnTabBarTrafficSnapshotImages"" class=""tabBarBtn02""><span>STR_TRAFFIC_SNAPSHOT_IMAGES</span></div></li>
            <li><div id=""btnTabBarSpecialTrafficNews"" class=""tabBarBtn03""><span>STR_SPECIALNEWS</span></div></li>
        </ul>
    </div>
</footer>
");
			}
			else if (UI == "JourneyTimeIndicators")
			{
				// OnCreateUI turns each hidden select into an inline scroller of five rows. The
				// rows are window-wide and 76 pixels high when the window is at least 768 pixels
				// wide, otherwise 300 wide and 38 high. Each onChange stores the chosen value with
				// its first character dropped, so 'K02' is stored and sent as '02'.
				// UpdateJourneyTimeIndicator records the last location for the refresh button. The
				// direction buttons swap the selected class and the visible scroller, then request
				// that direction's stored location. The ready function requests the first
				// direction once.
				UIHtml.Append (@"
<script>
function OnCreateUI()
{
    var rowWidth;
    var rowHeight;

    if ($(window).width() >= 768) {
        rowWidth = $(window).width();
        rowHeight = 76;
    } else {
        rowWidth = 300;
        rowHeight = 38;
    }

    $('#SelectJourneyTimeIndicatorsToHK').scroller({
        theme: 'ios',
        display: 'inline',
        preset: 'select',
        mode: 'scroller',
        width: rowWidth,
        height: rowHeight,
        inputClass: 'i-txt',
        rows: 5,
        onChange: function(valueText, inst) {
            ToHKLocationId = inst.values[0].substr(1,inst.values[0].length - 1);
            UpdateJourneyTimeIndicator(ToHKLocationId);
        },
    });

    $('#SelectJourneyTimeIndicatorsToKln').scroller({
        theme: 'ios',
        display: 'inline',
        preset: 'select',
        mode: 'scroller',
        width: rowWidth,
        height: rowHeight,
        inputClass: 'i-txt',
        rows: 5,
        onChange: function(valueText, inst) {
            ToKlnLocationId = inst.values[0].substr(1,inst.values[0].length - 1);
            UpdateJourneyTimeIndicator(ToKlnLocationId);
        },
    });
}

var ToHKLocationId = 'K01';
var ToKlnLocationId = 'H1';
var LastUpdatedLocationId = '';

function UpdateJourneyTimeIndicator(LocationId)
{
    " + j("/be", "function:'JourneyTimeIndicator',LocationId:LocationId", "$('#LastUpdatedTime').text(dateFormat(new Date(), 'h:MM:ss TT'));$('#LastUpdatedDate').text(', ' + dateFormat(new Date(), 'mmmm d yyyy'));") + @"
    LastUpdatedLocationId = LocationId;
}

$(function(){
	$('#btnBackJourneyTimeIndicators').click(function(){
        Back();
	});

	$('#btnTabBarTrafficSpeed').click(function(){
		UIReplace('TrafficSpeedMap');
	});

	$('#btnTabBarSpeedMapPanels').click(function(){
		UIReplace('SpeedMapPanels');
	});

    $('#btnTabBarTrafficSnapshotImages').click(function(){
		UIReplace('TrafficSnapshotImageNearby');
	});

    $('#btnTabBarSpecialTrafficNews').click(function(){
		UIReplace('SpecialTrafficNews');
	});

    $('#btnRefreshJourneyTimeIndicator').click(function(){
		UpdateJourneyTimeIndicator(LastUpdatedLocationId);
	});

    $('#btnToHKIsland').click(function(){
        $(this).find('div').addClass('selected');
        $('#btnToKowloon').find('div').removeClass('selected');
        $('#JourneyTimeIndicatorsToHK').show();
        $('#JourneyTimeIndicatorsToKln').hide();
        UpdateJourneyTimeIndicator(ToHKLocationId);
	});

    $('#btnToKowloon').click(function(){
        $(this).find('div').addClass('selected');
        $('#btnToHKIsland').find('div').removeClass('selected');
        $('#JourneyTimeIndicatorsToHK').hide();
        $('#JourneyTimeIndicatorsToKln').show();
        UpdateJourneyTimeIndicator(ToKlnLocationId);
	});

    $('#JourneyTimeIndicatorsToHK').show();
    UpdateJourneyTimeIndicator(ToHKLocationId);
});
</script>
<div class=""headerWrapper withScopeBar"">
    <div data-role=""header"" class=""pageHeader"" data-theme=""b"">
        <div class=""ui-btn ui-btn-a ui-btn-left headerImgBtn headerBtnBack"" id=""btnBackJourneyTimeIndicators""></div>
        <h1>STR_TRAFFIC_CROSSHARBOR</h1>
        <div class=""ui-btn headerImgBtn headerBtnRight ui-btn-right headerBtnRefresh"" id=""btnRefreshJourneyTimeIndicator""></div>
    </div>
<div id=""menuWrapper"" class=""menuWrapper"">
    <div class=""menuSroller"">
        <ul class=""menuList"">
            <li id=""btnToHKIsland""><div class=""selected"">STR_TRAFFIC_TOHKISLAND</div></li>
            <li id=""btnToKowloon""><div>STR_TRAFFIC_TOKLN</div></li>
        </ul>
    </div>
</div>
</div>
<div id=""pageBody"" class=""pageBody withHeaderPlusScopeBar withFooter"">
    <div data-role=""content"">

        <div class=""rollerBlock"">
            <form id=""form"">
                <div id=""JourneyTimeIndicatorsToHK"" style=""display: none"">
                <select id=""SelectJourneyTimeIndicatorsToHK"" style=""display: none"">
                    <option value=""K01"">STR_TRAFFIC_K01</option>
                    <option value=""K02"">STR_TRAFFIC_K02</option>
                    <option value=""K03"">STR_TRAFFIC_K03</option>
                    <option value=""K04"">STR_TRAFFIC_K04</option>
                    <option value=""K05"">STR_TRAFFIC_K05</option>
                    <option value=""K06"">STR_TRAFFIC_K06</option>
                </select>
                </div>
                <div id=""JourneyTimeIndicatorsToKln"" style=""display: none"">
                <select id=""SelectJourneyTimeIndicatorsToKln"" style=""display: none"">
                    <option value=""H1"">STR_TRAFFIC_H1</option>
                    <option value=""H2"">STR_TRAFFIC_H2</option>
                    <option value=""H3"">STR_TRAFFIC_H3</option>
                    <option value=""H11"">STR_TRAFFIC_H11</option>
                </select>
                </div>
            </form>
        </div>
        <ul class=""trafficMinutesWrapper"">
            <li>
                <h4>STR_TRAFFIC_TUNNELWESTERN</h4>
                <h3 id=""WHIndicator"">--</h3>
                <small>STR_MINUTE</small>
            </li>
            <li>
                <h4>STR_TRAFFIC_TUNNELHUNGHOM</h4>
                <h3 id=""CHIndicator"">--</h3>
                <small>STR_MINUTE</small>
            </li>
            <li>
                <h4>STR_TRAFFIC_TUNNELEASTERN</h4>
                <h3 id=""EHIndicator"">--</h3>
                <small>STR_MINUTE</small>
            </li>
        </ul>
        <small class=""listDesc""><strong>STR_LASTUPDATE</strong> <span id=""LastUpdatedTime""></span><dev id=""LastUpdatedDate"">-</dev></small>

    </div>
</div>
<footer class=""footer"">
    <div class=""footerTabBar four traffic"">
        <ul>
            <li><div id=""btnTabBarJourneyTimeIndicators"" class=""tabBarBtn01 selected""><span>STR_TRAFFIC_CROSSHARBOR</span></div></li>
            <li><div id=""btnTabBarSpeedMapPanels"" class=""tabBarBtn04""><span>STR_TRAFFIC_SPEED_MAP_PANEL</span></div></li>
            <li><div id=""btnTabBarTrafficSnapshotImages"" class=""tabBarBtn02""><span>STR_TRAFFIC_SNAPSHOT_IMAGES</span></div></li>
            <li><div id=""btnTabBarSpecialTrafficNews"" class=""tabBarBtn03""><span>STR_SPECIALNEWS</span></div></li>
        </ul>
    </div>
</footer>
");
			}
			else if (UI == "SpeedMapPanels")
			{
				// A fixed list of panels whose item ids, S1 to S5, are passed as key1 to
				// SpeedMapPanel. The footer tabs switch to the other traffic screens.
				UIHtml.Append (@"
<script>
function OnCreateUI()
{
}

$(function(){
	$('#btnBackTrafficSpeedMapPanels').click(function(){
        Back();
	});

	$('#btnTabBarTrafficSpeed').click(function(){
		UIReplace('TrafficSpeed');
	});

	$('#btnTabBarJourneyTimeIndicators').click(function(){
		UIReplace('JourneyTimeIndicators');
	});

	$('#btnTabBarTrafficSnapshotImages').click(function(){
		UIReplace('TrafficSnapshotImageNearby');
	});

    $('#btnTabBarSpecialTrafficNews').click(function(){
		UIReplace('SpecialTrafficNews');
	});

    $('#TrafficSpeedMapPanelListing>li').click(function(){
		UI('SpeedMapPanel', this.id);
	});
});
</script>
<div class=""headerWrapper"">
    <div data-role=""header"" class=""pageHeader"" data-theme=""b"">
        <div class=""ui-btn ui-btn-a ui-btn-left headerImgBtn headerBtnBack"" id=""btnBackTrafficSpeedMapPanels""></div>
        <h1>STR_TRAFFIC_SPEED_MAP_PANEL</h1>
    </div>
</div>
<div id=""ScrollContent"" class=""pageBody withHeader withFooter"">
    <div data-role=""content"" class=""contentBody"">
        <ul data-role=""listview"" class=""plainListView pseudoListView breaklines"" id=""TrafficSpeedMapPanelListing"">
            <li id=""S1"">
                <h3>STR_TRAFFIC_SPEED_MAP_PANEL_S1</h3>
            </li>
            <li id=""S2"">
                <h3>STR_TRAFFIC_SPEED_MAP_PANEL_S2</h3>
            </li>
            <li id=""S3"">
                <h3>STR_TRAFFIC_SPEED_MAP_PANEL_S3</h3>
            </li>
            <li id=""S4"">
                <h3>STR_TRAFFIC_SPEED_MAP_PANEL_S4</h3>
            </li>
            <li id=""S5"">
                <h3>STR_TRAFFIC_SPEED_MAP_PANEL_S5</h3>
            </li>
        </ul>
    </div>
</div>
<footer class=""footer"">
    <div class=""footerTabBar four traffic"">
        <ul>
            <li><div id=""btnTabBarJourneyTimeIndicators"" class=""tabBarBtn01""><span>STR_TRAFFIC_CROSSHARBOR</span></div></li>
            <li><div id=""btnTabBarSpeedMapPanels"" class=""tabBarBtn04 selected""><span>STR_TRAFFIC_SPEED_MAP_PANEL</span></div></li>
            <li><div id=""btnTabBarTrafficSnapshotImages"" class=""tabBarBtn02""><span>STR_TRAFFIC_SNAPSHOT_IMAGES</span></div></li>
            <li><div id=""btnTabBarSpecialTrafficNews"" class=""tabBarBtn03""><span>STR_SPECIALNEWS</span></div></li>
        </ul>
    </div>
</footer>
");
			}
			else if (UI == "SpeedMapPanel")
			{
				// key1 is the panel id from the list, such as S1. It is written as is into the
				// image address, the background style and a CSS class.
				string eid = GetStringValue ("key1", q);
				// UpdateContent refreshes the panel image and the indicator, then schedules itself
				// again after 60000 ms, one minute, so a single chain runs from the ready function
				// onward. The refresh button does the same work without starting a second chain.
				// The image address gets the current time as a query value, making each refresh a
				// new address instead of a cached one. DestinationID replaces every S in the id
				// with SJ, so 'S3' becomes 'SJ3'.
				UIHtml.Append (@"
<script>
function OnCreateUI()
{
}

function OnShowUI()
{
}

function UpdateContent()
{
    RefreshSpeedMapPanelImage();
    UpdateJourneyTimeIndicator(DestinationID);

    setTimeout(function () {
        UpdateContent();
    }, 60000);
}

function RefreshSpeedMapPanelImage()
{
    var d = new Date();
    $('#snapshot').attr('src', 'http://data.one.gov.hk/others/td/TIS_" + eid + @"_EN.png?'+d.getTime());
    var d = new Date();
    $('#LastUpdatedTime').text(dateFormat(d, 'h:MM:ss TT'));
    $('#LastUpdatedDate').text(', ' + dateFormat(d, 'mmmm d yyyy'));
    $('#LastUpdatedDateTime').text(dateFormat(d, 'h:MM:ss TT, mmmm d yyyy'));
}

var DestinationID = '" + eid.Replace("S", "SJ") + @"';

function UpdateJourneyTimeIndicator(LocationId)
{
    " + j("/be", "function:'JourneyTimeIndicator',LocationId:LocationId", "$('#LastUpdatedTime').text(dateFormat(new Date(), 'h:MM:ss TT'));$('#LastUpdatedDate').text(', ' + dateFormat(new Date(), 'mmmm d yyyy'));") + @"
    LastUpdatedLocationId = LocationId;
}

$(function(){
	$('#btnBackTrafficSpeedMapPanel').click(function(){
		Back();
	});

    $('#btnTrafficSpeedMapPanelRefresh').click(function(){
        RefreshSpeedMapPanelImage();
        UpdateJourneyTimeIndicator(DestinationID);
	});

    UpdateContent();
});
</script>
        
<div class=""headerWrapper"">
 <div data-role=""header"" class=""pageHeader"" data-theme=""b"">
    <div class=""ui-btn ui-btn-a ui-btn-left headerImgBtn headerBtnBack"" id=""btnBackTrafficSpeedMapPanel""></div>
    <h1>STR_TRAFFIC_SPEED_MAP_PANEL</h1>
 </div>
</div>
  <div id=""ScrollContent"" class=""pageBody withHeader withoutFooter"">
     <div data-role=""content"">
        <div class=""speedMapPanelOuterWrapper"">
            <div class=""speedMapPanelWrapper"" style=""background:url(http://data.one.gov.hk/others/td/TIS_" + eid + @"_EN.png) center center no-repeat;background-size:320px 240px;"">
                <div class=""speedMapPanel panel" + eid + @"""></div>
            </div>
        </div>
");
				// Each panel gets its own set of indicator slots. An id outside S1 to S5 gets
				// none, and only the panel image and the update line remain.
				if (eid == "S1")
				{
					// Three slots for panel S1, each starting at '--' until a value is written
					// into its id.
					UIHtml.Append(@"
        <ul class=""trafficMinutesWrapper extend"">
            <li>
                <h4 class=""small"">STR_TRAFFIC_SPEED_TIME_IND_S1_LRT</h4>
                <h3 id=""LRTIndicator"">--</h3>
                <small>STR_MINUTE</small>
            </li>
            <li>
                <h4>STR_TRAFFIC_SPEED_TIME_IND_S1_TSCA</h4>
                <h3 id=""TSCAIndicator"">--</h3>
                <small>STR_MINUTE</small>
            </li>
            <li>
                <h4>STR_TRAFFIC_SPEED_TIME_IND_S1_SMT</h4>
                <h3 id=""SMTIndicator"">--</h3>
                <small>STR_MINUTE</small>
            </li>
        </ul>
");
				}
				else if (eid == "S2")
				{
					// S2 shares the LRT and TSCA slot ids with S1 and adds a TCT slot. Only one
					// panel is built per page, so the shared ids do not clash.
					UIHtml.Append(@"
        <ul class=""trafficMinutesWrapper extend"">
            <li>
                <h4 class=""small"">STR_TRAFFIC_SPEED_TIME_IND_S2_TCT</h4>
                <h3 id=""TCTIndicator"">--</h3>
                <small>STR_MINUTE</small>
            </li>
            <li>
                <h4>STR_TRAFFIC_SPEED_TIME_IND_S2_LRT</h4>
                <h3 id=""LRTIndicator"">--</h3>
                <small>STR_MINUTE</small>
            </li>
            <li>
                <h4>STR_TRAFFIC_SPEED_TIME_IND_S2_TSCA</h4>
                <h3 id=""TSCAIndicator"">--</h3>
                <small>STR_MINUTE</small>
            </li>
        </ul>
");
				}
				else if (eid == "S3")
				{
					// S3 uses the same three slot ids as S2, under its own label keys.
					UIHtml.Append(@"
        <ul class=""trafficMinutesWrapper extend"">
            <li>
                <h4 class=""small"">STR_TRAFFIC_SPEED_TIME_IND_S3_TCT</h4>
                <h3 id=""TCTIndicator"">--</h3>
                <small>STR_MINUTE</small>
            </li>
            <li>
                <h4>STR_TRAFFIC_SPEED_TIME_IND_S3_LRT</h4>
                <h3 id=""LRTIndicator"">--</h3>
                <small>STR_MINUTE</small>
            </li>
            <li>
                <h4>STR_TRAFFIC_SPEED_TIME_IND_S3_TSCA</h4>
                <h3 id=""TSCAIndicator"">--</h3>
                <small>STR_MINUTE</small>
            </li>
        </ul>
");
				}
				else if (eid == "S4")
				{
					// S4 has two slots and adds the twoColumns class for that layout.
					UIHtml.Append(@"
        <ul class=""trafficMinutesWrapper extend twoColumns"">
            <li>
                <h4 class=""small"">STR_TRAFFIC_SPEED_TIME_IND_S4_TKTL</h4>
                <h3 id=""TKTLIndicator"">--</h3>
                <small>STR_MINUTE</small>
            </li>
            <li>
                <h4>STR_TRAFFIC_SPEED_TIME_IND_S4_TKTM</h4>
                <h3 id=""TKTMIndicator"">--</h3>
                <small>STR_MINUTE</small>
            </li>
        </ul>
");
				}
				else if (eid == "S5")
				{
					// Two slots for panel S5, also laid out with twoColumns.
					UIHtml.Append(@"
        <ul class=""trafficMinutesWrapper extend twoColumns"">
            <li>
                <h4 class=""small"">STR_TRAFFIC_SPEED_TIME_IND_S5_TWTM</h4>
                <h3 id=""TWTMIndicator"">--</h3>
                <small>STR_MINUTE</small>
            </li>
            <li>
                <h4>STR_TRAFFIC_SPEED_TIME_IND_S5_TWCP</h4>
                <h3 id=""TWCPIndicator"">--</h3>
                <small>STR_MINUTE</small>
            </li>
        </ul>
");
				}
				// Closes the page with the last-update line, which both the image refresh and the
				// indicator callback write to.
				UIHtml.Append(@"
        <small class=""listDesc""><strong>STR_LASTUPDATE</strong> <span id=""LastUpdatedTime""></span><dev id=""LastUpdatedDate"">-</dev></small>
    </div>
  </div>
");
			}
			else if (UI == "TrafficSnapshotImageBookmark")
			{
				// The bookmark screen shows only bookmarked images. TrafficSnapshotImageBookmark
				// sends an id with an add or remove action. RefreshSnapshotImages starts by taking
				// one timestamp that every image address in the same refresh shares.
				UIHtml.Append(@"
<script>
function OnCreateUI()
{
}

function OnShowUI()
{
}

function TrafficSnapshotImageBookmark(id, action)
{
    " + j("/be", "function:'TrafficSnapshotImageBookmark',id:id,action:action", "") + @"
}

function RefreshSnapshotImages()
{
    var d = new Date();
");
				// Writes one src statement per bookmark, in settings order. Each targets the img
				// with id snapshot plus the bookmark id; the region loops below emit that img only
				// for bookmarks found in a region list.
				foreach (string s in ((PelleDorSettings)App.Settings).TrafficSnapshotImageBookmarks)
				{
					// The timestamp query makes each refresh a new address, so every image is
					// fetched again.
					UIHtml.Append(@"$('#snapshot"+s+@"').attr('src', 'http://tdcctv.data.one.gov.hk/"+s+".JPG?'+d.getTime());");
				}

				// After the images, the refresh stamps the time and schedules itself again after
				// 600000 ms, ten minutes. The ready function binds the scope-bar scroll behaviour
				// and the tab and scope-bar switches. It also opens a tapped image by the
				// element's id and runs the first refresh, which starts the repeating chain.
				UIHtml.Append(@"
    $('#LastUpdatedTime').text(dateFormat(d, 'h:MM:ss TT'));
    $('#LastUpdatedDate').text(', ' + dateFormat(d, 'mmmm d yyyy'));
    $('#LastUpdatedDateTime').text(dateFormat(d, 'h:MM:ss TT, mmmm d yyyy'));

    setTimeout(function () {
        RefreshSnapshotImages();
    }, 600000);
}

$(function(){
                var senseSpeed = 5;
                var previousScroll = 0;
                $('#TrafficSnapshotImageBookmarkScrollContent').scroll(function (event) {
                    var scroller = $(this).scrollTop();
                    if (scroller - senseSpeed > previousScroll) {
                        $('#TrafficSnapshotImageBookmarkHeaderWrapper').filter(':not(:animated)').removeClass('withScopeBar');
                    } else if (scroller + senseSpeed < previousScroll) {
                        $('#TrafficSnapshotImageBookmarkHeaderWrapper').filter(':not(:animated)').addClass('withScopeBar');
                    }
                    previousScroll = scroller;
                });
	$('#btnBackTrafficSnapshotImageBookmark').click(function(){
        Back();
	});

	$('#btnTabBarTrafficSpeed').click(function(){
		UIReplace('TrafficSpeedMap');
	});

	$('#btnTabBarSpeedMapPanels').click(function(){
		UIReplace('SpeedMapPanels');
	});

	$('#btnTabBarJourneyTimeIndicators').click(function(){
		UIReplace('JourneyTimeIndicators');
	});

    $('#btnTabBarSpecialTrafficNews').click(function(){
		UIReplace('SpecialTrafficNews');
	});

    $('#Nearby').click(function(){
		UIReplace('TrafficSnapshotImageNearby');
	});

    $('#Location').click(function(){
		UIReplace('TrafficSnapshotImageRegion');
	});
/*
    function orderEnable() {
        $('.thumbScreenWrapper').sortable({
            disabled: false,
            delay: 300,
            sort: disableiScroll()
        });
    };

    function orderDisable() {
        $('.thumbScreenWrapper').sortable({
            disabled: true
        });
    };

    $('#btnEdit').click(function(){
		if (!$(this).hasClass('ui-btn-active'))
		{
	        $(this).addClass('ui-btn-active');
	        $(this).find('.ui-btn-text').html('STR_SAVE');
	        $('.plainListView').addClass('thumbListViewWith1Btn');
	        $('.thumbRemoveBtn').show();
	        orderEnable();
		}
		else
		{
	        $(this).removeClass('ui-btn-active');
	        $(this).find('.ui-btn-text').html('STR_EDIT');
	        $('.plainListView').removeClass('thumbListViewWith1Btn');
	        $('.thumbRemoveBtn').hide();
	        orderDisable()
		}
    });

    $('.thumbRemoveBtn').click(function(){
        $(this).parent().hide();
        TrafficSnapshotImageBookmark(this.id, 'remove');
    });
*/
    $('#btnTrafficSnapshotImagesRefresh').click(function(){
        RefreshSnapshotImages();
	});

    $('.snapshots').click(function(){
		UI('TrafficSnapshotImage', this.id);
	});

    RefreshSnapshotImages();
});
</script>
<div class=""headerWrapper withScopeBar"" id=""TrafficSnapshotImageBookmarkHeaderWrapper"">
<div data-role=""header"" class=""pageHeader"" data-theme=""b"">
    <div class=""ui-btn ui-btn-a ui-btn-left headerImgBtn headerBtnBack"" id=""btnBackTrafficSnapshotImageBookmark""></div>
    <h1>STR_TRAFFIC_SNAPSHOTS</h1>
    <!--<div class=""ui-btn ui-btn-right ui-btn-active"" id=""btnEdit"">STR_EDIT</div>-->
</div>
<div id=""menuWrapper"" class=""menuWrapper"">
    <div class=""menuSroller three"">
        <ul class=""menuList"">
            <li id=""Nearby""><div>STR_PLACES_NEARBY</div></li>
            <li id=""Location""><div>STR_LOCATION</div></li>
            <li id=""Favorite""><div class=""selected"">STR_BOOKMARKS</div></li>
        </ul>
    </div>
</div>
</div>
<div id=""ScrollContent"" class=""pageBody withHeaderPlusScopeBar withFooter"">
    <div data-role=""content"" class=""contentBody"">
        <div class=""fitScreenWrapper"" id=""TrafficSnapshotImages"">
");
				// Bookmarks are grouped by region. Each region list is scanned in its own order,
				// and a bookmark is kept when IndexOf finds it in the settings list. Items
				// therefore appear in region order, not in the order they were bookmarked.
				List<string> urls = new List<string>();
				foreach (string url in TrafficSnapshotImagesHKI) {
					if (((PelleDorSettings)App.Settings).TrafficSnapshotImageBookmarks.IndexOf(url) != -1)
					{
						urls.Add(url);
					}
				}
				// A region with no bookmarked image writes neither its divider nor its list, so an
				// empty region leaves nothing on screen.
				if (urls.Count > 0)
				{
					// Only this first region's list carries the id snapshots.
					UIHtml.Append(@"<div class=""ui-li ui-li-divider ui-bar-b"">STR_TRAFFIC_SNAPSHOTS_HKI</div>");
					UIHtml.Append(@"<ul id=""snapshots"" class=""thumbScreenWrapper"">");
					foreach (string url in urls) {
						// The thumbRemoveBtn span and the snapshots div both carry the image id.
						// The div's id is what its click handler passes to TrafficSnapshotImage,
						// and the img's id, snapshot plus the same value, is what the refresh
						// sets. The caption is looked up at build time with App.lang.GetString,
						// unlike the STR_ tokens left in the markup.
						UIHtml.Append(@"<li><span id=""" + url + @""" class=""thumbRemoveBtn""></span><div id=""" + url + @""" class=""snapshots""><img id=""snapshot" + url + @""" src="""" class=""thumbfitScreen thumbnail""><span class=""thumbDesc"">" + App.lang.GetString("STR_TRAFFIC_SNAPSHOTS_" + url) + "</div></li>");
					}
					UIHtml.Append(@"</ul>");
				}
				// The list is cleared and reused, so one region's bookmarks are not repeated under
				// the next region.
				urls.Clear();

				// Same grouping for the second region list, each with its own divider key.
				foreach (string url in TrafficSnapshotImagesKLN) {
					if (((PelleDorSettings)App.Settings).TrafficSnapshotImageBookmarks.IndexOf(url) != -1)
					{
						urls.Add(url);
					}
				}
				if (urls.Count > 0)
				{
					UIHtml.Append(@"<div class=""ui-li ui-li-divider ui-bar-b"">STR_TRAFFIC_SNAPSHOTS_KLN</div>");
					// The later region lists carry no id, only the shared thumbnail class.
					UIHtml.Append(@"<ul class=""thumbScreenWrapper"">");
					foreach (string url in urls) {
						UIHtml.Append(@"<li><span id=""" + url + @""" class=""thumbRemoveBtn""></span><div id=""" + url + @""" class=""snapshots""><img id=""snapshot" + url + @""" src="""" class=""thumbfitScreen thumbnail""><span class=""thumbDesc"">" + App.lang.GetString("STR_TRAFFIC_SNAPSHOTS_" + url) + "</div></li>");
					}
					UIHtml.Append(@"</ul>");
				}
				urls.Clear();

				// Same grouping for the third region list.
				foreach (string url in TrafficSnapshotImagesTsuenWan) {
					if (((PelleDorSettings)App.Settings).TrafficSnapshotImageBookmarks.IndexOf(url) != -1)
					{
						urls.Add(url);
					}
				}
				if (urls.Count > 0)
				{
					UIHtml.Append(@"<div class=""ui-li ui-li-divider ui-bar-b"">STR_TRAFFIC_SNAPSHOTS_TSUENWAN</div>");
					UIHtml.Append(@"<ul class=""thumbScreenWrapper"">");
					foreach (string url in urls) {
						UIHtml.Append(@"<li><span id=""" + url + @""" class=""thumbRemoveBtn""></span><div id=""" + url + @""" class=""snapshots""><img id=""snapshot" + url + @""" src="""" class=""thumbfitScreen thumbnail""><span class=""thumbDesc"">" + App.lang.GetString("STR_TRAFFIC_SNAPSHOTS_" + url) + "</div></li>");
					}
					UIHtml.Append(@"</ul>");
				}
				urls.Clear();

				// Same grouping for the fourth region list.
				foreach (string url in TrafficSnapshotImagesTuenMun) {
					if (((PelleDorSettings)App.Settings).TrafficSnapshotImageBookmarks.IndexOf(url) != -1)
					{
						urls.Add(url);
					}
				}
				if (urls.Count > 0)
				{
					UIHtml.Append(@"<div class=""ui-li ui-li-divider ui-bar-b"">STR_TRAFFIC_SNAPSHOTS_TUENMUN</div>");
					UIHtml.Append(@"<ul class=""thumbScreenWrapper"">");
					foreach (string url in urls) {
						UIHtml.Append(@"<li><span id=""" + url + @""" class=""thumbRemoveBtn""></span><div id=""" + url + @""" class=""snapshots""><img id=""snapshot" + url + @""" src="""" class=""thumbfitScreen thumbnail""><span class=""thumbDesc"">" + App.lang.GetString("STR_TRAFFIC_SNAPSHOTS_" + url) + "</div></li>");
					}
					UIHtml.Append(@"</ul>");
				}
				urls.Clear();

				// Same grouping for the fifth region list.
				foreach (string url in TrafficSnapshotImagesTaiPo) {
					if (((PelleDorSettings)App.Settings).TrafficSnapshotImageBookmarks.IndexOf(url) != -1)
					{
						urls.Add(url);
					}
				}
				if (urls.Count > 0)
				{
					UIHtml.Append(@"<div class=""ui-li ui-li-divider ui-bar-b"">STR_TRAFFIC_SNAPSHOTS_TAIPO</div>");
					UIHtml.Append(@"<ul class=""thumbScreenWrapper"">");
					foreach (string url in urls) {
						UIHtml.Append(@"<li><span id=""" + url + @""" class=""thumbRemoveBtn""></span><div id=""" + url + @""" class=""snapshots""><img id=""snapshot" + url + @""" src="""" class=""thumbfitScreen thumbnail""><span class=""thumbDesc"">" + App.lang.GetString("STR_TRAFFIC_SNAPSHOTS_" + url) + "</div></li>");
					}
					UIHtml.Append(@"</ul>");
				}
				urls.Clear();

				// Same grouping for the sixth region list.
				foreach (string url in TrafficSnapshotImagesShaTin) {
					if (((PelleDorSettings)App.Settings).TrafficSnapshotImageBookmarks.IndexOf(url) != -1)
					{
						urls.Add(url);
					}
				}
				if (urls.Count > 0)
				{
					UIHtml.Append(@"<div class=""ui-li ui-li-divider ui-bar-b"">STR_TRAFFIC_SNAPSHOTS_SHATIN</div>");
					UIHtml.Append(@"<ul class=""thumbScreenWrapper"">");
					foreach (string url in urls) {
						UIHtml.Append(@"<li><span id=""" + url + @""" class=""thumbRemoveBtn""></span><div id=""" + url + @""" class=""snapshots""><img id=""snapshot" + url + @""" src="""" class=""thumbfitScreen thumbnail""><span class=""thumbDesc"">" + App.lang.GetString("STR_TRAFFIC_SNAPSHOTS_" + url) + "</div></li>");
					}
					UIHtml.Append(@"</ul>");
				}
				urls.Clear();

				// Same grouping for the last region list; there is no Clear after it because
				// nothing follows.
				foreach (string url in TrafficSnapshotImagesLanTau) {
					if (((PelleDorSettings)App.Settings).TrafficSnapshotImageBookmarks.IndexOf(url) != -1)
					{
						urls.Add(url);
					}
				}
				if (urls.Count > 0)
				{
					UIHtml.Append(@"<div class=""ui-li ui-li-divider ui-bar-b"">STR_TRAFFIC_SNAPSHOTS_LANTAU</div>");
					UIHtml.Append(@"<ul class=""thumbScreenWrapper"">");
					foreach (string url in urls) {
						UIHtml.Append(@"<li><span id=""" + url + @""" class=""thumbRemoveBtn""></span><div id=""" + url + @""" class=""snapshots""><img id=""snapshot" + url + @""" src="""" class=""thumbfitScreen thumbnail""><span class=""thumbDesc"">" + App.lang.GetString("STR_TRAFFIC_SNAPSHOTS_" + url) + "</div></li>");
					}
					UIHtml.Append(@"</ul>");
				}
				// After the region groups comes the last-update line that RefreshSnapshotImages
				// fills, then the traffic tab bar with the snapshot tab selected.
				UIHtml.Append(@"
            <small class=""listDesc"" style=""margin-top:10px;""><strong>STR_LASTUPDATE</strong> <span id=""LastUpdatedTime""></span><dev id=""LastUpdatedDate"">-</dev></small>
        </div>
    </div>
</div>

<footer class=""footer"">
    <div class=""footerTabBar four traffic"">
        <ul>
            <li><div id=""btnTabBarJourneyTimeIndicators"" class=""tabBarBtn01""><span>STR_TRAFFIC_CROSSHARBOR</span></div></li>
            <li><div id=""btnTabBarSpeedMapPanels"" class=""tabBarBtn04""><span>STR_TRAFFIC_SPEED_MAP_PANEL</span></div></li>
            <li><div id=""btnTabBarTrafficSnapshotImages"" class=""tabBarBtn02 selected""><span>STR_TRAFFIC_SNAPSHOT_IMAGES</span></div></li>
            <li><div id=""btnTabBarSpecialTrafficNews"" class=""tabBarBtn03""><span>STR_SPECIALNEWS</span></div></li>
        </ul>
    </div>
</footer>
");
			}
			else if (UI == "TrafficSnapshotImageRegion")
			{
				// The region screen is a fixed list. Each item's id, from hki to lantau, is passed
				// as key1 to TrafficSnapshotImages, whose region checks compare against these
				// exact strings. The scope-bar buttons switch screens with UIReplace, and the
				// scroll handler uses the same five-pixel threshold as the other traffic screens.
				UIHtml.Append (@"
<script>
function OnCreateUI()
{
}

$(function(){
                var senseSpeed = 5;
                var previousScroll = 0;
                $('#TrafficSnapshotImageRegionScrollContent').scroll(function (event) {
                    var scroller = $(this).scrollTop();
                    if (scroller - senseSpeed > previousScroll) {
                        $('#TrafficSnapshotImageRegionHeaderWrapper').filter(':not(:animated)').removeClass('withScopeBar');
                    } else if (scroller + senseSpeed < previousScroll) {
                        $('#TrafficSnapshotImageRegionHeaderWrapper').filter(':not(:animated)').addClass('withScopeBar');
                    }
                    previousScroll = scroller;
                });
	$('#btnBackTrafficSnapshotImageRegion').click(function(){
        Back();
	});

	$('#btnTabBarTrafficSpeed').click(function(){
		UIReplace('TrafficSpeedMap');
	});

	$('#btnTabBarSpeedMapPanels').click(function(){
		UIReplace('SpeedMapPanels');
	});

	$('#btnTabBarJourneyTimeIndicators').click(function(){
		UIReplace('JourneyTimeIndicators');
	});

    $('#btnTabBarSpecialTrafficNews').click(function(){
		UIReplace('SpecialTrafficNews');
	});

    $('#TrafficSnapshotImagesRegionsListing>li').click(function(){
		UI('TrafficSnapshotImages', this.id);
	});

    $('#Nearby').click(function(){
		UIReplace('TrafficSnapshotImageNearby');
	});

    $('#Location').click(function(){
		UIReplace('TrafficSnapshotImageRegion');
	});

    $('#Favorite').click(function(){
		UIReplace('TrafficSnapshotImageBookmark');
	});
});
</script>
<div class=""headerWrapper withScopeBar"" id=""TrafficSnapshotImageRegionHeaderWrapper"">
    <div data-role=""header"" class=""pageHeader"" data-theme=""b"">
        <div class=""ui-btn ui-btn-a ui-btn-left headerImgBtn headerBtnBack"" id=""btnBackTrafficSnapshotImageRegion""></div>
        <h1>STR_TRAFFIC_SNAPSHOTS</h1>
    </div>
    <div id=""menuWrapper"" class=""menuWrapper"">
        <div class=""menuSroller three"">
            <ul class=""menuList"">
                <li id=""Nearby""><div>STR_PLACES_NEARBY</div></li>
                <li id=""Location""><div class=""selected"">STR_LOCATION</div></li>
                <li id=""Favorite""><div>STR_BOOKMARKS</div></li>
            </ul>
        </div>
    </div>
</div>
<div id=""ScrollContent"" class=""pageBody withHeaderPlusScopeBar"">
    <div data-role=""content"" class=""contentBody"">
        <ul data-role=""listview"" class=""plainListView pseudoListView"" id=""TrafficSnapshotImagesRegionsListing"">
            <li id=""hki"">
                <h3>STR_TRAFFIC_SNAPSHOTS_HKI</h3>
            </li>
            <li id=""kln"">
                <h3>STR_TRAFFIC_SNAPSHOTS_KLN</h3>
            </li>
            <li id=""tsuenwan"">
                <h3>STR_TRAFFIC_SNAPSHOTS_TSUENWAN</h3>
            </li>
            <li id=""tuenmun"">
                <h3>STR_TRAFFIC_SNAPSHOTS_TUENMUN</h3>
            </li>
            <li id=""taipo"">
                <h3>STR_TRAFFIC_SNAPSHOTS_TAIPO</h3>
            </li>
            <li id=""shatin"">
                <h3>STR_TRAFFIC_SNAPSHOTS_SHATIN</h3>
            </li>
            <li id=""lantau"">
                <h3>STR_TRAFFIC_SNAPSHOTS_LANTAU</h3>
            </li>
        </ul>

    </div>
</div>
<footer class=""footer"">
    <div class=""footerTabBar four traffic"">
        <ul>
            <li><div id=""btnTabBarJourneyTimeIndicators"" class=""tabBarBtn01""><span>STR_TRAFFIC_CROSSHARBOR</span></div></li>
            <li><div id=""btnTabBarSpeedMapPanels"" class=""tabBarBtn04""><span>STR_TRAFFIC_SPEED_MAP_PANEL</span></div></li>
            <li><div id=""btnTabBarTrafficSnapshotImages"" class=""tabBarBtn02 selected""><span>STR_TRAFFIC_SNAPSHOT_IMAGES</span></div></li>
            <li><div id=""btnTabBarSpecialTrafficNews"" class=""tabBarBtn03""><span>STR_SPECIALNEWS</span></div></li>
        </ul>
    </div>
</footer>
");
			}
			else if (UI == "TrafficSnapshotImages")
			{
				// key1 is one of the region ids from the region list, and it picks which list of
				// images is written.
				string region = GetStringValue ("key1", q);
				// Each bookmark toggle has an id of L plus the image id, and the handler drops the
				// first character to recover the image id, so 'LX' sends 'X'. The active class
				// stands for bookmarked: when it is absent, hasClass gives false, which compares
				// equal to 0, so the handler adds the bookmark; otherwise it removes it. The class
				// flips right after the request is made, without waiting for a reply.
				UIHtml.Append(@"
<script>
function OnCreateUI()
{
}

function OnShowUI()
{
}

function TrafficSnapshotImageBookmark(id, action)
{
    " + j("/be", "function:'TrafficSnapshotImageBookmark',id:id,action:action", "") + @"
}

$(function(){
	$('#btnBackTrafficSnapshotImages').click(function(){
        Back();
	});

    $('#TrafficSnapshotImagesListing>li').click(function(){
		UI('TrafficSnapshotImage', this.id);
	});

    $('#Nearby').click(function(){
		UIReplace('TrafficSnapshotImageNearby');
	});

    $('#Favorite').click(function(){
		UIReplace('TrafficSnapshotImageBookmark');
	});
 
    $('.listBookmarkBtn').click(function(){
        var listBookmarkBtnStatus = $(this).hasClass('active');
        var id = this.id.substr(1,this.id.length - 1);
        if (listBookmarkBtnStatus == 0) {
            TrafficSnapshotImageBookmark(id, 'add');
            $(this).addClass('active');
        } else {
            TrafficSnapshotImageBookmark(id, 'remove');
            $(this).removeClass('active');
        }
	});

});
</script>

<div class=""headerWrapper"">
    <div data-role=""header"" class=""pageHeader"" data-theme=""b"">
        <div class=""ui-btn ui-btn-a ui-btn-left headerImgBtn headerBtnBack"" id=""btnBackTrafficSnapshotImages""></div>
        <h1>STR_TRAFFIC_SNAPSHOTS</h1> 
    </div>
</div>
<!--
<div id=""menuWrapper"" class=""menuWrapper"">
    <div class=""menuSroller three"">
        <ul class=""menuList"">
            <li id=""Nearby""><div>STR_PLACES_NEARBY</div></li>
            <li id=""Location""><div class=""selected"">STR_LOCATION</div></li>
            <li id=""Favorite""><div>STR_BOOKMARKS</div></li>
        </ul>
    </div>
</div>
-->
<div id=""ScrollContent"" class=""pageBody withHeader withoutFooter"">
    <div data-role=""content"" class=""contentBody"">

        <ul data-role=""listview"" class=""plainListView pseudoListView breaklines bookmarkListView thumbListViewWith1Btn"" id=""TrafficSnapshotImagesListing"">
");
				// The region checks are separate ifs. Only one can match, and a key1 that matches
				// none leaves the list empty.
				if (region == "hki")
				{
					UIHtml.Append(@"<li data-role=""list-divider"">STR_TRAFFIC_SNAPSHOTS_HKI</li>");
					foreach (string url in TrafficSnapshotImagesHKI)
					{
						// Each item's id is the image id opened on tap. Its toggle gets the active
						// class when the id is already bookmarked, so the list opens showing the
						// saved state.
						UIHtml.Append(@"<li id=""" + url + @"""><h3>STR_TRAFFIC_SNAPSHOTS_" + url + @"</h3><span id=""L" + url + @""" class=""listBookmarkBtn" + (((PelleDorSettings)App.Settings).TrafficSnapshotImageBookmarks.IndexOf(url) != -1 ? " active" : "") + @"""></li>");
					}
				}
				if (region == "kln")
				{
					UIHtml.Append(@"<li data-role=""list-divider"">STR_TRAFFIC_SNAPSHOTS_KLN</li>");
					foreach (string url in TrafficSnapshotImagesKLN)
					{
						// Same item layout for the second region, with the same bookmark check.
						UIHtml.Append(@"<li id=""" + url + @"""><h3>STR_TRAFFIC_SNAPSHOTS_" + url + @"</h3><span id=""L" + url + @""" class=""listBookmarkBtn" + (((PelleDorSettings)App.Settings).TrafficSnapshotImageBookmarks.IndexOf(url) != -1 ? " active" : "") + @"""></li>");
					}
				}
				if (region == "tsuenwan")
				{
					UIHtml.Append(@"<li data-role=""list-divider"">STR_TRAFFIC_SNAPSHOTS_TSUENWAN</li>");
					foreach (string url in TrafficSnapshotImagesTsuenWan)
					{
						UIHtml.Append(@"<li id=""" + url + @"""><h3>STR_TRAFFIC_SNAPSHOTS_" + url + @"</h3><span id=""L" + url + @""" class=""listBookmarkBtn" + (((PelleDorSettings)App.Settings).TrafficSnapshotImageBookmarks.IndexOf(url) != -1 ? " active" : "") + @"""></li>");
					}
				}
				if (region == "tuenmun")
				{
					UIHtml.Append(@"<li data-role=""list-divider"">STR_TRAFFIC_SNAPSHOTS_TUENMUN</li>");
					foreach (string url in TrafficSnapshotImagesTuenMun)
					{
						UIHtml.Append(@"<li id=""" + url + @"""><h3>STR_TRAFFIC_SNAPSHOTS_" + url + @"</h3><span id=""L" + url + @""" class=""listBookmarkBtn" + (((PelleDorSettings)App.Settings).TrafficSnapshotImageBookmarks.IndexOf(url) != -1 ? " active" : "") + @"""></li>");
					}
				}
				if (region == "taipo")
				{
					UIHtml.Append(@"<li data-role=""list-divider"">STR_TRAFFIC_SNAPSHOTS_TAIPO</li>");
					foreach (string url in TrafficSnapshotImagesTaiPo)
					{
						UIHtml.Append(@"<li id=""" + url + @"""><h3>STR_TRAFFIC_SNAPSHOTS_" + url + @"</h3><span id=""L" + url + @""" class=""listBookmarkBtn" + (((PelleDorSettings)App.Settings).TrafficSnapshotImageBookmarks.IndexOf(url) != -1 ? " active" : "") + @"""></li>");
					}
				}
				if (region == "shatin")
				{
					UIHtml.Append(@"<li data-role=""list-divider"">STR_TRAFFIC_SNAPSHOTS_SHATIN</li>");
					foreach (string url in TrafficSnapshotImagesShaTin)
					{
						UIHtml.Append(@"<li id=""" + url + @"""><h3>STR_TRAFFIC_SNAPSHOTS_" + url + @"</h3><span id=""L" + url + @""" class=""listBookmarkBtn" + (((PelleDorSettings)App.Settings).TrafficSnapshotImageBookmarks.IndexOf(url) != -1 ? " active" : "") + @"""></li>");
					}
				}
				if (region == "lantau")
				{
					UIHtml.Append(@"<li data-role=""list-divider"">STR_TRAFFIC_SNAPSHOTS_LANTAU</li>");
					foreach (string url in TrafficSnapshotImagesLanTau)
					{
						UIHtml.Append(@"<li id=""" + url + @"""><h3>STR_TRAFFIC_SNAPSHOTS_" + url + @"</h3><span id=""L" + url + @""" class=""listBookmarkBtn" + (((PelleDorSettings)App.Settings).TrafficSnapshotImageBookmarks.IndexOf(url) != -1 ? " active" : "") + @"""></li>");
					}
				}
				// Closes the list and the page; this screen has no footer.
				UIHtml.Append(@"
        </ul>
    </div>
</div>
");
			}
			else if (UI == "TrafficSnapshotImageNearby")
			{
				// The nearby screen receives its list items ready-made. RefreshSnapshotImageNearby
				// asks for nearby items of type traffic and subtype trafficcam, passing
				// 'SetSnapshotImageNearby(j.html);' as the callback text, which replaces the list
				// and stamps the time. The refresh reschedules itself every 600000 ms, ten
				// minutes. The click handler is delegated from the list, so items that arrive with
				// each refresh still open the full image by their id.
				UIHtml.Append(@"
<script>
function OnCreateUI()
{
}

function OnShowUI()
{
}

function RefreshSnapshotImageNearby()
{
    " + j("/be", "function:'SnapshotImageNearby',type:'traffic',subtype:'trafficcam'", "SetSnapshotImageNearby(j.html);") + @"

    setTimeout(function () {
        RefreshSnapshotImageNearby();
    }, 600000);
}

function SetSnapshotImageNearby(html)
{
    $('#snapshots').html(html);
    var d = new Date();
    $('#LastUpdatedTime').text(dateFormat(d, 'h:MM:ss TT'));
    $('#LastUpdatedDate').text(', ' + dateFormat(d, 'mmmm d yyyy'));
    $('#LastUpdatedDateTime').text(dateFormat(d, 'h:MM:ss TT, mmmm d yyyy'));
}

$(function(){
                var senseSpeed = 5;
                var previousScroll = 0;
                $('#TrafficSnapshotImageNearbyScrollContent').scroll(function (event) {
                    var scroller = $(this).scrollTop();
                    if (scroller - senseSpeed > previousScroll) {
                        $('#TrafficSnapshotImageNearbyHeaderWrapper').filter(':not(:animated)').removeClass('withScopeBar');
                    } else if (scroller + senseSpeed < previousScroll) {
                        $('#TrafficSnapshotImageNearbyHeaderWrapper').filter(':not(:animated)').addClass('withScopeBar');
                    }
                    previousScroll = scroller;
                });
	$('#btnBackTrafficSnapshotImageNearby').click(function(){
        Back();
	});

	$('#btnTabBarTrafficSpeed').click(function(){
		UIReplace('TrafficSpeedMap');
	});

	$('#btnTabBarSpeedMapPanels').click(function(){
		UIReplace('SpeedMapPanels');
	});

	$('#btnTabBarJourneyTimeIndicators').click(function(){
		UIReplace('JourneyTimeIndicators');
	});

    $('#btnTabBarSpecialTrafficNews').click(function(){
		UIReplace('SpecialTrafficNews');
	});

    $('#Location').click(function(){
		UIReplace('TrafficSnapshotImageRegion');
	});

    $('#Favorite').click(function(){
		UIReplace('TrafficSnapshotImageBookmark');
	});

    $('#snapshots').on('click', 'li', function(){
		UI('TrafficSnapshotImage', this.id);
	});

    RefreshSnapshotImageNearby();
});
</script>
<div class=""headerWrapper withScopeBar"" id=""TrafficSnapshotImageNearbyHeaderWrapper"">
<div data-role=""header"" class=""pageHeader"" data-theme=""b"">
    <div class=""ui-btn ui-btn-a ui-btn-left headerImgBtn headerBtnBack"" id=""btnBackTrafficSnapshotImageNearby""></div>
    <h1>STR_PLACES_NEARBY</h1>
</div>
<div id=""menuWrapper"" class=""menuWrapper"">
    <div class=""menuSroller three"">
        <ul class=""menuList"">
            <li id=""Nearby""><div class=""selected"">STR_PLACES_NEARBY</div></li>
            <li id=""Location""><div>STR_LOCATION</div></li>
            <li id=""Favorite""><div>STR_BOOKMARKS</div></li>
        </ul>
    </div>
</div>
</div>
<div id=""ScrollContent"" class=""pageBody withHeaderPlusScopeBar withFooter"">
    <div data-role=""content"" class=""contentBody"">
        <div class=""fitScreenWrapper"">
            <div class=""ui-li ui-li-divider ui-bar-b"">STR_PLACES_NEARBY</div>
                    <ul id=""snapshots"" class=""thumbScreenWrapper"">
                    </ul>
            <small class=""listDesc"" style=""margin-top:10px;""><strong>STR_LASTUPDATE</strong> <span id=""LastUpdatedTime""></span><dev id=""LastUpdatedDate"">-</dev></small>
        </div>
    </div>
</div>

<footer class=""footer"">
    <div class=""footerTabBar four traffic"">
        <ul>
            <li><div id=""btnTabBarJourneyTimeIndicators"" class=""tabBarBtn01""><span>STR_TRAFFIC_CROSSHARBOR</span></div></li>
            <li><div id=""btnTabBarSpeedMapPanels"" class=""tabBarBtn04""><span>STR_TRAFFIC_SPEED_MAP_PANEL</span></div></li>
            <li><div id=""btnTabBarTrafficSnapshotImages"" class=""tabBarBtn02 selected""><span>STR_TRAFFIC_SNAPSHOT_IMAGES</span></div></li>
            <li><div id=""btnTabBarSpecialTrafficNews"" class=""tabBarBtn03""><span>STR_SPECIALNEWS</span></div></li>
        </ul>
    </div>
</footer>
");
			}
			else if (UI == "TrafficSnapshotImage")
			{
				// key1 is the image id. It is placed in the image address, in the bookmark calls,
				// and in selectors for elements of the region list and bookmark screens.
				string id = GetStringValue ("key1", q);
				// RefreshSnapshotImage reloads the image with a timestamp query and schedules
				// itself every 10000 ms, ten seconds. The bookmark button starts active when
				// settings already hold the id. A toggle sends add or remove and then updates
				// whichever earlier screen is still in the page: on the region list it sets the
				// toggle's active class, otherwise on the bookmark screen it shows or hides that
				// image's item. Either way, IsModified is then set to true.
				UIHtml.Append(@"
<script>
function OnCreateUI()
{
}

function RefreshSnapshotImage()
{
    var d = new Date();
    $('#snapshot').attr('src', 'http://tdcctv.data.one.gov.hk/" + id + @".JPG?'+d.getTime());
    $('#LastUpdatedTime').text(dateFormat(d, 'h:MM:ss TT'));
    $('#LastUpdatedDate').text(', ' + dateFormat(d, 'mmmm d yyyy'));
    $('#LastUpdatedDateTime').text(dateFormat(d, 'h:MM:ss TT, mmmm d yyyy'));

    setTimeout(function () {
        RefreshSnapshotImage();
    }, 10000);
}

function TrafficSnapshotImageBookmark(id, action)
{
    " + j("/be", "function:'TrafficSnapshotImageBookmark',id:id,action:action", "") + @"
}

$(function(){
	$('#btnBackTrafficSnapshotImage').click(function(){
		Back();
	});

    $('#btnTrafficSnapshotImageRefresh').click(function(){
        RefreshSnapshotImage();
	});

    $('#btnTrafficSnapshotImageBookmark').click(function(){
		if (!$(this).hasClass('ui-btn-active'))
		{
	        $(this).addClass('ui-btn-active');
	        TrafficSnapshotImageBookmark('" + id + @"', 'add');
            if ($('#L" + id + @"').length > 0) /*TrafficSnapshotImages*/
            {
                if (!$('#L" + id + @"').hasClass('active'))
                    $('#L" + id + @"').addClass('active');
            }
            else if ($('#" + id + @"').length > 0) /*TrafficSnapshotImageBookmark*/
                $('#" + id + @"').parent().show();
	        /*TrafficSnapshotImageBookmarks['" + id + @"'] = true;*/
	        IsModified = true;
		}
		else
		{
	        $(this).removeClass('ui-btn-active');
	        TrafficSnapshotImageBookmark('" + id + @"', 'remove');
            if ($('#L" + id + @"').length > 0) /*TrafficSnapshotImages*/
            {
                if ($('#L" + id + @"').hasClass('active'))
                    $('#L" + id + @"').removeClass('active');
            }
            else if ($('#" + id + @"').length > 0) /*TrafficSnapshotImageBookmark*/
                $('#" + id + @"').parent().hide();
	        /*TrafficSnapshotImageBookmarks['" + id + @"'] = false;*/
	        IsModified = true;
		}
	});

    RefreshSnapshotImage();
});
</script>
        
<div class=""headerWrapper"">
 <div data-role=""header"" class=""pageHeader"" data-theme=""b"">
    <div class=""ui-btn ui-btn-a ui-btn-left headerImgBtn headerBtnBack"" id=""btnBackTrafficSnapshotImage""></div>
    <h1>STR_TRAFFIC_SNAPSHOT_IMAGE</h1>
    <div id=""btnTrafficSnapshotImageBookmark"" class=""ui-btn headerBtnBookmark" + (((PelleDorSettings)App.Settings).TrafficSnapshotImageBookmarks.IndexOf(id) != -1 ? " ui-btn-active" : "") + @"  headerImgBtn headerBtnRight ui-btn-right""></div>
 </div>
</div>
  <div id=""ScrollContent"" class=""pageBody withHeader withoutFooter"">
    <div data-role=""content"" class=""contentBody"">
        <div class=""fitScreenWrapper"">
          <img id=""snapshot"" src="""" class=""fitScreen"">
          <small class=""listDesc""><strong>STR_LASTUPDATE</strong> <span id=""LastUpdatedTime""></span><dev id=""LastUpdatedDate"">-</dev></small>
          </div>
        </div>
    </div>
  </div>
");
			}
			else if (UI == "SpecialTrafficNews")
			{
				// RefreshSpecialTrafficNews asks for the news listing with callback text that
				// replaces and refreshes the list only when j.html is defined, then stamps the
				// time. It reschedules itself after 600000 times 15 ms, which is 9,000,000 ms or
				// 150 minutes, and the typeof check skips that call once the function is no longer
				// defined. A tapped item with an id passes the text of its #Text element, not the
				// id, as key1 of the detail screen.
				UIHtml.Append(@"
<script>
function OnCreateUI()
{
}

function OnShowUI()
{
}

function RefreshSpecialTrafficNews() {
    " + j("/be", "function:'SpecialTrafficNewsListing'", "if (j.html != undefined){$('#SpecialTrafficNewsListing').html(j.html);$('#SpecialTrafficNewsListing').listview('refresh');}$('#LastUpdatedDateTime').text(dateFormat(new Date(), 'h:MM:ss TT, mmmm d yyyy'));") + @"

    setTimeout(function(){
        if (typeof RefreshSpecialTrafficNews == 'function')
            RefreshSpecialTrafficNews();
    }, (600000 * 15));
}

$(function(){
	$('#btnBackSpecialTrafficNews').click(function(){
        Back();
	});

	$('#btnTabBarTrafficSpeed').click(function(){
		UIReplace('TrafficSpeedMap');
	});

	$('#btnTabBarSpeedMapPanels').click(function(){
		UIReplace('SpeedMapPanels');
	});

    $('#btnTabBarTrafficSnapshotImages').click(function(){
		UIReplace('TrafficSnapshotImageNearby');
	});

    $('#btnTabBarJourneyTimeIndicators').click(function(){
		UIReplace('JourneyTimeIndicators');
	});

	$('#SpecialTrafficNewsListing').on('click', 'li', function(){
        if (this.id == '')
            return;

        UI('SpecialTrafficNewsDetail', $('#Text' + this.id).text());
	});

    $('#btnSpecialTrafficNewsRefresh').click(function(){
        RefreshSpecialTrafficNews();
    });

    $('#btnSpecialTrafficNewsListingRefresh').click(function(){
        RefreshSpecialTrafficNews();
    });

    RefreshSpecialTrafficNews();
});
</script>

<div class=""headerWrapper"">
    <div data-role=""header"" class=""pageHeader"" data-theme=""b"">
        <div class=""ui-btn ui-btn-a ui-btn-left headerImgBtn headerBtnBack"" id=""btnBackSpecialTrafficNews""></div>
        <h1>STR_SPECIALNEWS</h1>
        <div class=""ui-btn headerImgBtn headerBtnRight ui-btn-right headerBtnRefresh"" id=""btnSpecialTrafficNewsRefresh""></div>
    </div>
</div>
<div id=""ScrollContent"" class=""pageBody withHeader withFooter"">
    <div data-role=""content"" class=""contentBody"">
        <ul data-role=""listview"" class=""plainListView thumbListView pseudoThumbListView indexListView"" id=""SpecialTrafficNewsListing"">
        </ul>
    </div>
</div>
<footer class=""footer"">
    <div class=""footerTabBar four traffic"">
        <ul>
            <li><div id=""btnTabBarJourneyTimeIndicators"" class=""tabBarBtn01""><span>STR_TRAFFIC_CROSSHARBOR</span></div></li>
            <li><div id=""btnTabBarSpeedMapPanels"" class=""tabBarBtn04""><span>STR_TRAFFIC_SPEED_MAP_PANEL</span></div></li>
            <li><div id=""btnTabBarTrafficSnapshotImages"" class=""tabBarBtn02""><span>STR_TRAFFIC_SNAPSHOT_IMAGES</span></div></li>
            <li><div id=""btnTabBarSpecialTrafficNews"" class=""tabBarBtn03 selected""><span>STR_SPECIALNEWS</span></div></li>
        </ul>
    </div>
</footer>
");
			}
			else if (UI == "SpecialTrafficNewsDetail")
			{
				// key1 carries the full news text handed over by the listing screen, whatever the
				// variable's name suggests.
				string timestamp = GetStringValue ("key1", q);
				// A read-only page. The text is HTML-encoded before it goes into the paragraph, so
				// any markup in it shows as plain text.
				UIHtml.Append(@"
<script>
function OnCreateUI()
{
}

$(function(){
	$('#btnBackSpecialTrafficNewsDetail').click(function(){
		Back();
	});
});
</script>
<div class=""headerWrapper"">
    <div data-role=""header"" class=""pageHeader"" data-theme=""b"">
        <div class=""ui-btn ui-btn-a ui-btn-left headerImgBtn headerBtnBack"" id=""btnBackSpecialTrafficNewsDetail""></div>
        <h1>STR_SPECIALNEWS</h1>
    </div>
</div>
<div id=""ScrollContent"" class=""pageBody withHeader withoutFooter"">
    <div data-role=""content"">
        <div class=""contentBody iosBodyMarginExtended"">
            <!--<h2></h2>
            <p>&nbsp;</p>-->
            <p style=""font-size:21px;word-wrap:break-word;"">" + WebUtility.HtmlEncode(timestamp) + @"</p>
            <p>&nbsp;</p>
        </div>
    </div>
</div>
");
			}

			else if (UI == "Home")
			{
				// VAR_DEFAULT_VEHICLE is the stored default plate. The script uses it only when
				// the page's Vehicle object has no LicensePlate yet.
				SetVariable("VAR_DEFAULT_VEHICLE", ((DriversAppSettings)App.Settings).DefaultVehicle);
				// LoadUIHome sends three requests in order: the vehicle, whose callback writes
				// plate, make and model into the top row; the running text; and the nearby list
				// with force set to 1. The vehicle edit screen names LoadUIHome in its callbacks,
				// so this name must stay. VotePlace drops the first 11 characters of the element
				// id, splits the rest on underscores and rebuilds the parts as 'a.b,c.d', so
				// '1_2_3_4' becomes '1.2,3.4'. Rating bar clicks stop propagation, so the item's
				// details click does not also fire.
				UIHtml.Append(@"
<script>
function OnCreateUI()
{
    LoadUIHome();
}

function LoadUIHome()
{
    " + j("/be", "function:'LoadVehicle',LicensePlate:(Vehicle.LicensePlate ? Vehicle.LicensePlate : 'VAR_DEFAULT_VEHICLE')", "$('#HomeVehicle').text(Vehicle.LicensePlate + ' ' + Vehicle.Make + ' ' + Vehicle.Model);") + @"
    " + j("/be", "function:'RunningText'", "if (j.html != undefined) $('#RunningText').text(j.html);") + @"
    " + j("/be", "function:'Nearby',type:'',force:1", "") + @"
}

function SetNearbyListing(html, force)
{
    $('#NearbyListing').html(html);
}

function VotePlace(id, option)
{
    var p = id.substring(11).split('_');
    " + j("/be", "function:'Vote',type:'Place',ll:p[0] + '.' + p[1] + ',' + p[2] + '.' + p[3],option:option", "") + @"
}

$(function(){
    $('#btnHomeVehicle').click(function(){
        UI('VehicleEdit', Vehicle.LicensePlate);
    });

    $('#NearbyListing').on('click', 'li', function(){
        if (this.id == '')
            return;
        " + j("/be", "function:'Place',action:'Details',type:'Nearby',id:this.id", "") + @"
    });

    $('#NearbyListing').on('click', '.listingRatingPercentageBar', function(e){
        e.stopPropagation();
        VotePlace($(this).children().attr('id'), 1);
    });

    $('#btnHomeNearbyMap').click(function(){
        UI('NearbyMap');
    });

    $('#btnHomeTabBar01').click(function(){
        UI('Coupons', 'UI2');
    });
    $('#btnHomeTabBar02').click(function(){
        UI('ParkingAssistant', 'UI3');
    });
    $('#btnHomeTabBar04').click(function(){
        UI('Traffic', 'UI4');
    });
    $('#btnHomeTabBar05').click(function(){
        UI('Features', 'UI5');
    });
});
</script>
<div class=""headerWrapper"">
    <div data-role=""header"" class=""pageHeader"" data-theme=""b"">
        <h1>STR_LICENSEPLATE</h1>
    </div>
</div>
<div id=""ScrollContent"" class=""pageBody withHeader withFooter"">
    <div data-role=""content"">
        <div class=""contentBody"">
            <ul data-role=""listview"" class=""plainListView"">
                <li id=""btnHomeVehicle""><h3 id=""HomeVehicle""></h3><p>STR_EDIT_CAR</p></li>
            </ul>
            <p id=""RunningText""></p>
            <h3>STR_PLACES_NEARBY<div class=""ui-btn headerImgBtn ui-btn-right headerBtnMap"" id=""btnHomeNearbyMap""></div></h3>
            <ul data-role=""listview"" class=""plainListView thumbListView withRightItems"" id=""NearbyListing"">
            </ul>
        </div>
    </div>
</div>
<footer class=""footer"">
    <div class=""footerTabBar"">
        <ul>
            <li><div id=""btnHomeTabBar01"" class=""tabBarBtn01""><span>STR_COUPONS</span></div></li>
            <li><div id=""btnHomeTabBar02"" class=""tabBarBtn02""><span>STR_PARKINGASSISTANT</span></div></li>
            <li><div id=""btnHomeTabBar03"" class=""tabBarBtn03 selected""></div></li>
            <li><div id=""btnHomeTabBar04"" class=""tabBarBtn04""><span>STR_TRAFFIC</span></div></li>
            <li><div id=""btnHomeTabBar05"" class=""tabBarBtn05""><span>STR_FEATURES</span></div></li>
        </ul>
    </div>
</footer>
");
			}
			else if (UI == "ParkingAssistant")
			{
				// The countdown token gets a value only for the two parking types below. For any
				// other value of Parking, nothing is set here.
				DriversAppSettings.ParkingAssistantSettings parking = ((DriversAppSettings)App.Settings).ParkingAssistant;
				// Both types hand the stored start and expiry to the page as Date values, each
				// leading to the same StartCountdown.
				if (parking.Parking == DriversAppSettings.ParkingAssistantSettings.ParkingType.CarPark)
					SetVariable("VAR_COUNTDOWN", "StartCarparkCountdown(" + GetJSDate(parking.StartDate) + ", " + GetJSDate(parking.ExpireDate) + ");");
				else if (parking.Parking == DriversAppSettings.ParkingAssistantSettings.ParkingType.Meter)
					SetVariable("VAR_COUNTDOWN", "StartMeterCountdown(" + GetJSDate(parking.StartDate) + ", " + GetJSDate(parking.ExpireDate) + ");");
				// OnCreateUI asks for the current location with SetParkingLocation as the callback
				// name, which copies it into the hidden ll field of both forms. It then runs the
				// countdown call, if one was set. StartCountdown clears any running timer first,
				// swaps the forms for the countdown, and every second shows the whole minutes
				// left, rounded and never below 0: 90 seconds before expiry it shows 2, after
				// expiry 0. Start buttons fill their hidden start fields just before serializing;
				// stop hides the countdown only in its callback.
				UIHtml.Append(@"
<script>
var ParkingTimer = null;

function OnCreateUI()
{
    " + j("/be", "function:'CurrentLocation',CurrentLocationCallback:'SetParkingLocation'", "") + @"
    VAR_COUNTDOWN
}

function SetParkingLocation(lat, lng, ll)
{
    $('.ParkingLocation').val(ll);
}

function StartCountdown(start, expire)
{
    clearInterval(ParkingTimer);
    $('#ParkingForms').hide();
    $('#ParkingCountdownWrapper').show();
    $('#ParkingCountdownExpire').text(expire.toLocaleString());
    ParkingTimer = setInterval(function () {
        $('#ParkingCountdown').text(Math.max(0, Math.round((expire - new Date()) / 60000)));
    }, 1000);
}

function StartCarparkCountdown(start, expire)
{
    StartCountdown(start, expire);
}

function StartMeterCountdown(start, expire)
{
    StartCountdown(start, expire);
}

function StopCountdown()
{
    clearInterval(ParkingTimer);
    $('#ParkingCountdownWrapper').hide();
    $('#ParkingForms').show();
}

$(function(){
    $('#btnCarParkStart').click(function(){
        $('#DateTimePickerCarParkStart').val(new Date().toISOString());
        $('#DateTimePickerCarParkExpire').val($('#CarParkExpire').val() == '' ? '' : new Date($('#CarParkExpire').val()).toISOString());
        " + j("/be?function=ParkingAssistant&action=CarParkCountDownStart&\" + $('#ParkingCarParkForm').serialize() + \"", "", "") + @"
    });
    $('#btnMeterStart').click(function(){
        $('#DateTimePickerMeterStart').val(new Date().toISOString());
        " + j("/be?function=ParkingAssistant&action=MeterCountDownStart&\" + $('#ParkingMeterForm').serialize() + \"", "", "") + @"
    });
    $('#btnParkingStop').click(function(){
        " + j("/be", "function:'ParkingAssistant',action:'ParkingCountDownStop'", "StopCountdown();") + @"
    });

    $('#btnParkingAssistantTabBar01').click(function(){
        UI('Coupons', 'UI2');
    });
    $('#btnParkingAssistantTabBar03').click(function(){
        UI('Home', 'UI1');
    });
    $('#btnParkingAssistantTabBar04').click(function(){
        UI('Traffic', 'UI4');
    });
    $('#btnParkingAssistantTabBar05').click(function(){
        UI('Features', 'UI5');
    });
});
</script>
<div class=""headerWrapper"">
    <div data-role=""header"" class=""pageHeader"" data-theme=""b"">
        <h1>STR_PARKINGASSISTANT</h1>
    </div>
</div>
<div id=""ScrollContent"" class=""pageBody withHeader withFooter"">
    <div data-role=""content"">
        <div class=""contentBody"">
            <div id=""ParkingCountdownWrapper"" style=""display: none;"">
                <h2><span id=""ParkingCountdown""></span> STR_MINUTE</h2>
                <p id=""ParkingCountdownExpire""></p>
                <div class=""ui-btn"" id=""btnParkingStop"">STR_CANCEL</div>
            </div>
            <div id=""ParkingForms"">
            <form id=""ParkingCarParkForm"">
                <h3>STR_TYPE_PARKING</h3>
                <input type=""hidden"" name=""DateTimePickerCarParkStart"" id=""DateTimePickerCarParkStart"" value="""">
                <input type=""hidden"" name=""DateTimePickerCarParkExpire"" id=""DateTimePickerCarParkExpire"" value="""">
                <input type=""hidden"" name=""ll"" class=""ParkingLocation"" value="""">
                <input type=""datetime-local"" id=""CarParkExpire"">
                <select name=""CarParkAlertTime""><option value=""0 MIN"">0 STR_MINUTE</option><option value=""15 MIN"" selected=""selected"">15 STR_MINUTE</option><option value=""30 MIN"">30 STR_MINUTE</option><option value=""1 HR"">60 STR_MINUTE</option></select>
                <input type=""text"" name=""ParkingLevel"" placeholder=""STR_LOCATION"">
                <input type=""text"" name=""ParkingNotes"" placeholder=""STR_MESSAGE"">
                <div class=""ui-btn"" id=""btnCarParkStart"">STR_SAVE</div>
            </form>
            <form id=""ParkingMeterForm"">
                <h3>STR_PARKINGS</h3>
                <input type=""hidden"" name=""DateTimePickerMeterStart"" id=""DateTimePickerMeterStart"" value="""">
                <input type=""hidden"" name=""ll"" class=""ParkingLocation"" value="""">
                <select name=""MeterTime""><option value=""15 MIN"">15 STR_MINUTE</option><option value=""30 MIN"">30 STR_MINUTE</option><option value=""1 HR"" selected=""selected"">60 STR_MINUTE</option><option value=""2 HR"">120 STR_MINUTE</option></select>
                <select name=""MeterAlertTime""><option value=""0 MIN"">0 STR_MINUTE</option><option value=""15 MIN"" selected=""selected"">15 STR_MINUTE</option><option value=""30 MIN"">30 STR_MINUTE</option></select>
                <input type=""text"" name=""ParkingLevel"" placeholder=""STR_LOCATION"">
                <input type=""text"" name=""ParkingNotes"" placeholder=""STR_MESSAGE"">
                <div class=""ui-btn"" id=""btnMeterStart"">STR_SAVE</div>
            </form>
            </div>
        </div>
    </div>
</div>
<footer class=""footer"">
    <div class=""footerTabBar"">
        <ul>
            <li><div id=""btnParkingAssistantTabBar01"" class=""tabBarBtn01""><span>STR_COUPONS</span></div></li>
            <li><div id=""btnParkingAssistantTabBar02"" class=""tabBarBtn02 selected""><span>STR_PARKINGASSISTANT</span></div></li>
            <li><div id=""btnParkingAssistantTabBar03"" class=""tabBarBtn03""></div></li>
            <li><div id=""btnParkingAssistantTabBar04"" class=""tabBarBtn04""><span>STR_TRAFFIC</span></div></li>
            <li><div id=""btnParkingAssistantTabBar05"" class=""tabBarBtn05""><span>STR_FEATURES</span></div></li>
        </ul>
    </div>
</footer>
");
			}
			else if (UI == "FuelConsumption" || UI == "Expense" || UI == "Maintenance")
			{
				// The three record listings of the default vehicle: the ids below are the ones their
				// listing replies fill.
				SetVariable("VAR_LICENSE_PLATE", ((DriversAppSettings)App.Settings).DefaultVehicle);
				// The three listing screens differ only in the title key and the footer amount
				// markup; everything else is built from the UI name.
				string title = UI == "FuelConsumption" ? "STR_RECORDFUELCOMSUMPTION" : UI == "Expense" ? "STR_RECORDEXPENSE" : "STR_RECORDMAINTENANCE";
				// The fuel footer has slots for the amount, the average and the total sale. The
				// expense footer has one money slot. The maintenance footer has a money slot plus
				// a hidden total slot.
				string amount = UI == "FuelConsumption" ? @"<strong id=""FuelConsumptionAmount""></strong> <small>STR_LITER_GALLON</small> <small class=""subInfo""><span id=""FuelConsumptionTotalSaleAvgMPG""></span> STR_KMPERL_MGA, $ <span id=""FuelConsumptionTotalSale""></span></small>"
					: UI == "Expense" ? @"<small>$ </small><strong id=""ExpenseAmount""></strong>"
					: @"<small>$ </small><strong id=""MaintenanceAmount""></strong><span id=""MaintenanceTotalSale"" style=""display: none;""></span>";
				// Function and element names are built from the UI name. For Expense, the loader
				// is LoadUIExpense, the list is ExpenseListing and the add button is
				// btnAddNewExpense, and the edit screens call these loader names in their
				// callbacks. Add passes the default plate and -1 as the edit screen's key1 and
				// key2; a tapped item passes the plate and its own id as the row. An undefined
				// reply leaves the list unchanged.
				UIHtml.Append(@"
<script>
function OnCreateUI()
{
    LoadUI" + UI + @"();
}

function LoadUI" + UI + @"()
{
    $('#" + UI + @"Empty').hide();
    $('#" + UI + @"Content').show();
    " + j("/be", "function:'" + UI + "Listing',LicensePlate:'VAR_LICENSE_PLATE'", "Set" + UI + "Listing(j.html);") + @"
}

function Set" + UI + @"Listing(html)
{
    if (html == undefined)
        return;

    $('#" + UI + @"Listing').html(html);
}

$(function(){
    $('#btnBack" + UI + @"').click(function(){
        Back();
    });

    $('#btnAddNew" + UI + @", #btn" + UI + @"EmptyAdd').click(function(){
        UI('" + UI + @"Edit', 'VAR_LICENSE_PLATE', -1);
    });

    $('#" + UI + @"Listing').on('click', 'li', function(){
        if (this.id == '')
            return;

        UI('" + UI + @"Edit', 'VAR_LICENSE_PLATE', this.id);
    });
});
</script>
<div class=""headerWrapper"">
    <div data-role=""header"" class=""pageHeader"" data-theme=""b"">
        <div class=""ui-btn ui-btn-a ui-btn-left headerImgBtn headerBtnBack"" id=""btnBack" + UI + @"""></div>
        <h1>" + title + @"</h1>
        <div class=""ui-btn headerImgBtn headerBtnRight ui-btn-right headerBtnAdd"" id=""btnAddNew" + UI + @"""></div>
    </div>
</div>
<div id=""ScrollContent"" class=""pageBody withHeader withoutFooter"">
    <div data-role=""content"">
        <div class=""contentBody"">
            <div id=""" + UI + @"Content"">
                <ul data-role=""listview"" class=""plainListView thumbListView withRightItems pseudoThumbListView indexListView"" id=""" + UI + @"Listing"">
                </ul>
            </div>
            <div id=""" + UI + @"Empty"" style=""display: none;"">
                <div id=""" + UI + @"EmptyMessageWrapper""><ul data-role=""listview"" class=""plainListView thumbListView withRightItems pseudoThumbListView indexListView"">
                    <li class=""listingNoInfoBtn"" id=""btn" + UI + @"EmptyAdd""><span class=""dateBlock IconNoEntry""></span><span class=""listingNoInfo"" id=""" + UI + @"EmptyMessage"">STR_NO_DATA<strong>STR_ADDDATA</strong></span></li>
                </ul></div>
            </div>
        </div>
    </div>
</div>
<footer class=""footer"">
    <div class=""footerSumWrapper"">
        <ul data-role=""listview"" class=""plainListView thumbListView withRightItems noBorder androidNoOffset"">
            <li><span class=""dateBlock"">
                <h5 id=""" + UI + @"Items""></h5>
                <small>STR_NOOFITEMS</small></span>
                <p class=""ui-li-aside"">" + amount + @"</p>
            </li>
        </ul>
    </div>
</footer>
");
			}
			else if (UI == "ExpenseEdit" || UI == "MaintenanceEdit")
			{
				// key1 is the vehicle's license plate and key2 the record's row, -1 for a new one.
				string record = UI.Replace("Edit", "");
				// The plate that identifies the vehicle whose record is edited.
				string licensePlate = GetStringValue("key1", q);
				// The row number within that vehicle's records; -1 for a new record.
				int tid = GetIntValue("key2", q);
				SetVariable("VAR_ID", tid.ToString());
				SetVariable("VAR_LICENSE_PLATE", licensePlate);
				// The default date call starts a new record at the device's current date. It is
				// set again below when a stored record is found.
				SetVariable("VAR_RECORD_DATE", "Update" + record + "Date(new Date());");
				// FirstOrDefault returns null when no vehicle has this plate, which skips the
				// record lookup and leaves a blank form.
				Vehicle currentVehicle = Vehicles.items.FirstOrDefault(v => v.LicensePlate == licensePlate);
				// A flat array of pairs: even positions hold the stored category values and odd
				// positions their label keys. The option loop below reads them two at a time.
				string[] categories = UI == "ExpenseEdit"
					? new string[] { "Parking", "STR_EXPENSETYPE_PARKING", "Toll", "STR_EXPENSETYPE_TOLL", "Wash", "STR_EXPENSETYPE_WASHANDWAX", "Decoration", "STR_EXPENSETYPE_DECORATION", "Inspection", "STR_EXPENSETYPE_INSPECTION", "Insurance", "STR_EXPENSETYPE_INSURANCE", "LicenseFee", "STR_EXPENSETYPE_LICENSEFEE", "Fine", "STR_EXPENSETYPE_FINE", "Misc", "STR_EXPENSETYPE_MISCELLANEOUS" }
					: new string[] { "MotorOil", "STR_SERVICETYPE_MOTOROIL", "TransmissionOil", "STR_SERVICETYPE_TRANSMISSIONOIL", "AirConSystem", "STR_SERVICETYPE_AIRCONSYS", "AirFilter", "STR_SERVICETYPE_AIRFILTER", "Coolant", "STR_SERVICETYPE_COOLANT", "Battery", "STR_SERVICETYPE_BATTERY", "BrakeDiscPad", "STR_SERVICETYPE_BRAKEDISCPAD", "BrakeFluid", "STR_SERVICETYPE_BRAKEFLUID", "BrakeCheck", "STR_SERVICETYPE_BRAKECHECK", "Inspection", "STR_SERVICETYPE_INSPECTION", "Refrigerant", "STR_SERVICETYPE_REFRIGERANT", "SparkPlug", "STR_SERVICETYPE_SPARKPLUG", "Suspension", "STR_SERVICETYPE_SUSPENSION", "Tires", "STR_SERVICETYPE_TIRES", "TiresRotation", "STR_SERVICETYPE_TIRESROTATION", "TirePressure", "STR_SERVICETYPE_TIREPRESSURE", "WheelAlignment", "STR_SERVICETYPE_WHEELALIGNMENT", "WindsheildWipers", "STR_SERVICETYPE_WINDSHEILDWIPERS", "Others", "STR_SERVICETYPE_OTHERS" };
				// Record values load only for a found vehicle and a real row.
				if (currentVehicle != null && tid != -1)
				{
					// The row must be below the vehicle's expense count; a larger row leaves the
					// form blank, like a new record.
					if (UI == "ExpenseEdit" && tid < currentVehicle.Expenses.Count)
					{
						Expense expense = currentVehicle.Expenses[tid];
						SetVariable("VAR_RECORD_DATE", "UpdateExpenseDate(" + GetJSDate(expense.Date) + ");");
						// The token is the category in upper case, so 'Parking' gives
						// VAR_CATEGORY_PARKING, the same token the option loop writes for that
						// value.
						SetVariable("VAR_CATEGORY_" + expense.Category.ToUpper(), "selected=\"selected\"");
						SetVariable("VAR_AMOUNT", expense.Amount);
						// Location and note are HTML-encoded because they are placed inside value
						// attributes.
						SetVariable("VAR_LOCATION", WebUtility.HtmlEncode(expense.Location));
						SetVariable("VAR_NOTE", WebUtility.HtmlEncode(expense.Note));
					}
					else if (UI == "MaintenanceEdit" && tid < currentVehicle.Maintenances.Count)
					{
						// Maintenance rows also load an odometer value; the other fields load as
						// for an expense.
						Maintenance maintenance = currentVehicle.Maintenances[tid];
						SetVariable("VAR_RECORD_DATE", "UpdateMaintenanceDate(" + GetJSDate(maintenance.Date) + ");");
						// Same token rule as for expenses: 'MotorOil' gives VAR_CATEGORY_MOTOROIL.
						SetVariable("VAR_CATEGORY_" + maintenance.Category.ToUpper(), "selected=\"selected\"");
						SetVariable("VAR_ODOMETER", maintenance.Odometer);
						SetVariable("VAR_AMOUNT", maintenance.Amount);
						SetVariable("VAR_LOCATION", WebUtility.HtmlEncode(maintenance.Location));
						SetVariable("VAR_NOTE", WebUtility.HtmlEncode(maintenance.Note));
					}
				}
				// The date setter keeps the Date object for the picker, an ISO string in the
				// hidden field for serialize(), and toDateString text for display. It expects a
				// Date and has no branch for a call without one. Save stops on an empty amount.
				// Save and delete pass 'Back();LoadUIExpense();' or 'Back();LoadUIMaintenance();',
				// the loaders written by the combined listing branch. The delete confirmation
				// names the delete function as text.
				UIHtml.Append(@"
<script>
var dt" + record + @"Date = null;
function Update" + record + @"Date(dt)
{
    dt" + record + @"Date = dt;
    $('#" + record + @"Date').val(dt.toISOString());
    $('#" + record + @"DateDisplay').text(dt.toDateString());
}

function Delete" + record + @"()
{
    " + j("/be?function=" + UI + "&action=delete&\" + $('#" + UI + "Form').serialize() + \"", "", "Back();LoadUI" + record + "();") + @"
}

$(function(){
    $('#btn" + record + @"Date').click(function(){
        DatePicker(dt" + record + @"Date, 'Update" + record + @"Date');
    });
    $('#btnBack" + UI + @"').click(function(){
        Back();
    });
    $('#btnSavePage" + UI + @"').click(function(){
        if ($('#" + record + @"Amount').val() == '')
        {
            MessageBox('STR_INPUT_MISSING STR_TOTALAMOUNT');
            return;
        }
    " + j("/be?function=" + UI + "&action=save&\" + $('#" + UI + "Form').serialize() + \"", "", "Back();LoadUI" + record + "();") + @"
    });
    $('#btnDelete" + record + @"').click(function(){
        Confirmation('STR_DELETE_RECORD', 'STR_DELETE', 'STR_CANCEL', 'Delete" + record + @"()');
    });

    VAR_RECORD_DATE
});
</script>
<div class=""headerWrapper"">
    <div data-role=""header"" class=""pageHeader"" data-theme=""b"">
        <div class=""ui-btn ui-btn-a ui-btn-left headerImgBtn headerBtnBack"" id=""btnBack" + UI + @"""></div>
        <h1 class=""narrow"">" + (UI == "ExpenseEdit" ? "STR_RECORDEXPENSE" : "STR_RECORDMAINTENANCE") + @"</h1>
        <div class=""ui-btn ui-btn-right ui-btn-active"" id=""btnSavePage" + UI + @""">STR_SAVE</div>
    </div>
</div>
<div id=""ScrollContent"" class=""pageBody withHeader withoutFooter"">
    <div data-role=""content"">
        <div class=""contentBody"">
            <form id=""" + UI + @"Form"">
                <input type=""hidden"" name=""id"" value=""VAR_ID"">
                <input type=""hidden"" name=""LicensePlate"" value=""VAR_LICENSE_PLATE"">
                <ul data-role=""listview"" class=""plainListView"">
                    <li id=""btn" + record + @"Date""><h3>STR_DATE</h3><p id=""" + record + @"DateDisplay""></p>
                        <input type=""hidden"" name=""" + record + @"Date"" id=""" + record + @"Date"" value=""""></li>
                    <li><select name=""Category"">");
				// Walks the pairs two at a time. The array length must be even, or categories[i +
				// 1] would be out of range; both arrays are, with 9 expense pairs and 19
				// maintenance pairs. At i = 0 for expenses, this writes value Parking, token
				// VAR_CATEGORY_PARKING and label STR_EXPENSETYPE_PARKING.
				for (int i = 0; i < categories.Length; i += 2)
					UIHtml.Append(@"<option value=""" + categories[i] + @""" VAR_CATEGORY_" + categories[i].ToUpper() + @">" + categories[i + 1] + @"</option>");
				// Only the maintenance form gets the odometer row. The amount field's id is the
				// record name plus Amount, which is the id the save check reads.
				UIHtml.Append(@"</select></li>
" + (UI == "MaintenanceEdit" ? @"                    <li><h3>STR_ODOMETER <small>STR_KM_MILE</small></h3><input name=""Odometer"" class=""right"" value=""VAR_ODOMETER"" type=""text"" placeholder=""--""/></li>
" : "") + @"                    <li><h3>STR_TOTALAMOUNT</h3><input name=""Amount"" id=""" + record + @"Amount"" class=""right"" value=""VAR_AMOUNT"" type=""text"" placeholder=""--""/></li>
                    <li><h3>STR_LOCATION</h3><input name=""Location"" value=""VAR_LOCATION"" type=""text""/></li>
                    <li><h3>STR_MESSAGE</h3><input name=""Note"" value=""VAR_NOTE"" type=""text""/></li>
                </ul>
            </form>
            " + (tid != -1 ? @"<div class=""ui-btn"" id=""btnDelete" + record + @""">STR_DELETE</div>" : "") + @"
        </div>
    </div>
</div>
");
			}
			else if (UI == "Reports")
			{
				// LoadUIReports splits the month input's 'yyyy-MM' value and builds the first day
				// of that month in local time. It subtracts 1 because script months count from 0,
				// so a value ending in '-03' gives month index 2. The ISO form goes into the
				// hidden ReportDate field, and the whole form is then sent through the serialize()
				// call evaluated in the page. OnCreateUI runs it once, and any change to the
				// vehicle select or the month runs it again.
				UIHtml.Append(@"
<script>
function OnCreateUI()
{
    LoadUIReports();
}

function LoadUIReports()
{
    var month = $('#ReportsMonth').val().split('-');
    $('#ReportDate').val(new Date(month[0], month[1] - 1, 1).toISOString());
    " + j("/be?function=Reports&\" + $('#ReportsForm').serialize() + \"", "", "") + @"
}

$(function(){
    $('#btnBackReports').click(function(){
        Back();
    });
    $('#ReportsForm select, #ReportsMonth').change(function(){
        LoadUIReports();
    });
});
</script>
<div class=""headerWrapper"">
    <div data-role=""header"" class=""pageHeader"" data-theme=""b"">
        <div class=""ui-btn ui-btn-a ui-btn-left headerImgBtn headerBtnBack"" id=""btnBackReports""></div>
        <h1>STR_STATISTIC</h1>
    </div>
</div>
<div id=""ScrollContent"" class=""pageBody withHeader withoutFooter"">
    <div data-role=""content"">
        <div class=""contentBody"">
            <form id=""ReportsForm"">
                <select name=""LicensePlate"">");
				// One option per stored vehicle, with the plate HTML-encoded for both value and
				// text. The default vehicle's option starts selected, so the first report is for
				// that vehicle.
				foreach (Vehicle v in Vehicles.items)
					UIHtml.Append(@"<option value=""" + WebUtility.HtmlEncode(v.LicensePlate) + @"""" + (v.LicensePlate == ((DriversAppSettings)App.Settings).DefaultVehicle ? @" selected=""selected""" : "") + @">" + WebUtility.HtmlEncode(v.LicensePlate) + @"</option>");
				// The month input starts at the device's current month, in the same 'yyyy-MM' form
				// the loader splits. The report rows below are empty slots, each identified by its
				// id.
				UIHtml.Append(@"</select>
                <input type=""month"" id=""ReportsMonth"" value=""" + DateTime.Now.ToString("yyyy-MM") + @""">
                <input type=""hidden"" name=""ReportDate"" id=""ReportDate"" value="""">
            </form>
            <ul data-role=""listview"" class=""plainListView withRightItems"">
                <li><h3>STR_RECORDFUELCOMSUMPTION</h3><p class=""ui-li-aside"">$ <span id=""ReportsFuelExpense""></span></p></li>
                <li><h3>STR_RECORDMAINTENANCE</h3><p class=""ui-li-aside"">$ <span id=""ReportsMaintenanceExpense""></span></p></li>
                <li><h3>STR_EXPENSETYPE_PARKING</h3><p class=""ui-li-aside"">$ <span id=""ReportsExpenseParking""></span></p></li>
                <li><h3>STR_EXPENSETYPE_TOLL</h3><p class=""ui-li-aside"">$ <span id=""ReportsExpenseToll""></span></p></li>
                <li><h3>STR_EXPENSETYPE_WASHANDWAX</h3><p class=""ui-li-aside"">$ <span id=""ReportsExpenseWash""></span></p></li>
                <li><h3>STR_EXPENSETYPE_DECORATION</h3><p class=""ui-li-aside"">$ <span id=""ReportsExpenseDecoration""></span></p></li>
                <li><h3>STR_EXPENSETYPE_INSPECTION</h3><p class=""ui-li-aside"">$ <span id=""ReportsExpenseInspection""></span></p></li>
                <li><h3>STR_EXPENSETYPE_INSURANCE</h3><p class=""ui-li-aside"">$ <span id=""ReportsExpenseInsurance""></span></p></li>
                <li><h3>STR_EXPENSETYPE_LICENSEFEE</h3><p class=""ui-li-aside"">$ <span id=""ReportsExpenseLicenseFee""></span></p></li>
                <li><h3>STR_EXPENSETYPE_FINE</h3><p class=""ui-li-aside"">$ <span id=""ReportsExpenseFine""></span></p></li>
                <li><h3>STR_EXPENSETYPE_MISCELLANEOUS</h3><p class=""ui-li-aside"">$ <span id=""ReportsExpenseMisc""></span></p></li>
                <li><h3>STR_TOTALAMOUNT</h3><p class=""ui-li-aside"">$ <span id=""ReportsTotalExpense""></span></p></li>
                <li><h3>STR_GAS_PRICES</h3><p class=""ui-li-aside"">$ <span id=""ReportsTotalFuelExpense""></span> / <span id=""ReportsTotalFuelAmount""></span> STR_LITER_GALLON</p></li>
                <li><h3>STR_ODOMETER</h3><p class=""ui-li-aside""><span id=""ReportsTotalDistanceDriven""></span> STR_KM_MILE</p></li>
                <li><h3>STR_KMPERL_MGA</h3><p class=""ui-li-aside""><span id=""ReportsAvgKMPerL""></span></p></li>
                <li><h3>$ / STR_KM_MILE</h3><p class=""ui-li-aside""><span id=""ReportsAvgCostPerKM""></span></p></li>
                <li><h3>$ / STR_LITER_GALLON</h3><p class=""ui-li-aside""><span id=""ReportsAvgCostPerL""></span></p></li>
            </ul>
        </div>
    </div>
</div>
");
			}
			else if (UI == "Login")
			{
				// The login screen has only back and a sign-in button that sends the login action;
				// LoginName starts empty.
				UIHtml.Append(@"
<script>
$(function(){
    $('#btnBackLogin').click(function(){
        Back();
    });
    $('#btnFacebookLogin').click(function(){
        " + j("/be", "function:'Facebook',action:'Login'", "") + @"
    });
});
</script>
<div class=""headerWrapper"">
    <div data-role=""header"" class=""pageHeader"" data-theme=""b"">
        <div class=""ui-btn ui-btn-a ui-btn-left headerImgBtn headerBtnBack"" id=""btnBackLogin""></div>
        <h1>STR_ACCOUNT</h1>
    </div>
</div>
<div id=""ScrollContent"" class=""pageBody withHeader withoutFooter"">
    <div data-role=""content"">
        <div class=""contentBody"">
            <p id=""LoginName""></p>
            <div class=""ui-btn"" id=""btnFacebookLogin"">Facebook</div>
        </div>
    </div>
</div>
");
			}
			// Returns whatever the chosen branch appended to the builder.
			return UIHtml.ToString();
		}

	}
}
