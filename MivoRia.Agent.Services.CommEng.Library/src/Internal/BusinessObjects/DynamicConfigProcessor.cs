/*
 * Handles a dynamic config response from the server: its raw byte payload and its HTTP headers. A
 * one-byte payload is read as a server status code and passed to hooks. A longer payload is stored
 * in the mutable config state, turned into key/value pairs by the DTO, and written into the
 * mutable policy dictionary, with cancellation checked between steps. Headers are matched by name,
 * ignoring case, to two handlers: one reads a numeric scheduler status code and may discard the
 * activation token, the other stores a new activation token. The empty virtual methods at the end
 * are hooks for subclasses.
 */
using MivoRia.Agent.Domain.Entities.Hawk.Enumerations;
using MivoRia.Agent.Dto.Interfaces;
using MivoRia.Agent.Foundation.Policy;
using MivoRia.Agent.Foundation.Policy.Interfaces;
using MivoRia.Agent.Services.CommEng.Library.Interfaces;
using MivoRia.Agent.Services.CommEng.Library.Interfaces.Entities;
using MivoRia.Agent.Services.MicroserviceProcess;
using System.Text;

namespace MivoRia.Agent.Services.CommEng.Library.Internal.BusinessObjects
{
    internal class DynamicConfigProcessor : IDynamicConfigProcessor
    {
        /// <summary>
        /// Header name whose value is a numeric AvailableSchedulerStatusCode, handled by
        /// ProcessMivoriaStatusCode.
        /// </summary>
        private const String MivoriaStatusCodeError = "CPS";
        /// <summary>
        /// Maps a response header name to the handler that receives its value; ProcessHeaders
        /// ignores headers with no entry.
        /// </summary>
        private readonly Dictionary<String, Action<string>> HeaderHandlerMapping;

        protected ICancellationToken CancellationToken { get; }
        protected IDynamicConfigDto Dto { get; }
        protected IPolicyDictionary PolicyDictionary { get; }
        protected IDynamicConfigState DynamicConfigState { get; }
        protected IActivationTokenHolder ActivationTokenHolder { get; }
        protected IActivationTokenHolderPolicy ActivationTokenHolderPolicy { get; }

        public DynamicConfigProcessor(ICancellationToken cancellationToken, IDynamicConfigDto dto, IPolicyDictionary policyDictionary, IDynamicConfigState dynamicConfigState, IActivationTokenHolder activationTokenHolder, IActivationTokenHolderPolicy activationTokenHolderPolicy)
        {
            CancellationToken = cancellationToken;
            Dto = dto;
            PolicyDictionary = policyDictionary;
            DynamicConfigState = dynamicConfigState;
            ActivationTokenHolder = activationTokenHolder;
            ActivationTokenHolderPolicy = activationTokenHolderPolicy;

            // Header names are compared ignoring case. The policy's token header name must differ
            // from "CPS" ignoring case, or the collection initializer's Add throws
            // ArgumentException.
            HeaderHandlerMapping = new Dictionary<String, Action<String>>(StringComparer.OrdinalIgnoreCase)
            {
                { MivoriaStatusCodeError, ProcessMivoriaStatusCode },
                { activationTokenHolderPolicy.HttpHeaderKeyName, SaveActivationToken }
            };
        }

        /// <summary>
        /// A null or empty payload throws. One byte is a bare status code. Two or more bytes are a
        /// config blob.
        /// </summary>
        public void ProcessRawData(Byte[] dynamicConfigRawData)
        {
            ArgumentNullException.ThrowIfNull(dynamicConfigRawData, nameof(dynamicConfigRawData));

            if (dynamicConfigRawData.Length == 0)
                throw new ArgumentOutOfRangeException("dynamicConfigRawData", "Cannot be an empty array");
            else if (dynamicConfigRawData.Length == 1)
            {
                // The single byte is decoded as UTF-8 text so that Enum.TryParse can match it to a
                // member name or a numeric value.
                var responseString = Encoding.UTF8.GetString(dynamicConfigRawData);

                if (Enum.TryParse<CoreServersStatusCode>(responseString, out var statusCode))
                    HandleServerReturnedStatusCode(statusCode);
                else
                    HandleServerReturnedUnknownStatusCode(responseString);

                // Returns so that a status byte is never stored or parsed as config data.
                return;
            }
            else
            {
                // Cancellation caught here goes to HandleCancellation and is not rethrown. An
                // InvalidOperationException from parsing is not caught and reaches the caller.
                try
                {
                    CancellationToken.Token.ThrowIfCancellationRequested();

                    // Runs before parsing, so the raw bytes stay stored even if parsing throws or
                    // is cancelled at the next check.
                    SaveRawBinaryResponseData(dynamicConfigRawData);

                    CancellationToken.Token.ThrowIfCancellationRequested();

                    var policyDictionary = ParseDynamicConfigDataIntoPolicies(dynamicConfigRawData);

                    // Cancellation during this step is caught inside UpdateSystemPolicies, so it
                    // never reaches the catch below.
                    UpdateSystemPolicies(policyDictionary);
                }
                catch (OperationCanceledException ex)
                {
                    HandleCancellation("all dynamic config processing aborted", ex);
                }
            }
        }

        /// <summary>
        /// A null list does nothing. The cancellation check is not caught here, so
        /// OperationCanceledException reaches the caller.
        /// </summary>
        public void ProcessHeaders(IReadOnlyList<KeyValuePair<String, String>> responseHeaders)
        {
            if (responseHeaders == null)
                return;

            foreach (var responseHeader in responseHeaders)
            {
                CancellationToken.Token.ThrowIfCancellationRequested();

                // If a header name appears more than once, each value runs its handler in list
                // order, so the last activation token header wins.
                if (HeaderHandlerMapping.TryGetValue(responseHeader.Key, out var handler))
                {
                    handler(responseHeader.Value);
                }
            }
        }

