/******************************************
 * tiny util to get info about user stats per tank from WoT RU site
 * Input: file with userIDs and names in format <UserID>-<UserName>
 * Output: semicolon delimited value with user and tank stats
 * 
 * ***************************************/

using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Reflection;
using System.Globalization;

namespace wottinystats
{
    /// <summary>
    /// Console tool whose parsed arguments choose a mode: dump tank names, export a clan member
    /// list, search players page by page, or, by default, read ID-Name lines and write one
    /// templated line per vehicle of each player. The tank-name dump, clan and search modes each
    /// end the process with Environment.Exit, so the player-stats loop runs only when none of them
    /// is requested.
    /// </summary>
    class Program
    {
        private const string CURRENT_ANDROID_APP_TOKEN = "WG-WoT_Assistant-1.1.5";
        private const string CURRENT_UNIVERSAL_TOKEN = "WG-WoT_Assistant-test";

        /// <summary>
        /// Placeholders are #path# tokens. Paths starting with data.vehicles are read from a single
        /// vehicle object, and other paths are walked as dotted paths from the object passed in;
        /// Main replaces the commas with the culture's list separator before use.
        /// </summary>
        static private string USER_VEHICLE_TEMPLATE = "#data.name#,#data.vehicles.name#,#data.vehicles.battle_count#,#data.vehicles.win_count#";
        /// <summary>
        /// Line template for search results, resolved against each search item object, so its paths
        /// carry no data. prefix.
        /// </summary>
        static private string SEARCHUSERS_LINETEMPLATE = "#name#,#id#,#clan.name#,#clan.tag#,#clan.id#";

        /// <summary>
        /// The #uid#, #cid#, #search# and #offset# tokens are filled by replacement before
        /// download; the search URL asks for pages of 100, which the search loop uses to detect the
        /// last page.
        /// </summary>
        private const string PROFILE_URL = "http://worldoftanks.ru/community/accounts/#uid#/api/1.2/?source_token=WG-WoT_Assistant-test";
        private const string CLANPROFILE_URL = "http://worldoftanks.ru/community/clans/#cid#/api/1.0/?source_token=WG-WoT_Assistant-test";
        private const string SEARCHPLAYER_URL = "http://worldoftanks.ru/community/accounts/api/1.2/?source_token=WG-WoT_Assistant-test&search=#search#&offset=#offset#&limit=100";

        /// <summary>
        /// fnTemplate keeps the -template argument, empty when absent, and sTemplate holds the line
        /// template in use; search mode checks fnTemplate to decide whether to swap in the search
        /// template.
        /// </summary>
        static string fnTemplate, sTemplate;

        /// <summary>
        /// Only these lower-case names are accepted by ParseArgs; any other dash argument is
        /// dropped silently.
        /// </summary>
        static List<string> knownCmdArgs = new List<string>{"help","template","fnin","fnout","clanid","searchplayer","tndomain", "dltn", "use_dltn","tnfn"};

        /// <summary>
        /// Maps lower-cased internal tank codes to display names; GetParsedTemplateString consults
        /// it only when useTankNames is set by -use_dltn or -tnfn.
        /// </summary>
        static Dictionary<string, string> dicTankNames = new Dictionary<string, string>();
        static bool useTankNames = false;

        /// <summary>
        /// Filled once by ParseArgs; keys are lower-case switch names without the dash, and values
        /// are the following argument or empty.
        /// </summary>
        static Dictionary<string, string> dicArgs;

