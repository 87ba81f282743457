/*
 * Parses a policy string of monitor sets into a dictionary from MonitorSetId to MonitorSet.
 * TryConvert checks its arguments and calls ConvertStringToMonitorSets. It turns the caught parse
 * exceptions into a false result with a message instead of throwing. Parsing runs in layers: a
 * regex splits the whole string into one entry per brace-delimited set, and each entry splits at
 * its first '=' into id and body. A second regex splits the body into key=value fields, ignoring
 * commas inside square brackets. Each field is then converted with the TypeDescriptor converter
 * for its target type. The protected virtual steps let a subclass replace any layer.
 */
using MivoRia.Agent.Domain.Entities.Hawk.Enumerations;
using MivoRia.Agent.Domain.ValueTypes.Tests;
using MivoRia.Agent.Domain.ValueTypes.Time;
using MivoRia.Agent.Foundation.Policy.Interfaces;
using MivoRia.Agent.Services.MicroserviceProcess.ValueTypes;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Text.RegularExpressions;

namespace MivoRia.Agent.Services.MicroserviceProcess.Internal.Policies.Converters
{
    internal class MonitorSetsObjectTablePolicyConverter : IPolicyConverter
    {
        /// <summary>
        /// Trimmed from the MonitorsList value, so "[A,B]" becomes "A,B" before the comma split.
        /// </summary>
        private static readonly char[] MonitorListDelimiter = ['[', ']', ' '];
        /// <summary>
        /// Trimmed from the set id and the set body to remove the enclosing braces and edge spaces.
        /// </summary>
        private static readonly char[] MonitorSetsSeparatorList = ['{', '}', ' '];


        /// <summary>
        /// Matches a comma only if the text after it reaches '{' or the end without first meeting
        /// '}'. In "{1=a,b},{2=c}" the comma after "a" is followed by "b}", so it stays; the comma
        /// after "}" is followed by "{2", so it splits.
        /// </summary>
        private const string MonitorSetCollectionsRegexPattern = @",(?=[^\}]*(?:\{|$))";
        /// <summary>
        /// Works the same way for brackets. In "MonitorsList=[A,B],Name=x" the comma after "A"
        /// meets "]" first, so only the comma after "]" splits.
        /// </summary>
        private const string MonitorSetRegexPattern = @",(?=[^\]]*(?:\[|$))";
        /// <summary>
        /// Splits use a count of 2, so later '=' characters stay in the value, as in a Name
        /// containing "=".
        /// </summary>
        private const char MonitorSetsDelimiter = '=';
        /// <summary>
        /// Bounds every regex split; a timeout raises RegexMatchTimeoutException, which TryConvert
        /// catches.
        /// </summary>
        private static readonly Seconds RegexTimeout = new(10);


        /// <summary>
        /// Returns (true, dictionary, null) on success and (false, null, message) for the caught
        /// exception types; any other exception propagates.
        /// </summary>
        public (bool success, object convertedValue, string reason) TryConvert(string propName, Type propType, string value)
        {
            if (propName is null)
                throw new ArgumentNullException(nameof(propName));

            // Null is already handled above, so this only rejects empty or whitespace-only names.
            if (string.IsNullOrWhiteSpace(propName))
                throw new ArgumentOutOfRangeException(nameof(propName), "Cannot be empty or all-whitespace string");

            ArgumentNullException.ThrowIfNull(propType);
            ArgumentNullException.ThrowIfNull(value);

            var isSuccess = true;
            object? convertedValue = null;
            string? errorMessage = null;

            try
            {
                convertedValue = ConvertStringToMonitorSets(value);
            }
            catch (FormatException ex)
            {
                errorMessage = $"Input data is not in the correct format. {GetType().Name}.{propName} property's target type. " +
                               $"Make sure that the destination property's type is convertible from string. {Environment.NewLine}Exception details: {propType?.Name}{ex}";

                isSuccess = false;
            }
            catch (RegexMatchTimeoutException ex)
            {
                errorMessage = $"Regex {ex.Pattern} timed out after {RegexTimeout}s !{Environment.NewLine} " +
                               $"Exception details: {ex.Message} {Environment.NewLine} Stack Trace: {ex.StackTrace}";

                isSuccess = false;
            }
            catch (KeyNotFoundException ex)
            {
                // One of ChangeDate, Flags, IsActive, JobsPerCore, MonitorsList, Name or SetId was
                // missing from a set body.
                errorMessage = $"Unable to convert configuration setting value '{value ?? "(null)"}' to {GetType().Name}.{propName} property's target type. '{value ?? "(null)"}' is missing one or more required fields. " +
                               $"Exception details: {propType.Name}{ex}";

                isSuccess = false;
            }
            catch (NotSupportedException ex)
            {
                errorMessage = $"Unable to convert configuration setting value '{value ?? "(null)"}' to {GetType().Name}.{propName} property's target type. The default policy value will be used " +
                               $"instead. Make sure that the destination property's type is convertible from string. For custom types, you must implement a TypeConverter. Exception details: {propType.Name}{ex}";

                isSuccess = false;
            }
            catch (IndexOutOfRangeException ex)
            {
                // Raised when an entry or a field has no '=', so the second split part does not
                // exist.
                errorMessage = $"Unable to convert configuration setting value '{value ?? "(null)"}' to {GetType().Name}.{propName} property's target type. '{value ?? "(null)"}' might be improperly constructed. " +
                               $"Exception details: {propType.Name}{ex}";

                isSuccess = false;
            }
            catch (ArgumentException ex)
            {
                // This also catches ArgumentNullException and ArgumentOutOfRangeException, which
                // derive from ArgumentException. A duplicate set id in result.Add or a duplicate
                // field name in ToDictionary lands here too.
                errorMessage = $"Input configuration setting value '{value ?? "(null)"}' is not in the correct format. " +
                               $"Make sure the string is properly formatted to convert to {GetType().Name}.{propName} property's target type. " +
                               $"Exception details: {propType?.Name}{ex}";

                isSuccess = false;
            }

            // On any caught failure, convertedValue is still null.
            return (isSuccess, convertedValue, errorMessage);
        }