        protected virtual void DiscardActivationToken()
        {
            // ActivationTokenHolder must also implement IActivationTokenHolderMutable, or the cast
            // throws InvalidCastException.
            IActivationTokenHolderMutable mutableTokenHolder = (IActivationTokenHolderMutable)ActivationTokenHolder;
            mutableTokenHolder.DiscardActivationToken();
        }

        /// <summary>
        /// ArgumentException, which includes ArgumentNullException, and InvalidDataException from
        /// the DTO are wrapped in InvalidOperationException. Any other exception passes through
        /// unchanged. If an override of ThrowInvalidOperationException returns instead of throwing,
        /// this method returns null.
        /// </summary>
        protected virtual IReadOnlyDictionary<String, String> ParseDynamicConfigDataIntoPolicies(Byte[] dynamicConfigRawData)
        {
            IReadOnlyDictionary<String, String> mappedPoliciesAndSettings = null;

            try
            {
                mappedPoliciesAndSettings = Dto.Disassemble(dynamicConfigRawData);
            }
            catch (ArgumentException ex)
            {
                ThrowInvalidOperationException("Validation of the resulting deserialized ISyntheticNodeConfigurationData object graph failed in the IDynamicConfigDto DTO object.", ex);
            }
            catch (InvalidDataException ex)
            {
                ThrowInvalidOperationException("Deserialization of the raw dynamic config data failed in the IDynamicConfigDto DTO object.", ex);
            }

            return mappedPoliciesAndSettings;
        }

        protected virtual void ProcessMivoriaStatusCode(String responseHeaders)
        {
            // A blank value is ignored. Otherwise surrounding whitespace is trimmed, so " 7 " is
            // parsed as "7".
            if (String.IsNullOrWhiteSpace(responseHeaders))
                return;
            else
                responseHeaders = responseHeaders.Trim();

            Int32 cpsStatusCodeNumber;
            AvailableSchedulerStatusCode statusCode;

            // Text that is not an integer, or an integer with no defined enum member, goes to the
            // UnknownMivoriaStatusCode hook and nothing else happens.
            if (!Int32.TryParse(responseHeaders, out cpsStatusCodeNumber) || !Enum.IsDefined(typeof(AvailableSchedulerStatusCode), cpsStatusCodeNumber))
            {
                UnknownMivoriaStatusCode(responseHeaders);
                return;
            }
            else
            {
                statusCode = (AvailableSchedulerStatusCode)cpsStatusCodeNumber;
            }

            // The hook runs for every recognized code, before any token is discarded.
            HumanReadableMivoriaStatusCode(statusCode, cpsStatusCodeNumber);

            switch (statusCode)
            {
                //avoid sending wrong activation tokens
                case AvailableSchedulerStatusCode.MissingOrCorruptActivationToken:
                case AvailableSchedulerStatusCode.IncorrectActivationTokenConfigReport:
                case AvailableSchedulerStatusCode.IncorrectActivationTokenResultReport:
                    DiscardActivationToken();
                    break;
                default:
                    //do nothing
                    break;
            }
        }

        protected virtual void SaveActivationToken(String tokenHeaderValue)
        {
            // A blank header value leaves the stored activation token unchanged.
            if (String.IsNullOrWhiteSpace(tokenHeaderValue))
                return;

            IActivationTokenHolderMutable tokenHolder = (IActivationTokenHolderMutable)ActivationTokenHolder;
            tokenHolder.ActivationToken = new MivoRia.Agent.Services.CommEng.Library.Interfaces.ValueTypes.ActivationToken(tokenHeaderValue);
        }

        protected virtual void SaveRawBinaryResponseData(Byte[] content)
        {
            IDynamicConfigStateMutable dynamicConfigStateMutable = (IDynamicConfigStateMutable)DynamicConfigState;
            // Stores a new List built from the array, so later writes to the caller's array do not
            // alter the saved state.
            dynamicConfigStateMutable.BinaryResponseData = new List<Byte>(content);
        }

        protected virtual void ThrowInvalidOperationException(String message, Exception innerException)
        {
            throw new InvalidOperationException(message, innerException);
        }

        /// <summary>
        /// Each key is written through the indexer, so an existing entry is overwritten. If
        /// cancellation stops the loop, the entries already written stay in place.
        /// </summary>
        protected virtual void UpdateSystemPolicies(IReadOnlyDictionary<String, String> mappedPolicySettings)
        {
            IPolicyDictionaryMutable mutablePolicyDictionary = (IPolicyDictionaryMutable)PolicyDictionary;

            try
            {
                foreach (var policySetting in mappedPolicySettings)
                {
                    CancellationToken.Token.ThrowIfCancellationRequested();

                    mutablePolicyDictionary[policySetting.Key] = policySetting.Value;
                }
            }
            catch (OperationCanceledException ex)
            {
                HandleCancellation("dynamic config processing aborted during policy dictionary update", ex);
            }
        }

        /// <summary>
        /// Hooks that do nothing here; subclasses override them to log or react.
        /// </summary>
        protected virtual void HumanReadableMivoriaStatusCode(AvailableSchedulerStatusCode statusCode, Int32 statusCodeNumber) { }
        protected virtual void HandleCancellation(String reason, OperationCanceledException canceledEx) { }
        protected virtual void UnknownMivoriaStatusCode(String cpsErrorCode) { }
        protected virtual void HandleServerReturnedStatusCode(CoreServersStatusCode statusCode) { }
        protected virtual void HandleServerReturnedUnknownStatusCode(String responseCodeText) { }
    }
}