        static void Main(string[] args)
        {
            // Default file names; each mode switches to its own default output name only when
            // -fnout is absent.
            string fnIN = "names.txt";
            string fnOUT = "result.csv";
            string fnClanOut = "clanNames.txt";
            string fnTankNamesTmp = "TankNames.txt";
            string fnUserSearchOut = "searchUser.txt";
            
            StreamWriter sw = null;
            ExtendedWebClient wc;
            
            // Done at run time so output columns follow the current culture, e.g. a culture whose
            // list separator is ';' turns #a#,#b# into #a#;#b#.
            USER_VEHICLE_TEMPLATE = USER_VEHICLE_TEMPLATE.Replace(",", CultureInfo.CurrentCulture.TextInfo.ListSeparator);
            SEARCHUSERS_LINETEMPLATE = SEARCHUSERS_LINETEMPLATE.Replace(",", CultureInfo.CurrentCulture.TextInfo.ListSeparator);

            showIntro();

            dicArgs = ParseArgs(args);
            if (dicArgs.ContainsKey("help"))
            {
                // showHelpAndExit terminates with code -3, so nothing below runs after -help.
                showHelpAndExit();
            }
            
            // Count is zero when no argument was recognized, not only when none were given.
            if(dicArgs.Count==0)
            {
                Console.ForegroundColor = ConsoleColor.White;
                Console.WriteLine("use -help command to see detailed help\r\n");
                Console.ResetColor();
            }

            if (dicArgs.ContainsKey("fnin"))
            {
                fnIN = dicArgs["fnin"];
            }

            if (dicArgs.ContainsKey("fnout"))
            {
                fnOUT = dicArgs["fnout"];
            }

            fnTemplate = "";
            if (dicArgs.ContainsKey("template"))
            {
                fnTemplate = dicArgs["template"];
            }
            
            //load template
            try
            {
                // With no -template, fnTemplate is empty and opening it throws; the catch and
                // finally turn that into the built-in default. Only the first line of a template
                // file is used.
                var sr = new StreamReader(fnTemplate);
                sTemplate = sr.ReadLine() ?? "";
                sr.Close();
                Console.WriteLine("Loaded line template from " + fnTemplate);
            }
            catch (Exception)
            {
                sTemplate = "";
            }
            finally
            {
                // Runs after both success and failure, so an empty or whitespace-only first line
                // also falls back to USER_VEHICLE_TEMPLATE.
                if (sTemplate.Trim().Length == 0)
                {
                    sTemplate = USER_VEHICLE_TEMPLATE;
                }
            }

            // One client with a 1000 ms per-request timeout is shared by every download below.
            wc = new ExtendedWebClient(1000);

            if (dicArgs.ContainsKey("dltn") || dicArgs.ContainsKey("use_dltn"))
            {
                // Without -tndomain the server defaults to ru; the domain value is inserted
                // directly into the host name.
                dicTankNames = dicArgs.ContainsKey("tndomain") ? DownloadTankNames(wc, dicArgs["tndomain"]) : DownloadTankNames(wc);
                Console.WriteLine("Downloaded " + dicTankNames.Count + " tank names from " + (dicArgs.ContainsKey("tndomain") ? dicArgs["tndomain"] : "ru domain"));
                
                // -dltn only saves the list and exits, while -use_dltn keeps it for templating and
                // continues.
                if (dicArgs.ContainsKey("dltn"))
                {
                    //download tank names and quit
                    if (dicArgs.ContainsKey("fnout"))
                    {
                        // -fnout overrides the TankNames.txt default; each line uses the code:name
                        // format that LoadTankNamesFromFile reads back.
                        fnTankNamesTmp = fnOUT;
                    }
                    fnOUT = fnTankNamesTmp;
                    sw = OpenFNOUT(fnOUT);

                    foreach (KeyValuePair<string, string> kvp in dicTankNames)
                    {
                        sw.WriteLine(kvp.Key + ":" + kvp.Value);
                    }
                
                    sw.Close();

                    Console.WriteLine("Tank names saved to " + fnOUT);
                    // Exits before the -tnfn, clan, search or stats steps can run.
                    Environment.Exit(0);

                }

                useTankNames = true;
            }

            // Checked after the download branch, so -tnfn replaces any names from -use_dltn
            // instead of merging with them.
            if (dicArgs.ContainsKey("tnfn"))
            {
                dicTankNames = LoadTankNamesFromFile(dicArgs["tnfn"]);
                
                Console.WriteLine("Loaded " + dicTankNames.Count + " tank names from " + dicArgs["tnfn"]);
                
                useTankNames = true;
            }

            //getting clan info
            if (dicArgs.ContainsKey("clanid") && dicArgs["clanid"] != "")
            {
                // Without -fnout the clan list goes to clanNames.txt rather than result.csv.
                if (!dicArgs.ContainsKey("fnout"))
                {
                    fnOUT = fnClanOut;
                }

                wc.Encoding = Encoding.UTF8;

                String result = "";

                try
                {
                    // Any download failure, including the 1000 ms timeout, ends the process with
                    // code -5.
                    result = wc.DownloadString(new Uri(CLANPROFILE_URL.Replace("#cid#", dicArgs["clanid"])));
                }
                catch (Exception)
                {
                    Console.WriteLine("Unable to load clan info for clan#"+dicArgs["clanid"]);
                    Environment.Exit(-5);
                }

                // The response must hold data.members as an array of objects with account_id and
                // account_name, plus data.abbreviation and data.name for the console summary.
                JObject data = (JObject)JsonConvert.DeserializeObject(result);
                sw = OpenFNOUT(fnOUT);

                Console.WriteLine("Clan#" + dicArgs["clanid"] + "#" + data["data"]["abbreviation"] + " - " + data["data"]["name"]);
                Console.WriteLine("Saving " + ((JArray)data["data"]["members"]).Count + " clan members to " + fnOUT);

                foreach (JToken user in (JArray)data["data"]["members"])
                {
                    // Writes ID-Name lines, the same format the default mode reads, so this file
                    // can be passed back in with -fnin.
                    sw.WriteLine(user["account_id"] + "-" + user["account_name"]);
                }

                sw.Close();

                Environment.Exit(0);
            }

            //searching user by nickname
            if (dicArgs.ContainsKey("searchplayer") && dicArgs["searchplayer"] != "")
            {
                wc.Encoding = Encoding.UTF8;

                int pageItemCnt = 0;
                int offset = 0;                
                
                //override sTemplate for user search
                if (fnTemplate.Length == 0)
                {
                    sTemplate = SEARCHUSERS_LINETEMPLATE;
                }

                if (!dicArgs.ContainsKey("fnout"))
                {
                    fnOUT = fnUserSearchOut;
                }

                sw = OpenFNOUT(fnOUT);

                string result = "";
                
                do
                {
                    try
                    {
                        // The search text and offset fill the URL, and passing false strips any
                        // other #token# still left in it.
                        result = wc.DownloadString(new Uri(
                    ReplacePlaceholders(SEARCHPLAYER_URL, new Dictionary<string, string> {
                                                                                {"search", dicArgs["searchplayer"]}, 
                                                                                {"offset", offset.ToString()}
                                                                                },
                    false)));
                    }
                    catch (Exception)
                    {
                        Console.WriteLine("Unable to load search results for query:" + dicArgs["searchplayer"]);
                        Environment.Exit(-6);
                    }

                    JObject data = (JObject)JsonConvert.DeserializeObject(result);

                    // Each page is read from data.items; its size drives both the console count
                    // and the paging test below.
                    pageItemCnt = ((JArray)data["data"]["items"]).Count;

                    Console.WriteLine("Saving " + pageItemCnt + " result items to " + fnOUT);

                    foreach (JToken user in (JArray)data["data"]["items"])
                    {
                        // Passing false blanks unresolved placeholders, e.g. #clan.name# for a
                        // player whose clan is null or absent yields an empty column.
                        String s = GetParsedTemplateString((JObject)user, sTemplate, false);
                        sw.WriteLine(s);
                    }

                    // Paging stops when a page holds fewer than 100 items. E.g. 250 matches: pages
                    // at offsets 0, 100 and 200 return 100, 100 and 50, so offset ends at 250 and
                    // is printed as the total; an exact multiple of 100 costs one more request
                    // returning an empty page.
                    offset += pageItemCnt;
                }
                while (pageItemCnt == 100);

                Console.WriteLine("Total  " + offset + " players found");
                sw.Close();

                Console.WriteLine("Done.");

                Environment.Exit(0);

            }

            Console.WriteLine("Loading user names from " + fnIN);
            Console.WriteLine("writing result to " + fnOUT);

            String sUserLines = "";

            StreamReader srIN;
            try
            {
                srIN = new StreamReader(fnIN, Encoding.UTF8);
            }
            catch (Exception e)
            {
                Console.WriteLine("Can't open " + fnIN);
                Console.WriteLine("Error info: " + e.Message);
                Environment.Exit(-1);
                return;
            }

            sw = OpenFNOUT(fnOUT);
            
            // Each input line is handled on its own; malformed lines are reported and skipped, and
            // a failed download prints a reason without stopping the loop.
            String line = srIN.ReadLine();
            while (line != null)
            {
                // check here our array of string

                var matchList = Regex.Matches(line, @"(\d+)-(.*)");
                if (matchList.Count == 0 || matchList[0].Groups.Count != 3)
                {
                    Console.WriteLine("Wrong WOT user info provided: "+line);
                    Console.WriteLine("Correct format is ID-Name (i.e. 42897-GarmeZa)");
                    line = srIN.ReadLine();
                    continue;
                }

                // A digit run larger than Int32.MaxValue makes Convert.ToInt32 throw an
                // OverflowException.
                int iUID = Convert.ToInt32(matchList[0].Groups[1].Value);
                String sUName = matchList[0].Groups[2].Value;
                
                Console.Write("Processing "+sUName+" ... ");

                // An empty string comes back on any download error; DeserializeObject then yields
                // null, which the else branch reports as a probable network error.
                String json_user = DownloadUserStatJSON(iUID, wc);

                JObject data = (JObject)JsonConvert.DeserializeObject(json_user);

                // The status comparison is case-insensitive; for any other status the response's
                // error field is printed.
                if (data != null && data["status"].ToString().ToLowerInvariant() == "ok")
                {

                    // First pass: each vehicle fills the data.vehicles.* tokens of one template
                    // line, while user-level tokens such as #data.name# are kept because the
                    // default keeps unknown placeholders.
                    foreach (JToken veh in (JArray)data["data"]["vehicles"])
                    {
                        sUserLines += GetParsedTemplateString((JObject)veh, sTemplate) + "\r\n";
                    }
                    // Second pass: the whole response fills the remaining tokens in every vehicle
                    // line at once, e.g. #data.name# becomes the player's name on each row.
                    sUserLines = GetParsedTemplateString(data, sUserLines);

                    // Trim drops the final CRLF; a player with no vehicles produces an empty
                    // output line.
                    sw.WriteLine(sUserLines.Trim());
                    // Reset because sUserLines accumulates across the vehicle loop for one player.
                    sUserLines = "";
                    Console.WriteLine(" Done.");
                }
                else
                {
                    Console.Write(" Failed.");
                    if (data != null)
                    { Console.WriteLine(" Reason: " + data["error"].ToString()); }
                    else { Console.WriteLine(" Reason: Unknown, probably network error"); }
                }

                line = srIN.ReadLine();
            }

            srIN.Close();
            sw.Close();

            Environment.Exit(0);
        }

