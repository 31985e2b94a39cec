/*
 * Builds the date-picker stylesheet and prepares the web view's first screen. `InitUI` hands off
 * to `InitUI2`. `InitUI2` loads the bundled page into `webView`, then sends three script commands
 * in a fixed order: inject the stylesheet, set the page's `User` variable, and open `Home`. The
 * stylesheet is built in `mobiscroll_css` from the current `App.Language`, so a language change
 * only shows up after the page is built again. The scripts use jQuery (`$`) and a page function
 * `UI`, so they need the page from the first step to be loaded in the view.
 */
using System.Text;

using Android.OS;
using Android.App;
using Android.Webkit;
using Android.Graphics;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.Widget;
using Android.Locations;
using Android.Net;
using Android.Runtime;

namespace beldaLix {
    public partial class MyAppActivity : iActivity {
        /// <summary>
        /// Builds the picker stylesheet as one string in three parts: a fixed base block, a
        /// language-dependent block and a closing fixed block. Every call builds a fresh string.
        /// Order matters because later rules win at equal specificity: the third part sets ".ios
        /// .dwwol" to 40px high with margin-top -21px, which replaces the 80px/-40px values from
        /// the middle part on screens under 768px. At 768px and wider the middle part's !important
        /// height and margin still win over it.
        /// </summary>
        public static string mobiscroll_css() {
            // Language is matched with an ordinal, case-sensitive comparison, so only the exact
            // value "en-us" gets the smaller list text: 14px normally and 32px at 768px and wider.
            // Any other value, including "en-US", gets 24px and 48px. The three appended blocks
            // are joined with nothing between them, so each literal starts and ends with a newline
            // to keep rules apart.
            return new StringBuilder()
.Append(@"
.dw { min-width: 170px; width:100%; padding: 0 10px; position: absolute; top: 5%; left: 0; z-index: 1001; color: #000; font-family: sans-serif; font-size: 12px; text-shadow: none }

.dwi { position: static; margin: 5px; display: inline-block }

.dwwr { zoom: 1 }

.dwo { width: 100%; background: #000; position: absolute; top: 0; left: 0; z-index: 1000; opacity: .7; filter: Alpha(Opacity=70) }

.dwc { float: left; margin: 0 !important }

.dwcc { clear: both }

.dwl { text-align: center; line-height: 30px; height: 30px; white-space: nowrap; position: absolute; top: -30px; width: 100%; display: none }

.dwv { padding: 10px 0 }

.dwrc { -webkit-border-radius: 3px; -moz-border-radius: 3px; border-radius: 3px }

.dwwc { margin: 0; padding: 0; position: relative; background: #000; zoom: 1 }

.dwwl { margin: 4px 2px; position: relative; background: #888; background: -webkit-gradient(linear,left bottom,left top,color-stop(0,#000),color-stop(.35,#000),color-stop(.5,#000),color-stop(.65,#000),color-stop(1,#000)) }

.dww { margin: 0 2px; overflow: hidden; position: relative }

.dwsc .dww { color: #fff; background: #444; background: -webkit-gradient(linear,left bottom,left top,color-stop(0,#000),color-stop(.45,#000),color-stop(.55,#000),color-stop(1,#000)) }

.dww ul { list-style: none; margin: 0; padding: 0; position: relative; z-index: 2 }

.dww li { list-style: none; margin: 0; padding: 0 5px; display: block; text-align: center; line-height: 40px; font-size: 26px; white-space: nowrap; opacity: .3; filter: Alpha(Opacity=30) }

    .dww li.dw-v { opacity: 1; filter: Alpha(Opacity=100) }

    .dww li.dw-h { display: none }

.dwwb { position: absolute; z-index: 4; left: 0; cursor: pointer; width: 100%; height: 40px; text-align: center }

.dwwbp { top: 0; -webkit-border-radius: 3px 3px 0 0; -moz-border-radius: 3px 3px 0 0; border-radius: 3px 3px 0 0; font-size: 40px }

.dwwbm { bottom: 0; -webkit-border-radius: 0 0 3px 3px; -moz-border-radius: 0 0 3px 3px; border-radius: 0 0 3px 3px; font-size: 32px; font-weight: 700 }

.dwpm .dwwc { background: 0 0 }

.dwpm .dww { margin: -1px }

    .dwpm .dww li { text-shadow: none }

.dwpm .dwwol { display: none }

.dwwo { position: absolute; z-index: 3; top: 0; left: 0; width: 100%; height: 100%; background: -webkit-gradient(linear,left bottom,left top,color-stop(0,#000),color-stop(.52,transparent),color-stop(.48,transparent),color-stop(1,#000)) }

.dwwol { position: absolute; z-index: 1; top: 50%; left: 0; width: 100%; height: 0; margin-top: -1px; border-top: 1px solid #333; border-bottom: 1px solid #555 }

.dwbg .dwb { display: block; height: 40px; line-height: 40px; padding: 0 15px; margin: 0 2px; font-size: 14px; font-weight: 700; text-decoration: none; text-shadow: 0 -1px 1px #000; border-radius: 5px; -moz-border-radius: 5px; -webkit-border-radius: 5px; box-shadow: 0 1px 3px rgba(0,0,0,.5); -webkit-box-shadow: 0 1px 3px rgba(0,0,0,.5); background: #000; background: -webkit-gradient(linear,left bottom,left top,color-stop(.5,#000),color-stop(.5,#000)) }

.dwbc { padding: 5px 0; text-align: center; clear: both }

.dwbw { display: inline-block; width: 50% }

.dwhl { padding-top: 10px }

    .dwhl .dwl { display: none }

.dwbg { background: #fff; border-radius: 3px; -webkit-border-radius: 3px; -moz-border-radius: 3px }

    .dwbg .dwpm .dww { color: #000; background: #fff; border: 1px solid #aaa }

    .dwbg .dwwb { background: #ccc; color: #888; box-shadow: 0 0 5px #333; -webkit-box-shadow: 0 0 5px #333; -moz-box-shadow: 0 0 5px #333 }

    .dwbg .dwwbp { background: -webkit-gradient(linear,left bottom,left top,color-stop(0,#bdbdbd),color-stop(1,#f7f7f7)) }

    .dwbg .dwwbm { background: -webkit-gradient(linear,left bottom,left top,color-stop(0,#f7f7f7),color-stop(1,#bdbdbd)) }

    .dwbg .dwb-a { background: #3c7500; background: -webkit-gradient(linear,left bottom,left top,color-stop(.5,#3c7500),color-stop(.5,#94c840)) }

    .dwbg .dwwl .dwb-a { background: #3c7500; background: -webkit-gradient(linear,left bottom,left top,color-stop(0,#3c7500),color-stop(1,#94c840)) }

.ios { text-align: center }

    .ios .dw { padding: 0; background: 0 0; color: #fff; margin: 0 auto !important; border-radius: 0; -moz-border-radius: 0; -webkit-border-radius: 0 }

    .ios .dwi { padding: 0 }

    .ios .dwv { display: none }

    .ios .dwwc { background: 0 0 }

    .ios .dwwl { margin: 0; background: #1a1a1a; background: -webkit-gradient(linear,left bottom,left top,color-stop(0,#000),color-stop(.35,#000),color-stop(.65,#000),color-stop(1,#000)) }

    .ios .dww { margin: 0; background: #000; border-radius: 0 }

    .ios .dwpm .dww { background: -webkit-gradient(linear,left bottom,left top,color-stop(0,#333),color-stop(.48,#fff),color-stop(.52,#fff),color-stop(1,#333)) }

    .ios .dwpm .dwwl { margin: 4px 2px }

    .ios .dwpm .dww { margin: 0; border: 0 }
")
.Append(App.Language == "en-us" ? @"
    .ios .dww li, .dw-li { color: #999; font-size: 14px; font-weight: 400; text-align: left; white-space: nowrap; padding: 0 10px; transition: all .25s cubic-bezier(1,0,0,1) }
@media all and (min-width: 768px) {
    .ios .dwwol { height: 80px!important; margin-top: -40px!important; }
    .ios .dww li, .dw-li { font-size:32px!important; padding: 0 15px!important; }
}
": @"
    .ios .dww li, .dw-li { color: #999; font-size: 24px; font-weight: 400; text-align: left; white-space: nowrap; padding: 0 10px; transition: all .25s cubic-bezier(1,0,0,1) }

@media all and (min-width: 768px) {
    .ios .dwwol { height: 80px!important; margin-top: -40px!important; }
    .ios .dww li, .dw-li { font-size:48px!important; padding: 0 15px!important; }
}
")
.Append(@"
    .ios .dwwol { height: 40px; padding: 1px; margin-top: -21px; border: 0; z-index: 10; left: -1px; background: url(img/hairLine-top-light@2x.png) 0 top repeat-x; background-size: 1px 1px }

        .ios .dwwol:after { content: ''; display: block; height: 100%; width: 100%; position: absolute; background: url(img/hairLine-bottom-light@2x.png) 0 bottom repeat-x; background-size: 1px 1px }

    .ios .dwbc { position: absolute; z-index: 1; top: 0; left: 0; width: 100%; padding: 5px 0; background: #8093b0; background: -webkit-gradient(linear,left bottom,left top,color-stop(0,#6e83a4),color-stop(.5,#8093b0),color-stop(.5,#889ab5),color-stop(1,#b1bccf)); border-bottom: 1px solid #2d3034 }

    .ios .dwb { margin: 0 5px; display: inline-block; font-size: 12px; height: 26px; line-height: 26px; border: 1px solid #1947bb; background: #2461e6; background: -webkit-gradient(linear,left bottom,left top,color-stop(0,#2461e6),color-stop(.5,#225ee5),color-stop(.5,#386de8),color-stop(1,#7c9df0)); box-shadow: 0 1px 0 rgba(255,255,255,.5); -moz-box-shadow: 0 1px 0 rgba(255,255,255,.5); -webkit-box-shadow: 0 1px 0 rgba(255,255,255,.5) }

    .ios .dwb-a { border: 1px solid #394f76; background: #2461e6; background: -webkit-gradient(linear,left bottom,left top,color-stop(0,#4c6b9f),color-stop(.5,#49689d),color-stop(.5,#5a76a6),color-stop(1,#8fa4c4)) }

    .ios .dwwb { color: #fff; border: 0; background: #3f4e68; background: -webkit-gradient(linear,left bottom,left top,color-stop(0,#3f4e68),color-stop(.5,#75859f),color-stop(.5,#808ea6),color-stop(1,#c7d1e2)) }

    .ios .dwwl .dwb-a { background: #252c36; background: -webkit-gradient(linear,left bottom,left top,color-stop(0,#252c36),color-stop(.5,#171e28),color-stop(.5,#272e38),color-stop(1,#6b6e75)) }

    .ios .dwb-s { width: auto; float: right; text-align: right }

    .ios .dwb-c { width: auto; float: left; text-align: left }

    .ios table { margin: 0 auto; width: 100% }

#startTime, #endTime { display: none }

.ios { left: 0; position: relative; background: #000; width: 100% }

.dw-sel { color: #3ff }
            ")
.ToString();
        }

        /// <summary>
        /// Screen setup is delegated entirely to InitUI2. Nothing else runs here, so any per-screen
        /// setup has to be added before or after this call.
        /// </summary>
        public override void InitUI() {
            // `InitUI2` is also public, so the same page setup can be run again by calling it
            // directly without going through this override.
            InitUI2();
        }

        /// <summary>
        /// Loads the page shell, gives it the picker's stylesheet and the signed-in user (User, '' when
        /// nobody is), then shows the first screen, Home.
        /// </summary>
        public void InitUI2() {
            // Everything sent by the following `Command` calls runs as script in this page, so
            // those calls must come after this load and depend on the page providing jQuery and a
            // `UI` function.
            webView.LoadUrl("file:///android_asset/index.html");
            // The CSS goes through `GetJsonJS` before being placed between double quotes, so its
            // quotes and line breaks do not end the script string early. jQuery then creates a
            // `style` element with that text and appends it to the document head.
            Command("$('<style>').text(\"" + GetJsonJS(mobiscroll_css()) + "\").appendTo('head');");
            // Every single quote in the user name is preceded with a backslash so the name stays
            // inside the single-quoted script literal. An empty `App.User` gives `User = ''`.
            Command("User = '" + App.User.Replace("'", @"\'") + "';");
            // Opening `Home` comes last, so the stylesheet and the `User` value are already set
            // when the first screen is drawn.
            Command("UI('Home');");
        }
    }
}
