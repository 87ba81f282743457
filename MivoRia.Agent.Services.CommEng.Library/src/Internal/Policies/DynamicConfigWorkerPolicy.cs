/*
 * Settings for the dynamic configuration worker, each starting at its value in the nested Default
 * class; the constructor only passes the system policy and policy dictionary to the base Policy.
 */
using MivoRia.Agent.Domain.ValueTypes.Time;
using MivoRia.Agent.Foundation.Policy;
using MivoRia.Agent.Services.CommEng.Library.Interfaces;

namespace MivoRia.Agent.Services.CommEng.Library.Internal.Policies
{
    internal class DynamicConfigWorkerPolicy : Policy, IDynamicConfigWorkerPolicy2
    {
        /// <summary>
        /// The default is 150000 ms, that is 150 seconds or two and a half minutes.
        /// </summary>
        public Milliseconds          PollingInterval                 { get; private set; } = Default.PollingInterval;

        public string                QueryParameterFormat            { get; private set; } = Default.QueryParameterFormat;
        public CoreDataFormat        QueryParameterFormatValue       { get; private set; } = Default.QueryParameterFormatValue;
        public string                VersionInfoContentType          { get; private set; } = Default.VersionInfoContentType;
        public SyntheticEdition      QueryParameterSyntheticEdition  { get; private set; } = Default.QueryParameterSyntheticEdition;

        /// <summary>
        /// The default, 'DynamicConfig.dta', is a bare file name with no directory.
        /// </summary>
        public string                CacheFileName                   { get; private set; } = Default.CacheFileName;

        public DynamicConfigWorkerPolicy(ISystemPolicy systemPolicy, IPolicyDictionary policyDictionary) : base(systemPolicy, policyDictionary)
        {
        }

        /// <summary>
        /// Holds the starting values for the properties above; the setters are private and no code
        /// in this class assigns the properties after these initial values.
        /// </summary>
        private static class Default
        {
            public static readonly Milliseconds              PollingInterval                = new Milliseconds(150000);

            public const string                              CacheFileName                  = "DynamicConfig.dta";

            public const string                              QueryParameterFormat           = "f";
            public const CoreDataFormat                      QueryParameterFormatValue      = CoreDataFormat.BsonDictionary;
            /// <summary>
            /// This is the standard MIME type for HTML form-encoded bodies.
            /// </summary>
            public const string                              VersionInfoContentType         = "application/x-www-form-urlencoded";
            public const SyntheticEdition                    QueryParameterSyntheticEdition = SyntheticEdition.Standard;
        }
    }
}