        /// <summary>
        /// Parses command line args into dictionary
        /// </summary>
        /// <param name="args"></param>
        /// <returns></returns>
        private static Dictionary<string, string> ParseArgs(string[] args)
        {
            Dictionary<string, string> dicArgs = new Dictionary<string, string>();
            for(int i=0;i<args.Length;i++)
            {
                string key = args[i];
                // Every dash argument takes the next argument as its value, even another switch:
                // '-dltn -fnout x' gives dltn = '-fnout' and fnout = 'x'. Flag switches ignore
                // their value, and the last argument gets an empty one.
                string val = i < args.Length - 1 ? args[i+1] : "";

                if (key.StartsWith("-"))
                {
                    // Keys are lower-cased, so -fnOut and -FNOUT both become fnout.
                    key = key.Substring(1).ToLowerInvariant();
                    if (knownCmdArgs.IndexOf(key) >= 0)
                    {
                        // The first occurrence wins; repeats of a switch are ignored.
                        if (!dicArgs.ContainsKey(key))
                            dicArgs.Add(key, val);
                    }
                }
            }

            return dicArgs;
        }

        /// <summary>
        /// returns string with parsed data from json and provided template 
        /// </summary>
        /// <param name="joi">json data object</param>
        /// <param name="pTemplate">"template" string</param>
        /// <param name="pKeepUnknownPlaceholders">keep placeholders that have no matching field</param>
        /// <returns></returns>
        private static String GetParsedTemplateString(JObject joi, String pTemplate,Boolean pKeepUnknownPlaceholders = true)
        {
            String s;
            String ilKey;
            String key;
            String oVal;
            
            String sBUILD = pTemplate;

            //data.name,data.level,data.membership_datetime, ...
            var matchList = Regex.Matches(pTemplate, @"\#(.*?)\#");
            foreach (Match mo in matchList)
            {
                // Paths are lower-cased before lookup, so they only match lower-case JSON field
                // names.
                s = mo.Groups[1].Value.ToLowerInvariant();
                JObject jo;
                // Vehicle tokens are read directly from joi by the part after 'data.vehicles.',
                // e.g. #data.vehicles.battle_count# reads joi["battle_count"], so joi must be a
                // vehicle object here.
                if (s.StartsWith("data.vehicles"))
                {
                    //use vehicle data from HTTP JSON
                    key = s.Replace("data.vehicles.", "");
                    oVal = joi[key].ToString();

                    // Only the name field is translated, and only when a mapping exists for its
                    // lower-cased code; otherwise the raw code is written.
                    if (useTankNames && key == "name" && dicTankNames.ContainsKey(oVal.ToLowerInvariant()))
                    {
                        oVal = dicTankNames[oVal.ToLowerInvariant()].Trim();
                    }
                    sBUILD = sBUILD.Replace(
   @"#" + s + @"#", oVal);

                }
                else
                {
                    //use user data from HTTP JSON
                    //nest lookup
                    jo = joi;
                    ilKey = "";
                    key = s; //data.*
                    int i = key.IndexOf(".");

                    // Walks every segment but the last, e.g. data.clan.name descends into data,
                    // then clan, leaving key = name for the final lookup; a missing or empty
                    // segment stops the walk with jo set to null.
                    while (i > -1)
                    {
                        ilKey = key.Substring(0, i);
                        key = key.Remove(0, i + 1);

                        i = key.IndexOf(".");

                        // HasValues is false for JSON null, scalars and empty objects, so those
                        // count as missing too.
                        if (jo[ilKey] != null && jo[ilKey].HasValues)
                        {
                            jo = (JObject)jo[ilKey];
                        }
                        else
                        {
                            jo = null;
                            break;
                        }

                    }

                    // A one-segment path such as #status# skips the loop and is looked up directly
                    // on joi.
                    if (jo != null && jo.HasValues)
                    {
                        ilKey = key;
                        sBUILD = sBUILD.Replace(
    @"#" + s + @"#", jo[ilKey].ToString());
                    }
                    else
                    {
                        //no field found eiter due to wrong empty field or blank line
                        if (!pKeepUnknownPlaceholders)
                        {
                            // Only with pKeepUnknownPlaceholders false are unresolved tokens
                            // blanked; when true they survive for a later call, as the per-vehicle
                            // pass in Main needs for #data.name#.
                            sBUILD = sBUILD.Replace(
@"#" + s + @"#", "");
                        }
                    }
                }
            }

            return sBUILD;
        }

