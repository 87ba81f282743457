/*
 * Turns a transaction script into a SyntheticTransaction made of steps and step items, and maps
 * verb text to the SyntheticTransactionVerb and SeleniumVerb enums, filtered by monitor type.
 * Parse reads a script in one of three shapes: a Selenium HTML table when the first processed line
 * is a tag, or else parenthesized calls that may span lines, or else space-separated verb lines,
 * with Exec blocks read raw until their end keyword. Each parsed command goes to ParseSeleniumVerb
 * or to the array overload of ParseSyntheticTransactionVerb. Those methods open steps, enforce
 * MaxSteps and may move items back to the previous step. AddParameters wires configuration values
 * into static fields that these parsers read.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using MivoRia.Common.Core;
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using MivoRia.Common.Interfaces.Core;

namespace MivoRia.Hawk.Common.Synthetic.Transaction
{
    /// <summary>
    /// Provides helper methods to manage <see cref="SyntheticTransaction"/>, <see cref="SyntheticTransactionStep"/> and
    /// <see cref="SyntheticTransactionStepItem"/> objects.
    /// </summary>
    public static class SyntheticTransactionUtility
    {
        /// <summary>
        /// Default class. Limits for ParameterPauseMSec.
        /// </summary>
        public static readonly ConfigParameterIntegerLimits ParameterPauseMSecLimits = new ConfigParameterIntegerLimits (5000, 50, 30000);

        /// <summary>
        /// Each setting below comes as a key, a description and either integer limits or a boolean
        /// default. AddParameters joins them into a ConfigParameter whose OnSetValue handler copies
        /// the accepted value into the matching static field, so the key text is what a
        /// configuration source must use.
        /// </summary>
        private const string ParameterDefaultWaitSleepMSec = "SyntheticTransactionDefaultWaitSleep";

        private const string ParameterDefaultWaitSleepMSecDescription = "Specifies the max-#-of-msec for any explicit" +
            " 'Wait*' verb to expire.";

        /// <summary>
        /// Besides seeding _defaultWaitSleepMSec through DefaultInt, the MinInt and MaxInt of these
        /// limits are the range AddWaitVerbSleepParameter accepts for the optional wait time
        /// written after a WaitFor verb's regular arguments.
        /// </summary>
        private static readonly ConfigParameterIntegerLimits ParameterDefaultWaitSleepMSecLimits =
            new ConfigParameterIntegerLimits (20000, 1000, 30000);

        private const string ParameterDefaultWaitSleepMSecImplicit = "SyntheticTransactionDefaultWaitSleepImplicit";

        private const string ParameterDefaultWaitSleepMSecImplicitDescription = "Specifies the max-#-of-msec for any" +
            " 'non-Wait*' verb (hence, a non-explicit 'Wait') to expire.";

        /// <summary>
        /// These limits only seed _defaultWaitSleepMSecImplicit and bound the registered parameter;
        /// no per-command value in this class is checked against them.
        /// </summary>
        private static readonly ConfigParameterIntegerLimits ParameterDefaultWaitSleepMSecImplicitLimits =
            new ConfigParameterIntegerLimits (3000, 1000, 10000);

        private const string ParameterMaxSteps = "SyntheticTransactionMaxSteps";

        private const string ParameterMaxStepsDescription = "Specifies the max-#-of-transaction-steps permitted per" +
            " transactional test.";

        /// <summary>
        /// DefaultInt seeds _maxSteps. Both step-opening paths compare MaxSteps with
        /// transaction.CountSteps before adding a step, and throw SyntheticTransactionException
        /// once the count has reached it.
        /// </summary>
        private static readonly ConfigParameterIntegerLimits ParameterMaxStepsLimits =
            new ConfigParameterIntegerLimits (25, 12, 30);

        private const string ParameterMaxTestTimeSecBrowser = "SyntheticTransactionMaxTestTimeSecBrowser";

        private const string ParameterMaxTestTimeSecBrowserDescription = "Specifies the max-#-of-seconds for running a" +
            " browser transactional test.";

        /// <summary>
        /// Registered only when AddParameters is called with isEmulated false; for emulated setups
        /// this field keeps its DefaultInt.
        /// </summary>
        private static readonly ConfigParameterIntegerLimits ParameterMaxTestTimeSecBrowserLimits =
             new ConfigParameterIntegerLimits (150, 30, 300);

        private const string ParameterMaxTestTimeSecEmulated = "SyntheticTransactionMaxTestTimeSecEmulated";

        private const string ParameterMaxTestTimeSecEmulatedDescription = "Specifies the max-#-of-seconds for running" +
            " an emulated transactional test.";

        /// <summary>
        /// Registered only when AddParameters is called with isEmulated true, so browser setups
        /// leave this value at DefaultInt.
        /// </summary>
        private static readonly ConfigParameterIntegerLimits ParameterMaxTestTimeSecEmulatedLimits =
            new ConfigParameterIntegerLimits (60, 30, 150);

        private const string ParameterStandardizeTransaction = "SyntheticTransactionStandardize";

        private const string ParameterStandardizeTransactionDescription = "If set, it'll standardize the transaction" +
            " display to always use parentheses & double-quoted parameters.";

        /// <summary>
        /// Also the initial value of _standardizeTransaction, so StandardizeTransaction reports
        /// true before any configuration runs.
        /// </summary>
        private const bool ParameterStandardizeTransactionDefault = true;

        /// <summary>
        /// Recognizes comment text such as "Step - 3" or "step-12", case-insensitively and only at
        /// the start. In the array overload of ParseSyntheticTransactionVerb such a comment opens a
        /// new step and is then not stored as an item, so it acts purely as a step separator.
        /// </summary>
        private static readonly Regex RegexCommentStepNumber = new Regex(@"^step\s*-\s*(\d+)",
            RegexOptions.Compiled | RegexOptions.IgnoreCase);

        /// <summary>
        /// GetCommentStepNumber fills this; for 4 it yields "// Step - 4" plus CRLF. When parsed
        /// back, "//" is stripped and the tokens "Step", "-", "4" are rejoined with spaces into
        /// "Step - 4". RegexCommentStepNumber matches that, so the text round-trips into a step
        /// boundary.
        /// </summary>
        private const string FormatCommentStepNumber = "// Step - {0}\r\n";

        /// <summary>
        /// Group 1 is a letters-only name, group 2 the opening parenthesis with its surrounding
        /// whitespace, and group 3 everything after it. For clickAndWait( "id=go") group 1 is
        /// clickAndWait and group 3 is "id=go") with the closing parenthesis still attached. Names
        /// with digits, underscores or a leading "//" do not match and fall through to the
        /// space-separated path.
        /// </summary>
        private static readonly Regex RegexParenthesizedMethod = new Regex(@"^([a-z]+)(\s*\(\s*)(.*)$",
            RegexOptions.Compiled | RegexOptions.IgnoreCase);

        /// <summary>
        /// Matches a Chrome recorder table cell that carries a numeric data-target or data-value
        /// attribute and the cp-selenium class. Group 2 is the cell content, which Parse
        /// substitutes for the whole line.
        /// </summary>
        private static readonly Regex RegexChromeRecorder = new Regex(
            @"<td data\-(target|value)=""\d+""\sclass=""cp-selenium""\>(.+)\<\/td>",
                RegexOptions.Compiled | RegexOptions.IgnoreCase);

        /// <summary>
        /// Finds the lowercase SetStepName text anywhere in a line, ignoring case. Parse uses it to
        /// lowercase a recorder cell holding that verb into the exact form its HTML branch compares
        /// against.
        /// </summary>
        private static readonly Regex RegexHasSetStepName = new Regex(@"(" + SetStepName + ")",
            RegexOptions.Compiled | RegexOptions.IgnoreCase);

        /// <summary>
        /// Tested only against the first line Parse processes. A line that both starts with '&lt;'
        /// and ends with '&gt;' switches the entire script into Selenium HTML mode, and later lines
        /// cannot switch it back.
        /// </summary>
        private static readonly Regex RegexSeleniumHtmlLine = new Regex("^\\s*<.+>\\s*$",
            RegexOptions.Compiled);

        /// <summary>
        /// Captures the href of the selenium.base link, with or without quotes; group 1 stops at
        /// the first quote. ParseSeleniumVerbHtml stores it and joins open targets that begin with
        /// '/' to it.
        /// </summary>
        private static readonly Regex RegexSeleniumHtmlBase = new Regex(
            "^\\s*<link\\s+rel\\s*=\\s*[\"']?selenium.base[\"']?\\s+href\\s*=\\s*[\"']?([^\"']*)",
                RegexOptions.Compiled | RegexOptions.IgnoreCase);

        /// <summary>
        /// Group 1 is the cell text up to the first '&lt;', group 2 the rest of the line. For
        /// "&lt;td&gt;open&lt;/td&gt;" group 2 is "&lt;/td&gt;". For "&lt;td&gt;first line of text"
        /// group 2 is empty, which ParseSeleniumVerbHtml reads as a cell continuing on the next
        /// line.
        /// </summary>
        private static readonly Regex RegexSeleniumHtmlTdValueStart = new Regex("^\\s*<td>([^<]*)(.*)$",
            RegexOptions.Compiled | RegexOptions.IgnoreCase);

        /// <summary>
        /// Used only on continuation lines: group 1 is the text before the closing &lt;/td&gt;,
        /// which ends a multi-line cell.
        /// </summary>
        private static readonly Regex RegexSeleniumHtmlTdValueEnd = new Regex("^([^<]*)<\\/td>",
            RegexOptions.Compiled | RegexOptions.IgnoreCase);

        private const string ExecEnd = "ExecEnd";
        private const string ExecAndWaitEnd = "ExecAndWaitEnd";
        /// <summary>
        /// Lowercase because Parse compares the rewritten recorder line with this exact string, and
        /// RegexHasSetStepName embeds it.
        /// </summary>
        private const string SetStepName = "setstepname";

        /// <summary>
        /// The four verb maps are filled once by the static constructor. String keys are fully
        /// lowercase, so callers lowercase before lookup. Enum-to-string values keep the enum name
        /// with only the first letter lowered: ClickAndWait gives the value "clickAndWait" and the
        /// key "clickandwait".
        /// </summary>
        private static readonly Dictionary<SeleniumVerb, string> DictionarySeleniumVerbEnumToString =
            new Dictionary<SeleniumVerb, string>(101);

        private static readonly Dictionary<string, SeleniumVerb> DictionarySeleniumVerbStringToEnum =
            new Dictionary<string, SeleniumVerb>(101);

        private static readonly Dictionary<SyntheticTransactionVerb, string> DictionarySyntheticTransactionVerbEnumToString =
            new Dictionary<SyntheticTransactionVerb, string>(101);

        private static readonly Dictionary<string, SyntheticTransactionVerb> DictionarySyntheticTransactionVerbStringToEnum =
            new Dictionary<string, SyntheticTransactionVerb>(101);

        /// <summary>
        /// Default class. Limits for SelectSpeedMSec parameter (currently used by Selenium only).
        /// </summary>
        internal static readonly ConfigParameterIntegerLimits ParameterSpeedMSecLimits =
            new ConfigParameterIntegerLimits (0, 0, 5000);

        /// <summary>
        /// Matches the space form "var name = value" with an optional trailing semicolon: "var
        /// user1 = 'bob';" gives group 1 user1 and group 2 'bob'. The name must start with a
        /// letter, and the lazy value group leaves out the semicolon and trailing spaces.
        /// </summary>
        private static readonly Regex RegexVarFormat = new Regex(@"^var\s+([a-z][a-z0-9_]*)\s*=\s*(\S.*?);?\s*$",
            RegexOptions.Compiled | RegexOptions.IgnoreCase);

        /// <summary>
        /// These statics start at the configured defaults and are overwritten by the OnSetValue
        /// handlers. They are process-wide, so every parse sees the last value any parameter
        /// container applied.
        /// </summary>
        private static bool _standardizeTransaction = ParameterStandardizeTransactionDefault;

        private static int _defaultWaitSleepMSec = ParameterDefaultWaitSleepMSecLimits.DefaultInt;

        private static int _defaultWaitSleepMSecImplicit = ParameterDefaultWaitSleepMSecImplicitLimits.DefaultInt;

        private static int _maxSteps = ParameterMaxStepsLimits.DefaultInt;

        private static int _maxTestTimeSecBrowser = ParameterMaxTestTimeSecBrowserLimits.DefaultInt;

        private static int _maxTestTimeSecEmulated = ParameterMaxTestTimeSecEmulatedLimits.DefaultInt;

        /// <summary>
        /// Represents a pattern for the option locator parameter of a Selenium 'select' command.
        /// </summary>
        public static readonly Regex RegexOptionLocator = new Regex(@"^(label|value|id|index)?=?(\S.*)$",
            RegexOptions.Compiled | RegexOptions.IgnoreCase);

        /// <summary>
        /// Runs before any member is used, so the verb maps are complete before the first lookup.
        /// Unknown is skipped in both enums, so neither string map ever resolves text to Unknown.
        /// </summary>
        static SyntheticTransactionUtility ()
        {
            // populate SeleniumVerb conversion dictionary

            foreach (object verbObject in Enum.GetValues (typeof (SeleniumVerb)))
            {
                SeleniumVerb verb = (SeleniumVerb)verbObject;

                if (SeleniumVerb.Unknown == verb)
                    continue;

                // lower-case first character

                string verbString = verbObject.ToString ();

                // Only the first character is lowered here: AssertTitle becomes "assertTitle", the
                // display form that ConvertToString returns.
                verbString = string.Format ("{0}{1}", Char.ToLowerInvariant (verbString[0]), verbString.Substring (1));

                DictionarySeleniumVerbEnumToString[verb] = verbString;
                // The lookup key is lowered in full ("asserttitle"). Together with
                // ConvertToVerbSelenium lowering its input, this makes Selenium verb matching
                // case-insensitive.
                DictionarySeleniumVerbStringToEnum[verbString.ToLowerInvariant ()] = verb;
            }

            // populate SyntheticTransactionVerb conversion dictionary

            foreach (object verbObject in Enum.GetValues (typeof (SyntheticTransactionVerb)))
            {
                SyntheticTransactionVerb verb = (SyntheticTransactionVerb)verbObject;

                if (SyntheticTransactionVerb.Unknown == verb)
                    continue;

                string verbString;

                if (SyntheticTransactionVerb.Comment == verb)
                {
                    // Comment gets "//" rather than a name. ConvertToVerb turns any text starting
                    // with "//" into "//", so this is the key that lets comments be found.
                    verbString = "//";
                }
                else
                {
                    // lower-case first character

                    verbString = verbObject.ToString ();

                    verbString = string.Format ("{0}{1}", Char.ToLowerInvariant (verbString[0]), verbString.Substring (1));
                }

                DictionarySyntheticTransactionVerbEnumToString[verb] = verbString;
                // Same lowercase-key rule as the Selenium map. Because the indexer assigns, a
                // later enum member producing the same key would replace the earlier one.
                DictionarySyntheticTransactionVerbStringToEnum[verbString.ToLowerInvariant ()] = verb;
            }
        }

        /// <summary>
        /// Max-#-of-msec for any explicit 'Wait*' verb to expire.
        /// </summary>
        public static int DefaultWaitSleepMSec
        {
            // Holds the value set by the last configuration callback, or the limits' DefaultInt if
            // none has run. AddWaitVerbSleepParameter compares per-command waits against it.
            get { return _defaultWaitSleepMSec; }
        }

        /// <summary>
        /// Max-#-of-msec for any 'non-Wait*' verb (hence, a non-explicit 'Wait') to expire.
        /// </summary>
        public static int DefaultWaitSleepMSecImplicit
        {
            // Changed only by the handler registered for non-emulated setups.
            get { return _defaultWaitSleepMSecImplicit; }
        }

        /// <summary>
        /// Max-#-of-transaction-steps permitted per synthetic transaction test.
        /// </summary>
        public static int MaxSteps
        {
            // Read before each new step is added. With the value 25, a transaction may hold 25
            // steps, and the attempt to add a 26th throws.
            get { return _maxSteps; }
        }

        /// <summary>
        /// Max-#-of-seconds for running a transactional test for a browser.
        /// </summary>
        public static int MaxTestTimeSecBrowser
        {
            get { return _maxTestTimeSecBrowser; }
        }

        /// <summary>
        /// Max-#-of-seconds for running a transactional test for emulated.
        /// </summary>
        public static int MaxTestTimeSecEmulated
        {
            get { return _maxTestTimeSecEmulated; }
        }

        /// <summary>
        /// If set, it'll standardize the transaction display to always use parentheses & double-quoted parameters.
        /// </summary>
        public static bool StandardizeTransaction
        {
            get { return _standardizeTransaction; }
            // Assigning here bypasses the configuration parameter and its handler; a later
            // OnSetValue on the registered parameter overwrites the value.
            set { _standardizeTransaction = value; }
        }

        /// <summary>
        /// Adds all "core" (i.e. non-lab-environment-specific) SyntheticTransaction-related parameters.
        /// </summary>
        /// <param name="parameters"></param>
        /// <param name="isEmulated"></param>
        public static void AddParameters (ConfigParameterContainer parameters, bool isEmulated)
        {
            // Registers MaxSteps and the standardize flag for every setup. An emulated setup adds
            // only its own time limit, while other setups add the browser time limit and both wait
            // settings. Each handler is attached before its parameter goes into the container.
            ConfigParameter param;

            param = new ConfigParameter (ParameterMaxSteps, ParameterMaxStepsDescription, ParameterMaxStepsLimits);
            param.OnSetValue += param_OnSetValueMaxSteps;

            parameters.Add (param);

            param = new ConfigParameter (ParameterStandardizeTransaction, ParameterStandardizeTransactionDescription,
                ParameterStandardizeTransactionDefault);

            param.OnSetValue += param_OnSetValueStandardizeTransaction;

            parameters.Add (param);

            // With isEmulated true the two wait settings are not registered here, so
            // DefaultWaitSleepMSec and its implicit counterpart keep their DefaultInt values
            // unless another registration sets them.
            if (isEmulated)
            {
                param = new ConfigParameter (ParameterMaxTestTimeSecEmulated, ParameterMaxTestTimeSecEmulatedDescription,
                    ParameterMaxTestTimeSecEmulatedLimits);

                param.OnSetValue += param_OnSetValueMaxTestTimeSecEmulated;

                parameters.Add (param);
            }
            else
            {
                param = new ConfigParameter (ParameterMaxTestTimeSecBrowser, ParameterMaxTestTimeSecBrowserDescription,
                    ParameterMaxTestTimeSecBrowserLimits);

                param.OnSetValue += param_OnSetValueMaxTestTimeSecBrowser;

                parameters.Add (param);

                param = new ConfigParameter (ParameterDefaultWaitSleepMSec, ParameterDefaultWaitSleepMSecDescription,
                    ParameterDefaultWaitSleepMSecLimits);

                param.OnSetValue += param_OnSetValueDefaultWaitSleepMSec;

                parameters.Add (param);

                param = new ConfigParameter (ParameterDefaultWaitSleepMSecImplicit, ParameterDefaultWaitSleepMSecImplicitDescription,
                    ParameterDefaultWaitSleepMSecImplicitLimits);

                param.OnSetValue += param_OnSetValueDefaultWaitSleepMSecImplicit;

                parameters.Add (param);
            }
        }

        /// <summary>
        /// Determine if the specified Selenium verb can be used with the 'AndWait' suffix.
        /// </summary>
        /// <param name="verb"></param>
        /// <returns></returns>
        public static bool CanSeleniumVerbHaveAndWait (SeleniumVerb verb)
        {
            // ConvertToString consults this to decide whether to append "AndWait".
            // ConvertToVerbSelenium does not: it strips the suffix from any verb. So "openAndWait"
            // parses as Open with isAndWait true, yet ConvertToString(Open, true) returns plain
            // "open" because Open is not listed here.
            bool canVerbHaveAndWait = false;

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
                    canVerbHaveAndWait = true;
                    break;
            }

            return canVerbHaveAndWait;
        }

        /// <summary>
        /// Convert the existing string version of the verb to a <see cref="SyntheticTransactionVerb"/> value if possible.
        /// </summary>
        /// <param name="verb">String verb value.</param>
        /// <param name="monitorType">Monitor type.</param>
        /// <returns>The verb enumeration (<see cref="SyntheticTransactionVerb"/>), or
        /// <see cref="SyntheticTransactionVerb.Unknown"/> if conversion was unsuccessful.</returns>
        public static SyntheticTransactionVerb ConvertToVerb (string verb, AvailableMonitorType monitorType)
        {
            // Lowercases and trims the text, maps any "//" prefix to the comment verb, and looks
            // it up. The result is kept only if the monitor type allows it; a verb rejected for
            // the monitor becomes Unknown, which Parse treats as unrecognized.
            SyntheticTransactionVerb verbEnum = SyntheticTransactionVerb.Unknown;

            if (string.IsNullOrEmpty (verb))
                return verbEnum;

            verb = verb.ToLowerInvariant().Trim ();

            if (string.IsNullOrEmpty (verb))
                return verbEnum;

            // special case - recognize comments w/out leading space char

            if (0 == verb.IndexOf ("//", StringComparison.OrdinalIgnoreCase))
                verb = "//";

            // When the lookup fails, the monitor filtering is skipped and the out value
            // TryGetValue leaves (the enum's default) is returned.
            if (DictionarySyntheticTransactionVerbStringToEnum.TryGetValue (verb, out verbEnum))
            {
                // Emulated and Api share one allow-list with two exceptions: ClickAndWait,
                // SetValue and SubmitForm are accepted for Emulated only, and OpenWhile for Api
                // only. Any verb outside the list becomes Unknown.
                switch (monitorType)
                {
                    case AvailableMonitorType.Emulated:
                    case AvailableMonitorType.Api:

                        switch (verbEnum)
                        {
                            case SyntheticTransactionVerb.ClickAndWait:
                            case SyntheticTransactionVerb.SetValue:
                            case SyntheticTransactionVerb.SubmitForm:
                                // Example: "submitForm" yields SubmitForm for Emulated but Unknown
                                // for Api.
                                if (AvailableMonitorType.Api == monitorType)
                                    verbEnum = SyntheticTransactionVerb.Unknown;
                                break;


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


                            // OpenWhile is the reverse case: it is kept for Api and dropped for
                            // Emulated.
                            case SyntheticTransactionVerb.OpenWhile:
                                if (AvailableMonitorType.Api != monitorType)
                                    verbEnum = SyntheticTransactionVerb.Unknown;
                                break;


                            default:
                                verbEnum = SyntheticTransactionVerb.Unknown;
                                break;
                        }

                        break;


                    // Full browsers accept every mapped verb except the five data and ping verbs
                    // listed here.
                    case AvailableMonitorType.InternetExplorer:
                    case AvailableMonitorType.Chrome:
                    case AvailableMonitorType.Firefox:
                        switch (verbEnum)
                        {
                            case SyntheticTransactionVerb.AssertData:
                            case SyntheticTransactionVerb.OpenWhile:
                            case SyntheticTransactionVerb.SendData:
                            case SyntheticTransactionVerb.SendDataAndWait:
                            case SyntheticTransactionVerb.SendPing:
                                verbEnum = SyntheticTransactionVerb.Unknown;
                                break;
                        }

                        break;


                    // WebSocket uses its own allow-list. Navigation verbs such as Navigate and
                    // LoadUrl are not on it and become Unknown.
                    case AvailableMonitorType.WebSocket:

                        switch (verbEnum)
                        {

                            case SyntheticTransactionVerb.Assert:
                            case SyntheticTransactionVerb.AssertData:
                            case SyntheticTransactionVerb.Comment:
                            case SyntheticTransactionVerb.OpenWhile:
                            case SyntheticTransactionVerb.SendData:
                            case SyntheticTransactionVerb.SendDataAndWait:
                            case SyntheticTransactionVerb.SendPing:
                            case SyntheticTransactionVerb.SetHeader:
                            case SyntheticTransactionVerb.SetHeaderAll:
                            case SyntheticTransactionVerb.SetIndicator:
                            case SyntheticTransactionVerb.SetStepName:
                            case SyntheticTransactionVerb.SetTracepoint:
                            case SyntheticTransactionVerb.StoreGlobalVariable:
                            case SyntheticTransactionVerb.StoreVariable:
                            case SyntheticTransactionVerb.Var:
                            case SyntheticTransactionVerb.Verify:
                                break;

                            default:
                                verbEnum = SyntheticTransactionVerb.Unknown;
                                break;
                        }

                        break;


                    // Monitor types not named above accept no synthetic verb at all.
                    default:
                        verbEnum = SyntheticTransactionVerb.Unknown;
                        break;
                }
            }
            return verbEnum;
        }

        /// <summary>
        /// Convert the existing string version of the verb to the associated AND WAIT verb that has a given target type, if possible.
        /// </summary>
        /// <param name="verb">String verb value.</param>
        /// <param name="monitorType">Monitor type.</param>
        /// <param name="isAndWait">Sets to true to indicate the verb includes the 'AndWait' suffix.</param>
        /// <returns>The verb enumeration (<see cref="SeleniumVerb"/>), or <see cref="SeleniumVerb.Unknown"/> if
        /// conversion was unsuccessful.</returns>
        public static SeleniumVerb ConvertToVerbSelenium (string verb, AvailableMonitorType monitorType,
            out bool isAndWait)
        {
            // Lowercases and trims the text, strips a trailing "andwait" into isAndWait, looks up
            // the remainder and filters it by monitor type. isAndWait keeps its value even when
            // the verb ends up Unknown.
            SeleniumVerb verbEnum = SeleniumVerb.Unknown;
            isAndWait = false;

            if (string.IsNullOrEmpty (verb))
                return verbEnum;

            verb = verb.ToLowerInvariant().Trim ();

            if (string.IsNullOrEmpty (verb))
                return verbEnum;

            int length = verb.Length;
            // The suffix counts only if it ends the text and something precedes it. "clickandwait"
            // (length 12) has index 5 = 12 - 7 and becomes "click" with isAndWait true. "andwait"
            // alone has index 0 and is looked up unchanged.
            int index = verb.LastIndexOf ("andwait", StringComparison.OrdinalIgnoreCase);

            if (0 < index && index == length - 7)
            {
                isAndWait = true;
                verb = length > 7 ? verb.Substring (0, length - 7) : string.Empty;
            }

            // The length check keeps an empty remainder away from the lookup. A failed lookup
            // leaves TryGetValue's default in verbEnum and skips filtering.
            if (0 < verb.Length && DictionarySeleniumVerbStringToEnum.TryGetValue (verb, out verbEnum))
            {
                switch (monitorType)
                {
                    // Emulated monitors take only form-level commands. Click is accepted only with
                    // the suffix: "clickAndWait" yields Click, while plain "click" yields Unknown.
                    case AvailableMonitorType.Emulated:

                        switch (verbEnum)
                        {
                            case SeleniumVerb.Click:
                                if (!isAndWait)
                                    verbEnum = SeleniumVerb.Unknown;
                                break;


                            case SeleniumVerb.AssertHtmlSource:
                            case SeleniumVerb.AssertNotHtmlSource:
                            case SeleniumVerb.Open:
                            case SeleniumVerb.Select:
                            case SeleniumVerb.Submit:
                            case SeleniumVerb.Type:
                            case SeleniumVerb.VerifyHtmlSource:
                            case SeleniumVerb.VerifyNotHtmlSource:
                                break;


                            default:
                                verbEnum = SeleniumVerb.Unknown;
                                break;
                        }

                        break;


                    // Api monitors accept open, pause and the HTML-source checks; any AndWait
                    // suffix does not affect acceptance.
                    case AvailableMonitorType.Api:

                        switch (verbEnum)
                        {
                            case SeleniumVerb.AssertHtmlSource:
                            case SeleniumVerb.AssertNotHtmlSource:
                            case SeleniumVerb.Open:
                            case SeleniumVerb.Pause:
                            case SeleniumVerb.VerifyHtmlSource:
                            case SeleniumVerb.VerifyNotHtmlSource:
                                break;

                            default:
                                verbEnum = SeleniumVerb.Unknown;
                                break;
                        }

                        break;


                    // WebSocket monitors accept only open and pause from the Selenium set.
                    case AvailableMonitorType.WebSocket:

                        switch (verbEnum)
                        {
                            case SeleniumVerb.Open:
                            case SeleniumVerb.Pause:
                                break;

                            default:
                                verbEnum = SeleniumVerb.Unknown;
                                break;
                        }

                        break;


                    // Full browsers accept every Selenium verb the map knows.
                    case AvailableMonitorType.InternetExplorer:
                    case AvailableMonitorType.Chrome:
                    case AvailableMonitorType.Firefox:
                        break;


                    default:
                        verbEnum = SeleniumVerb.Unknown;
                        break;
                }
            }
            return verbEnum;
        }

        /// <summary>
        /// Convert a verb to the associated string constant.
        /// </summary>
        /// <param name="verb">Verb.</param>
        /// <returns>The verb as a string, or <c>null</c> if conversion was unsuccessful.</returns>
        public static string ConvertToString (SyntheticTransactionVerb verb)
        {
            // A verb absent from the map, such as Unknown, leaves verbString null, and null is
            // returned as-is.
            string verbString;

            DictionarySyntheticTransactionVerbEnumToString.TryGetValue (verb, out verbString);

            return verbString;
        }

        /// <summary>
        /// Convert a verb to the associated string constant.
        /// </summary>
        /// <param name="verb">Verb.</param>
        /// <param name="isAndWait">Sets to true to add the 'AndWait' suffix to the verb String, if this is permitted.</param>
        /// <returns>The verb as a string, or <c>null</c> if conversion was unsuccessful.</returns>
        public static string ConvertToString (SeleniumVerb verb, bool isAndWait)
        {
            string verbString;

            // The suffix is added only when the lookup succeeded, the caller asked for it and
            // CanSeleniumVerbHaveAndWait lists the verb. So (Click, true) gives "clickAndWait",
            // (Pause, true) gives "pause", and an unmapped verb gives null.
            if (DictionarySeleniumVerbEnumToString.TryGetValue (verb, out verbString) && isAndWait && CanSeleniumVerbHaveAndWait (verb))
            {
                verbString += "AndWait";
            }
            return verbString;
        }

        /// <summary>
        /// Determine if the specified verb can occur back-to-back (i.e. when more than one verb of the same name is
        /// specified in a transactional test).
        /// </summary>
        /// <param name="verb"></param>
        /// <returns></returns>
        public static bool IsVerbAllowedToOccurBackToBack (SeleniumVerb verb)
        {
            // Every Selenium verb may repeat back-to-back except Pause.
            bool allowed = true;

            switch (verb)
            {
                case SeleniumVerb.Pause:
                    allowed = false;
                    break;
            }

            return allowed;
        }

        /// <summary>
        /// Determine if the specified verb can occur back-to-back (i.e. when more than one verb of the same name is
        /// specified in a transactional test).
        /// </summary>
        /// <param name="verb"></param>
        /// <returns></returns>
        public static bool IsVerbAllowedToOccurBackToBack (SyntheticTransactionVerb verb)
        {
            // Every synthetic verb may repeat back-to-back except Sleep and WaitForNoRequest.
            bool allowed = true;

            switch (verb)
            {
                case SyntheticTransactionVerb.Sleep:
                case SyntheticTransactionVerb.WaitForNoRequest:
                    allowed = false;
                    break;
            }

            return allowed;
        }

        /// <summary>
        /// Determines if the specified verb is allowed BEFORE an OPEN verb in a Selenium transactional test.
        /// </summary>
        /// <param name="verb">The verb to test.</param>
        /// <returns>True if the verb is allowed to come BEFORE an open verb, and false otherwise.</returns>
        public static bool IsVerbAllowedBeforeOpenVerb (SyntheticTransactionVerb verb)
        {
            // Only bookkeeping verbs pass: comments, StartNewStep and the three variable verbs.
            // Every other verb returns false.
            bool isAllowed = false;
            switch (verb)
            {
                case SyntheticTransactionVerb.Comment:
                case SyntheticTransactionVerb.StartNewStep:
                case SyntheticTransactionVerb.StoreGlobalVariable:
                case SyntheticTransactionVerb.StoreVariable:
                case SyntheticTransactionVerb.Var:
                    isAllowed = true;
                    break;
            }
            return isAllowed;
        }

        /// <summary>
        /// Determines if the specified verb is passive (i.e. a verb that's not derived from a time-consuming operation).
        /// </summary>
        /// <param name="verb">The verb to test.</param>
        /// <returns>True if the verb is passive, and false otherwise.</returns>
        public static bool IsVerbPassive (SeleniumVerb verb)
        {
            // Among Selenium verbs, only ConfigOverride, DynamicStepOnNewPage and SetStepName
            // count as passive.
            bool isPassive = false;

            switch (verb)
            {
                case SeleniumVerb.ConfigOverride:
                case SeleniumVerb.DynamicStepOnNewPage:
                case SeleniumVerb.SetStepName:
                    isPassive = true;
                    break;
            }
            return isPassive;
        }

        /// <summary>
        /// Determines if the specified verb is passive (i.e. a verb that's not derived from a time-consuming operation).
        /// </summary>
        /// <param name="verb">The verb to test.</param>
        /// <returns>True if the verb is passive, and false otherwise.</returns>
        public static bool IsVerbPassive (SyntheticTransactionVerb verb)
        {
            // The synthetic set adds Comment, IgnoreDocComplete, IgnoreErrors, NoLog and
            // SetNavigatePostData to the three Selenium passive verbs.
            bool isPassive = false;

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
        /// Parses the specified transaction script.
        /// </summary>
        /// <param name="script">The transaction script to parse.</param>
        /// <param name="monitorType">The monitor type associated with the transaction.</param>
        /// <returns>A <see cref="SyntheticTransaction"/> representing the transaction parsed from the specified script.</returns>
        /// <exception cref="SyntheticTransactionException"/>
        public static SyntheticTransaction Parse (string script, AvailableMonitorType monitorType)
        {
            // Rejects null or empty text up front with SyntheticTransactionScriptEmpty. Text made
            // only of whitespace passes this check and is handled line by line.
            if (string.IsNullOrEmpty (script))
                throw new SyntheticTransactionException (WinHttpErrorCode.SyntheticTransactionScriptEmpty, "The transaction script is null or empty.");

            // Parsing is a single pass. All state that must survive from one line to the next
            // lives in the locals below and is handed to helpers by ref: the current step and
            // item, the buffered call text, the HTML cell index and values, and the Exec end key.
            SyntheticTransaction transaction = new SyntheticTransaction();
            
            // remember, a step for a SyntheticTransaction is a set of sequential SyntheticTransactionStepItems

            SyntheticTransactionStep step = null;
            // Holds the last item built by the array overload of ParseSyntheticTransactionVerb. It
            // is kept so that Exec body lines and the recorder's step-name value can be appended
            // to it on later lines.
            SyntheticTransactionStepItem item = null;

            // local variables used to parse Selenium scripts/commands

            SeleniumVerb verbSelenium = SeleniumVerb.Unknown;

            SyntheticTransactionVerb verb;

            // first, split the script into lines

            string[] lines = script.Split (new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);

            string line, verbString, restOfLine;

            // special processing for Chrome Recorder - it stored doubled-quoted literals in the "<td>" fields instead
            // of in the "<td value>" fields for the selenium HTML generated; at this point, the latter are used
            // instead (when "<td value>" fields _are_ used, those are the ones that contain the literal values, so
            // they supercede the "<td>" fields)

            string htmlTdDataFromChromeRecorder = null;
            // Lines come from splitting on both CR and LF with empty entries removed. A CRLF pair
            // therefore never creates a blank line, but a line of spaces survives until it is
            // trimmed.
            int lineLength = lines.Length;

            // flag (most notably for <xxx IS='...' .../> html for Selenium transactions):

            bool isFirstLine = true;

            // flags:

            bool isHtml = false;
            // Receives the AndWait flag from ConvertToVerbSelenium and from
            // ParseSeleniumVerbHtml's isAndWait argument, and is passed on as ParseSeleniumVerb's
            // isAndWait.
            bool isScriptTagContinued = false;

            // Passed to ParseSeleniumVerbHtml as isHtmlContinued: it is true while an HTML table
            // cell has opened but not yet closed. If the script ends in that state, the cell
            // values gathered so far are emitted after the loop.
            bool isScriptTagText = false;

            // for Selenium scripts/commands that extend beyond a single line

            StringBuilder sbSeleniumCommandBuilder = new StringBuilder();

            // this is used to delineate the End Key that terminates a multiple line Exec SyntheticTransactionStepItem

            string execEndKey = null;

            // for Selenium HTML commands that could extend across more than one line. Use ints for faster comparison
            // than string comparison

            int seleniumHtmlParamIndex = 0;

            // param1 and param2 hold the target and value cells of the HTML row being read.
            // ParseSeleniumVerbHtml clears both after it emits the command.
            string param1 = null;  // SelectTarget
            string param2 = null;  // SelectValue
            // Stays null until the selenium.base link is seen. While it is null,
            // ParseSeleniumVerbHtml looks for nothing else, so table rows before that link, or in
            // an HTML script without it, produce no commands.
            string htmlBaseUrl = null;

            // Set while a parenthesized call in a non-HTML script has not yet reached its closing
            // parenthesis; sbSeleniumCommandBuilder then holds its text so far.
            bool isSeleniumHtmlMethodCallContinued = false;

            // Reused buffer: ParseSeleniumVerbWithMultipleParameters creates it on first use and
            // clears it on later calls.
            List<string> listParameters = null;

            // True between a recorder row holding the setstepname verb and the following row,
            // whose cell text becomes the step name.
            bool setStepName = false;

            for (int index = 0; index < lineLength; index++)
            {
                // Cleared every line so that the step-name branch cannot pick up a previous row's
                // cell text.
                htmlTdDataFromChromeRecorder = null;

                line = lines[index].Trim ();
                Match matchVerb;

                Match matchDataFromChromeRecorder = RegexChromeRecorder.Match (line);
                Match matchSetStepName= RegexHasSetStepName.Match (line);
                // '|' binds tighter than '&&', so the test reads: skip the line if it is empty
                // after trimming and either no call is being continued or the script is HTML. An
                // empty line inside a continued parenthesized call is kept, so its line break
                // reaches the buffer.
                if (0 == line.Length && !isSeleniumHtmlMethodCallContinued | isHtml) continue;
                // A Chrome recorder cell is rewritten before mode detection. A cell mentioning
                // setstepname becomes its own lowercased text, so the HTML branch can compare it
                // with SetStepName. Any other cell becomes a bare "<td>…</td>" line that the HTML
                // cell regexes understand; a recorder cell holding open becomes "<td>open</td>".
                if(matchDataFromChromeRecorder.Success)
                {
                    htmlTdDataFromChromeRecorder = matchDataFromChromeRecorder.Groups[2].Value;
                    if (matchSetStepName.Success)
                    {
                        line = htmlTdDataFromChromeRecorder.ToLower();
                    }
                    else
                    {
                        line = "<td>" + htmlTdDataFromChromeRecorder + "</td>";
                    }
                }
                // The first line that survives the blank-line test decides the mode for the whole
                // script. A recorder cell rewritten to a "<td>" line is a tag line, so it selects
                // HTML mode.
                if (isFirstLine)
                {
                    isFirstLine = false;

                    // decipher if transaction is Selenium HTML

                    matchVerb = RegexSeleniumHtmlLine.Match (line);

                    isHtml = matchVerb.Success;
                }
                if (!isHtml)
                {
                    // if this line contains Selenium HTML, it breaks the non-HTML selenium verb parsing!

                    if (!isSeleniumHtmlMethodCallContinued)
                    {
                        // Outside an Exec block. IsNullOrEmpty is used here while the line
                        // overload tests the key against null only; the two agree because the key
                        // is either null or a non-empty "…END" string.
                        if (string.IsNullOrEmpty (execEndKey))
                        {
                            // non-html selenium verbs can have new lines in a "middle" of a verb's parameters

                            matchVerb = RegexParenthesizedMethod.Match (line);

                            if (matchVerb.Success)
                            {
                                // The call is assumed incomplete until ValidateSeleniumMethodEnd
                                // finds the closing parenthesis. The Selenium verb resolved here
                                // is kept in verbSelenium for any continuation lines.
                                isSeleniumHtmlMethodCallContinued = true;

                                verbString = matchVerb.Groups[1].ToString ();

                                // Monitor filtering already applies here. A verb disallowed for
                                // the monitor comes back Unknown, and the line is then retried as
                                // a synthetic verb below.
                                verbSelenium = ConvertToVerbSelenium (verbString, monitorType, out isScriptTagContinued);

                                restOfLine = matchVerb.Groups[3].ToString ();

                                // On success restOfLine is cut to the text before the matching
                                // ')'. For the rest text 'id=q', 'x') this leaves 'id=q', 'x'.
                                if (ValidateSeleniumMethodEnd(ref restOfLine))
                                {
                                    // the Selenium method fits on one line, so parse it now

                                    isSeleniumHtmlMethodCallContinued = false;

                                    if (SeleniumVerb.Unknown != verbSelenium)
                                    {
                                        // The arguments come from inside parentheses, so
                                        // isUsingParentheses is true and the comma splitter is
                                        // used.
                                        ParseSeleniumVerb (transaction, ref step, verbSelenium, restOfLine, isScriptTagContinued, true, false, null);
                                    }
                                    else
                                    {
                                        // Reached only when the name is not a Selenium verb for
                                        // this monitor. The same name is tried as a synthetic
                                        // verb, and a line that is neither is dropped without
                                        // error.
                                        verb = ConvertToVerb (verbString, monitorType);
                                        if (SyntheticTransactionVerb.Unknown != verb)
                                        {
                                            ParseSeleniumVerbWithMultipleParameters (restOfLine, ref listParameters);
                                            // The verb is inserted at index 0 so the array matches
                                            // the layout the array overload expects: parts[0] is
                                            // the verb and parameters start at 1. The ","
                                            // separator makes that overload treat the parameters
                                            // as CSV values and skip PrepareParameters.
                                            listParameters.Insert (0, verbString);
                                            ParseSyntheticTransactionVerb(transaction, ref step, ref item, verb,
                                                listParameters.ToArray(), ",",
                                                line, index, monitorType, ref execEndKey);
                                        }
                                    }
                                }
                                else
                                {
                                    // The trimmed remainder and a CRLF are buffered, and the next
                                    // lines are appended until the parentheses close. Only the
                                    // Selenium verb is carried forward. If it is Unknown, the
                                    // assembled text is later handed to ParseSeleniumVerb, which
                                    // returns without adding anything.
                                    sbSeleniumCommandBuilder.Append (restOfLine + "\r\n");
                                }
                            }
                            else
                            {
                                // With no parenthesized form, the line is split on spaces and
                                // checked first as a synthetic verb, then as a Selenium verb.
                                ParseSyntheticTransactionVerb (transaction, ref step, ref item, line, index, monitorType,
                                    ref execEndKey, true);
                            }
                        }
                        else
                        {
                            // Inside an Exec block Selenium matching is off. The line is either
                            // appended raw to the Exec item or recognized as the end keyword.
                            ParseSyntheticTransactionVerb (transaction, ref step, ref item, line, index, monitorType, ref execEndKey, false);
                        }
                    }
                    else
                    {
                        // Continuation of a parenthesized call: the buffer plus this line is
                        // tested again. For example, type("id=q", buffers "id=q", plus CRLF. The
                        // next line "hello") then completes it, and the comma splitter turns the
                        // result into two arguments after trimming.
                        restOfLine = sbSeleniumCommandBuilder + line;

                        if (ValidateSeleniumMethodEnd(ref restOfLine))
                        {
                            // Clearing the buffer and the flag here is what lets the next line
                            // start a fresh command.
                            sbSeleniumCommandBuilder.Length = 0;
                            isSeleniumHtmlMethodCallContinued = false;
                            ParseSeleniumVerb (transaction, ref step, verbSelenium, restOfLine, isScriptTagContinued, true, false, null);
                        }
                        else
                        {
                            sbSeleniumCommandBuilder.Append (line + "\r\n");
                        }
                    }
                }
                else
                {
                    // Recorder step-name pattern. The verb row goes through the line overload as a
                    // bare setstepname, which builds a SetStepName item with no parameter and does
                    // not store it. The next row then supplies the name.
                    if(line == SetStepName && !setStepName)
                    {
                        ParseSyntheticTransactionVerb (transaction, ref step, ref item, line, index, monitorType, ref execEndKey, false);
                        setStepName = true;
                    }
                    else if(setStepName)
                    {
                        // The following row's recorder cell text becomes the item's parameter, and
                        // only now is the item placed in the current step. If that row is not a
                        // recorder cell, the text is null because it is cleared every line.
                        item.Add(htmlTdDataFromChromeRecorder);

                        step.Add (item);
                        setStepName = false;
                    }
                    else
                    {
                        // All other HTML lines feed the cell state machine, which emits a command
                        // once a row's three cells are complete.
                        ParseSeleniumVerbHtml (transaction, ref step, line, monitorType, ref htmlBaseUrl, ref verbSelenium, ref isScriptTagContinued,
                            ref isScriptTagText, ref seleniumHtmlParamIndex, ref param1, ref param2);
                    }
                }
            }

            // A call still open at the end of the script is parsed with whatever text was
            // buffered, even though no closing parenthesis was found.
            if (isSeleniumHtmlMethodCallContinued && 0 < sbSeleniumCommandBuilder.Length)
            {
                ParseSeleniumVerb (transaction, ref step, verbSelenium, sbSeleniumCommandBuilder.ToString(),
                    isScriptTagContinued, true, false, null);
            }
            else if (isScriptTagText)
            {
                // An HTML cell still open at the end is emitted as an HTML command with the target
                // and value read so far.
                ParseSeleniumVerb (transaction, ref step, verbSelenium, param1, isScriptTagContinued, false, true, param2);
            }

            // These two calls run only after every line has been turned into steps. Validate
            // receives the same monitor type that filtered the verbs.
            transaction.ConvertToSelenium();

            transaction.Validate (monitorType);

            return transaction;
        }

        /// <summary>
        /// Returns the index of the first option whose optionAttributeName attribute matches, or
        /// -1. A regex, when given, takes precedence over stringMatch; with neither, no search
        /// runs. Options that lack the attribute or hold null for it are skipped. String matching
        /// ignores case, so "US" finds an option whose value is "us".
        /// </summary>
        private static int SearchSelectElementByRegexOrString (string optionAttributeName, List<Dictionary<string, string>> listSelectOptionDictionaries,
            Regex regex = null, string stringMatch = null)
        {
            bool doRegex = false;
            if(regex != null)
            {
                doRegex = true;
            }
            else if (stringMatch == null) return -1;

            int count = listSelectOptionDictionaries.Count;
            string textValue;
            int indexMatch = -1;

            Dictionary<string, string> dictSelectOption;
            for(int index = 0; index < count; index++)
            {
                dictSelectOption = listSelectOptionDictionaries[index];
                if (!dictSelectOption.TryGetValue (optionAttributeName, out textValue))
                    continue;
                if (textValue == null) continue;
                if (doRegex)
                {
                    if (regex.Match (textValue).Success)
                    {
                        indexMatch = index;
                        break;
                    }
                }
                else
                {
                    if (string.Equals(textValue.ToString(), stringMatch, StringComparison.OrdinalIgnoreCase))
                    {
                        indexMatch = index;
                        break;
                    }
                }
            }
            return indexMatch;
        }

        /// <summary>
        /// Gets the option index of the optionLocator in a select element.
        /// </summary>
        /// <param name="data">The optionLocator that was passed to the select element.</param>
        /// <param name="getListOptionElementAttributeDictionaries">A delegate that an object as input parameter and returns a Dictionary of attributes and their respective values associated with that element which represents an option of the parameter object as a select element.</param>
        /// <param name="selectObject">The select element as an object that will be used for the delegate for getting a Dictionary of attributes</param>
        /// <returns></returns>
        public static int GetSelectIndexByOptionLocator (string data, Func<object, List<Dictionary<string, string>>> getListOptionElementAttributeDictionaries, object selectObject)
        {
            // Splits the locator into an optional type keyword and a value, asks the delegate for
            // the option attribute dictionaries, and resolves the index. The result is -1 for
            // empty input or no match. The delegate is called inside each branch, so the index
            // refers to the order of the list it returns.
            int index = -1;
            if (!string.IsNullOrEmpty (data))
            {
                Match match = RegexOptionLocator.Match (data);
                if (match != null && match.Success)
                {
                    // The '=' in RegexOptionLocator is optional, so a keyword at the start is
                    // taken as the type even without it. "value=us" gives type value and value us,
                    // and "index3" gives type index and value 3.
                    string locatorType = match.Groups[1].ToString().ToLowerInvariant();
                    string locatorValue = match.Groups[2].ToString().Trim();
                    int indexValue;
                    Regex regex = null;
                    switch (locatorType)
                    {
                        case "id":
                            index = SearchSelectElementByRegexOrString("id", getListOptionElementAttributeDictionaries (selectObject), null, locatorValue);
                            break;

                        case "value":
                            index = SearchSelectElementByRegexOrString ("value", getListOptionElementAttributeDictionaries (selectObject), null, locatorValue);
                            break;

                        case "index":
                            // An index is accepted without consulting attributes if it parses and
                            // lies inside the list. With three options, "index=2" returns 2, while
                            // "index=3" or "index=-1" returns -1.
                            if (int.TryParse (locatorValue, out indexValue) && indexValue > -1 &&
                            indexValue < getListOptionElementAttributeDictionaries (selectObject).Count)
                                index = indexValue;
                            break;

                        case "label":
                        case "":
                        default:
                            // With no keyword, the whole original text is the label pattern, so
                            // "California" is matched against each option's label. SeleniumUtility
                            // builds the regex; if it leaves regex null, the search receives
                            // neither a regex nor a string and returns -1.
                            if (locatorType != "label") locatorValue = data;
                            SeleniumUtility.GetRegularExpressionFromPattern (locatorValue, out regex);
                            index = SearchSelectElementByRegexOrString ("label", getListOptionElementAttributeDictionaries (selectObject), regex, null);
                            break;
                    }
                }
            }
            return index;
        }

        /// <summary>
        /// Produces the step-separator comment; 7 gives "// Step - 7" followed by CRLF. The
        /// invariant culture keeps the digits plain.
        /// </summary>
        internal static string GetCommentStepNumber (int step)
        {
            return string.Format (CultureInfo.InvariantCulture, FormatCommentStepNumber, step);
        }

        #region Parameter OnSet Handlers

        /// <summary>
        /// Each handler casts sender to ConfigParameter, so it must be raised only by the parameter
        /// AddParameters attached it to. It stores that parameter's current value in the static
        /// field behind the matching property.
        /// </summary>
        private static void param_OnSetValueMaxTestTimeSecBrowser (object sender, EventArgs e)
        {
            _maxTestTimeSecBrowser = ((ConfigParameter)sender).ValueInt;
        }

        private static void param_OnSetValueMaxTestTimeSecEmulated (object sender, EventArgs e)
        {
            _maxTestTimeSecEmulated = ((ConfigParameter)sender).ValueInt;
        }

        private static void param_OnSetValueMaxSteps (object sender, EventArgs e)
        {
            _maxSteps = ((ConfigParameter)sender).ValueInt;
        }

        private static void param_OnSetValueDefaultWaitSleepMSec (object sender, EventArgs e)
        {
            _defaultWaitSleepMSec = ((ConfigParameter)sender).ValueInt;
        }

        private static void param_OnSetValueDefaultWaitSleepMSecImplicit (object sender, EventArgs e)
        {
            _defaultWaitSleepMSecImplicit = ((ConfigParameter)sender).ValueInt;
        }

        private static void param_OnSetValueStandardizeTransaction (object sender, EventArgs e)
        {
            // Reads ValueBool because this parameter was built from a boolean default rather than
            // integer limits.
            _standardizeTransaction = ((ConfigParameter)sender).ValueBool;
        }

        #endregion

        /// <summary>
        /// Trims data and, when StringUtility.FindEndOfString reports that the '(' and ')' pairing
        /// completes, cuts data to its first offsetOut characters. The trim is written back even on
        /// failure, so the caller buffers trimmed text.
        /// </summary>
        private static bool ValidateSeleniumMethodEnd (ref string data)
        {
            if (string.IsNullOrEmpty (data))
                return false;


            // since methods are of form "command(param1,param2)", check to see if there's a closing paren at the
            // end of string - non-escaped, of course!

            data = data.Trim();

            int offsetIn = 0;
            int offsetOut;

            bool isComplete = StringUtility.FindEndOfString (data, '(', ')', ref offsetIn, out offsetOut);

            if (isComplete)
                data = data.Substring (0, offsetOut);

            return isComplete;
        }

        /// <summary>
        /// It parses each parameter separately depending on the condition of verb and amount of its parameters. 
        /// </summary>
        /// <param name="transaction">The transaction for the test.</param>
        /// <param name="step">The <see cref="SyntheticTransactionStep"/>. A transaction contains at least one step of each
        /// of which contains individual commands.</param>
        /// <param name="line">The line of text containing the command.</param>
        /// <param name="monitorType">The type of the monitor.</param>
        /// <param name="seleniumBaseUrl">The base URL for a Selenium transaction.</param>
        /// <param name="verbSelenium">The verb determined from the Selenium command line.</param>
        /// <param name="isAndWait">Flag indicating if the command is an 'AndWait' command.</param>
        /// <param name="isHtmlContinued">Flag indicating if the HTML record continues on the next HTML record (i.e. the
        /// previous record was incomplete).</param>
        /// <param name="seleniumParamIndex">For Selenium HTML scripts, this is used to track the number of parameters seen thus far.</param>
        /// <param name="param1">The first parameter of the <see cref="SyntheticTransactionStepItem"/>.</param>
        /// <param name="param2">The second parameter of the <see cref="SyntheticTransactionStepItem"/>.</param>
        private static void ParseSeleniumVerbHtml (SyntheticTransaction transaction, ref SyntheticTransactionStep step, string line, AvailableMonitorType monitorType,
            ref string seleniumBaseUrl, ref SeleniumVerb verbSelenium, ref bool isAndWait, ref bool isHtmlContinued,
            ref int seleniumParamIndex, ref string param1, ref string param2)
        {
            // A small state machine spread over calls. seleniumParamIndex values 0, 1 and 2 stand
            // for the command, target and value cells of one table row, and reaching 3 emits the
            // row. Its state lives in Parse's locals passed by ref, which lets one cell span
            // several lines.
            Match match;

            // FYI, HTML-based Selenium commands can contain only 3 fields, at most. As they're processed, they are
            // accumulated in the SyntheticTransactionStepItem.

            if (null == seleniumBaseUrl)
            {
                // search for the "base URL" - needed for open() commands that use relative URLs (i.e. start with "/")
                // e.g.:
                // <link rel="selenium.base" href="http://localhost/" />

                match = RegexSeleniumHtmlBase.Match (line);

                // Until this matches, each line is only searched for the base link and no cell
                // parsing happens.
                if (match.Success)
                    seleniumBaseUrl = match.Groups[1].ToString ();
            }
            else
            {
                if (!isHtmlContinued)
                {
                    match = RegexSeleniumHtmlTdValueStart.Match (line);

                    if (match.Success)
                    {
                        // An empty remainder after the cell text means the closing tag is on a
                        // later line, so the following lines are read as continuation.
                        isHtmlContinued = (0 == match.Groups[2].Length);

                        switch (seleniumParamIndex)
                        {
                            case 0: // command

                                verbSelenium = ConvertToVerbSelenium (match.Groups[1].ToString(), monitorType, out isAndWait);

                                // An unknown command cell leaves the index at 0, so the row's next
                                // cells are each tried as commands too. A target whose text
                                // happens to be a verb name would therefore start a command.
                                if (SeleniumVerb.Unknown != verbSelenium)
                                    seleniumParamIndex++;

                                break;


                            case 1: // first parameter (target)

                                // Cell text is HTML-decoded, so &amp; becomes &.
                                param1 = HttpUtility.HtmlDecode (match.Groups[1].ToString());

                                // A target cell still open stays at index 1, so the continuation
                                // lines extend param1.
                                if (!isHtmlContinued)
                                    seleniumParamIndex++;
                                break;


                            case 2: // second parameter (parameter value/option)

                                param2 = HttpUtility.HtmlDecode (match.Groups[1].ToString());
                                // A multi-line value leaves seleniumParamIndex at 2 so that the
                                // continuation branch appends to param2.
                                if (!isHtmlContinued)
                                    seleniumParamIndex++;

                                break;
                        }
                    }
                }
                else
                {
                    // A continuation line either closes the cell, appending the text before </td>
                    // and moving to the next cell, or is appended whole after a CRLF. At index 0
                    // nothing is appended, so a command cell spread across lines only clears its
                    // open state when it closes.
                    match = RegexSeleniumHtmlTdValueEnd.Match (line);

                    if (match.Success)
                    {
                        isHtmlContinued = false;

                        switch (seleniumParamIndex)
                        {
                            case 1:
                                param1 = param1 + "\r\n" + HttpUtility.HtmlDecode (match.Groups[1].ToString());
                                seleniumParamIndex++;
                                break;

                            case 2:
                                param2 = param2 + "\r\n" + HttpUtility.HtmlDecode (match.Groups[1].ToString());
                                seleniumParamIndex++;
                                break;
                        }
                    }
                    else
                    {
                        switch (seleniumParamIndex)
                        {
                            case 1:
                                param1 = param1 + "\r\n" + HttpUtility.HtmlDecode (line);
                                break;

                            case 2:
                                param2 = param2 + "\r\n" + HttpUtility.HtmlDecode (line);
                                break;
                        }
                    }
                }

                // A full row is ready. An open target starting with '/' is joined to the base URL.
                // The command is then emitted with isHtml true, so the two-argument verbs take
                // param2 directly, and the row state is reset for the next row.
                if (3 == seleniumParamIndex)
                {
                    if (SeleniumVerb.Open == verbSelenium && !string.IsNullOrEmpty (param1) && param1.IndexOf ('/') == 0)
                    {
                        // open() command uses URL relative to the "AJAX" root URL page

                        param1 = UrlUtility.ConvertRelativeToAbsoluteUrl (seleniumBaseUrl, param1);
                    }

                    ParseSeleniumVerb (transaction, ref step, verbSelenium, param1, isAndWait, false, true, param2);

                    seleniumParamIndex = 0;
                    param1 = null;
                    param2 = null;
                }
            }
        }

        private static void ParseSeleniumVerb (SyntheticTransaction transaction, ref SyntheticTransactionStep step,
            SeleniumVerb verb, string data, bool isAndWait, bool isUsingParentheses, bool isHtml, string secondParameter)
        {
            if (SeleniumVerb.Unknown == verb)
                return;

            // Trimming happens once here, so every branch sees data without outer whitespace.
            if (null != data)
                data = data.Trim ();

            SyntheticTransactionStepItem item = null;

            string[] strings;
            string parameter1;
            string parameter2;
            string parameter3;

            int index;
            List<string> listParameters = null;

            switch (verb)
            {
                // Modifier-key verbs take no arguments, and any data is ignored.
                case SeleniumVerb.AltKeyDown:
                case SeleniumVerb.AltKeyUp:
                case SeleniumVerb.ControlKeyDown:
                case SeleniumVerb.ControlKeyUp:
                case SeleniumVerb.ShiftKeyDown:
                case SeleniumVerb.ShiftKeyUp:
                    item = AddSyntheticTransactionStepItem (transaction, ref step, verb, isAndWait);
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
                    // Locator verbs: the first argument is the element locator. It is added with
                    // its flags in the positions the two-argument group fills from
                    // DoesSeleniumVerbSecondParameterUseXPath and
                    // DoesSeleniumVerbSecondParameterUseSearchPattern, here true and false. An
                    // optional second argument is used only by the WaitFor verbs, as a wait time.
                    if (!string.IsNullOrEmpty (data))
                    {
                        parameter1 = null;
                        parameter2 = null;

                        if (isUsingParentheses)
                        {
                            ParseSeleniumVerbWithMultipleParameters (data, ref listParameters);

                            parameter1 = listParameters[0];

                            if (listParameters.Count >= 2)
                                parameter2 = listParameters[1];
                        }
                        else
                        {
                            // Without parentheses the whole text is one locator, unescaped of
                            // quotes, and the HTML value cell arrives as secondParameter.
                            parameter1 = StringUtility.UnescapeViaBackslash (data, '"', '\'');
                            parameter2 = secondParameter;
                        }

                        if (!string.IsNullOrEmpty (parameter1))
                        {
                            item = AddSyntheticTransactionStepItem (transaction, ref step, verb, isAndWait);
                            item.Add (parameter1, true, true, false);

                            switch (verb)
                            {
                                case SeleniumVerb.WaitForChecked:
                                case SeleniumVerb.WaitForElementPresent:
                                case SeleniumVerb.WaitForElementNotPresent:
                                case SeleniumVerb.WaitForNotChecked:
                                case SeleniumVerb.WaitForNotVisible:
                                case SeleniumVerb.WaitForVisible:
                                    AddWaitVerbSleepParameter (item, parameter2);
                                    break;
                            }
                        }
                    }
                    break;


                // Open keeps its URL as one argument unless it can tell a second argument apart,
                // because a URL can contain commas.
                case SeleniumVerb.Open:
                    if (!string.IsNullOrEmpty (data))
                    {
                        // for Open, the only special case is when the second parameter was defined (with parens method
                        // commands, only)

                        parameter2 = null;

                        if (isUsingParentheses)
                        {
                            switch(data[0])
                            {
                                case '"':
                                case '\'':

                                    // We've something like this: OpenAndWait("\"http://localhost/Results.aspx\", 0")

                                    ParseSeleniumVerbWithMultipleParameters (data, ref listParameters);

                                    parameter1 = listParameters[0];

                                    if (listParameters.Count >= 2)
                                        parameter2 = listParameters[1];

                                    break;


                                default:

                                    // Seems to be bad syntax - but there could be a comma _within_ the URL, which is not escaped in
                                    // this case!

                                    if (data.Contains(", "))
                                    {
                                        // and we've something like this: OpenAndWait("http://localhost/Results, for search.aspx, 0")
                                        // Hence, the URL includes a "comma" plus a space!

                                        ParseSeleniumVerbWithMultipleParameters (data, ref listParameters);

                                        parameter1 = listParameters[0];

                                        if (listParameters.Count >= 2)
                                            parameter2 = listParameters[1];

                                    }
                                    else
                                    {
                                        // We've something like this: OpenAndWait("http://localhost/Results.aspx")

                                        parameter1 = data;
                                    }
                                    break;
                            }
                        }
                        else
                        {
                            // HTML and space-separated sources give the whole text as the URL,
                            // with quotes unescaped; an HTML value cell is not used for Open.
                            parameter1 = StringUtility.UnescapeViaBackslash (data, '"', '\'');
                        }

                        item = AddSyntheticTransactionStepItem (transaction, ref step, verb, isAndWait);
                        item.Add (parameter1, true, false, false);

                        // The second argument is stored only when it is non-empty.
                        if (!string.IsNullOrEmpty (parameter2))
                            item.Add (parameter2, true, false, false);
                    }
                    break;


                // Pause, RunScript and SetSpeed take one argument, unescaped of quotes. It is not
                // split at commas, so a script body keeps them.
                case SeleniumVerb.Pause:
                case SeleniumVerb.RunScript:
                case SeleniumVerb.SetSpeed:
                    if (!string.IsNullOrEmpty (data))
                    {
                        item = AddSyntheticTransactionStepItem (transaction, ref step, verb, isAndWait);

                        data = StringUtility.UnescapeViaBackslash (data, '"', '\'');

                        item.Add (data, true, false, false);
                    }
                    break;


                // Text and page checks: the first argument is a search pattern, hence the last
                // flag is true. WaitFor verbs may add a wait time from the second argument.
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
                    if (!string.IsNullOrEmpty (data))
                    {
                        parameter1 = null;
                        parameter2 = null;

                        if (isUsingParentheses)
                        {
                            ParseSeleniumVerbWithMultipleParameters (data, ref listParameters);

                            parameter1 = listParameters[0];

                            if (listParameters.Count >= 2)
                                parameter2 = listParameters[1];
                        }
                        else
                        {
                            parameter1 = StringUtility.UnescapeViaBackslash (data, '"', '\'');
                            parameter2 = secondParameter;
                        }

                        if (!string.IsNullOrEmpty (parameter1))
                        {
                            item = AddSyntheticTransactionStepItem (transaction, ref step, verb, isAndWait);
                            item.Add (parameter1, true, false, true);

                            switch (verb)
                            {
                                // see if we need to add the comprable "optional" wait time parameter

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
                                    AddWaitVerbSleepParameter (item, parameter2);
                                    break;
                            }
                        }
                    }
                    break;


                // Two-argument verbs need both a target and a value, and the item is added only
                // when both are non-empty. The value's flags come from the two Does… tests: only
                // DragAndDropToObject marks it as XPath, and the Assert, Verify and WaitFor value
                // checks mark it as a pattern.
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
                    if (!string.IsNullOrEmpty (data))
                    {
                        parameter1 = null;
                        parameter2 = null;
                        parameter3 = null;

                        if (isUsingParentheses)
                        {
                            ParseSeleniumVerbWithMultipleParameters (data, ref listParameters);

                            // Fewer than two comma parts leaves both arguments null, so nothing is
                            // added. The value goes through SeleniumUtility.EscapeAttributeValue
                            // on the parenthesized and HTML paths, but not on the space path.
                            if (listParameters.Count >= 2)
                            {
                                parameter1 = listParameters[0];
                                parameter2 = SeleniumUtility.EscapeAttributeValue (listParameters[1]);

                                if (listParameters.Count >= 3)
                                    parameter3 = listParameters[2];
                            }
                        }
                        else if (isHtml)
                        {
                            parameter1 = data;
                            parameter2 = SeleniumUtility.EscapeAttributeValue (secondParameter);
                        }
                        else
                        {
                            // Space path: the text is split on spaces with quote characters passed
                            // to the splitter. With exactly two pieces the second is the value as
                            // is. With three or more, everything after the first piece is rejoined
                            // with spaces and passed through EscapeViaBackslash for ',' and single
                            // quotes.
                            strings = StringUtility.Split (data, ' ', '"', '\'', false, true);

                            if (2 <= strings.Length)
                            {
                                parameter1 = strings[0].Trim();

                                if (2 == strings.Length)
                                    parameter2 = strings[1].Trim();
                                else
                                    parameter2 = StringUtility.EscapeViaBackslash (string.Join (" ", strings, 1, strings.Length - 1),
                                        ',', '\'');
                            }
                        }

                        if (!string.IsNullOrEmpty (parameter1) && !string.IsNullOrEmpty (parameter2))
                        {
                            item = AddSyntheticTransactionStepItem (transaction, ref step, verb, isAndWait);
                            item.Add (parameter1, true, true, false);
                            item.Add (parameter2, true, DoesSeleniumVerbSecondParameterUseXPath (verb),
                                DoesSeleniumVerbSecondParameterUseSearchPattern (verb));

                            // parameter3 can be set only on the parenthesized path, so a wait time
                            // for these WaitFor verbs comes only from a third comma-separated
                            // argument.
                            switch (verb)
                            {
                                // see if we need to add the comprable "optional" wait time parameter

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
                                    AddWaitVerbSleepParameter (item, parameter3);
                                    break;
                            }
                        }
                    }
                    break;


                // Submit is added even with no argument. A given form locator is unescaped and
                // stored with the locator flag set.
                case SeleniumVerb.Submit:
                    item = AddSyntheticTransactionStepItem (transaction, ref step, verb, isAndWait);

                    if (!string.IsNullOrEmpty (data))
                    {
                        data = StringUtility.UnescapeViaBackslash (data, '"', '\'');

                        item.Add (data, true, true, false);
                    }
                    break;


                // AddScript takes a script and an optional second argument. In parenthesized form
                // the split is at the last comma, so commas inside the script survive: 'var a=1,
                // b=2;', 'x' splits just before 'x'. A comma at position 0 or at the very end
                // means no split, and the whole text is the script.
                case SeleniumVerb.AddScript:
                    if (!string.IsNullOrEmpty (data))
                    {
                        parameter1 = null;
                        parameter2 = null;

                        if (isUsingParentheses)
                        {
                            index = data.LastIndexOf (',');

                            if (0 < index && index < data.Length -1)
                            {
                                parameter1 = StringUtility.UnescapeViaBackslash (data.Substring (0, index).Trim(), '"', '\'');
                                parameter2 = StringUtility.UnescapeViaBackslash (data.Substring (index + 1).Trim(), '"', '\'');
                            }
                            else
                            {
                                parameter1 = StringUtility.UnescapeViaBackslash (data.Trim(), '"', '\'');
                            }
                        }
                        else if (isHtml)
                        {
                            parameter1 = data;
                            parameter2 = secondParameter;
                        }
                        else
                        {
                            // Space path: one piece is the script, and two pieces are the script
                            // and the second argument. With more pieces, the last one is the
                            // second argument and the rest, rejoined and backslash-escaped, form
                            // the script.
                            strings = StringUtility.Split (data, ' ', '"', '\'', false, true);

                            if (1 <= strings.Length)
                            {
                                if (2 == strings.Length)
                                {
                                    parameter1 = strings[0].Trim();
                                    parameter2 = strings[1].Trim();
                                }
                                else if (1 == strings.Length)
                                {
                                    parameter1 = strings[0].Trim();
                                }
                                else
                                {
                                    parameter1 = StringUtility.EscapeViaBackslash(string.Join (" ", strings, 0, strings.Length-1),
                                        ',', '\'');
                                    parameter2 = strings[strings.Length -1].Trim();
                                }
                            }
                        }

                        if (!string.IsNullOrEmpty (parameter1))
                        {
                            item = AddSyntheticTransactionStepItem (transaction, ref step, verb, isAndWait);
                            item.Add (parameter1, true, false, false);

                            if (!string.IsNullOrEmpty (parameter2))
                                item.Add (parameter2, true, false, false);
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Stores an optional per-command wait only when the value parses as an integer, lies
        /// within MinInt..MaxInt of the explicit wait limits and differs from DefaultWaitSleepMSec.
        /// A value equal to the current default is left out, so the item carries no wait argument.
        /// Null, non-numeric and out-of-range values add nothing and raise no error.
        /// </summary>
        private static void AddWaitVerbSleepParameter (SyntheticTransactionStepItem item, string value)
        {
            int newValueInt;

            if (!string.IsNullOrEmpty (value) && int.TryParse (value, out newValueInt) &&
                newValueInt >= ParameterDefaultWaitSleepMSecLimits.MinInt &&
                newValueInt <= ParameterDefaultWaitSleepMSecLimits.MaxInt &&
                newValueInt != DefaultWaitSleepMSec)
            {
                // The value is rewritten from the parsed number with the invariant culture, so an
                // input like "+5000" is stored as "5000".
                item.Add (newValueInt.ToString (CultureInfo.InvariantCulture), true, false, false);
            }
        }

        /// <summary>
        /// Only DragAndDropToObject has an element locator as its second argument.
        /// </summary>
        private static bool DoesSeleniumVerbSecondParameterUseXPath (SeleniumVerb verb)
        {
            bool usesXPath = false;

            switch (verb)
            {
                case SeleniumVerb.DragAndDropToObject:
                    usesXPath = true;
                    break;
            }

            return usesXPath;
        }

        /// <summary>
        /// Determines if the 2nd. parameter for the specified Selenium verb is a search pattern.
        /// </summary>
        /// <param name="verb"></param>
        /// <returns></returns>
        public static bool DoesSeleniumVerbSecondParameterUseSearchPattern (SeleniumVerb verb)
        {
            // True for the Assert, Verify and WaitFor value, text and selection checks, whose
            // expected value is a pattern. AddSelection, Select, Type and the positional verbs
            // return false.
            bool usesPattern = false;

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
                    usesPattern = true;
                    break;
            }
            return usesPattern;
        }

        /// <summary>
        /// Determines if the 2nd. parameter for the specified SyntheticTransaction verb is a search pattern.
        /// </summary>
        /// <param name="verb"></param>
        /// <returns></returns>
        public static bool DoesSyntheticTransactionVerbSecondParameterUseSearchPattern (SyntheticTransactionVerb verb)
        {
            // Only the header checks take a pattern as their second argument; the response-code
            // checks do not.
            bool usesPattern = false;

            switch (verb)
            {
                case SyntheticTransactionVerb.AssertHttpResponseHeader:
                case SyntheticTransactionVerb.AssertNotHttpResponseHeader:
                case SyntheticTransactionVerb.VerifyHttpResponseHeader:
                case SyntheticTransactionVerb.VerifyNotHttpResponseHeader:
                    usesPattern = true;
                    break;
            }

            return usesPattern;
        }

        /// <summary>
        /// Splits call arguments at commas that are outside quotes and outside nested parentheses,
        /// then trims and unescapes each part. '"id=q", "a,b"' gives the parts "id=q" and "a,b",
        /// and 'f(1,2), x' gives f(1,2) and x. Empty parts between consecutive commas are dropped,
        /// so 'a,,b' gives two parts. The result lands in listParts, which is created if null and
        /// cleared otherwise.
        /// </summary>
        private static void ParseSeleniumVerbWithMultipleParameters (string data, ref List<string> listParts)
        {
            int length = data.Length;
            int index;
            char charRead;

            // charEscapedBy remembers which quote opened the current run, so the other quote
            // character inside that run is plain text.
            char charEscapedBy = '\0';
            int countParentheses = 0;

            StringBuilder sbPart = new StringBuilder();
            bool isEscaped = false;
            bool isEscapedByChar = false;

            if (null == listParts)
                listParts = new List<string>();
            else
                listParts.Clear();

            for (index = 0; index < length; index++)
            {
                charRead = data[index];

                switch (charRead)
                {
                    case ',':

                        // if escaped, keep the backslash since it doesn't escape this character

                        if (isEscaped)
                        {
                            // An escaped comma keeps its backslash but still splits when it is
                            // outside quotes and parentheses; the input a\,b yields the parts a\
                            // and b.
                            isEscaped = false;
                            sbPart.Append ('\\');
                        }

                        if (!isEscapedByChar && countParentheses == 0)
                        {
                            // got a new part

                            if (0 < sbPart.Length)
                            {
                                listParts.Add (sbPart.ToString());
                                sbPart.Length = 0;
                            }
                        }
                        else
                        {
                            sbPart.Append (charRead);
                        }
                        break;


                    case '(':

                        if (isEscaped)
                        {
                            isEscaped = false;
                            sbPart.Append ('\\');
                        }

                        // The depth is not clamped, so an unmatched ')' makes it negative and
                        // stops later commas from splitting.
                        countParentheses++;
                        sbPart.Append (charRead);
                        break;


                    case ')':

                        if (isEscaped)
                        {
                            isEscaped = false;
                            sbPart.Append ('\\');
                        }

                        countParentheses--;
                        sbPart.Append (charRead);
                        break;


                    case '\\':
                        // A backslash toggles the escape state and is held back; a second
                        // backslash in a row emits a single one, so two backslashes in the text
                        // become one.
                        isEscaped = !isEscaped;

                        if (!isEscaped)
                            sbPart.Append (charRead);
                        break;


                    case '"':
                    case '\'':

                        // An unescaped quote opens a quoted run or, if it matches the opener,
                        // closes it. An escaped quote is kept without its backslash and changes
                        // nothing. The quote character itself always stays in the part for the
                        // later unescape.
                        if (!isEscaped)
                        {
                            if (!isEscapedByChar)
                            {
                                isEscapedByChar = true;
                                charEscapedBy = charRead;
                            }
                            else if (charRead.Equals (charEscapedBy))
                            {
                                isEscapedByChar = false;
                            }
                        }
                        else
                        {
                            isEscaped = false;
                        }
                        sbPart.Append (charRead);
                        break;


                    default:

                        // Before any other character a pending backslash is written back, so a
                        // backslash followed by n stays as two characters.
                        if (isEscaped)
                        {
                            isEscaped = false;
                            sbPart.Append ('\\');
                        }
                        sbPart.Append (charRead);
                        break;
                }
            }

            // if there's a final part, add it now

            if (0 < sbPart.Length)
                listParts.Add (sbPart.ToString());


            // Each part is trimmed and then unescaped for double and single quotes.
            int listLength = listParts.Count;
            for (index = 0; index < listLength; index++)
            {
                string trimmedString = StringUtility.UnescapeViaBackslash (listParts[index].Trim(), '"', '\'');
                listParts[index] = trimmedString;
            }
        }

        /// <summary>
        /// Creates the item for a Selenium command and decides where it goes. A new step is opened
        /// when there is none yet, or when a non-empty current step meets an item that starts a
        /// step; otherwise ApplySyntheticTransactionStepItemToPreviousStep may move the item to the
        /// previous step. The item is returned in every case, so callers can add arguments after it
        /// has been placed.
        /// </summary>
        private static SyntheticTransactionStepItem AddSyntheticTransactionStepItem
            (SyntheticTransaction transaction, ref SyntheticTransactionStep step, SeleniumVerb verb, bool isAndWait)
        {
            SyntheticTransactionStepItem item = new SyntheticTransactionStepItem (verb, isAndWait);

            if (null == step || (null != step.FirstItem && item.IsStartOfStep))
            {
                step = new SyntheticTransactionStep ();

                // The check comes before adding, so with MaxSteps 25 and 25 steps present, the new
                // step throws SyntheticTransactionStepsExceedLimit and is not added.
                if (MaxSteps > transaction.CountSteps)
                    transaction.Add (step);
                else
                    throw new SyntheticTransactionException (WinHttpErrorCode.SyntheticTransactionStepsExceedLimit, "Too many transaction steps.");
            }
            else if (ApplySyntheticTransactionStepItemToPreviousStep(item, step, transaction))
                return item;

            step.Add (item);

            return item;
        }

        /// <summary>
        /// Handles one space-separated line. Outside an Exec block, the first token is tried as a
        /// synthetic verb and then, if checkSelenium is set, as a Selenium verb with the rest of
        /// the line as its argument. Inside an Exec block, the line is appended raw to the open
        /// Exec item until the end keyword. The split is on single spaces, so runs of spaces yield
        /// empty tokens.
        /// </summary>
        private static void ParseSyntheticTransactionVerb (SyntheticTransaction transaction, ref SyntheticTransactionStep step, ref SyntheticTransactionStepItem item, string line,
            int lineNumber, AvailableMonitorType monitorType, ref string execEndKey, bool checkSelenium)
        {
            string[] parts = line.Split (' ');
            string verb = parts[0].Trim();
            string param = null;

            bool isAndWait;
            SyntheticTransactionVerb verbEnum;
            SeleniumVerb verbEnumSelenium;

            int length = parts.Length;

            if (null == execEndKey)
            {
                verbEnum = ConvertToVerb (verb, monitorType);

                // When checkSelenium is false, an Unknown synthetic verb is not dropped here. It
                // goes to the array overload, whose default case keeps it only on full browsers
                // and only with a parameter.
                if (SyntheticTransactionVerb.Unknown == verbEnum && checkSelenium)
                {
                    // handle Selenium commands

                    verbEnumSelenium = ConvertToVerbSelenium (verb, monitorType, out isAndWait);

                    if (SeleniumVerb.Unknown != verbEnumSelenium)
                    {
                        // The argument is everything after the first space, rejoined with single
                        // spaces, so the original spacing is restored exactly.
                        if (1 < parts.Length)
                            param = string.Join (" ", parts, 1, parts.Length -1);

                        ParseSeleniumVerb (transaction, ref step, verbEnumSelenium, param, isAndWait, false, false, null);
                    }
                }
                else
                {
                    ParseSyntheticTransactionVerb (transaction, ref step, ref item, verbEnum, parts, " ", line, lineNumber,
                        monitorType, ref execEndKey);
                }
            }
            else if (null != item)
            {
                // The end keyword is compared in upper case, so "ExecEnd" or "execend" closes a
                // block opened by Exec, whose key is EXECEND. Every other line, already trimmed by
                // Parse, becomes a raw parameter of the Exec item.
                if (!string.Equals (verb.ToUpperInvariant(), execEndKey))
                    item.Add (line, false);
                else
                    execEndKey = null;
            }
        }

        /// <summary>
        /// True for a ConfigOverride on a full browser, or for any SetHeader, SetHeaderAll or
        /// SetResponseHeader, in each case only when the item has both a first and a second
        /// parameter. A SetHeader with only a name returns false.
        /// </summary>
        private static bool IsValidConfigOverrideOrSetHeaderVerbsAndParameters (SyntheticTransactionVerb verb, bool isFullBrowser,
            SyntheticTransactionStepItem item)
        {
            return (SyntheticTransactionVerb.ConfigOverride == verb && isFullBrowser || SyntheticTransactionVerb.SetHeader == verb ||
                SyntheticTransactionVerb.SetHeaderAll == verb || SyntheticTransactionVerb.SetResponseHeader == verb) &&
                    null != item.FirstParameter && null != item.SecondParameter;
        }

        /// <summary>
        /// Builds the item for a synthetic verb from parts, where parts[0] is the verb and sep
        /// tells how the line was split, then decides whether to open a new step and where to place
        /// the item. Several verbs may attach to the previous step instead. The item stays in the
        /// ref argument even when it is not placed, which Parse relies on for Exec blocks and
        /// recorder step names.
        /// </summary>
        private static void ParseSyntheticTransactionVerb (SyntheticTransaction transaction, ref SyntheticTransactionStep step, ref SyntheticTransactionStepItem item,
            SyntheticTransactionVerb verb, string[] parts, string sep, string line, int lineNumber, AvailableMonitorType monitorType,
            ref string execEndKey)
        {
            int length = parts.Length;
            string param;

            string verbFirstPart = parts[0].Trim();

            // determine overall support level for Transaction parameter set

            bool isFullBrowser;

            // isFullBrowser gates the browser-only behaviour below: ConfigOverride, Exec blocks
            // and the default case.
            switch (monitorType)
            {
                case AvailableMonitorType.InternetExplorer:
                case AvailableMonitorType.Chrome:
                case AvailableMonitorType.Firefox:
                    isFullBrowser = true;
                    break;

                default:
                    isFullBrowser = false;
                    break;
            }

            // parse the line

            item = new SyntheticTransactionStepItem (verb);

            switch (verb)
            {
                case SyntheticTransactionVerb.Comment:

                    // special case: to fit the structure, the "//" is the actual verb, but there's no whitespace between
                    // the "//" and the first parameter (if any). Hence, parts[0] will actually be "//" + the first
                    // parameter (that's why parts[0] is being manipulated individually here).

                    StringBuilder sbComment = new StringBuilder();

                    // ConvertToVerb reports Comment only for a token starting with "//", so the
                    // token always has two characters to remove. "//Login page" split on spaces
                    // gives "Login" and "page", which are rejoined as "Login page".
                    verbFirstPart = verbFirstPart.Substring (2);

                    if (!string.IsNullOrEmpty (verbFirstPart))
                        sbComment.Append (verbFirstPart);

                    if (1 < length)
                    {
                        if (0 < sbComment.Length)
                            sbComment.Append (sep);

                        sbComment.Append (string.Join (sep, parts, 1, parts.Length -1));
                    }

                    // A bare "//" yields an item with no parameter, which is still added below as
                    // an empty comment.
                    if (0 < sbComment.Length)
                        item.Add (sbComment.ToString(), true);
                    break;


                case SyntheticTransactionVerb.Var:
                    // Matched against the whole line rather than against parts, so only the space
                    // form "var name = value" yields a name and a value. The parenthesized
                    // var(...) form gives neither, and the item is then dropped by the
                    // two-parameter check below.
                    Match match = RegexVarFormat.Match (line);

                    if (match.Success)
                    {
                        item.Add (match.Groups[1].ToString(), true);
                        item.Add (match.Groups[2].ToString(), true);
                    }
                    break;

                default:

                    // A comma separator means the parameters came from the comma splitter, so they
                    // are passed with the CSV flag. Space-split parameters go through
                    // PrepareParameters afterwards.
                    bool isCsvFormat = sep.Equals(",");

                    for (int i = 1; i < length; i++)
                    {
                        param = parts[i].Trim();
                        item.Add (param, isCsvFormat);
                    }

                    if (!isCsvFormat)
                        item.PrepareParameters();
                    break;
            }

            // set shared processing flags

            bool beginNewStep = false;

            // this code assumes that the following verbs MUST occur at the beginning of a step, so a new step will
            // ALWAYS be started for them - HOWEVER, this behavior is not so hardcoded that this parsing code stops them
            // from being placed in the middle of a page load!

            if (null == step ||
                (null != step.FirstItem &&
                (item.IsStartOfStep ||
                IsValidConfigOverrideOrSetHeaderVerbsAndParameters (verb, isFullBrowser, item) ||
                (SyntheticTransactionVerb.SetNavigatePostData == verb && null != item.FirstParameter) ||
                (SyntheticTransactionVerb.Comment == verb && null != item.FirstParameter && RegexCommentStepNumber.Match (item.FirstParameterFull).Success))))
            {
                beginNewStep = true;
            }

            // A new step begins when there is none, or when the current step already has an item
            // and the new item does one of the following: starts a step, is a header or
            // ConfigOverride item with both parameters, is SetNavigatePostData with a parameter,
            // or is a "Step - n" comment. This runs before the per-verb switch, so a step can be
            // opened for an item the switch then does not store.
            if (beginNewStep)
            {
                step = new SyntheticTransactionStep ();

                // Same limit as the Selenium path: the count is checked before adding, and
                // reaching MaxSteps throws.
                if (MaxSteps > transaction.CountSteps)
                    transaction.Add (step);
                else
                    throw new SyntheticTransactionException (WinHttpErrorCode.SyntheticTransactionStepsExceedLimit, "Too many transaction steps.");
            }

            switch (verb)
            {
                // Navigation verbs stay in the current step and are never moved to the previous
                // one; without a target they are dropped.
                case SyntheticTransactionVerb.ClickAndWait:
                case SyntheticTransactionVerb.Navigate:
                case SyntheticTransactionVerb.SendDataAndWait:
                    if (null != item.FirstParameter)
                        step.Add (item);
                    break;


                // Browser-only and needs both parameters; otherwise the item is dropped.
                case SyntheticTransactionVerb.ConfigOverride:

                    // ConfigOverride can be added to the end of a page load step now (Chrome-only support, at present).

                    if (isFullBrowser && null != item.FirstParameter && null != item.SecondParameter)
                    {
                        if (ApplySyntheticTransactionStepItemToPreviousStep(item, step, transaction))
                            return;
                        step.Add (item);
                    }
                    break;


                // A "Step - n" comment is not stored: it has already forced a new step above and
                // serves only as a marker.
                case SyntheticTransactionVerb.Comment:

                    // exclude the verb that is used to control Selenium behavior at page boundaries!

                    if (null == item.FirstParameter || !RegexCommentStepNumber.Match (item.FirstParameterFull).Success)
                    {
                        // work-around to preserve normal CoffeeScript behavior (i.e. public comments) for
                        // comments made at the end of a set of related verbs (e.g. a page load) - all the related verbs
                        // will share the first step; however, a following "comment" could appear at the beginning of a
                        // new step, so  we make a special check for this situation (which can't be fixed in the CoffeeScript
                        // Core Agent, of course!).

                        if (0 == step.CountItems && null != step.StepPrevious &&
                            IsValidConfigOverrideOrSetHeaderVerbsAndParameters (step.StepPrevious.LastItem.Verb, isFullBrowser, step.StepPrevious.LastItem))
                        {
                            // Reached when the step just opened is still empty and the previous
                            // step ends in a header or ConfigOverride item. The comment then joins
                            // that previous step, staying with the block it follows.
                            step.StepPrevious.Add (item);
                        }
                        else
                        {
                            step.Add (item);
                        }
                    }
                    break;


                case SyntheticTransactionVerb.Exec:
                case SyntheticTransactionVerb.ExecAndWait:
                    // On other monitors no end key is set, so the lines that follow are parsed as
                    // ordinary verbs.
                    if (isFullBrowser)
                    {
                        // The end keyword is the enum name plus END, in upper case: Exec gives
                        // EXECEND and ExecAndWait gives EXECANDWAITEND. Parse routes every
                        // following line to the line overload until that keyword appears.
                        execEndKey = string.Format (CultureInfo.InvariantCulture, "{0}END", verb).ToUpperInvariant();

                        // The parameters parsed from parts are discarded. The rest of the first
                        // line is kept as one raw parameter, and the body lines follow it.
                        item.ClearParameters();

                        if (1 < length)
                            item.Add (string.Join (" ", parts, 1, length - 1), false);

                        if (ApplySyntheticTransactionStepItemToPreviousStep(item, step, transaction))
                            return;

                        step.Add (item);
                    }
                    break;


                // These flag verbs need no parameter and may move to the previous step.
                case SyntheticTransactionVerb.IgnoreDocComplete:
                case SyntheticTransactionVerb.NoLog:
                case SyntheticTransactionVerb.SendPing:

                    // e.g. : IgnoreDocComplete

                    if (ApplySyntheticTransactionStepItemToPreviousStep(item, step, transaction))
                        return;

                    step.Add (item);
                    break;


                // OpenWhile needs both a label and a URL list, and when added it stays in the
                // current step.
                case SyntheticTransactionVerb.OpenWhile:

                    // e.g. : OpenWhile "HelloWorld" "New-LineFeed-Delimited-Regex-Resolvable-URLs.txt"

                    if (null != item.FirstParameter && null != item.SecondParameter)
                    {
                        step.Add (item);
                    }
                    break;


                // Only the first parameter is required here, unlike the new-step test, which needs
                // both.
                case SyntheticTransactionVerb.SetHeader:
                case SyntheticTransactionVerb.SetResponseCode:
                case SyntheticTransactionVerb.SetResponseHeader:

                    // at this point, we allow a missing "second parameter" to relax verification consistency issues

                    if (null != item.FirstParameter)
                    {
                        if (ApplySyntheticTransactionStepItemToPreviousStep(item, step, transaction))
                            return;
                        step.Add (item);
                    }
                    break;


                case SyntheticTransactionVerb.SetHeaderAll:
                    // SetHeaderAll is placed in the transaction's first step, wherever the script
                    // mentions it.
                    if (null != item.FirstParameter)
                        transaction.FirstStep.Add (item);
                    break;


                // don't add the following verbs to previous step since 'Assert*' means this verb should occur AFTER the
                // command just sent to the server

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
                    // for 'Set*' verbs, the second parameter is optional
                    if (null != item.FirstParameter)
                    {
                        // As in the other groups, an item that does not start a step and arrives
                        // while the current step is still empty is moved to the previous step.
                        if (ApplySyntheticTransactionStepItemToPreviousStep(item, step, transaction))
                            return;

                        step.Add (item);
                    }
                    break;


                case SyntheticTransactionVerb.SetIndicator:
                case SyntheticTransactionVerb.SetTracepoint:
                case SyntheticTransactionVerb.SetValue:
                case SyntheticTransactionVerb.StoreGlobalVariable:
                case SyntheticTransactionVerb.StoreScriptVariable:
                case SyntheticTransactionVerb.StoreVariable:
                case SyntheticTransactionVerb.Var:
                    // Both a name and a value are required. A Var line whose regex did not match
                    // has neither and is dropped.
                    if (null != item.FirstParameter && null != item.SecondParameter)
                    {
                        if (ApplySyntheticTransactionStepItemToPreviousStep(item, step, transaction))
                            return;

                        step.Add (item);
                    }
                    break;


                case SyntheticTransactionVerb.StartNewStep:
                case SyntheticTransactionVerb.StopTest:
                case SyntheticTransactionVerb.SubmitForm:
                    // Added with no parameter check.
                    step.Add (item);
                    break;


                default:
                    // Everything else, including an Unknown verb passed from the line overload, is
                    // kept only on full browsers and only with a parameter.
                    if (isFullBrowser && null != item.FirstParameter)
                    {
                        if (ApplySyntheticTransactionStepItemToPreviousStep(item, step, transaction))
                            return;

                        step.Add (item);
                    }
                    break;
            }
        }

        /// <summary>
        /// Moves an item to the step before the current one when the item does not start a step,
        /// the current step is still empty and at least two steps exist. It takes the current step
        /// to be the last in ListSteps. With three steps, an item arriving while the third is empty
        /// goes to index 1, and the empty third step stays in the transaction for later items.
        /// </summary>
        private static bool ApplySyntheticTransactionStepItemToPreviousStep (SyntheticTransactionStepItem item, SyntheticTransactionStep step, SyntheticTransaction transaction)
        {
            bool addedToPrevious = false;

            if (!item.IsStartOfStep && null == step.FirstItem && 1 < transaction.CountSteps)
            {
                SyntheticTransactionStep previousStep = transaction.ListSteps[transaction.CountSteps - 2];

                if (null != previousStep)
                {
                    previousStep.Add (item);
                    addedToPrevious = true;
                }
            }

            return addedToPrevious;
        }
    }
}
