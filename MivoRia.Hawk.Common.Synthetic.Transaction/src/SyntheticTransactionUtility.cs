/*
 * Turns a synthetic transaction script into a SyntheticTransaction made of steps and step items,
 * and keeps the configuration values and verb-name tables that the parsing relies on. The static
 * constructor fills the name lookups from the two verb enums, and AddParameters binds
 * configuration parameters to static fields through OnSetValue handlers. Parse decides once, from
 * the first non-skipped line, between HTML table input and text input. It then sends each line to
 * ParseSeleniumVerbHtml, ParseSeleniumVerb or ParseSyntheticTransactionVerb, which share the
 * current step, item and multi-line state through ref parameters. Items are placed in steps under
 * the configured step limit, and the finished transaction is converted and validated before it is
 * returned.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;

using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using SafeRegex = MivoRia.Common.Shared.SafeRegex.Regex;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

#endregion

namespace MivoRia.Hawk.Common.Synthetic.Transaction
{
    /// <summary>
    /// All state here is static, so values written by the configuration handlers or by the
    /// StandardizeTransaction setter apply to every later Parse call in the process. The per-script
    /// parsing state lives in the locals of Parse and is handed to the helpers by ref.
    /// </summary>
    public static class SyntheticTransactionUtility
    {
        /// <summary>
        /// The three arguments appear to be default, minimum and maximum, going by the DefaultInt,
        /// MinInt and MaxInt members used elsewhere; for example, 5000 ms by default within 50 to
        /// 30000.
        /// </summary>
        public static readonly ConfigParameterIntegerLimits ParameterPauseMSecLimits = new ConfigParameterIntegerLimits(5 * 1000, 50, 30 * 1000);

        /// <summary>
        /// Configuration key for the explicit wait time. AddParameters registers it only for
        /// non-emulated monitors, and the handler bound to it writes _defaultWaitSleepMSec.
        /// </summary>
        const string ParameterDefaultWaitSleepMSec = "SyntheticTransactionDefaultWaitSleep";
        const string ParameterDefaultWaitSleepMSecDescription = "Specifies the max-#-of-msec for any explicit 'Wait*' verb to expire.";
        /// <summary>
        /// Read in the default, minimum, maximum order noted above, this is 20000 ms within 1000 to
        /// 30000. AddWaitVerbSleepParameter uses the MinInt and MaxInt of these limits to keep or
        /// drop an explicit wait time written in a script, so changing the bounds changes which
        /// scripts keep their wait values.
        /// </summary>
        static readonly ConfigParameterIntegerLimits ParameterDefaultWaitSleepMSecLimits = new ConfigParameterIntegerLimits(20 * 1000, 1 * 1000, 30 * 1000);

        const string ParameterDefaultWaitSleepMSecImplicit = "SyntheticTransactionDefaultWaitSleepImplicit";
        const string ParameterDefaultWaitSleepMSecImplicitDescription = "Specifies the max-#-of-msec for any 'non-Wait*' verb (hence, a non-explicit 'Wait') to expire.";
        /// <summary>
        /// Read the same way, this is 3000 ms within 1000 to 10000. The current value is exposed
        /// through DefaultWaitSleepMSecImplicit.
        /// </summary>
        static readonly ConfigParameterIntegerLimits ParameterDefaultWaitSleepMSecImplicitLimits = new ConfigParameterIntegerLimits(3 * 1000, 1 * 1000, 10 * 1000);

        const string ParameterMaxSteps = "SyntheticTransactionMaxSteps";
        const string ParameterMaxStepsDescription = "Specifies the max-#-of-transaction-steps permitted per transactional test.";
        /// <summary>
        /// The step limit defaults to 25 and is bounded between 12 and 30. Both step-creation paths
        /// throw once the transaction reaches this count.
        /// </summary>
        static readonly ConfigParameterIntegerLimits ParameterMaxStepsLimits = new ConfigParameterIntegerLimits(25, 12, 30);

        const string ParameterMaxTestTimeSecBrowser = "SyntheticTransactionMaxTestTimeSecBrowser";
        const string ParameterMaxTestTimeSecBrowserDescription = "Specifies the max-#-of-seconds for running a browser transactional test.";
        /// <summary>
        /// 2 * 60 + 30 is 150 seconds, bounded by 30 and 300. It is registered only when
        /// AddParameters is called with isEmulated false.
        /// </summary>
        static readonly ConfigParameterIntegerLimits ParameterMaxTestTimeSecBrowserLimits = new ConfigParameterIntegerLimits(2 * 60 + 30, 30, 5 * 60);

        const string ParameterMaxTestTimeSecEmulated = "SyntheticTransactionMaxTestTimeSecEmulated";
        const string ParameterMaxTestTimeSecEmulatedDescription = "Specifies the max-#-of-seconds for running an emulated transactional test.";
        /// <summary>
        /// 60 seconds by default within 30 to 150, so the emulated ceiling equals the browser
        /// default. It is registered only when isEmulated is true.
        /// </summary>
        static readonly ConfigParameterIntegerLimits ParameterMaxTestTimeSecEmulatedLimits = new ConfigParameterIntegerLimits(1 * 60, 30, 2 * 60 + 30);

        const string ParameterStandardizeTransaction = "SyntheticTransactionStandardize";
        const string ParameterStandardizeTransactionDescription = "If set, it'll standardize the transaction display to always use parentheses & double-quoted parameters.";
        /// <summary>
        /// The same constant seeds both _standardizeTransaction and the registered parameter, so
        /// the field and the configuration agree until a value is set.
        /// </summary>
        const bool ParameterStandardizeTransactionDefault = true;

        /// <summary>
        /// These getters expose the cached fields. The fields change only through the OnSetValue
        /// handlers bound in AddParameters, so until a value is set they return the DefaultInt of
        /// their limits.
        /// </summary>
        public static int DefaultWaitSleepMSec { get { return _defaultWaitSleepMSec; } }
        public static int DefaultWaitSleepMSecImplicit { get { return _defaultWaitSleepMSecImplicit; } }
        public static int MaxSteps { get { return _maxSteps; } }
        public static int MaxTestTimeSecBrowser { get { return _maxTestTimeSecBrowser; } }
        public static int MaxTestTimeSecEmulated { get { return _maxTestTimeSecEmulated; } }

        /// <summary>
        /// Unlike the other settings, this one has a public setter, so code can change it directly.
        /// Its configuration handler writes the same field, and whichever write happens last wins.
        /// </summary>
        public static bool StandardizeTransaction
        {
            get { return _standardizeTransaction; }
            set { _standardizeTransaction = value; }
        }

        /// <summary>
        /// Matched against a comment's text after the leading "//" is removed, case-insensitively
        /// and only at the start. Example: "Step - 7" and "step-7" match, while "Step 7" (no dash)
        /// and "Next step - 7" do not.
        /// </summary>
        static readonly SafeRegex RegexCommentStepNumber = new SafeRegex("^step\\s*-\\s*(\\d+)"
            , RegexOptions.IgnoreCase | RegexOptions.Compiled);
        /// <summary>
        /// With step 4 this formats to "// Step - 4" followed by CRLF, which parses back as a
        /// Comment whose text matches RegexCommentStepNumber.
        /// </summary>
        const string FormatCommentStepNumber = "// Step - {0}\r\n";

        /// <summary>
        /// The method name may contain only letters, so a name with digits or underscores falls
        /// through to the space-separated path. Example: "open('/home')" gives group 1 "open" and
        /// group 3 "'/home')", with the closing parenthesis still attached;
        /// ValidateSeleniumMethodEnd cuts it off later.
        /// </summary>
        static readonly SafeRegex RegexParenthesizedMethod = new SafeRegex("^([a-z]+)(\\s*\\(\\s*)(.*)$"
            , RegexOptions.IgnoreCase | RegexOptions.Compiled);
        /// <summary>
        /// Recognises one recorder table cell on a line. Group 2 is the cell text, which Parse
        /// rewrites into a plain "&lt;td&gt;text&lt;/td&gt;" line or, for a step-name cell, into
        /// the lowercased text.
        /// </summary>
        static readonly SafeRegex RegexChromeRecorder = new SafeRegex("<td data\\-(target|value)=\"\\d+\"\\sclass=\"cp-selenium\"\\>(.+)\\<\\/td>"
            , RegexOptions.IgnoreCase | RegexOptions.Compiled);
        /// <summary>
        /// Searches the whole line case-insensitively, attributes included, not only the cell text.
        /// </summary>
        static readonly SafeRegex RegexHasSetStepName = new SafeRegex("(setstepname)", RegexOptions.IgnoreCase | RegexOptions.Compiled);

        /// <summary>
        /// Only the first examined line is tested. A trimmed line that starts with "&lt;" and ends
        /// with "&gt;" switches the whole script into HTML mode.
        /// </summary>
        static readonly SafeRegex RegexSeleniumHtmlLine = new SafeRegex("^\\s*<.+>\\s*$"
            , RegexOptions.Compiled);
        /// <summary>
        /// Quotes around the attribute values are optional, and group 1 stops at the first quote.
        /// Example: &lt;link rel="selenium.base" href="/base/" /&gt; yields "/base/".
        /// </summary>
        static readonly SafeRegex RegexSeleniumHtmlBase = new SafeRegex("^\\s*<link\\s+rel\\s*=\\s*[\"']?selenium.base[\"']?\\s+href\\s*=\\s*[\"']?([^\"']*)"
            , RegexOptions.IgnoreCase | RegexOptions.Compiled);

        /// <summary>
        /// Group 1 is the text up to the first "&lt;" and group 2 is everything after it. Example:
        /// "&lt;td&gt;click&lt;/td&gt;" gives "click" and "&lt;/td&gt;". "&lt;td&gt;first line"
        /// gives an empty group 2, which ParseSeleniumVerbHtml reads as a cell continuing on later
        /// lines.
        /// </summary>
        static readonly SafeRegex RegexSeleniumHtmlTdValueStart = new SafeRegex("^\\s*<td>([^<]*)(.*)$"
            , RegexOptions.IgnoreCase | RegexOptions.Compiled);
        /// <summary>
        /// Used only on continuation lines. Example: "last line&lt;/td&gt;" gives group 1 "last
        /// line".
        /// </summary>
        static readonly SafeRegex RegexSeleniumHtmlTdValueEnd = new SafeRegex("^([^<]*)<\\/td>"
            , RegexOptions.IgnoreCase | RegexOptions.Compiled);

        const string ExecEnd = "ExecEnd";
        const string ExecAndWaitEnd = "ExecAndWaitEnd";

        /// <summary>
        /// Compared with ordinal equality against the line in HTML mode, so it must stay lowercase
        /// to match the recorder text that Parse lowercases.
        /// </summary>
        const string SetStepName = "setstepname";

        /// <summary>
        /// Each field starts at the DefaultInt of its limits, or at the boolean default, and keeps
        /// that value until the matching OnSetValue handler runs.
        /// </summary>
        static bool _standardizeTransaction = ParameterStandardizeTransactionDefault;
        static int _defaultWaitSleepMSec = ParameterDefaultWaitSleepMSecLimits.DefaultInt;
        static int _defaultWaitSleepMSecImplicit = ParameterDefaultWaitSleepMSecImplicitLimits.DefaultInt;
        static int _maxSteps = ParameterMaxStepsLimits.DefaultInt;
        static int _maxTestTimeSecBrowser = ParameterMaxTestTimeSecBrowserLimits.DefaultInt;
        static int _maxTestTimeSecEmulated = ParameterMaxTestTimeSecEmulatedLimits.DefaultInt;

        /// <summary>
        /// The enum-to-string table holds display names, and the string-to-enum table holds fully
        /// lowercased keys. Both are filled once by the static constructor and only read
        /// afterwards.
        /// </summary>
        static readonly Dictionary<SeleniumVerb, string> DictionarySeleniumVerbEnumToString = new Dictionary<SeleniumVerb, string>(101);
        static readonly Dictionary<string, SeleniumVerb> DictionarySeleniumVerbStringToEnum = new Dictionary<string, SeleniumVerb>(101);

        /// <summary>
        /// The synthetic tables follow the same scheme, except that Comment is stored under "//"
        /// instead of a name derived from the enum.
        /// </summary>
        static readonly Dictionary<SyntheticTransactionVerb, string> DictionarySyntheticTransactionVerbEnumToString = new Dictionary<SyntheticTransactionVerb, string>(101);
        static readonly Dictionary<string, SyntheticTransactionVerb> DictionarySyntheticTransactionVerbStringToEnum = new Dictionary<string, SyntheticTransactionVerb>(101);

        internal static readonly ConfigParameterIntegerLimits ParameterSpeedMSecLimits = new ConfigParameterIntegerLimits(0, 0, 5000);

        /// <summary>
        /// Group 1 is an optional prefix and group 2 is the rest, which must begin with a non-space
        /// character. Example: "value=red" gives "value" and "red"; "index=2" gives "index" and
        /// "2"; "Red car" gives an empty prefix and "Red car".
        /// </summary>
        public static readonly SafeRegex RegexOptionLocator = new SafeRegex("^(label|value|id|index)?=?(\\S.*)$",
            RegexOptions.IgnoreCase | RegexOptions.Compiled);

        /// <summary>
        /// Group 1 is the variable name (a letter, then letters, digits or underscores) and group 2
        /// is the value. The lazy match lets the optional trailing semicolon and spaces fall
        /// outside the value. Example: "var total = 42;" gives "total" and "42".
        /// </summary>
        static readonly SafeRegex RegexVarFormat = new SafeRegex("^var\\s+([a-z][a-z0-9_]*)\\s*=\\s*(\\S.*?);?\\s*$",
            RegexOptions.IgnoreCase | RegexOptions.Compiled);

        /// <summary>
        /// Builds the name lookup tables from the enums. Names are stored with a lowercase first
        /// letter for display and fully lowercased as lookup keys. Example: ClickAt is displayed as
        /// "clickAt" and looked up as "clickat". A verb with two names (the Hawk library's WebSocket
        /// names) is looked up under both and displayed under the one declared first.
        /// </summary>
        static SyntheticTransactionUtility()
        {
            SeleniumVerb seleniumVerb;
            String verbString;

            // An enum's members appear as public static fields, so iterating them with
            // GetValue(null) yields every declared name together with its value.
            foreach (FieldInfo fieldVerb in typeof(SeleniumVerb).GetFields(BindingFlags.Public | BindingFlags.Static))
            {
                seleniumVerb = (SeleniumVerb)fieldVerb.GetValue(null);
                // Unknown gets neither a display name nor a lookup key, so
                // ConvertToString(SeleniumVerb.Unknown, …) returns null.
                if (seleniumVerb != SeleniumVerb.Unknown)
                {
                    verbString = fieldVerb.Name;
                    verbString = String.Format(CultureInfo.InvariantCulture, "{0}{1}", Char.ToLowerInvariant(verbString[0]), verbString.Substring(1));
                    DictionarySeleniumVerbEnumToString.TryAdd(seleniumVerb, verbString);
                    DictionarySeleniumVerbStringToEnum[verbString.ToLowerInvariant()] = seleniumVerb;
                }
            }

            SyntheticTransactionVerb syntheticTransactionVerb;

            foreach (FieldInfo fieldVerb in typeof(SyntheticTransactionVerb).GetFields(BindingFlags.Public | BindingFlags.Static))
            {
                syntheticTransactionVerb = (SyntheticTransactionVerb)fieldVerb.GetValue(null);
                switch (syntheticTransactionVerb)
                {
                    // As with Selenium verbs, Unknown is left out of both synthetic tables.
                    case SyntheticTransactionVerb.Unknown:
                        continue;
                    // Comment is registered under "//" rather than its enum name; ConvertToVerb
                    // relies on that key.
                    case SyntheticTransactionVerb.Comment:
                        verbString = "//";
                        break;
                    default:
                        verbString = fieldVerb.Name;
                        verbString = String.Format(CultureInfo.InvariantCulture, "{0}{1}", Char.ToLowerInvariant(verbString[0]), verbString.Substring(1));
                        break;
                }

                DictionarySyntheticTransactionVerbEnumToString.TryAdd(syntheticTransactionVerb, verbString);
                DictionarySyntheticTransactionVerbStringToEnum[verbString.ToLowerInvariant()] = syntheticTransactionVerb;
            }
        }

        /// <summary>
        /// Registers the configuration limits and binds each one to a setter that updates the
        /// cached static value. Browser-only wait settings are registered only when isEmulated is
        /// false, so in emulated mode they stay at their defaults.
        /// </summary>
        public static void AddParameters(ConfigParameterContainer parameters, Boolean isEmulated)
        {
            ConfigParameter parameter = new ConfigParameter(ParameterMaxSteps
                , ParameterMaxStepsDescription, ParameterMaxStepsLimits);
            parameter.OnSetValue += param_OnSetValueMaxSteps;
            parameters.Add(parameter);

            parameter = new ConfigParameter(ParameterStandardizeTransaction
                , ParameterStandardizeTransactionDescription, ParameterStandardizeTransactionDefault);
            parameter.OnSetValue += param_OnSetValueStandardizeTransaction;
            parameters.Add(parameter);

            // Exactly one of the two test-time parameters is registered per call.
            // MaxTestTimeSecEmulated keeps its default of 60 in browser mode, and
            // MaxTestTimeSecBrowser keeps 150 in emulated mode.
            if (isEmulated)
            {
                parameter = new ConfigParameter(ParameterMaxTestTimeSecEmulated
                    , ParameterMaxTestTimeSecEmulatedDescription, ParameterMaxTestTimeSecEmulatedLimits);
                parameter.OnSetValue += param_OnSetValueMaxTestTimeSecEmulated;
                parameters.Add(parameter);
            }
            else
            {
                parameter = new ConfigParameter(ParameterMaxTestTimeSecBrowser
                    , ParameterMaxTestTimeSecBrowserDescription, ParameterMaxTestTimeSecBrowserLimits);
                parameter.OnSetValue += param_OnSetValueMaxTestTimeSecBrowser;
                parameters.Add(parameter);

                parameter = new ConfigParameter(ParameterDefaultWaitSleepMSec
                    , ParameterDefaultWaitSleepMSecDescription, ParameterDefaultWaitSleepMSecLimits);
                parameter.OnSetValue += param_OnSetValueDefaultWaitSleepMSec;
                parameters.Add(parameter);

                parameter = new ConfigParameter(ParameterDefaultWaitSleepMSecImplicit
                    , ParameterDefaultWaitSleepMSecImplicitDescription, ParameterDefaultWaitSleepMSecImplicitLimits);
                parameter.OnSetValue += param_OnSetValueDefaultWaitSleepMSecImplicit;
                parameters.Add(parameter);
            }
        }

        /// <summary>
        /// Lists the interaction verbs that may carry an AndWait suffix when written back as text.
        /// Parsing does not consult it: ConvertToVerbSelenium strips the suffix from any verb name.
        /// So "openAndWait" parses as Open with isAndWait true, while ConvertToString for that pair
        /// gives plain "open".
        /// </summary>
        public static Boolean CanSeleniumVerbHaveAndWait(SeleniumVerb verb)
        {
            Boolean verbHasAndWait = false;

            switch (verb)
            {
                case SeleniumVerb.Click:
                case SeleniumVerb.ClickAt:
                case SeleniumVerb.ClickMouse:
                case SeleniumVerb.ClickMouseAt:
                case SeleniumVerb.DoubleClick:
                case SeleniumVerb.DoubleClickAt:
                case SeleniumVerb.FireEvent:
                case SeleniumVerb.KeyDown:

                case SeleniumVerb.KeyPress:
                case SeleniumVerb.KeyUp:
                case SeleniumVerb.MouseDown:
                case SeleniumVerb.MouseDownAt:
                case SeleniumVerb.MouseDownRight:
                case SeleniumVerb.MouseDownRightAt:
                case SeleniumVerb.MouseMove:
                case SeleniumVerb.MouseMoveAt:
                case SeleniumVerb.MouseOut:
                case SeleniumVerb.MouseOver:
                case SeleniumVerb.MouseUp:
                case SeleniumVerb.MouseUpAt:
                case SeleniumVerb.MouseUpRight:
                case SeleniumVerb.MouseUpRightAt:
                case SeleniumVerb.RunScript:
                case SeleniumVerb.Select:
                case SeleniumVerb.Type:
                case SeleniumVerb.TypeKeys:

                    verbHasAndWait = true;
                    break;
            }

            return verbHasAndWait;
        }

        /// <summary>
        /// Maps a verb name, case-insensitively and ignoring surrounding whitespace, to a synthetic
        /// verb. Returns Unknown when the verb is not allowed for the monitor type. Any text
        /// starting with "//" counts as a comment.
        /// </summary>
        public static SyntheticTransactionVerb ConvertToVerb(String verb, AvailableMonitorType monitorType)
        {
            SyntheticTransactionVerb syntheticTransactionVerb = SyntheticTransactionVerb.Unknown;

            // Null and empty input return Unknown without touching the tables.
            if (String.IsNullOrEmpty(verb))
            {
                return syntheticTransactionVerb;
            }

            // Lowercasing matches the keys, which the static constructor stored fully lowercased.
            // Example: "  ClickAndWait " becomes "clickandwait".
            verb = verb.ToLowerInvariant().Trim();

            // Whitespace-only input such as "   " passes the first check but is empty after Trim,
            // so it also returns Unknown.
            if (String.IsNullOrEmpty(verb))
            {
                return syntheticTransactionVerb;
            }

            // Text such as "//note" collapses to "//" so that it matches the comment key
            // registered in the static constructor.
            if (verb.IndexOf("//", StringComparison.OrdinalIgnoreCase) == 0)
            {
                verb = "//";
            }

            // The monitor-type filter runs only after the name is found. Each branch either keeps
            // the verb or replaces it with Unknown, so callers need to test only for Unknown.
            if (DictionarySyntheticTransactionVerbStringToEnum.TryGetValue(verb, out syntheticTransactionVerb))
            {
                switch (monitorType)
                {
                    // The emulated and UDP monitors accept only a whitelist of verbs; every other
                    // verb becomes Unknown.
                    case AvailableMonitorType.WebTransactionEmulated:
                    case AvailableMonitorType.Udp:
                        switch (syntheticTransactionVerb)
                        {
                            case SyntheticTransactionVerb.Assert:
                            case SyntheticTransactionVerb.AssertHttpResponseCode:
                            case SyntheticTransactionVerb.AssertHttpResponseHeader:
                            case SyntheticTransactionVerb.AssertNotHttpResponseCode:
                            case SyntheticTransactionVerb.AssertNotHttpResponseHeader:
                            case SyntheticTransactionVerb.Comment:
                            case SyntheticTransactionVerb.LoadUrl:
                            case SyntheticTransactionVerb.Navigate:
                            case SyntheticTransactionVerb.NoLog:
                            case SyntheticTransactionVerb.SetHeader:
                            case SyntheticTransactionVerb.SetHeaderAll:
                            case SyntheticTransactionVerb.SetIndicator:
                            case SyntheticTransactionVerb.SetNavigatePostData:
                            case SyntheticTransactionVerb.SetStepName:
                            case SyntheticTransactionVerb.SetTracepoint:
                            case SyntheticTransactionVerb.StoreGlobalVariable:
                            case SyntheticTransactionVerb.StoreVariable:
                            case SyntheticTransactionVerb.Var:
                            case SyntheticTransactionVerb.Verify:
                            case SyntheticTransactionVerb.VerifyHttpResponseCode:
                            case SyntheticTransactionVerb.VerifyHttpResponseHeader:
                            case SyntheticTransactionVerb.VerifyNotHttpResponseCode:
                            case SyntheticTransactionVerb.VerifyNotHttpResponseHeader:
                                break;
                            case SyntheticTransactionVerb.ClickAndWait:
                            case SyntheticTransactionVerb.SetValue:
                            case SyntheticTransactionVerb.SubmitForm:
                                // These three verbs are accepted for emulated monitors and
                                // rejected for UDP.
                                if (monitorType == AvailableMonitorType.Udp)
                                {
                                    syntheticTransactionVerb = SyntheticTransactionVerb.Unknown;
                                }
                                break;
                            // OpenWhile is the reverse case: accepted only for UDP.
                            case SyntheticTransactionVerb.OpenWhile:
                                if (monitorType != AvailableMonitorType.Udp)
                                {
                                    syntheticTransactionVerb = SyntheticTransactionVerb.Unknown;
                                }
                                break;
                            default:
                                syntheticTransactionVerb = SyntheticTransactionVerb.Unknown;
                                break;
                        }
                        break;
                    // Browser, DNS and socket monitors accept every verb except the data and ping
                    // verbs listed here.
                    case AvailableMonitorType.WebTransactionBrowser:
                    case AvailableMonitorType.Dns:
                    case AvailableMonitorType.Socket:
                        switch (syntheticTransactionVerb)
                        {
                            case SyntheticTransactionVerb.AssertData:
                            case SyntheticTransactionVerb.OpenWhile:
                            case SyntheticTransactionVerb.SendData:
                            case SyntheticTransactionVerb.SendDataAndWait:
                            case SyntheticTransactionVerb.SendPing:
                                syntheticTransactionVerb = SyntheticTransactionVerb.Unknown;
                                break;
                        }
                        break;
                    case AvailableMonitorType.GenericPlugIn:
                        switch (syntheticTransactionVerb)
                        {
                            case SyntheticTransactionVerb.Assert:
                            case SyntheticTransactionVerb.AssertData:
                            case SyntheticTransactionVerb.Comment:
                            case SyntheticTransactionVerb.OpenWhile:
                            case SyntheticTransactionVerb.SendData:
                            case SyntheticTransactionVerb.SendDataAndWait:
                            // The numeric cases are enum values that are not named in this file.
                            // They are whitelisted for plug-in monitors together with the named
                            // verbs.
                            case (SyntheticTransactionVerb)37:
                            case (SyntheticTransactionVerb)38:
                            case (SyntheticTransactionVerb)39:
                            case (SyntheticTransactionVerb)40:
                            case (SyntheticTransactionVerb)46:
                            case (SyntheticTransactionVerb)47:
                            case SyntheticTransactionVerb.StoreGlobalVariable:
                            case SyntheticTransactionVerb.StoreVariable:
                            case (SyntheticTransactionVerb)57:
                            case (SyntheticTransactionVerb)58:
                                break;
                            default:
                                syntheticTransactionVerb = SyntheticTransactionVerb.Unknown;
                                break;
                        }
                        break;
                    // Monitor types not named in this switch reject every synthetic verb.
                    default:
                        syntheticTransactionVerb = SyntheticTransactionVerb.Unknown;
                        break;
                }
            }

            return syntheticTransactionVerb;
        }

        /// <summary>
        /// Maps a Selenium verb name, case-insensitively, to its enum value, stripping a trailing
        /// "AndWait" and reporting it through isAndWait. Returns Unknown for verbs the monitor type
        /// does not support.
        /// </summary>
        public static SeleniumVerb ConvertToVerbSelenium(String verb, AvailableMonitorType monitorType, out Boolean isAndWait)
        {
            SeleniumVerb seleniumVerb = SeleniumVerb.Unknown;
            isAndWait = false;

            if (String.IsNullOrEmpty(verb))
            {
                return seleniumVerb;
            }

            // Uses the same normalisation as ConvertToVerb, and the AndWait suffix search works on
            // the lowercased text.
            verb = verb.ToLowerInvariant().Trim();

            if (String.IsNullOrEmpty(verb))
            {
                return seleniumVerb;
            }

            const String keyWord = "andwait";

            int verbLength = verb.Length;
            int index = verb.LastIndexOf(keyWord, StringComparison.OrdinalIgnoreCase);

            // The index must be greater than zero, so a bare "andwait" is not treated as a suffix.
            // Example: "clickandwait" has length 12 and a match at 5, which equals 12 - 7, leaving
            // "click".
            if (0 < index && index == (verbLength - keyWord.Length))
            {
                isAndWait = true;
                verb = (verbLength > keyWord.Length) ? verb.Substring(0, verbLength - keyWord.Length) : String.Empty;
            }

            // The length test keeps an empty remainder from being looked up. The lookup itself
            // uses the lowercased keys built by the static constructor.
            if (0 < verb.Length && DictionarySeleniumVerbStringToEnum.TryGetValue(verb, out seleniumVerb))
            {
                switch (monitorType)
                {
                    // Browser, DNS and socket monitors accept every registered Selenium verb, with
                    // or without AndWait.
                    case AvailableMonitorType.WebTransactionBrowser:
                    case AvailableMonitorType.Dns:
                    case AvailableMonitorType.Socket:
                        break;

                    // Emulated monitors keep only the page-source checks, open, select, submit and
                    // type; every other verb becomes Unknown.
                    case AvailableMonitorType.WebTransactionEmulated:
                        switch (seleniumVerb)
                        {
                            case SeleniumVerb.AssertHtmlSource:
                            case SeleniumVerb.AssertNotHtmlSource:
                            case SeleniumVerb.Open:
                            case SeleniumVerb.Select:
                            case SeleniumVerb.Submit:
                            case SeleniumVerb.Type:
                            case SeleniumVerb.VerifyHtmlSource:
                            case SeleniumVerb.VerifyNotHtmlSource:

                                break;

                            // Emulated monitors accept click only in its AndWait form.
                            case SeleniumVerb.Click:
                                if (!isAndWait)
                                {
                                    seleniumVerb = SeleniumVerb.Unknown;
                                }
                                break;
                            default:
                                seleniumVerb = SeleniumVerb.Unknown;
                                break;
                        }
                        break;

                    // UDP monitors accept open, pause and the page-source checks only, and do not
                    // accept click in any form.
                    case AvailableMonitorType.Udp:
                        switch (seleniumVerb)
                        {
                            case SeleniumVerb.AssertHtmlSource:
                            case SeleniumVerb.AssertNotHtmlSource:
                            case SeleniumVerb.Open:
                            case SeleniumVerb.Pause:
                            case SeleniumVerb.VerifyHtmlSource:
                            case SeleniumVerb.VerifyNotHtmlSource:
                                break;

                            default:
                                seleniumVerb = SeleniumVerb.Unknown;
                                break;
                        }
                        break;

                    // Plug-in monitors accept only open and pause.
                    case AvailableMonitorType.GenericPlugIn:
                        switch (seleniumVerb)
                        {
                            case SeleniumVerb.Open:
                            case SeleniumVerb.Pause:
                                break;

                            default:
                                seleniumVerb = SeleniumVerb.Unknown;
                                break;
                        }
                        break;

                    // Any other monitor type rejects every Selenium verb.
                    default:
                        seleniumVerb = SeleniumVerb.Unknown;
                        break;
                }
            }

            return seleniumVerb;
        }

        /// <summary>
        /// Returns the display name from the static tables: "//" for Comment, and null for Unknown
        /// or any value not declared in the enum.
        /// </summary>
        public static String ConvertToString(SyntheticTransactionVerb verb)
        {
            String verbString;
            DictionarySyntheticTransactionVerbEnumToString.TryGetValue(verb, out verbString);

            return verbString;
        }

        /// <summary>
        /// The "AndWait" suffix is appended only if the verb supports it, so a request for Pause
        /// with isAndWait true still returns "pause". Returns null for an unregistered verb.
        /// </summary>
        public static String ConvertToString(SeleniumVerb verb, Boolean isAndWait)
        {
            String verbString;

            if (DictionarySeleniumVerbEnumToString.TryGetValue(verb, out verbString) &&
                isAndWait && CanSeleniumVerbHaveAndWait(verb))
            {
                verbString = String.Concat(verbString, "AndWait");
            }

            return verbString;
        }

        /// <summary>
        /// Pause cannot appear twice in a row; the synthetic overload applies the same rule to
        /// Sleep and WaitForNoRequest.
        /// </summary>
        public static Boolean IsVerbAllowedToOccurBackToBack(SeleniumVerb verb)
        {
            Boolean allowedBackToBack = true;

            switch (verb)
            {
                case SeleniumVerb.Pause:
                    allowedBackToBack = false;
                    break;
            }

            return allowedBackToBack;
        }
        
        public static Boolean IsVerbAllowedToOccurBackToBack(SyntheticTransactionVerb verb)
        {
            Boolean allowedBackToBack = true;

            switch (verb)
            {
                case SyntheticTransactionVerb.Sleep:
                case SyntheticTransactionVerb.WaitForNoRequest:
                    allowedBackToBack = false;
                    break;
            }

            return allowedBackToBack;
        }
        
        /// <summary>
        /// Only comments, step markers and variable declarations may come before the first open
        /// verb.
        /// </summary>
        public static Boolean IsVerbAllowedBeforeOpenVerb(SyntheticTransactionVerb verb)
        {
            Boolean allowed = false;

            switch (verb)
            {
                case SyntheticTransactionVerb.Comment:
                case SyntheticTransactionVerb.StartNewStep:
                case SyntheticTransactionVerb.StoreGlobalVariable:
                case SyntheticTransactionVerb.StoreVariable:
                case SyntheticTransactionVerb.Var:
                    allowed = true;
                    break;
            }

            return allowed;
        }

        /// <summary>
        /// The modifier-key verbs listed here are also the verbs ParseSeleniumVerb adds without any
        /// parameter. SetSpeed is passive but still needs an argument to be parsed.
        /// </summary>
        public static Boolean IsVerbPassive(SeleniumVerb verb)
        {
            Boolean isPassive = false;

            switch (verb)
            {
                case SeleniumVerb.AltKeyDown:
                case SeleniumVerb.AltKeyUp:

                case SeleniumVerb.ControlKeyDown:
                case SeleniumVerb.ControlKeyUp:

                case SeleniumVerb.SetSpeed:
                case SeleniumVerb.ShiftKeyDown:
                case SeleniumVerb.ShiftKeyUp:
                    isPassive = true;
                    break;
            }

            return isPassive;
        }
        
        /// <summary>
        /// Apart from Comment, each verb listed here goes through
        /// ApplySyntheticTransactionStepItemToPreviousStep in ParseSyntheticTransactionVerb when
        /// its branch's parameter and monitor conditions hold. That means it can land in the
        /// previous step while the current one is still empty.
        /// </summary>
        public static Boolean IsVerbPassive(SyntheticTransactionVerb verb)
        {
            Boolean isPassive = false;

            switch (verb)
            {
                case SyntheticTransactionVerb.Comment:
                case SyntheticTransactionVerb.ConfigOverride:
                case SyntheticTransactionVerb.DynamicStepOnNewPage:
                case SyntheticTransactionVerb.IgnoreDocComplete:
                case SyntheticTransactionVerb.IgnoreErrors:
                case SyntheticTransactionVerb.NoLog:
                case SyntheticTransactionVerb.SetNavigatePostData:
                case SyntheticTransactionVerb.SetStepName:
                    isPassive = true;
                    break;
            }

            return isPassive;
        }

        /// <summary>
        /// Parses a script in one of three formats (Selenium HTML or recorder table, parenthesized
        /// calls, or space-separated command lines) into steps. Throws on a null or empty script
        /// and when the configured step limit is exceeded.
        /// </summary>
        public static SyntheticTransaction Parse(String script, AvailableMonitorType monitorType)
        {
            if (String.IsNullOrEmpty(script))
            {
                throw new SyntheticTransactionException(WinHttpErrorCode.ERROR_WINHTTP_UNRECOGNIZED_SCHEME, "The transaction script is null or empty.");
            }

            // step is the step currently being filled, and item is the last synthetic item built.
            // Both are passed by ref, so a helper that opens a new step or builds an item changes
            // what later lines see. Exec body lines and the HTML step-name value are added to this
            // shared item.
            SyntheticTransaction transaction = new SyntheticTransaction();
            SyntheticTransactionStep step = null;
            SyntheticTransactionStepItem item = null;

            SeleniumVerb verbSelenium = SeleniumVerb.Unknown;
            SyntheticTransactionVerb verb;

            // CR and LF both split lines and empty entries are removed, so "\r\n" yields no blank
            // line. Line indexes passed on are therefore indexes into this filtered array, not
            // source line numbers.
            String[] lines = script.Split(new Char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
            String line;
            String method;
            String data;

            // Non-null while an Exec or ExecAndWait block is open; it holds the uppercased end
            // word that closes the block.
            String execEndKey = null;

            Int32 countLines = lines.Length;

            // Format detection state. firstLineExamined is cleared after the first non-skipped
            // line, and isTransactionSeleniumHtml then stays fixed for the rest of the script.
            Boolean firstLineExamined = true;
            Boolean isTransactionSeleniumHtml = false;
            // valueFromMethod is true while a parenthesized call spans several lines. The call's
            // verb and AndWait flag stay in verbSelenium and isAndWait until the call closes.
            Boolean valueFromMethod = false;
            Boolean isAndWait = false;
            // wasSeleniumVerbFromHtml marks that the previous HTML line was a step-name cell whose
            // value is still to come.
            Boolean wasSeleniumVerbFromHtml = false;
            // HTML row state, kept across lines and handed to ParseSeleniumVerbHtml by ref. It
            // covers whether a cell is still open, which cell of the verb, target, value triple
            // comes next, the base URL, and the two collected values.
            Boolean isSeleniumHtmlContinued = false;
            Int32 seleniumParamIndex = 0;
            String seleniumBaseUrl = null;
            String seleniumHtmlParam1 = null;
            String seleniumHtmlParam2 = null;

            // Collects the lines of a parenthesized call that has not closed yet; each piece ends
            // with CRLF.
            StringBuilder sbParameter = new StringBuilder();

            for (Int32 i = 0; i < countLines; i++)
            {
                String lineRecorder = null;
                // RemoveEmptyEntries has already dropped empty entries, so a line is empty here
                // only when it held nothing but whitespace.
                line = lines[i].Trim();
                // Both recorder regexes run on every line in either mode, so a recorder cell
                // inside a text script is rewritten too.
                Match matchChromeRecorder = RegexChromeRecorder.Match(line);
                Match matchIsSetStepName = RegexHasSetStepName.Match(line);
                // Blank lines are skipped unless a parenthesized call is still open outside HTML
                // mode, so a blank line inside a multi-line parameter is kept in the accumulated
                // text.
                if (line.Length == 0 && (!valueFromMethod || isTransactionSeleniumHtml))
                {
                    continue;
                }
                else if (matchChromeRecorder.Success)
                {
                    // Example: a recorder cell whose text is "id=q" becomes "<td>id=q</td>", which
                    // RegexSeleniumHtmlTdValueStart reads as a complete cell. A cell on a line
                    // that mentions setStepName becomes its lowercased text, so "setStepName"
                    // turns into the SetStepName constant compared below. lineRecorder keeps the
                    // original cell text for the value line that follows.
                    lineRecorder = matchChromeRecorder.Groups[2].Value;
                    if (matchIsSetStepName.Success)
                    {
                        line = lineRecorder.ToLower();
                    }
                    else
                        line = "<td>" + lineRecorder + "</td>";
                }
                // The format is decided once, from the first non-skipped line: if it looks like a
                // single HTML tag, every later line goes through the HTML path, even lines that
                // are not HTML.
                if (firstLineExamined)
                {
                    firstLineExamined = false;

                    Match matchSeleniumHtmlLine = RegexSeleniumHtmlLine.Match(line);
                    isTransactionSeleniumHtml = matchSeleniumHtmlLine.Success;
                }
                // In HTML mode every line is consumed here and never reaches the text parsing
                // below.
                if (isTransactionSeleniumHtml)
                {
                    // A cell that is exactly "setstepname" becomes a synthetic verb item, and the
                    // next line's cell text supplies its parameter.
                    if (line == SetStepName && !wasSeleniumVerbFromHtml) //Setstepname and !if previous wasnt setstepname
                    {
                        // The step-name line is passed with checkSelenium false. The item it
                        // builds has no parameter yet, and the SetStepName branch adds an item
                        // only when FirstParameter is set, so nothing is placed in a step until
                        // the next line.
                        ParseSyntheticTransactionVerb(transaction, ref step, ref item, line, i, monitorType, ref execEndKey, false);
                        wasSeleniumVerbFromHtml = true;
                    }
                    else if (wasSeleniumVerbFromHtml)
                    {
                        // The next line's original recorder text completes the pending step-name
                        // item. The item is then added to the current step directly, bypassing the
                        // placement rules of ParseSyntheticTransactionVerb.
                        item.Add(lineRecorder);
                        step.Add(item);

                        wasSeleniumVerbFromHtml = false;
                    }
                    else
                        ParseSeleniumVerbHtml(transaction, ref step, line, monitorType, ref seleniumBaseUrl, ref verbSelenium,
                            ref isAndWait, ref isSeleniumHtmlContinued, ref seleniumParamIndex, ref seleniumHtmlParam1, ref seleniumHtmlParam2);

                    continue;
                }

                // While a parenthesized call is still open, every line is appended to it until the
                // parentheses balance.
                if (!valueFromMethod)
                {
                    // Between an Exec line and its matching end key, lines are not parsed as
                    // commands; they are passed through as raw body lines.
                    if (String.IsNullOrEmpty(execEndKey))
                    {
                        Match matchMethod = RegexParenthesizedMethod.Match(line);
                        if (matchMethod.Success)
                        {
                            valueFromMethod = true;
                            // A parenthesized name is tried as a Selenium verb first. So a name
                            // known to both tables, such as clickAndWait, becomes the Selenium
                            // click with AndWait here, while the same name on a space-separated
                            // line is tried as the synthetic verb first.
                            method = matchMethod.Groups[1].ToString();
                            verbSelenium = ConvertToVerbSelenium(method, monitorType, out isAndWait);

                            data = matchMethod.Groups[3].ToString();
                            // ValidateSeleniumMethodEnd trims data at its closing parenthesis. If
                            // there is none, the call is assumed to continue on the next lines.
                            if (ValidateSeleniumMethodEnd(ref data))
                            {
                                valueFromMethod = false;

                                if (verbSelenium != SeleniumVerb.Unknown)
                                {
                                    // isUsingParentheses is true, so ParseSeleniumVerb splits the
                                    // argument text on top-level commas.
                                    ParseSeleniumVerb(transaction, ref step, verbSelenium, data, isAndWait, true, false, null);
                                }
                                else
                                {
                                    // A parenthesized name that is not a Selenium verb is tried as
                                    // a synthetic verb, with comma-separated arguments and the
                                    // method name put first so that parts[0] is the verb, as the
                                    // array overload expects.
                                    verb = ConvertToVerb(method, monitorType);
                                    if (verb != SyntheticTransactionVerb.Unknown)
                                    {
                                        List<String> parts = null;
                                        ParseSeleniumVerbWithMultipleParameters(data, ref parts);

                                        parts.Insert(0, method);
                                        // The full line and its index travel along, because the
                                        // Var branch re-reads the line itself rather than the
                                        // split parts.
                                        ParseSyntheticTransactionVerb(transaction, ref step, ref item, verb, parts.ToArray(), ",", line, i, monitorType, ref execEndKey);
                                    }
                                }
                            }
                            else
                            {
                                // The text is appended with a CRLF so that multi-line arguments
                                // keep their line breaks when joined later.
                                sbParameter.Append(data + "\r\n");
                            }
                        }
                        else
                        {
                            // Not a parenthesized call. checkSelenium is true, so a name that is
                            // not a synthetic verb is retried as a space-separated Selenium
                            // command.
                            ParseSyntheticTransactionVerb(transaction, ref step, ref item, line, i, monitorType, ref execEndKey, true);
                        }
                    }
                    else
                    {
                        // Inside an Exec block every line, even one that looks like a
                        // parenthesized call, is handed over as body text with checkSelenium
                        // false.
                        ParseSyntheticTransactionVerb(transaction, ref step, ref item, line, i, monitorType, ref execEndKey, false);
                    }
                }
                else
                {
                    // Accumulated lines are joined with the current line and checked again for a
                    // balanced closing parenthesis.
                    data = sbParameter.ToString() + line;
                    // Example: "type('q'," followed by "'abc')" first accumulates "'q',\r\n" and
                    // then checks "'q',\r\n'abc')". That text closes, leaving "'q',\r\n'abc'" for
                    // ParseSeleniumVerb.
                    if (ValidateSeleniumMethodEnd(ref data))
                    {
                        sbParameter.Length = 0;
                        valueFromMethod = false;

                        // Only the Selenium path is tried for a call that spanned several lines.
                        // When the name was not a Selenium verb, ParseSeleniumVerb returns at once
                        // for Unknown.
                        ParseSeleniumVerb(transaction, ref step, verbSelenium, data, isAndWait, true, false, null);
                    }
                    else
                    {
                        sbParameter.Append(line + "\r\n");
                    }
                }
            }

            // End of input with a call still open: the accumulated text is parsed as-is, without a
            // closing parenthesis.
            if (valueFromMethod && 0 < sbParameter.Length)
            {
                ParseSeleniumVerb(transaction, ref step, verbSelenium, sbParameter.ToString(), isAndWait, true, false, null);
            }
            else if (isSeleniumHtmlContinued)
            {
                // An HTML cell still open at the end of input emits the pending verb with whatever
                // values were collected so far.
                ParseSeleniumVerb(transaction, ref step, verbSelenium, seleniumHtmlParam1, isAndWait, false, true, seleniumHtmlParam2);
            }

            // Conversion happens before validation, so validation sees the converted transaction.
            transaction.ConvertToSelenium();
            transaction.Validate(monitorType);

            return transaction;
        }

        /// <summary>
        /// Returns the index of the first option whose attribute matches, or -1. A regex takes
        /// precedence over stringMatch; when both are null the result is -1. Options missing the
        /// attribute, or holding null for it, are skipped.
        /// </summary>
        private static int SearchSelectElementByRegexOrString(String optionAttributeName, List<
            Dictionary<String, String>> listSelectOptionDictionaries, SafeRegex regex = null, String stringMatch = null)
        {
            bool isRegex = false;

            if (regex != null)
            {
                isRegex = true;
            }
            else
            {
                if (stringMatch == null)
                {
                    return -1;
                }
            }

            int totalOptions = listSelectOptionDictionaries.Count;
            String optionAttributeValue;
            int indexOptionReturn = -1;

            // Options are scanned in list order, and the scan stops at the first match, so later
            // options with the same value are never reported.
            for (int i = 0; i < totalOptions; i++)
            {
                Dictionary<String, String> dictAttributesSingleOption = listSelectOptionDictionaries[i];
                if (dictAttributesSingleOption.TryGetValue(optionAttributeName, out optionAttributeValue))
                {
                    if (optionAttributeValue != null)
                    {
                        if (isRegex)
                        {
                            if (regex.Match(optionAttributeValue).Success)
                            {
                                indexOptionReturn = i;
                                break;
                            }
                        }
                        else
                        {
                            // String matching compares whole values, ordinal and case-insensitive.
                            // "Red" equals "red" but not "red " or "dark red".
                            if (String.Equals(optionAttributeValue.ToString(), stringMatch, StringComparison.OrdinalIgnoreCase))
                            {
                                indexOptionReturn = i;
                                break;
                            }
                        }
                    }
                }
            }

            return indexOptionReturn;
        }
        
        /// <summary>
        /// Resolves a Selenium option locator to an option index, or returns -1. Locators prefixed
        /// with "id=" or "value=" compare case-insensitively for equality. "index=" must be an
        /// integer within range. A "label=" locator or an unprefixed one is converted to a pattern
        /// and matched against option labels.
        /// </summary>
        public static int GetSelectIndexByOptionLocator(String data,
            Func<Object, List<Dictionary<String, String>>> getListOptionElementAttributeDictionaries,
            System.Object selectObject)
        {
            int returnIndex = -1;

            if (!String.IsNullOrEmpty(data))
            {
                // Null or empty data skips every lookup and returns -1 without calling the option
                // list callback.
                var match = RegexOptionLocator.Match(data);

                if (match != null && match.Success)
                {
                    String attribute = match.Groups[1].ToString().ToLowerInvariant();
                    String pattern = match.Groups[2].ToString().Trim();

                    switch (attribute)
                    {
                        // An empty prefix and "label" fall out of the switch to the pattern search
                        // below; the other prefixes return from inside it.
                        case "":
                        case "label":
                            break;
                            
                        case "id":
                            returnIndex = SearchSelectElementByRegexOrString("id", getListOptionElementAttributeDictionaries(selectObject), null, pattern);
                            return returnIndex;

                        case "value":
                            returnIndex = SearchSelectElementByRegexOrString("value", getListOptionElementAttributeDictionaries(selectObject), null, pattern);
                            // The option list callback may be invoked more than once per call;
                            // only the branches with an attribute prefix return early.
                            return returnIndex;

                        // Example with three options: "index=1" returns 1, while "index=3",
                        // "index=-1" and "index=x" all return -1.
                        case "index":
                            int indexFromParameter;

                            if (Int32.TryParse(pattern, out indexFromParameter) &&
                                indexFromParameter > -1 &&
                                indexFromParameter < getListOptionElementAttributeDictionaries(selectObject).Count)
                            {
                                returnIndex = indexFromParameter;
                            }
                            return returnIndex;
                    }

                    // With no prefix, the whole original data becomes the pattern, including any
                    // leading "=" that the regex consumed.
                    if (attribute != "label")
                    {
                        // Example: for "label=Red " the pattern is "Red", taken from the trimmed
                        // group 2. An unprefixed "Red " stays "Red " with its trailing space,
                        // because the untrimmed data is used.
                        pattern = data;
                    }

                    SafeRegex regex;
                    // SeleniumUtility builds the regex from the pattern. If it hands back null,
                    // the label search has neither a regex nor a string and returns -1.
                    SeleniumUtility.GetRegularExpressionFromPattern(pattern, out regex);

                    returnIndex = SearchSelectElementByRegexOrString("label", getListOptionElementAttributeDictionaries(selectObject), regex);
                }
            }

            return returnIndex;
        }

        /// <summary>
        /// Produces a "// Step - N" line that RegexCommentStepNumber recognises after the "//" is
        /// stripped, so a parsed comment of this form starts a new step.
        /// </summary>
        internal static String GetCommentStepNumber(Int32 step)
        {
            //Trailing "\r\n" are important
            return String.Format(CultureInfo.InvariantCulture, FormatCommentStepNumber, step);
        }

        #region Configuration Methods

        /// <summary>
        /// Each handler casts sender to the ConfigParameter it was attached to in AddParameters and
        /// copies that parameter's current value into the cached field. No range check is applied
        /// here.
        /// </summary>
        static void param_OnSetValueMaxTestTimeSecBrowser(Object sender, EventArgs e)
        {
            _maxTestTimeSecBrowser = ((ConfigParameter)sender).ValueInt;
        }

        static void param_OnSetValueMaxTestTimeSecEmulated(Object sender, EventArgs e)
        {
            _maxTestTimeSecEmulated = ((ConfigParameter)sender).ValueInt;
        }

        static void param_OnSetValueMaxSteps(Object sender, EventArgs e)
        {
            _maxSteps = ((ConfigParameter)sender).ValueInt;
        }

        static void param_OnSetValueDefaultWaitSleepMSec(Object sender, EventArgs e)
        {
            _defaultWaitSleepMSec = ((ConfigParameter)sender).ValueInt;
        }

        static void param_OnSetValueDefaultWaitSleepMSecImplicit(Object sender, EventArgs e)
        {
            _defaultWaitSleepMSecImplicit = ((ConfigParameter)sender).ValueInt;
        }

        static void param_OnSetValueStandardizeTransaction(Object sender, EventArgs e)
        {
            _standardizeTransaction = ((ConfigParameter)sender).ValueBool;
        }

        #endregion

        /// <summary>
        /// Trims data and cuts it at the parenthesis that balances an implied opening one. Example:
        /// "'a', 'b')" becomes "'a', 'b'". Returns false for empty input or when no balancing end
        /// is found; data is still trimmed in that case.
        /// </summary>
        static Boolean ValidateSeleniumMethodEnd(ref String data)
        {
            if (String.IsNullOrEmpty(data))
            {
                return false;
            }

            data = data.Trim();

            Int32 start = 0;
            Int32 end;
            // start is passed by ref from 0, and end receives the position used as the cut length.
            // The matching rules belong to StringUtility.FindEndOfString.
            Boolean goodEnd = StringUtility.FindEndOfString(data, '(', ')', ref start, out end);

            if (goodEnd)
            {
                data = data.Substring(0, end);
            }

            return goodEnd;
        }

        /// <summary>
        /// A state machine fed one HTML line at a time. The first line it receives must carry the
        /// selenium.base link; until the base URL is found, every line is consumed looking for it.
        /// After that, cells are collected in the order verb, target, value, and each complete
        /// triple is emitted.
        /// </summary>
        static void ParseSeleniumVerbHtml(SyntheticTransaction transaction, ref SyntheticTransactionStep step, String line, AvailableMonitorType monitorType, ref String seleniumBaseUrl,
            ref SeleniumVerb verbSelenium, ref Boolean isAndWait, ref Boolean isHtmlContinued, ref Int32 seleniumParamIndex, ref String param1, ref String param2)
        {
            Match matchMethod;

            // While the base URL is unknown, a line is tested only for the selenium.base link.
            // Even the line that carries the link is not read for cells.
            if (seleniumBaseUrl == null)
            {
                matchMethod = RegexSeleniumHtmlBase.Match(line);
                if (matchMethod.Success)
                {
                    seleniumBaseUrl = matchMethod.Groups[1].ToString();
                }

                return;
            }

            if (!isHtmlContinued)
            {
                // Lines that do not start a cell, such as <tr> or </table>, fail this match and
                // leave all state unchanged.
                matchMethod = RegexSeleniumHtmlTdValueStart.Match(line);
                if (matchMethod.Success)
                {
                    // A cell with no text after its value has no closing tag on this line, so the
                    // value continues on following lines until "</td>".
                    isHtmlContinued = (matchMethod.Groups[2].Length == 0);
                    
                    // Example: the rows "<td>type</td>", "<td>id=q</td>", "<td>hello</td>" set the
                    // verb to Type, param1 to "id=q" and param2 to "hello". The index then reaches
                    // 3 and the command is emitted.
                    switch (seleniumParamIndex)
                    {
                        case 0:
                            Boolean verbIsAndWait;
                            // The verb cell is parsed like a command name, so "clickAndWait" gives
                            // Click with isAndWait true. The monitor-type filter also applies, and
                            // a rejected verb comes back as Unknown.
                            verbSelenium = ConvertToVerbSelenium(matchMethod.Groups[1].ToString(), monitorType, out verbIsAndWait);
                            isAndWait = verbIsAndWait;

                            // A cell holding an unknown verb does not advance the state, so the
                            // next cell is tried as a verb again.
                            if (verbSelenium != SeleniumVerb.Unknown)
                            {
                                seleniumParamIndex++;
                            }
                            break;

                        case 1:
                            // HtmlDecode turns entities back into characters, so "a &amp; b" is
                            // stored as "a & b".
                            param1 = HttpUtility.HtmlDecode(matchMethod.Groups[1].ToString());
                            if (!isHtmlContinued)
                            {
                                seleniumParamIndex++;
                            }
                            break;

                        // An unclosed third cell leaves the index at 2 so that its continuation
                        // lines are appended to param2.
                        case 2:
                            param2 = HttpUtility.HtmlDecode(matchMethod.Groups[1].ToString());
                            if (!isHtmlContinued)
                            {
                                seleniumParamIndex++;
                            }
                            break;
                    }
                }
            }
            else
            {
                // Example: "<td>line one", "line two" and "end</td>" in the target cell give
                // param1 "line one\r\nline two\r\nend". The index moves on only at the closing
                // line.
                matchMethod = RegexSeleniumHtmlTdValueEnd.Match(line);
                if (matchMethod.Success)
                {
                    isHtmlContinued = false;
                    switch (seleniumParamIndex)
                    {
                        case 1:
                            param1 = param1 + "\r\n" + HttpUtility.HtmlDecode(matchMethod.Groups[1].ToString());
                            seleniumParamIndex++;
                            break;

                        case 2:
                            param2 = param2 + "\r\n" + HttpUtility.HtmlDecode(matchMethod.Groups[1].ToString());
                            seleniumParamIndex++;
                            break;
                    }
                }
                else
                {
                    switch (seleniumParamIndex)
                    {
                        case 1:
                            param1 = param1 + "\r\n" + HttpUtility.HtmlDecode(line);
                            break;

                        case 2:
                            param2 = param2 + "\r\n" + HttpUtility.HtmlDecode(line);
                            break;
                    }
                }
            }

            if (3 == seleniumParamIndex)
            {
                // Open targets starting with "/" are resolved against the base URL from the
                // selenium.base link.
                if (verbSelenium == SeleniumVerb.Open && !String.IsNullOrEmpty(param1) && param1.IndexOf('/') == 0)
                {
                    param1 = UrlUtility.ConvertRelativeToAbsoluteUrl(seleniumBaseUrl, param1);
                }

                // HTML rows are passed with isHtml true and the value cell as secondParameter.
                // Two-parameter verbs therefore take their value from that cell rather than by
                // splitting the target text.
                ParseSeleniumVerb(transaction, ref step, verbSelenium, param1, isAndWait, false, true, param2);

                // Resetting the index and both values readies the state for the next row's verb
                // cell.
                seleniumParamIndex = 0;
                param1 = null;
                param2 = null;
            }
        }

        /// <summary>
        /// Builds a step item from a Selenium verb and its raw argument text. The argument is split
        /// differently for parenthesized calls, HTML cells (with a separate second parameter) and
        /// space-separated lines. Input with missing required parameters is dropped without adding
        /// an item.
        /// </summary>
        static void ParseSeleniumVerb(SyntheticTransaction transaction, ref SyntheticTransactionStep step, SeleniumVerb verb, String data, Boolean isAndWait, Boolean isUsingParentheses, Boolean isHtml, String secondParameter)
        {
            if (verb == SeleniumVerb.Unknown)
            {
                return;
            }

            // Data is trimmed once here, and every later branch tests the trimmed text, so
            // whitespace-only data counts as empty.
            if (data != null)
            {
                data = data.Trim();
            }

            SyntheticTransactionStepItem item = null;
            List<String> parts = null;

            switch (verb)
            {
                case SeleniumVerb.AltKeyDown:
                case SeleniumVerb.AltKeyUp:
                case SeleniumVerb.ControlKeyDown:
                case SeleniumVerb.ControlKeyUp:
                case SeleniumVerb.ShiftKeyDown:
                case SeleniumVerb.ShiftKeyUp:
                    // The modifier-key verbs take no parameters and are added whether or not data
                    // is present; any data is ignored.
                    item = AddSyntheticTransactionStepItem(transaction, ref step, verb, isAndWait);
                    break;

                case SeleniumVerb.AssertChecked:
                case SeleniumVerb.AssertElementPresent:
                case SeleniumVerb.AssertElementNotPresent:
                case SeleniumVerb.AssertNotChecked:
                case SeleniumVerb.AssertNotVisible:
                case SeleniumVerb.AssertVisible:
             
                case SeleniumVerb.Check:
                case SeleniumVerb.Click:
                case SeleniumVerb.ClickMouse:
                case SeleniumVerb.DoubleClick:
                case SeleniumVerb.Focus:
                case SeleniumVerb.MouseDown:
                case SeleniumVerb.MouseDownRight:
                case SeleniumVerb.MouseMove:
                case SeleniumVerb.MouseOut:
                case SeleniumVerb.MouseOver:
                case SeleniumVerb.MouseUp:
                case SeleniumVerb.MouseUpRight:
                case SeleniumVerb.RemoveAllSelections:
                case SeleniumVerb.Uncheck:

                case SeleniumVerb.VerifyChecked:
                case SeleniumVerb.VerifyElementPresent:
                case SeleniumVerb.VerifyElementNotPresent:
                case SeleniumVerb.VerifyNotChecked:
                case SeleniumVerb.VerifyNotVisible:
                case SeleniumVerb.VerifyVisible:

                case SeleniumVerb.WaitForChecked:
                case SeleniumVerb.WaitForElementPresent:
                case SeleniumVerb.WaitForElementNotPresent:
                case SeleniumVerb.WaitForNotChecked:
                case SeleniumVerb.WaitForNotVisible:
                case SeleniumVerb.WaitForVisible:
                    // Locator verbs need non-empty data. Without it the switch breaks, no item is
                    // created and the transaction is left unchanged.
                    if (String.IsNullOrEmpty(data))
                    {
                        break;
                    }

                    String param1 = null;
                    String param2 = null;
                    if (isUsingParentheses)
                    {
                        ParseSeleniumVerbWithMultipleParameters(data, ref parts);
                        // The parenthesized split always yields at least one part here, because
                        // data is non-empty and trimmed; a data value made only of commas would
                        // yield none.
                        param1 = parts[0];
                        if (parts.Count >= 2)
                        {
                            param2 = parts[1]; //speed parameter
                        }
                    }
                    else
                    {
                        // In HTML and text modes the whole data is one locator. For a
                        // space-separated line secondParameter is null, so a wait time for these
                        // verbs can only come from the parenthesized or HTML forms.
                        param1 = StringUtility.UnescapeViaBackslash(data, '"', '\'');
                        param2 = secondParameter;
                    }

                    if (String.IsNullOrEmpty(param1))
                    {
                        break;
                    }

                    item = AddSyntheticTransactionStepItem(transaction, ref step, verb, isAndWait);
                    // The last two arguments sit where the XPath and search-pattern flags are
                    // passed for second parameters further down. A locator is therefore marked
                    // XPath-capable and not a pattern.
                    item.Add(param1, true, true, false);
                    switch (verb)
                    {
                        case SeleniumVerb.WaitForChecked:
                        case SeleniumVerb.WaitForElementPresent:
                        case SeleniumVerb.WaitForElementNotPresent:
                        case SeleniumVerb.WaitForNotChecked:
                        case SeleniumVerb.WaitForNotVisible:
                        case SeleniumVerb.WaitForVisible:
                            // Only the WaitFor verbs of this group pass their second value on as a
                            // wait time; for the others, a second value is read and not used.
                            AddWaitVerbSleepParameter(item, param2);
                            break;
                    }

                    break;
                    
                case SeleniumVerb.Open:
                    if (String.IsNullOrEmpty(data))
                    {
                        break;
                    }

                    param2 = null;
                    if (isUsingParentheses)
                    {
                        // An unquoted Open URL is split only on ", " (comma followed by a space),
                        // so a URL containing bare commas stays intact.
                        switch (data[0])
                        {
                            // Example: "open('/a,b', 5000)" splits into two parts, with the comma
                            // inside the quotes staying in the first part.
                            case '"':
                            case '\'':
                                ParseSeleniumVerbWithMultipleParameters(data, ref parts);
                                param1 = parts[0];
                                if (parts.Count >= 2)
                                {
                                    param2 = parts[1];
                                }
                                break;

                            default:
                                // Example: "/search?ids=1,2" stays whole because it has no comma
                                // followed by a space, while "/home, 3" splits into "/home" and
                                // "3".
                                if (data.Contains(", "))
                                {
                                    ParseSeleniumVerbWithMultipleParameters(data, ref parts);
                                    param1 = parts[0];
                                    if (parts.Count >= 2)
                                    {
                                        param2 = parts[1];
                                    }
                                }
                                else
                                {
                                    param1 = data;
                                }
                                break;
                        }
                    }
                    else
                    {
                        // In HTML and text modes only one parameter is kept, so the value cell of
                        // an HTML open row is not used.
                        param1 = StringUtility.UnescapeViaBackslash(data, '"', '\'');
                    }

                    item = AddSyntheticTransactionStepItem(transaction, ref step, verb, isAndWait);
                    // The URL and any second value are added with both flags clear, unlike locator
                    // parameters.
                    item.Add(param1, true, false, false);
                    
                    if (!String.IsNullOrEmpty(param2))
                    {
                        item.Add(param2, true, false, false);
                    }

                    break;

                // The argument is taken whole after unescaping; it is not split on commas.
                case SeleniumVerb.Pause:
                case SeleniumVerb.SetSpeed:
                case SeleniumVerb.RunScript:
                    if (String.IsNullOrEmpty(data))
                    {
                        break;
                    }
                    item = AddSyntheticTransactionStepItem(transaction, ref step, verb, isAndWait);
                    data = StringUtility.UnescapeViaBackslash(data, '"', '\'');
                    item.Add(data, true, false, false);
                    break;

                case SeleniumVerb.AssertBodyText:
                case SeleniumVerb.AssertHtmlSource:
                case SeleniumVerb.AssertLocation:
                case SeleniumVerb.AssertNotBodyText:
                case SeleniumVerb.AssertNotHtmlSource:
                case SeleniumVerb.AssertNotLocation:
                case SeleniumVerb.AssertNotTitle:
                case SeleniumVerb.AssertTextPresent:
                case SeleniumVerb.AssertTextNotPresent:
                case SeleniumVerb.AssertTitle:

                case SeleniumVerb.VerifyBodyText:
                case SeleniumVerb.VerifyHtmlSource:
                case SeleniumVerb.VerifyLocation:
                case SeleniumVerb.VerifyNotBodyText:
                case SeleniumVerb.VerifyNotHtmlSource:
                case SeleniumVerb.VerifyNotLocation:
                case SeleniumVerb.VerifyNotTitle:
                case SeleniumVerb.VerifyTextPresent:
                case SeleniumVerb.VerifyTextNotPresent:
                case SeleniumVerb.VerifyTitle:

                case SeleniumVerb.WaitForBodyText:
                case SeleniumVerb.WaitForHtmlSource:
                case SeleniumVerb.WaitForLocation:
                case SeleniumVerb.WaitForNotBodyText:
                case SeleniumVerb.WaitForNotHtmlSource:
                case SeleniumVerb.WaitForNotLocation:
                case SeleniumVerb.WaitForNotTitle:
                case SeleniumVerb.WaitForTextPresent:
                case SeleniumVerb.WaitForTextNotPresent:
                case SeleniumVerb.WaitForTitle:
                    if (String.IsNullOrEmpty(data))
                    {
                        break;
                    }

                    param1 = null;
                    param2 = null;
                    if (isUsingParentheses)
                    {
                        ParseSeleniumVerbWithMultipleParameters(data, ref parts);
                        param1 = parts[0];
                        if (parts.Count >= 2)
                        {
                            param2 = parts[1]; //speed parameter
                        }
                    }
                    else
                    {
                        param1 = StringUtility.UnescapeViaBackslash(data, '"', '\'');
                        param2 = secondParameter;
                    }

                    if (String.IsNullOrEmpty(param1))
                    {
                        break;
                    }

                    item = AddSyntheticTransactionStepItem(transaction, ref step, verb, isAndWait);
                    // Text verbs add their argument with the search-pattern flag set and the XPath
                    // flag clear, the reverse of locator verbs.
                    item.Add(param1, true, false, true);
                    switch (verb)
                    {
                        case SeleniumVerb.WaitForBodyText:
                        case SeleniumVerb.WaitForHtmlSource:
                        case SeleniumVerb.WaitForLocation:
                        case SeleniumVerb.WaitForNotBodyText:
                        case SeleniumVerb.WaitForNotHtmlSource:
                        case SeleniumVerb.WaitForNotLocation:
                        case SeleniumVerb.WaitForNotTitle:
                        case SeleniumVerb.WaitForTextPresent:
                        case SeleniumVerb.WaitForTextNotPresent:
                        case SeleniumVerb.WaitForTitle:
                            AddWaitVerbSleepParameter(item, param2);
                            break;
                    }

                    break;

                case SeleniumVerb.AddSelection:
                case SeleniumVerb.AssertNotSelectedId:
                case SeleniumVerb.AssertNotSelectedIndex:
                case SeleniumVerb.AssertNotSelectedLabel:
                case SeleniumVerb.AssertNotSelectedValue:
                case SeleniumVerb.AssertNotText:
                case SeleniumVerb.AssertNotValue:
                case SeleniumVerb.AssertSelectedId:
                case SeleniumVerb.AssertSelectedIndex:
                case SeleniumVerb.AssertSelectedLabel:
                case SeleniumVerb.AssertSelectedValue:
                case SeleniumVerb.AssertText:
                case SeleniumVerb.AssertValue:
                case SeleniumVerb.ClickAt:
                case SeleniumVerb.ClickMouseAt:
                case SeleniumVerb.DoubleClickAt:
                case SeleniumVerb.DragAndDrop:
                case SeleniumVerb.DragAndDropToObject:
                case SeleniumVerb.FireEvent:

                case SeleniumVerb.KeyDown:
                case SeleniumVerb.KeyPress:
                case SeleniumVerb.KeyUp:
                case SeleniumVerb.MouseDownAt:
                case SeleniumVerb.MouseDownRightAt:
                case SeleniumVerb.MouseMoveAt:
                case SeleniumVerb.MouseUpAt:
                case SeleniumVerb.MouseUpRightAt:
                case SeleniumVerb.RemoveSelection:
                case SeleniumVerb.Select:
                case SeleniumVerb.Type:
                case SeleniumVerb.TypeKeys:
                case SeleniumVerb.VerifyNotSelectedId:
                case SeleniumVerb.VerifyNotSelectedIndex:
                case SeleniumVerb.VerifyNotSelectedLabel:
                case SeleniumVerb.VerifyNotSelectedValue:
                case SeleniumVerb.VerifyNotText:
                case SeleniumVerb.VerifyNotValue:
                case SeleniumVerb.VerifySelectedId:
                case SeleniumVerb.VerifySelectedIndex:
                case SeleniumVerb.VerifySelectedLabel:
                case SeleniumVerb.VerifySelectedValue:
                case SeleniumVerb.VerifyText:
                case SeleniumVerb.VerifyValue:
                case SeleniumVerb.WaitForNotSelectedId:
                case SeleniumVerb.WaitForNotSelectedIndex:
                case SeleniumVerb.WaitForNotSelectedLabel:
                case SeleniumVerb.WaitForNotSelectedValue:
                case SeleniumVerb.WaitForNotText:
                case SeleniumVerb.WaitForNotValue:
                case SeleniumVerb.WaitForSelectedId:
                case SeleniumVerb.WaitForSelectedIndex:
                case SeleniumVerb.WaitForSelectedLabel:
                case SeleniumVerb.WaitForSelectedValue:
                case SeleniumVerb.WaitForText:
                case SeleniumVerb.WaitForValue:
                    // These verbs need both a locator and a value. In the parenthesized form,
                    // fewer than two parts leave both null, and the missing-parameter check below
                    // drops the command.
                    if (String.IsNullOrEmpty(data))
                    {
                        break;
                    }

                    param1 = null;
                    param2 = null;
                    String param3 = null;
                    if (isUsingParentheses)
                    {
                        ParseSeleniumVerbWithMultipleParameters(data, ref parts);
                        if (parts.Count >= 2)
                        {
                            param1 = parts[0];
                            param2 = SeleniumUtility.EscapeAttributeValue(parts[1]);
                            if (parts.Count >= 3)
                            {
                                param3 = parts[2]; //speed parameter
                            }
                        }
                    }
                    else if (isHtml)
                    {
                        param1 = data;
                        param2 = SeleniumUtility.EscapeAttributeValue(secondParameter);
                    }
                    else
                    {
                        // For space-separated lines, the first token is the locator and the
                        // remaining tokens are rejoined into the value, with commas escaped so
                        // that a later comma split keeps them.
                        String[] sa = StringUtility.Split(data, ' ', '"', '\'', false, true);
                        // Example: data "id=q hello world" splits into three tokens, giving
                        // locator "id=q" and value "hello world" with any commas escaped. With
                        // exactly two tokens the value is taken as-is, without escaping.
                        if (2 <= sa.Length)
                        {
                            param1 = sa[0].Trim();

                            if (2 == sa.Length)
                            {
                                param2 = sa[1].Trim();
                            }
                            else
                            {
                                param2 = StringUtility.EscapeViaBackslash(String.Join(" ", sa, 1, sa.Length - 1), ',', '\'');
                            }
                        }
                    }

                    if (String.IsNullOrEmpty(param1) || String.IsNullOrEmpty(param2))
                    {
                        break;
                    }

                    item = AddSyntheticTransactionStepItem(transaction, ref step, verb, isAndWait);
                    item.Add(param1, true, true, false);
                    // The second parameter's flags come from the verb: XPath only for
                    // DragAndDropToObject, and search pattern for the assert, verify and waitFor
                    // checks on text, values and selections.
                    item.Add(param2, true, DoesSeleniumVerbSecondParameterUseXPath(verb), DoesSeleniumVerbSecondParameterUseSearchPattern(verb));
                    switch (verb)
                    {
                        case SeleniumVerb.WaitForNotSelectedId:
                        case SeleniumVerb.WaitForNotSelectedIndex:
                        case SeleniumVerb.WaitForNotSelectedLabel:
                        case SeleniumVerb.WaitForNotSelectedValue:
                        case SeleniumVerb.WaitForNotText:
                        case SeleniumVerb.WaitForNotValue:
                        case SeleniumVerb.WaitForSelectedId:
                        case SeleniumVerb.WaitForSelectedIndex:
                        case SeleniumVerb.WaitForSelectedLabel:
                        case SeleniumVerb.WaitForSelectedValue:
                        case SeleniumVerb.WaitForText:
                        case SeleniumVerb.WaitForValue:
                            // Only the parenthesized form can supply param3, so HTML and text rows
                            // of these verbs never carry an explicit wait time.
                            AddWaitVerbSleepParameter(item, param3);
                            break;
                    }

                    break;

                // Submit creates its item even with no argument, unlike the other verbs.
                case SeleniumVerb.Submit:
                    item = AddSyntheticTransactionStepItem(transaction, ref step, verb, isAndWait);
                    if (String.IsNullOrEmpty(data))
                    {
                        break;
                    }
                    data = StringUtility.UnescapeViaBackslash(data, '"', '\'');
                    item.Add(data, true, true, false);
                    break;

                case SeleniumVerb.AddScript:
                    if (!String.IsNullOrEmpty(data))
                    {
                        param1 = null;
                        param2 = null;
                        if (isUsingParentheses)
                        {
                            // The split is at the last comma, so commas inside the script body
                            // stay in the first parameter; a comma at either end does not split.
                            Int32 index = data.LastIndexOf(',');
                            // Example: "var a = 1, b = 2;, s1" splits at the last comma into "var
                            // a = 1, b = 2;" and "s1". "x," has its comma at the end, so the whole
                            // text becomes the first parameter.
                            if (0 < index && index < data.Length - 1)
                            {
                                param1 = StringUtility.UnescapeViaBackslash(data.Substring(0, index).Trim(), '"', '\'');
                                param2 = StringUtility.UnescapeViaBackslash(data.Substring(index + 1).Trim(), '"', '\'');
                            }
                            else
                            {
                                param1 = StringUtility.UnescapeViaBackslash(data.Trim(), '"', '\'');
                            }
                        }
                        else if (isHtml)
                        {
                            param1 = data;
                            param2 = secondParameter;
                        }
                        else
                        {
                            String[] sa = StringUtility.Split(data, ' ', '"', '\'', false, true);
                            if (1 <= sa.Length)
                            {
                                if (2 == sa.Length)
                                {
                                    param1 = sa[0].Trim();
                                    param2 = sa[1].Trim();
                                }
                                else if (1 == sa.Length)
                                {
                                    param1 = sa[0].Trim();
                                }
                                else
                                {
                                    // Example: tokens "a", "b", "c" give param1 "a b" with commas
                                    // escaped and param2 "c". A single token gives param1 only.
                                    param1 = StringUtility.EscapeViaBackslash(String.Join(" ", sa, 0, sa.Length - 1), ',', '\'');
                                    param2 = sa[sa.Length - 1].Trim();
                                }
                            }
                        }

                        // No item is created when the script text is empty after parsing; the
                        // second parameter is optional.
                        if (!String.IsNullOrEmpty(param1))
                        {
                            item = AddSyntheticTransactionStepItem(transaction, ref step, verb, isAndWait);
                            item.Add(param1, true, false, false);
                            if (!String.IsNullOrEmpty(param2))
                            {
                                item.Add(param2, true, false, false);
                            }
                        }
                    }

                    break;
            }
        }

        /// <summary>
        /// Adds an explicit wait time only when it parses as an integer within the wait limits and
        /// differs from the current default. Example: with the default 20000, a value of 5000 is
        /// added, while 20000 or 500 are omitted.
        /// </summary>
        static void AddWaitVerbSleepParameter(SyntheticTransactionStepItem item, String value)
        {
            Int32 msec;
            // The comparison uses the default in effect at parse time. The same script can
            // therefore yield an item with or without the explicit value, depending on
            // configuration.
            if (!String.IsNullOrEmpty(value) && Int32.TryParse(value, out msec) &&
                msec >= ParameterDefaultWaitSleepMSecLimits.MinInt &&
                msec <= ParameterDefaultWaitSleepMSecLimits.MaxInt &&
                msec != DefaultWaitSleepMSec)
            {
                item.Add(msec.ToString(CultureInfo.InvariantCulture), true, false, false);
            }
        }

        /// <summary>
        /// Only DragAndDropToObject's second parameter is flagged as XPath; every other verb
        /// returns false.
        /// </summary>
        static Boolean DoesSeleniumVerbSecondParameterUseXPath(SeleniumVerb verb)
        {
            Boolean xPath = false;

            switch (verb)
            {
                case SeleniumVerb.DragAndDropToObject:
                    xPath = true;
                    break;
            }

            return xPath;
        }
        
        public static Boolean DoesSeleniumVerbSecondParameterUseSearchPattern(SeleniumVerb verb)
        {
            Boolean doesUsePattern = false;

            switch (verb)
            {
                case SeleniumVerb.AssertNotSelectedId:
                case SeleniumVerb.AssertNotSelectedIndex:
                case SeleniumVerb.AssertNotSelectedLabel:
                case SeleniumVerb.AssertNotSelectedValue:
                case SeleniumVerb.AssertNotText:
                case SeleniumVerb.AssertNotValue:
                case SeleniumVerb.AssertSelectedId:
                case SeleniumVerb.AssertSelectedIndex:
                case SeleniumVerb.AssertSelectedLabel:
                case SeleniumVerb.AssertSelectedValue:
                case SeleniumVerb.AssertText:
                case SeleniumVerb.AssertValue:

                case SeleniumVerb.VerifyNotSelectedId:
                case SeleniumVerb.VerifyNotSelectedIndex:
                case SeleniumVerb.VerifyNotSelectedLabel:
                case SeleniumVerb.VerifyNotSelectedValue:
                case SeleniumVerb.VerifyNotText:
                case SeleniumVerb.VerifyNotValue:
                case SeleniumVerb.VerifySelectedId:
                case SeleniumVerb.VerifySelectedIndex:
                case SeleniumVerb.VerifySelectedLabel:
                case SeleniumVerb.VerifySelectedValue:
                case SeleniumVerb.VerifyText:
                case SeleniumVerb.VerifyValue:

                case SeleniumVerb.WaitForNotSelectedId:
                case SeleniumVerb.WaitForNotSelectedIndex:
                case SeleniumVerb.WaitForNotSelectedLabel:
                case SeleniumVerb.WaitForNotSelectedValue:
                case SeleniumVerb.WaitForNotText:
                case SeleniumVerb.WaitForNotValue:
                case SeleniumVerb.WaitForSelectedId:
                case SeleniumVerb.WaitForSelectedIndex:
                case SeleniumVerb.WaitForSelectedLabel:
                case SeleniumVerb.WaitForSelectedValue:
                case SeleniumVerb.WaitForText:
                case SeleniumVerb.WaitForValue:
                    doesUsePattern = true;
                    break;
                // These cases break without setting the flag, so they return false exactly as
                // unlisted verbs do.
                case SeleniumVerb.AssertNotTitle:
                case SeleniumVerb.AssertNotVisible:
                case SeleniumVerb.AssertTextPresent:
                case SeleniumVerb.AssertTextNotPresent:
                case SeleniumVerb.AssertTitle:
                case SeleniumVerb.VerifyNotTitle:
                case SeleniumVerb.VerifyNotVisible:
                case SeleniumVerb.VerifyTextPresent:
                case SeleniumVerb.VerifyTextNotPresent:
                case SeleniumVerb.VerifyTitle:
                case SeleniumVerb.VerifyVisible:
                case SeleniumVerb.WaitForBodyText:
                case SeleniumVerb.WaitForChecked:
                case SeleniumVerb.WaitForElementPresent:
                case SeleniumVerb.WaitForElementNotPresent:
                case SeleniumVerb.WaitForHtmlSource:
                case SeleniumVerb.WaitForLocation:
                case SeleniumVerb.WaitForNotBodyText:
                case SeleniumVerb.WaitForNotChecked:
                case SeleniumVerb.WaitForNotHtmlSource:
                case SeleniumVerb.WaitForNotLocation:
                case SeleniumVerb.WaitForNotTitle:
                case SeleniumVerb.WaitForNotVisible:
                case SeleniumVerb.WaitForTextPresent:
                case SeleniumVerb.WaitForTextNotPresent:
                case SeleniumVerb.WaitForTitle:
                    break;
            }

            return doesUsePattern;
        }

        /// <summary>
        /// Only the four header checks treat their second parameter as a search pattern; every
        /// other synthetic verb returns false.
        /// </summary>
        public static Boolean DoesSyntheticTransactionVerbSecondParameterUseSearchPattern(SyntheticTransactionVerb verb)
        {
            Boolean doesUsePattern = false;

            switch (verb)
            {
                case SyntheticTransactionVerb.AssertHttpResponseHeader:
                case SyntheticTransactionVerb.AssertNotHttpResponseHeader:
                case SyntheticTransactionVerb.VerifyHttpResponseHeader:
                case SyntheticTransactionVerb.VerifyNotHttpResponseHeader:
                    doesUsePattern = true;
                    break;
            }

            return doesUsePattern;
        }

        /// <summary>
        /// Splits an argument list on top-level commas, meaning commas outside quotes and outside
        /// parentheses, then trims and unescapes each part. Example: 'a, "b,c", f(1,2)' gives a,
        /// b,c and f(1,2). Empty pieces between adjacent commas are dropped.
        /// </summary>
        static void ParseSeleniumVerbWithMultipleParameters(String data, ref List<String> listParts)
        {
            Int32 count = data.Length;

            Char charCurrent;

            // delimiter remembers which quote character opened the current quotation, so the other
            // kind is literal inside it. For example, in "it's" the apostrophe closes nothing.
            Char delimiter = '\0';
            Int32 delimiterCount = 0;

            StringBuilder sb = new StringBuilder();

            Boolean hasEscape = false;

            Boolean isWithinQuotation = false;

            // A supplied list is cleared and refilled, and a null one is replaced. Callers can
            // therefore pass null and receive a new list through ref.
            if (listParts == null)
            {
                listParts = new List<String>();
            }
            else
            {
                listParts.Clear();
            }

            for (Int32 i = 0; i < count; i++)
            {
                charCurrent = data[i];
                switch (charCurrent)
                {
                    case ',':
                        if (hasEscape)
                        {
                            hasEscape = false;
                            // A backslash that does not escape a quote is written back, so regex
                            // escapes such as "\," or "\(" survive into the part.
                            sb.Append('\\');
                        }

                        if (!isWithinQuotation && delimiterCount == 0)
                        {
                            if (0 < sb.Length)
                            {
                                listParts.Add(sb.ToString());
                                sb.Length = 0;
                            }
                        }
                        else
                        {
                            sb.Append(charCurrent);
                        }
                        continue;

                    case '(':
                        if (hasEscape)
                        {
                            hasEscape = false;
                            sb.Append('\\');
                        }
                        // Parenthesis depth is counted inside quotes as well as outside. A comma
                        // splits only while the depth is exactly zero and no quotation is open.
                        delimiterCount++;
                        sb.Append(charCurrent);
                        continue;

                    case ')':
                        if (hasEscape)
                        {
                            hasEscape = false;
                            sb.Append('\\');
                        }
                        delimiterCount--;
                        sb.Append(charCurrent);
                        continue;

                    case '\\':
                        // Two backslashes in a row produce one literal backslash.
                        hasEscape = !hasEscape;
                        if (hasEscape)
                        {
                            continue;
                        }
                        else
                        {
                            sb.Append(charCurrent);
                        }
                        continue;

                    case '"':
                    case '\'':
                        // An escaped quote is appended without its backslash and neither opens nor
                        // closes a quotation. Example: 'it\'s' keeps its outer quotes as
                        // delimiters, and the buffer holds 'it's'.
                        if (!hasEscape)
                        {
                            if (!isWithinQuotation)
                            {
                                isWithinQuotation = true;
                                delimiter = charCurrent;
                            }
                            else if (charCurrent.Equals(delimiter))
                            {
                                isWithinQuotation = false;
                            }
                        }
                        else
                        {
                            hasEscape = false;
                        }
                        sb.Append(charCurrent);
                        continue;

                    case '*':
                    case '+':
                        if (hasEscape)
                        {
                            hasEscape = false;
                            sb.Append('\\');
                        }
                        sb.Append(charCurrent);
                        continue;
                }

                // For any other character a pending backslash is written back first, so "\d" stays
                // "\d" in the part.
                if (hasEscape)
                {
                    hasEscape = false;
                    sb.Append('\\');
                }

                sb.Append(charCurrent);
            }

            if (0 < sb.Length)
            {
                listParts.Add(sb.ToString());
            }

            // Each part is then trimmed and passed through UnescapeViaBackslash for both quote
            // characters.
            Int32 countParts = listParts.Count;
            for (Int32 i = 0; i < countParts; i++)
            {
                String part = StringUtility.UnescapeViaBackslash(listParts[i].Trim(), '"', '\'');
                listParts[i] = part;
            }
        }

        /// <summary>
        /// Creates the item and places it. A start-of-step item opens a new step, enforcing the
        /// step limit. Otherwise the item may go to the previous step when the current one is still
        /// empty.
        /// </summary>
        static SyntheticTransactionStepItem AddSyntheticTransactionStepItem(SyntheticTransaction transaction, ref SyntheticTransactionStep step, SeleniumVerb verb, Boolean isAndWait)
        {
            SyntheticTransactionStepItem item = new SyntheticTransactionStepItem(verb, isAndWait);

            // A new step opens only when there is none yet, or when the current step already holds
            // an item and the new item starts a step. An empty current step is reused even by a
            // start-of-step item.
            if (step == null ||
                (step.FirstItem != null && item.IsStartOfStep))
            {
                step = new SyntheticTransactionStep();

                // Example: with MaxSteps at 25 and 25 steps already present, the check fails and
                // the exception is thrown. The limit is read each time a step opens, so a
                // configuration change applies to steps opened afterwards.
                if (_maxSteps > transaction.CountSteps)
                {
                    transaction.Add(step);
                }
                else
                {
                    throw new SyntheticTransactionException(WinHttpErrorCode.ERROR_WINHTTP_TOO_MANY_REQUESTS, "Too many transaction steps.");
                }
            }
            else if (ApplySyntheticTransactionStepItemToPreviousStep(item, step, transaction))
            {
                // The item went to the step before the current, still-empty one, so it is returned
                // without also being added to the current step.
                return item;
            }

            step.Add(item);

            return item;
        }

        /// <summary>
        /// Handles a plain space-separated line. While an Exec block is open, each line is added to
        /// the Exec item until the end key, which is compared case-insensitively through
        /// uppercasing. Unknown synthetic verbs fall back to Selenium only when checkSelenium is
        /// set.
        /// </summary>
        static void ParseSyntheticTransactionVerb(SyntheticTransaction transaction, ref SyntheticTransactionStep step, ref SyntheticTransactionStepItem item, String line, Int32 lineNumber, AvailableMonitorType monitorType, ref String execEndKey, Boolean checkSelenium)
        {
            // Splitting on single spaces keeps empty entries, so "open  /x" (two spaces) gives
            // "open", "" and "/x".
            String[] parts = line.Split(' ');

            String verbString = parts[0].Trim();
            String param;

            if (execEndKey == null)
            {
                // The synthetic table is consulted first. The Selenium table is a fallback only
                // for unknown names, and only when checkSelenium is set.
                SyntheticTransactionVerb verb = ConvertToVerb(verbString, monitorType);
                if (verb == SyntheticTransactionVerb.Unknown && checkSelenium)
                {
                    Boolean verbSeleniumIsAndWait;
                    SeleniumVerb verbSelenium = ConvertToVerbSelenium(verbString, monitorType, out verbSeleniumIsAndWait);
                    if (verbSelenium != SeleniumVerb.Unknown)
                    {
                        param = null;
                        if (parts.Length > 1)
                        {
                            // The words after the verb are rejoined with single spaces and handed
                            // over as one argument string for ParseSeleniumVerb to split.
                            param = String.Join(" ", parts, 1, parts.Length - 1);
                        }
                        ParseSeleniumVerb(transaction, ref step, verbSelenium, param, verbSeleniumIsAndWait, false, false, null);
                    }
                }
                else
                {
                    // Reached for known synthetic verbs and, when checkSelenium is false, for
                    // unknown ones too, which then pass through with verb Unknown.
                    ParseSyntheticTransactionVerb(transaction, ref step, ref item, verb, parts, " ", line, lineNumber, monitorType, ref execEndKey);
                }
            }
            else if (item != null)
            {
                // While a block is open, item still holds the Exec item built when the block
                // started; with no item, the line is dropped. The first word is uppercased before
                // the comparison, so "execAndWaitEnd" closes an ExecAndWait block.
                if (!String.Equals(verbString.ToUpperInvariant(), execEndKey))
                {
                    // The whole trimmed line, including its first word, becomes a body line added
                    // with the second argument false. The end line itself is never stored.
                    item.Add(line, false);
                }
                else
                {
                    execEndKey = null;
                }
            }
        }

        /// <summary>
        /// ConfigOverride counts only for browser, DNS and socket monitors, while the header verbs
        /// count for any monitor; in every case both parameters must be present. The result decides
        /// whether such an item opens a new step and whether a following plain comment goes to the
        /// step before.
        /// </summary>
        static Boolean IsValidConfigOverrideOrSetHeaderVerbsAndParameters(SyntheticTransactionVerb verb, Boolean isFullBrowser, SyntheticTransactionStepItem item)
        {
            if ((verb == SyntheticTransactionVerb.ConfigOverride && isFullBrowser) ||
                verb == SyntheticTransactionVerb.SetHeader ||
                verb == SyntheticTransactionVerb.SetHeaderAll ||
                verb == SyntheticTransactionVerb.SetResponseHeader)
            {
                return (item.FirstParameter != null && item.SecondParameter != null);
            }

            return false;
        }

        /// <summary>
        /// Builds a synthetic item from the verb in parts[0] and the remaining parts. A new step is
        /// opened for start-of-step items, header and config overrides, post data, and "// Step -
        /// N" comments. The item is then added according to per-verb rules.
        /// </summary>
        static void ParseSyntheticTransactionVerb(SyntheticTransaction transaction, ref SyntheticTransactionStep step, ref SyntheticTransactionStepItem item, SyntheticTransactionVerb verb, String[] parts, String sep, String line, Int32 lineNumber, AvailableMonitorType monitorType, ref String execEndKey)
        {
            Int32 count = parts.Length;
            String param;
            String verbString = parts[0].Trim();
            // Browser, DNS and socket monitors share the full-browser rules: the ConfigOverride,
            // Exec and default branches act only for them.
            Boolean isFullBrowser = monitorType == AvailableMonitorType.WebTransactionBrowser
                || monitorType == AvailableMonitorType.Dns
                || monitorType == AvailableMonitorType.Socket;

            // The caller's item is replaced whether or not the new item ends up in a step, so
            // after this call it refers to the item built from this line.
            item = new SyntheticTransactionStepItem(verb);

            switch (verb)
            {
                case SyntheticTransactionVerb.Comment:
                    StringBuilder sb = new StringBuilder();
                    // The leading "//" is removed, so text written directly after it, as in
                    // "//note", is kept as the first word.
                    verbString = verbString.Substring(2);
                    if (!String.IsNullOrEmpty(verbString))
                    {
                        sb.Append(verbString);
                    }
                    if (1 < count)
                    {
                        if (0 < sb.Length)
                        {
                            sb.Append(sep);
                        }

                        // Example: "//note two words" splits into "//note", "two" and "words",
                        // giving the comment text "note two words". "// Step - 2" gives "Step -
                        // 2".
                        sb.Append(String.Join(sep, parts, 1, parts.Length - 1));
                    }
                    
                    if (0 < sb.Length)
                    {
                        item.Add(sb.ToString(), true);
                    }

                    break;

                case SyntheticTransactionVerb.Var:
                    // The whole line is matched rather than the split parts, so "var x = a b"
                    // keeps "a b" as one value. A Var written as a parenthesized call does not fit
                    // the pattern, gets no parameters and is therefore not placed.
                    Match matchVarFormat = RegexVarFormat.Match(line);
                    if (matchVarFormat.Success)
                    {
                        item.Add(matchVarFormat.Groups[1].ToString(), true);
                        item.Add(matchVarFormat.Groups[2].ToString(), true);
                    }
                    break;

                default:
                    // Comma-separated parts are taken as already split; space-separated parts are
                    // regrouped by PrepareParameters.
                    Boolean hasDelimiter = sep.Equals(",");
                    for (Int32 i = 1; i < count; i++)
                    {
                        param = parts[i].Trim();
                        item.Add(param, hasDelimiter);
                    }
                    if (!hasDelimiter)
                    {
                        item.PrepareParameters();
                    }
                    break;
            }

            // Example: after a step that already holds an item, "// Step - 2" or a SetHeader with
            // both parameters opens a new step here. The step limit is enforced the same way as in
            // AddSyntheticTransactionStepItem.
            if (step == null ||
                (step.FirstItem != null &&
                (item.IsStartOfStep || IsValidConfigOverrideOrSetHeaderVerbsAndParameters(verb, isFullBrowser, item) ||
                 (verb == SyntheticTransactionVerb.SetNavigatePostData && item.FirstParameter != null) ||
                 (verb == SyntheticTransactionVerb.Comment && item.FirstParameter != null &&
                  RegexCommentStepNumber.Match(item.FirstParameterFull).Success))))
            {
                step = new SyntheticTransactionStep();

                if (_maxSteps > transaction.CountSteps)
                {
                    transaction.Add(step);
                }
                else
                {
                    throw new SyntheticTransactionException(WinHttpErrorCode.ERROR_WINHTTP_TOO_MANY_REQUESTS, "Too many transaction steps.");
                }
            }

            switch (verb)
            {
                // These verbs are added only with a first parameter, and they are never moved to
                // the previous step.
                case SyntheticTransactionVerb.ClickAndWait:
                case SyntheticTransactionVerb.Navigate:
                case SyntheticTransactionVerb.SendDataAndWait:
                    if (item.FirstParameter != null)
                    {
                        step.Add(item);
                    }
                    break;

                // ConfigOverride is kept only for full-browser monitors and only with both
                // parameters.
                case SyntheticTransactionVerb.ConfigOverride:
                    if (isFullBrowser && item.FirstParameter != null && item.SecondParameter != null)
                    {
                        if (ApplySyntheticTransactionStepItemToPreviousStep(item, step, transaction))
                        {
                            return;
                        }

                        step.Add(item);
                    }
                    break;

                case SyntheticTransactionVerb.Comment:
                    // Step-number comments are not stored as items; their only effect is to open a
                    // new step.
                    if (item.FirstParameter == null || !RegexCommentStepNumber.Match(item.FirstParameterFull).Success)
                    {
                        // A plain comment that would be the first item of a step opened by a
                        // header or config override is attached to the previous step instead.
                        if (step.CountItems == 0 && step.StepPrevious != null && IsValidConfigOverrideOrSetHeaderVerbsAndParameters(step.StepPrevious.LastItem.Verb, isFullBrowser, step.StepPrevious.LastItem))
                        {
                            step.StepPrevious.Add(item);
                        }
                        else
                        {
                            step.Add(item);
                        }
                    }
                    break;

                case SyntheticTransactionVerb.Exec:
                case SyntheticTransactionVerb.ExecAndWait:
                    // For other monitor types the Exec item is discarded and execEndKey stays
                    // null, so the following lines are parsed as ordinary commands.
                    if (isFullBrowser)
                    {
                        // The end key is the verb name followed by "END", uppercased, for example
                        // "EXECANDWAITEND", and it is compared against the uppercased first word
                        // of each later line.
                        execEndKey = String.Format(CultureInfo.InvariantCulture, "{0}END", verb).ToUpperInvariant();

                        // The parameters built by the default branch are replaced by one unsplit
                        // string holding everything after the verb, joined with single spaces.
                        item.ClearParameters();
                        if (1 < count)
                        {
                            item.Add(String.Join(" ", parts, 1, count - 1), false);
                        }

                        if (ApplySyntheticTransactionStepItemToPreviousStep(item, step, transaction))
                        {
                            return;
                        }

                        step.Add(item);
                    }
                    break;

                // These verbs are placed even without parameters.
                case SyntheticTransactionVerb.IgnoreDocComplete:
                case SyntheticTransactionVerb.NoLog:
                case SyntheticTransactionVerb.SendPing:
                    if (ApplySyntheticTransactionStepItemToPreviousStep(item, step, transaction))
                    {
                        return;
                    }

                    step.Add(item);
                    break;

                // OpenWhile needs both parameters and always stays in the current step.
                case SyntheticTransactionVerb.OpenWhile:
                    if (item.FirstParameter != null && item.SecondParameter != null)
                    {
                        step.Add(item);
                    }
                    break;

                case SyntheticTransactionVerb.SetHeader:
                case SyntheticTransactionVerb.SetResponseCode:
                case SyntheticTransactionVerb.SetResponseHeader:
                    if (item.FirstParameter != null)
                    {
                        if (ApplySyntheticTransactionStepItemToPreviousStep(item, step, transaction))
                        {
                            return;
                        }

                        step.Add(item);
                    }
                    break;

                case SyntheticTransactionVerb.SetHeaderAll:
                    if (item.FirstParameter != null)
                    {
                        // SetHeaderAll always attaches to the first step, wherever it appears in
                        // the script.
                        transaction.FirstStep.Add(item);
                    }
                    break;

                // Checks and the other one-parameter verbs need a first parameter. They move back
                // to the previous step when the current one is still empty.
                case SyntheticTransactionVerb.Assert:
                case SyntheticTransactionVerb.AssertData:
                case SyntheticTransactionVerb.AssertHttpResponseCode:
                case SyntheticTransactionVerb.AssertHttpResponseHeader:
                case SyntheticTransactionVerb.AssertNotHttpResponseCode:
                case SyntheticTransactionVerb.AssertNotHttpResponseHeader:
                case SyntheticTransactionVerb.LoadUrl:
                case SyntheticTransactionVerb.SendData:
                case SyntheticTransactionVerb.SetNavigatePostData:
                case SyntheticTransactionVerb.SetStepName:
                case SyntheticTransactionVerb.Verify:
                case SyntheticTransactionVerb.VerifyHttpResponseCode:
                case SyntheticTransactionVerb.VerifyHttpResponseHeader:
                case SyntheticTransactionVerb.VerifyNotHttpResponseCode:
                case SyntheticTransactionVerb.VerifyNotHttpResponseHeader:
                    if (item.FirstParameter != null)
                    {
                        if (ApplySyntheticTransactionStepItemToPreviousStep(item, step, transaction))
                        {
                            return;
                        }

                        step.Add(item);
                    }
                    break;

                // These verbs need both parameters before they are placed.
                case SyntheticTransactionVerb.SetIndicator:
                case SyntheticTransactionVerb.SetTracepoint:
                case SyntheticTransactionVerb.SetValue:
                case SyntheticTransactionVerb.StoreGlobalVariable:
                case SyntheticTransactionVerb.StoreScriptVariable:
                case SyntheticTransactionVerb.StoreVariable:
                case SyntheticTransactionVerb.Var:
                    if (item.FirstParameter != null && item.SecondParameter != null)
                    {
                        if (ApplySyntheticTransactionStepItemToPreviousStep(item, step, transaction))
                        {
                            return;
                        }

                        step.Add(item);
                    }
                    break;

                // Added without any condition and never moved back, even with no parameters.
                case SyntheticTransactionVerb.StartNewStep:
                case SyntheticTransactionVerb.StopTest:
                case SyntheticTransactionVerb.SubmitForm:
                    step.Add(item);
                    break;

                // Any other synthetic verb, including Unknown, is placed only for full-browser
                // monitors and only with a first parameter.
                default:
                    if (isFullBrowser && item.FirstParameter != null)
                    {
                        if (ApplySyntheticTransactionStepItemToPreviousStep(item, step, transaction))
                        {
                            return;
                        }

                        step.Add(item);
                    }
                    break;
            }
        }

        /// <summary>
        /// Moves an item that does not start a step into the step before the current one when the
        /// current step has no items yet, so that trailing settings stay with the step they follow.
        /// Requires at least two steps; returns whether the item was moved.
        /// </summary>
        static Boolean ApplySyntheticTransactionStepItemToPreviousStep(SyntheticTransactionStepItem item, SyntheticTransactionStep step, SyntheticTransaction transaction)
        {
            Boolean itemWasAdded = false;

            if (!item.IsStartOfStep && step.FirstItem == null && 1 < transaction.CountSteps)
            {
                // Example: with three steps, index 1 is read, the step before the last one. Both
                // step-opening paths append the new step to the transaction, so the step being
                // filled is the last in ListSteps.
                SyntheticTransactionStep stepPrevious = transaction.ListSteps[transaction.CountSteps - 2];
                if (stepPrevious != null)
                {
                    stepPrevious.Add(item);
                    itemWasAdded = true;
                }
            }

            return itemWasAdded;
        }
    }
}
