/*
 * Keeps translations in a shared static list of string dictionaries, one per language code. Each
 * dictionary holds the code under "language", the optional "name" and "display" attributes, and
 * STR_-prefixed keys mapped to text. LoadLanguage parses a document whose root is named language
 * and whose children are language elements, and merges their STR_ entries into the list, while
 * GetLanguages only reports what a file offers. Lookups search the list under a lock on it and
 * fall back to DefaultLanguage. When nothing matches they return the key itself, so a missing
 * translation shows its code.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Text.RegularExpressions;

namespace beldaLix
{
    public class Language
    {
        public static int GetLanguageCount()
        {
            return Languages.Count;
        }

        /// <summary>
        /// Loads into the shared Languages list and skips language elements that have no children.
        /// </summary>
        public static bool LoadLanguage(string xml)
        {
            return LoadLanguage(xml, ref Languages, false);
        }

        public static bool LoadLanguage(string xml, ref List<Dictionary<string, string>> languages)
        {
            return LoadLanguage(xml, ref languages, false);
        }

        /// <summary>
        /// The xml argument is read as a file path when such a file exists, and otherwise as XML
        /// text. Any exception during loading or parsing yields false, while a root not named
        /// language still yields true with nothing loaded. With bLoadAll false, childless language
        /// elements are skipped; with true, they still get a dictionary with their name and
        /// display. When App.Languages is non-empty, only the codes it lists are loaded.
        /// </summary>
        public static bool LoadLanguage(string xml, ref List<Dictionary<string, string>> languages, bool bLoadAll)
        {
            bool b = false;

            try
            {
                XmlDocument doc = new XmlDocument();
                // With a null resolver the parser does not fetch external entities or DTDs.
                doc.XmlResolver = null;
                if (File.Exists(xml))
                    doc.Load(xml);
                else
                    doc.LoadXml(xml);

                XmlNode node = doc.DocumentElement;
                if (node.Name == "language")
                {
                    node = node.FirstChild;
                    do
                    {
                        if (bLoadAll || node.FirstChild != null)
                        {
                            if (App.Languages.Count == 0 || App.Languages.IndexOf(node.Name) != -1)
                            {
                                Dictionary<string, string> dict = null;
                                // An existing dictionary for the same code is reused, so a later
                                // document overrides or adds keys instead of creating a second
                                // entry for that language. The name and display already stored are
                                // left as they were.
                                foreach (Dictionary<string, string> ld in languages)
                                    if (ld["language"] == node.Name)
                                    {
                                        dict = ld;
                                        break;
                                    }

                                if(dict==null)
                                {
                                    dict = new Dictionary<string, string>();
                                    dict.Add("language", node.Name);

                                    if (node.Attributes["name"] != null)
                                        dict.Add("name", node.Attributes["name"].Value);

                                    if (node.Attributes["display"] != null)
                                        dict.Add("display", node.Attributes["display"].Value);

                                    languages.Add(dict);
                                }

                                XmlNode nd = node.FirstChild;
                                while (nd != null)
                                {
                                    // Only children whose name starts with STR_ become keys, and
                                    // other nodes such as comments are ignored.
                                    if (nd.Name.StartsWith("STR_"))
                                    {
                                        if (dict.ContainsKey(nd.Name))
                                            dict[nd.Name] = nd.InnerText; // translate
                                        else
                                            dict.Add(nd.Name, nd.InnerText); // new translate
                                    }
                                    nd = nd.NextSibling;
                                }
                            }
                        }
                        
                        node = node.NextSibling;
                    } while (node != null);
                }

                b = true;
            }
            catch
            {
            }

            return b;
        }

        /// <summary>
        /// Appends to the caller's lists without clearing them. Each language element that has a
        /// name or display attribute adds one entry to ids, names and displays, so the three stay
        /// aligned by index. keys receives only the STR_ names of the DefaultLanguage element.
        /// Returns false if the file can't be loaded or parsed.
        /// </summary>
        public static bool GetLanguages(string path, ref List<string> ids, ref List<string> names, ref List<string> displays, ref List<string> keys)
        {
            bool b = false;

            try
            {
                XmlDocument doc = new XmlDocument();
                doc.XmlResolver = null;
                doc.Load(path);

                XmlNode node = doc.DocumentElement;
                if (node.Name == "language")
                {
                    node = node.FirstChild;
                    do
                    {
                        // Only one of the two attributes is needed to pass this check; a missing
                        // one is listed as null.
                        if (node.Attributes["name"] != null || node.Attributes["display"] != null)
                        {
                            ids.Add(node.Name);
                            names.Add(node.Attributes["name"]?.Value);
                            displays.Add(node.Attributes["display"]?.Value);
                            if (node.Name == DefaultLanguage)
                            {
                                if (node.FirstChild != null)
                                {
                                    XmlNode nd = node.FirstChild;
                                    while (nd != null)
                                    {
                                        if (nd.Name.StartsWith("STR_"))
                                        {
                                            keys.Add(nd.Name);
                                        }
                                        nd = nd.NextSibling;
                                    }
                                }
                            }
                        }
                        node = node.NextSibling;
                    } while (node != null);
                }

                b = true;
            }
            catch
            {
            }

            return b;
        }

        /// <summary>
        /// The second pass uses the literal en-us rather than DefaultLanguage, unlike GetString.
        /// </summary>
        public bool IsStringExists(string code)
        {
            lock (Languages)
            {
                foreach (Dictionary<string, string> dict in Languages)
                    if (dict.ContainsKey("language") && dict["language"] == CurrentLanguage && dict.ContainsKey(code))
                        return true;

                if(CurrentLanguage!="en-us")
                {
                    foreach (Dictionary<string, string> dict in Languages)
                        if (dict.ContainsKey("language") && dict["language"] == "en-us" && dict.ContainsKey(code))
                            return true;
                }

            }

            return false;
        }

        /// <summary>
        /// For language codes starting with en, this upper-cases the first word character of every
        /// word and leaves the rest as they are, so "save all files" becomes "Save All Files".
        /// Other languages get the text unchanged.
        /// </summary>
        public virtual string GetStringInitialCapital(string code)
        {
            string str = GetString(code);

            if (CurrentLanguage.StartsWith("en"))
            {
                string expr = @"(\b)(\w)(\w*\b)";
                return Regex.Replace(str, expr, m => m.Groups[1].Value + m.Groups[2].Value.ToUpper() + m.Groups[3].Value);
            }
            return str;
        }

        /// <summary>
        /// Looks first for a dictionary of the given language that has the key, then in the
        /// DefaultLanguage dictionary, and returns the key itself if neither has it. With
        /// DefaultLanguage at en-us, asking for a key in fr-fr when no fr-fr entry exists returns
        /// the en-us text.
        /// </summary>
        public static string GetString(string code, string language)
        {
            lock (Languages)
            {
                foreach (Dictionary<string, string> dict in Languages)
                    if (dict.ContainsKey("language") && dict["language"] == language && dict.ContainsKey(code))
                        return dict[code];

                // fallback to default
                if (language != DefaultLanguage)
                {
                    Dictionary<string, string> dict = GetDefaultLanguage();
                    if (dict != null && dict.ContainsKey(code))
                        return dict[code];
                }
            }

            return code;
        }

        /// <summary>
        /// Set from DefaultLanguage when the instance is created, so later changes to
        /// DefaultLanguage don't reach existing instances.
        /// </summary>
        public string CurrentLanguage = DefaultLanguage;
        public static string DefaultLanguage = "en-us";
        public virtual string t(string code)
        {
            return GetString(code);
        }
        public virtual string GetString(string code)
        {
            return GetString(code, CurrentLanguage);
        }

        /// <summary>
        /// codes and texts are parallel arrays, and the first entry in codes equal to code selects
        /// the text at the same index. Mismatched lengths or no match give an empty string. With
        /// bTranslate the selected text is looked up as a key, so codes {"a","b"} with texts
        /// {"STR_A","STR_B"} and code "b" returns GetString("STR_B").
        /// </summary>
        public virtual string GetString(string code, string[] codes, string[] texts, bool bTranslate)
        {
            if (codes.Length != texts.Length)
            {
                return "";
            }

            int sel = -1;
            for (int i = 0; i < codes.Length; i++)
                if (codes[i] == code)
                {
                    sel = i;
                    break;
                }

            if (sel == -1)
                return "";

            if (!bTranslate)
                return texts[sel];

            return GetString(texts[sel]);
        }

        /// <summary>
        /// Shared by every instance, and the lookup methods lock on it while they search.
        /// </summary>
        public static List<Dictionary<string, string>> Languages = new List<Dictionary<string, string>>();

        /// <summary>
        /// Returns the first loaded language whose code ends with the lower-cased country, so "US"
        /// matches "en-us". Null, empty or unmatched input gives en-us, and list order decides
        /// between several matches.
        /// </summary>
        public static string GetLanguageByCountry(string country)
        {
            string retval = "en-us";

            if (country == null || country == "")
                return retval;

            lock (Languages)
            {
                foreach (Dictionary<string, string> dict in Languages)
                {
                    if (dict.ContainsKey("language"))
                    {
                        string lang = dict["language"];
                        if (lang.EndsWith(country.ToLower()))
                        {
                            if (!IsLanguageAvailable(lang))
                                break;
                            retval = lang;
                            break;
                        }
                    }
                }
            }

            return retval;
        }


        /// <summary>
        /// Returns the display attribute of the language, or the code itself when that language has
        /// no display or isn't loaded.
        /// </summary>
        public static string GetLanguageDisplayName(string lang)
        {
            lock (Languages)
            {
                foreach (Dictionary<string, string> dict in Languages)
                {
                    if (dict.ContainsKey("language") && lang == dict["language"] && dict.ContainsKey("display"))
                        return dict["display"];
                }
            }

            return lang;
        }

        public static Dictionary<string, string> GetLanguage(string language)
        {
            return GetLanguage(language, ref Languages);
        }

        /// <summary>
        /// Locks the list that is passed in, which for the one-argument overload is Languages, and
        /// returns null when no dictionary has that code.
        /// </summary>
        public static Dictionary<string, string> GetLanguage(string language, ref List<Dictionary<string, string>> languages)
        {
            lock (languages)
            {
                foreach (Dictionary<string, string> dict in languages)
                {
                    if (dict.ContainsKey("language") && dict["language"] == language)
                        return dict;
                }
            }
            return null;
        }

        public static Dictionary<string, string> GetDefaultLanguage()
        {
            return GetLanguage(DefaultLanguage);
        }

        /// <summary>
        /// True for any loaded code, even one whose dictionary has no STR_ keys.
        /// </summary>
        public static bool IsLanguageAvailable(string lang)
        {
            lock (Languages)
            {
                foreach (Dictionary<string, string> dict in Languages)
                {
                    if (dict.ContainsKey("language") && lang == dict["language"])
                        return true;
                }
            }
            return false;
        }
    }
}
