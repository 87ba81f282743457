namespace MivoRia.Agent.Monitor.Domain.DataKeys
{
    /// <summary>
    /// Result keys written by DNS tests. Most are under "cp-dns.results."; a few, such as the error
    /// code, error details and step timeframe, use "common.results." keys shared with other test
    /// kinds and must stay identical to their copies in NtpTestOptions.
    /// </summary>
    public class DnsTestResults {
        /// <summary>
        /// Shares its start with DnsTestErrors.ErrorPrefix, so error codes nest under
        /// "cp-dns.results.error.".
        /// </summary>
        internal const string ResultsPrefix =
            "cp-dns.results.";


        /// <summary>
        /// Results -  Shows the authenticated DNSSEC chain of trust query responses (when 'Enable-DNSSEC' option is used)
        /// </summary>
        public const string ResultsDnssecTrace =
            ResultsPrefix + "dnssec-trace";

        /// <summary>
        /// Results - Shows the DNSSEC trust chain trace (when 'Enable-DNSSEC' option is used)
        /// </summary>
        public const string ResultsDnssecTrustChain =
            ResultsPrefix + "dnssec-trust-chain";

        /// <summary>
        /// Results - TYPE. The time taken to complete DNSSEC authentication
        /// </summary>
        public const string ResultsDnssecDuration =
            ResultsPrefix + "dnssec-duration.ms";

        /// <summary>
        /// Results - TYPE. The time taken to retrieve a response from the name server
        /// </summary>
        public const string ResultsDuration =
            ResultsPrefix + "duration.ms";


        /// <summary>
        /// Results - Shows the network & subnet masked for the CLIENT query tests with the subnet set
        /// (option for 'EDNS Client Subnet (ECS) supported servers')
        /// </summary>
        public const string ResultsEdnsClientSubnet =
            ResultsPrefix + "edns-client-subnet";

        /// <summary>
        /// Results -	Error code for those DNS Tests supporting tracepath: 'DRILL' and 'DIG'
        /// </summary>
        public const string ResultsErrorCode =
            "common.results.error-code";

        /// <summary>
        /// Results - Common for all tests. The verbose detailed error description for the test error reported in the test result
        /// </summary>
        public const string ResultsErrorDetails =
            "common.results.error-details";

        /// <summary>
        /// Results - 	The NameServer identification (NSID) requested and returned by name server
        /// </summary>
        public const string ResultsNameServerId =
              ResultsPrefix + "nsid";

        /// <summary>
        /// Results - Results of hostname-bind test
        /// </summary>
        public const string ResultsServerHostNameBind =
            ResultsPrefix + "hostname-bind";

        /// <summary>
        /// Results - Common for all tests. The timeframe for one step of the test monitor execution ( 'step' is 'transition')
        /// </summary>
        public const string ResultsStepTimeFrame =
            "common.results.metrics.timeframe.step";


        /// <summary>
        /// Results - Shows the query used for DIG and DRILL Lookups
        /// </summary>
        public const string ResultsUrl =
            ResultsPrefix + "url";

        /// <summary>
        /// Results - The level of iterative recursion. 0=> 'root', 1=> 'tld', 2=> 'ns', 3=> 'child'.
        /// DRILL uses iterative resolution when tracing the query results.
        /// </summary>
        public const string ResultsRecursionLevel =
            ResultsPrefix + "recursion-level.number";

        /// <summary>
        /// Results - The recursion step's ID.0 => 'root', 1=>'tld', 2=>'domain'. 'Drill' uses iterative resolution when tracing the query results
        /// </summary>
        public const string ResultsLevelId =
            ResultsPrefix + "level-id.number";

        /// <summary>
        /// Results - The unique ID of the query or lookup group
        /// </summary>
        public const string ResultsGroupId =
            ResultsPrefix + "group-id.number";



        /// <summary>
        /// The answer, authority, additional and question groups each append the same field names
        /// (class, info, name, ttl, type), so only the prefix tells them apart, for example
        /// "cp-dns.results.answer.ttl".
        /// </summary>
        private const string AnswerPrefix =
            ResultsPrefix + "answer.";

        /// <summary>
        /// Results - For 'answer' type query results, the class of the answer
        /// </summary>
        public const string ResultsAnswerClass =
            AnswerPrefix + "class";

        /// <summary>
        /// Results - For 'ANSWER' type query results, the record data of the answer
        /// </summary>
        public const string ResultsAnswerInfo =
            AnswerPrefix + "info";

        /// <summary>
        /// Results - For 'ANSWER' type query results, the name of the answer
        /// </summary>
        public const string ResultsAnswerName =
            AnswerPrefix + "name";

        /// <summary>
        /// Results - For 'ANSWER' type query results, the time-to-live of the answer
        /// </summary>
        public const string ResultsAnswerTtl =
            AnswerPrefix + "ttl";

        /// <summary>
        /// Results - For 'ANSWER' type query results, the type of the answer
        /// </summary>
        public const string ResultsAnswerType =
            AnswerPrefix + "type";



        /// <summary>
        /// Gives authority records the same field layout as the answer group.
        /// </summary>
        private const string AuthorityPrefix =
            ResultsPrefix + "authority.";

        /// <summary>
        /// Results - For 'AUTHORITY' type query results, the class of the authority.The class of the answer
        /// </summary>
        public const string ResultsAuthorityClass =
            AuthorityPrefix + "class";

        /// <summary>
        /// Results - For 'AUTHORITY' type query results, the record data of the authority
        /// </summary>
        public const string ResultsAuthorityInfo =
            AuthorityPrefix + "info";

        /// <summary>
        /// Results - For 'AUTHORITY' type query results, the name of the authority
        /// </summary>
        public const string ResultsAuthorityName =
            AuthorityPrefix + "name";

        /// <summary>
        /// Results - For 'AUTHORITY' type query results, the time-to-live of the authority
        /// </summary>
        public const string ResultsAuthorityTtl =
            AuthorityPrefix + "ttl";

        /// <summary>
        /// Results - For 'AUTHORITY' type query results, the type of the authority
        /// </summary>
        public const string ResultsAuthorityType =
            AuthorityPrefix + "type";



        /// <summary>
        /// Gives additional records the same field layout as the answer group.
        /// </summary>
        private const string AdditionalPrefix =
            ResultsPrefix + "additional.";

        /// <summary>
        /// Results - For 'additional' type query results, the class of the additional hostname entry. Additional hostname entries are acquired via forward and reverse DNS lookups, auto generated from cache.
        /// </summary>
        public const string ResultsAdditionalClass =
            AdditionalPrefix + "class";

        /// <summary>
        /// Results - For 'additional' type query results, the record data of the additional hostname entry. Additional hostname entries are acquired via forward and reverse DNS lookups, auto generated from cache.
        /// </summary>
        public const string ResultsAdditionalInfo =
            AdditionalPrefix + "info";

        /// <summary>
        /// Results - For 'additional' type query results, the name of the additional hostname entry. Additional hostname entries are acquired via forward and reverse DNS lookups, auto generated from cache.
        /// </summary>
        public const string ResultsAdditionalName =
            AdditionalPrefix + "name";

        /// <summary>
        /// Results - For 'additional' type query results, the time-to-live of the additional hostname entry. Additional hostname entries are acquired via forward and reverse DNS lookups, auto generated from cache.
        /// </summary>
        public const string ResultsAdditionalTtl =
            AdditionalPrefix + "ttl";

        /// <summary>
        /// Results - For 'additional' type query results, the type of the additional hostname entry. Additional hostname entries are acquired via forward and reverse DNS lookups, auto generated from cache.
        /// </summary>
        public const string ResultsAdditionalType =
            AdditionalPrefix + "type";


        /// <summary>
        /// The question group has no info or ttl fields.
        /// </summary>
        private const string QuestionPrefix =
            ResultsPrefix + "question.";

        /// <summary>
        /// TResults - For 'question' type query results, the class of the question
        /// </summary>
        public const string ResultsQuestionClass =
            QuestionPrefix + "class";

        /// <summary>
        /// Results - For 'question' type query results, the name of the question
        /// </summary>
        public const string ResultsQuestionName =
            QuestionPrefix + "name";

        /// <summary>
        /// Results - For 'question' type query results, the type of the question
        /// </summary>
        public const string ResultsQuestionType =
            QuestionPrefix + "type";



        /// <summary>
        /// Server keys nest one level deeper, so the server name becomes
        /// "cp-dns.results.server.name". ResultsStatus and ResultsProtocol sit in this block but
        /// use ResultsPrefix, not this one.
        /// </summary>
        private const string ServerPrefix =
            ResultsPrefix + "server.";

        /// <summary>
        /// Results - TYPE. The time taken to resolve the IP address of the name server
        /// </summary>
        public const string ResultsNameServerDuration =
            ServerPrefix + "duration.ms";

        /// <summary>
        /// Results - The FQDN for the DNS server being tested
        /// </summary>
        public const string ResultsNameServer =
            ServerPrefix + "name";

        /// <summary>
        /// Results - The status code of the response recevied from the name server
        /// </summary>
        public const string ResultsStatus =
            ResultsPrefix + "status";

        /// <summary>
        /// Results - IP Address of the DNS Server being tested
        /// </summary>
        public const string ResultsServerAddress =
            ServerPrefix + "address";

        /// <summary>
        /// Results - TCP/UDP Port for the DNS Server
        /// </summary>
        public const string ResultsServerPort =
            ServerPrefix + "port";

        /// <summary>
        /// Results - Indicates The protocol used for querying the DNS Server ( TCP or UDP )
        /// </summary>
        public const string ResultsProtocol =
            ResultsPrefix + "protocol";

        /// <summary>
        /// Results - Total DNS response size received for TCP, UDP, and/or DNS SEC test types
        /// </summary>
        public const string ResultsReceivedBytes =
            ResultsPrefix + "received-bytes";



        /// <summary>
        /// Nested under the server prefix, giving keys such as
        /// "cp-dns.results.server.ping.duration.ms".
        /// </summary>
        private const string ServerPingPrefix =
            ServerPrefix + "ping.";

        /// <summary>
        /// Results - Round trip timestamps for each echo request/reply
        /// </summary>
        public const string ResultsServerPingRoundTripTimes =
            ServerPingPrefix + "round-trip-times";

        /// <summary>
        /// Results - TYPE. The turn around time of the root server ping
        /// </summary>
        public const string ResultsServerPingDuration =
            ServerPingPrefix + "duration.ms";

        /// <summary>
        /// Results - A result code indicating the server ping details musch as success, not supported, invalid ip, etc
        /// </summary>
        public const string ResultsServerPingErrorCode =
            ServerPingPrefix + "error-code";

        /// <summary>
        /// Results - Whether a network outage was detected
        /// </summary>
        public const string ResultsNetworkOutageDetected =
            ResultsPrefix + "is-network-outage-detected";

    }
}