        private static void showIntro()
        {
            Console.ForegroundColor = ConsoleColor.Blue;
            Console.WriteLine("\r\nWorld of Tanks RU server tiny stats utility");
            Console.WriteLine("version: " + Assembly.GetExecutingAssembly().GetName().Version.ToString() + "\r\n");
            Console.ResetColor();

        }

        private static void showHelp()
        {
            Console.WriteLine("Application command line syntax:\r\n");
            Console.WriteLine(@"wottinystats.exe [[-fnIn ""playerslist_filename""] [-fnOut ""results_filename""] [-template ""template_filename""] [-use_dltn [-tndomain ""domain_name""]|tnfn ""TankNames_filename""]] | -help | [-clanID #ID] [-fnOut ""results_filename""] | [-searchplayer ""player_name"" [-fnOut ""searchResult_filename""] [-template ""searchResult_line_template_filename""]] | [-dltn [-fnOut ""TankNamesResults_filename""] [-tndomain ""domainname""]]");
            Console.WriteLine("\r\n***\r\n");
            Console.WriteLine(@"-fnIn ""playerslist_filename""  : optional filename for players list (default is players.txt)");
            Console.WriteLine(@"-fnOut ""results_filename""     : optional filename for results (default is results.csv)");
            Console.WriteLine(@"-template ""template_filename"" : optional filename for results line template (documentation pending)");

            Console.WriteLine(@"-use_dltn                     : download tank names from WoT's Tank Encyclopedia to replace internal");
            Console.WriteLine(@"-tndomain ""domain_name""       : optional domain name to use for tank names download (by default is RU)");
            Console.WriteLine(@"-tnfn ""TankNames_filename""    : use tank names from the TankNames_filename to replace internal");

            Console.ForegroundColor = ConsoleColor.White;
            Console.WriteLine("Example:");
            Console.WriteLine(@"wottinystats.exe -fnIn playerz.txt -fnOut ""c:\program files\World of Tanks\results.txt"" -template ""tabdelimeted.txt"" -dltn");
            Console.ForegroundColor = ConsoleColor.White;
            Console.WriteLine("\r\n***\r\n");
            Console.ResetColor();
            Console.WriteLine(@"-clanID #ID                   : clan id to get players list from");
            Console.WriteLine(@"-fnOut ""results_filename""     : optional filename for clan players list results (by default clanNames.txt)");
            Console.ForegroundColor = ConsoleColor.White;
            Console.WriteLine("Example:");
            Console.WriteLine(@"wottinystats.exe -clanID 1 -fnOut ""players.txt""");
            Console.ForegroundColor = ConsoleColor.White;
            Console.WriteLine("\r\n***\r\n");
            Console.ResetColor();
            Console.WriteLine(@"-searchPlayer ""PlayerName""    : player name to search for");
            Console.WriteLine(@"-fnOut ""searchResult_filename"": optional filename for search results (by default searchUser.txt)");
            Console.WriteLine(@"-template ""searchResult_line_template_filename"" : optional filename for results line template (documentation pending)");
            Console.ForegroundColor = ConsoleColor.White;
            Console.WriteLine("Example:");
            Console.WriteLine(@"wottinystats.exe -searchPlayer zlobny -fnOut ""names.txt"" -template ""templateSearch4scan.txt""");
            Console.ForegroundColor = ConsoleColor.White;
            Console.WriteLine("\r\n***\r\n");
            Console.ResetColor();
            Console.WriteLine("-dltn\t\t\t\t\t\t\t: download tank names from the WoT tank encyclopedia page");
            Console.WriteLine("-tndomain \"domainname\"\t\t: server domain name to use for download tank names (by default RU)");
            Console.WriteLine(@"-fnOut ""TankNamesResults_filename"": optional filename for tank names results (by default TankNames.txt)");
            Console.ForegroundColor = ConsoleColor.White;
            Console.WriteLine("Example:");
            Console.WriteLine(@"wottinystats.exe -dltn -fnOut ""tanksEU.txt"" -tndomain ""EU""");
            Console.ForegroundColor = ConsoleColor.White;
            Console.WriteLine("\r\n***\r\n");
            Console.ResetColor();
            Console.WriteLine("-help                           : this help");
        }