        /// <param name="value">
        /// A string matching this format (without line breaks or spaces):
        /// {1=ChangeDate=10/26/2023 10:05:31
        ///  AM,IsActive=True,JobsPerCore=1,MonitorsList=[HAWK_ATF_07,HAWK_ATF_09,HAWK_ATF_10,HAWK_ATF_11,HAWK_ATF_12,HAWK_ATF_13,HAWK_ATF_14,HAWK_ATF_15,HAWK_ATF_17],Name=Hawk
        ///  24X7 AgentDL Geo,SetId=1,Flags=AgentDL | UnitTesting},{2=ChangeDate=4/28/2020 5:14:03
        ///  AM,IsActive=True,JobsPerCore=1,MonitorsList=[GEO_API_07,GEO_PAGE_01,GEO_PAGEAPI_01,GEO_PLAYWRIGHT_01,GEO_SCRAPE_01,GEO_STEP_01,GEO_STEP_07],Name=Hunter
        ///  Geo,SetId=2,Flags=AgentDL | Testing},{3=ChangeDate=4/28/2016 5:14:03
        ///  AM,IsActive=False,JobsPerCore=1,MonitorsList=[],Name=Other With
        ///  Special Character =[]!"£$%^&amp;,SetId=3,Flags=AgentLX|AgentWin|AgentMac|AgentDL|Testing}
        /// </param>
        protected virtual IReadOnlyDictionary<MonitorSetId, MonitorSet> ConvertStringToMonitorSets(string value)
        {
            var result = new Dictionary<MonitorSetId, MonitorSet>();

            // An empty input yields one empty piece, which then has no pairs[1] and fails with
            // IndexOutOfRangeException.
            var monitorSetCollections = Regex.Split(value, MonitorSetCollectionsRegexPattern, RegexOptions.None, TimeSpan.FromSeconds((long)RegexTimeout));

            foreach (var monitorSetString in monitorSetCollections)
            {
                // Splits only at the first '=': "{1=ChangeDate=..." gives "{1" and
                // "ChangeDate=...}".
                var pairs = monitorSetString.Split(MonitorSetsDelimiter, 2);

                // Trimming turns "{1" into "1". The body keeps its trailing "}", which
                // ConvertToMonitorSet trims. A repeated id throws ArgumentException.
                result.Add(ConvertToMonitorSetId(pairs[0].Trim(MonitorSetsSeparatorList)),
                           ConvertToMonitorSet(pairs[1]));
            }

            return result;
        }


        protected virtual MonitorSetId ConvertToMonitorSetId(string monitorSetIdString)
        {
            // The id is parsed as a byte, so any value outside 0–255 fails inside the converter.
            var id = ConvertFromString<byte>(monitorSetIdString);

            return new MonitorSetId(id);
        }


        protected virtual MonitorSet ConvertToMonitorSet(string monitorSetsString)
        {
            var parts = Regex.Split(monitorSetsString.Trim(MonitorSetsSeparatorList), MonitorSetRegexPattern, RegexOptions.None, TimeSpan.FromSeconds((long)RegexTimeout));

            // Keys and values are trimmed. Unknown keys are kept but never read, and a repeated
            // key throws ArgumentException.
            var monitorSetDictionary = parts.Select(monitorSetPair => new
                                                                {
                                                                    monitorSetPair,
                                                                    monitorSetParts = monitorSetPair.Split(MonitorSetsDelimiter, 2)
                                                                })
                                            .ToDictionary(a => a.monitorSetParts[0].Trim(),
                                                          parts_ => parts_.monitorSetParts[1].Trim());

            // Lookups are exact and case-sensitive. ChangeDate is parsed with the invariant
            // culture, so "10/26/2023 10:05:31 AM" reads as month/day/year.
            return new MonitorSet(ConvertFromString<DateTime>(monitorSetDictionary["ChangeDate"]),
                                  ConvertFromString<AvailableSyntheticMonitorSetFlags>(monitorSetDictionary["Flags"]),
                                  ConvertFromString<bool>(monitorSetDictionary["IsActive"]),
                                  ConvertFromString<sbyte>(monitorSetDictionary["JobsPerCore"]),
                                  monitorSetDictionary["MonitorsList"].Trim(MonitorListDelimiter).Split(',', StringSplitOptions.RemoveEmptyEntries).ToList(),
                                  ConvertFromString<string>(monitorSetDictionary["Name"]),
                                  ConvertFromString<MonitorSetId>(monitorSetDictionary["SetId"]));
        }


        /// <summary>
        /// Uses the TypeConverter registered for T with the invariant culture, so parsing does not
        /// depend on the machine's culture.
        /// </summary>
        protected virtual T? ConvertFromString<T>(string property)
        {
            return (T?)TypeDescriptor.GetConverter(typeof(T)).ConvertFromInvariantString(property);
        }
    }
}
