/*
 * Describes one request header: its name, value, an AvailableRequestHeaderType and a child host
 * pattern, with explicit IRequestHeaderMutable members forwarding to the same properties.
 */
using MivoRia.Agent.Domain.Entities.Test.Interfaces;
using MivoRia.Agent.Domain.ValueTypes.Tests;
using MivoRia.Agent.Domain.Entities.Hawk.Enumerations;

namespace MivoRia.Agent.Domain.Entities.Test.Models
{
    internal class RequestHeader : IRequestHeader, IRequestHeaderMutable
    {
        /// <summary>
        /// Strings here are stored as given, with no trimming, format check or null guard; empty
        /// and null values pass through unchanged.
        /// </summary>
        public string ChildHostPattern { get; set; }

        public string HeaderName { get; set; }

        /// <summary>
        /// An enum, so it reads as its zero value until set.
        /// </summary>
        public AvailableRequestHeaderType RequestHeaderTypeId { get; set; }

        public string RequestValue { get; set; }

        #region Implementation of IRequestHeaderMutable

        string IRequestHeaderMutable.ChildHostPattern
        {
            get => ChildHostPattern;
            set => ChildHostPattern = value;
        }

        string IRequestHeaderMutable.HeaderName
        {
            get => HeaderName;
            set => HeaderName = value;
        }

        AvailableRequestHeaderType IRequestHeaderMutable.RequestHeaderTypeId
        {
            get => RequestHeaderTypeId;
            set => RequestHeaderTypeId = value;
        }

        string IRequestHeaderMutable.RequestValue
        {
            get => RequestValue;
            set => RequestValue = value;
        }
        #endregion
    }
}