        private static void showHelpAndExit()
        {
            showHelp();
            // Code -3 marks the help run; elsewhere 0 means success and negative codes mark
            // distinct failures (-1 input file, -2 output file, -5 clan, -6 search).
            Environment.Exit(-3);
        }

        private static string ReplacePlaceholders(string pTarget, Dictionary<string, string> pValues, Boolean pKeepUnknownPlaceholders)
        {
            String sBUILD = pTarget;
            foreach(var p in pValues)
            {
                // Case-insensitive, so the key 'offset' replaces both #offset# and #OFFSET#.
                sBUILD = Regex.Replace(sBUILD, @"#" + p.Key + "#", p.Value, RegexOptions.IgnoreCase);
            }

            if (!pKeepUnknownPlaceholders)
            {
                // Removes any leftover #token# that has no whitespace, line break or inner #, e.g.
                // '#foo#' becomes empty.
                sBUILD = Regex.Replace(sBUILD, @"#[^\r\n#\s]+#", "");
            }

            return sBUILD;
        }

        private static string DownloadUserStatJSON(int pUserID, ExtendedWebClient wc)
        {
            wc.Encoding = Encoding.UTF8;

            String result = "";

            String url = PROFILE_URL.Replace("#uid#", pUserID.ToString());

            try
            {
                result = wc.DownloadString(new Uri(url));
            }
            catch (Exception)
            {
                // Every error, timeouts included, returns an empty string, so Main marks that
                // player as failed and moves on.
                return "";
            }

            return result;
        }

        private static StreamWriter OpenFNOUT(String pFNOUT)
        {
            StreamWriter sw = null;

            try
            {
                // Overwrites any existing file because append is false, and writes UTF-8; on
                // failure the process exits with code -2.
                sw = new StreamWriter(pFNOUT, false, Encoding.UTF8);
            }
            catch (Exception e)
            {
                Console.WriteLine("Can't open " + pFNOUT);
                Console.WriteLine("Error info: " + e.Message);
                Environment.Exit(-2);
                return null;
            }
            return sw;
        }

        private static Dictionary<string, string> DownloadTankNames(ExtendedWebClient wc, string server="ru")
        {
 
            Dictionary<string, string> tmpDicTankNames = new Dictionary<string, string>();

            wc.Encoding = Encoding.UTF8;

            // Download errors are not caught here and propagate to Main, which does not catch them
            // either.
            string result = wc.DownloadString(new Uri("http://worldoftanks." + server + "/encyclopedia/tanks/"));
            
            //get tank codes and names and add to the dictionary

            Regex rx = new Regex("<a.+?href=\"/encyclopedia/tanks/[^/]+/([^/]+)/\"[^>]*?>([^<>]*?)</a>",
        RegexOptions.IgnoreCase 
        | RegexOptions.CultureInvariant 
        | RegexOptions.IgnorePatternWhitespace 
        | RegexOptions.Multiline);

            MatchCollection matches = rx.Matches(result);
            foreach (Match match in matches)
            {
                // Codes are lower-cased to match the lower-cased lookup in
                // GetParsedTemplateString; the first link for a code wins.
                if (!tmpDicTankNames.ContainsKey(match.Groups[1].Value.ToLower()))
                    tmpDicTankNames.Add(match.Groups[1].Value.ToLower(), match.Groups[2].Value.Trim());
            }

            return tmpDicTankNames;
        }

        private static Dictionary<string, string> LoadTankNamesFromFile(String pFileName)
        {
            Dictionary<string, string> tmpDicTankNames = new Dictionary<string, string>();

			StreamReader sr = null;

            try{
                // Exits with -1 on open failure, the same code as an unreadable player list.
                sr = new StreamReader(pFileName, Encoding.UTF8);
            }
			catch(Exception e)
			{
                Console.WriteLine("Can't open " + pFileName);
                Console.WriteLine("Error info: " + e.Message);
                Environment.Exit(-1);
            }
            
            String line = sr.ReadLine();

            while (line != null)
            {
                // check here our array of string

                var matchList = Regex.Matches(line, @"(.*?):(.*)");
                if(matchList.Count == 0 || matchList[0].Groups.Count != 3)
                {
                    Console.WriteLine("Wrong WOT Tank name info provided: "+line);
                    Console.WriteLine("Correct format is internal_tankname:DisplayTankName (i.e. t_50_2:Т-50-2)");
                }
                else
                {
                    // Keys are trimmed and lower-cased like downloaded codes, and duplicates keep
                    // the first entry.
                    string tmpKey = matchList[0].Groups[1].Value.ToLowerInvariant().Trim();
                    string tmpVal = matchList[0].Groups[2].Value.Trim();
                    
                    if (!tmpDicTankNames.ContainsKey(tmpKey))
                        tmpDicTankNames.Add(tmpKey, tmpVal);
                }
                line = sr.ReadLine();
            }

            sr.Close();

            return tmpDicTankNames;
        }
    }
}
