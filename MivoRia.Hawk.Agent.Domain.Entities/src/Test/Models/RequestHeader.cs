/*
 * Describes one request header entry: a header type, a header name, a value and a child host
 * pattern, all set through auto-properties. The explicit IRequestHeaderMutable members read and
 * write the properties of the same names, so both views share one set of values.
 */
using MivoRia.Hawk.Agent.Domain.Entities.Hawk.Enumerations;
using MivoRia.Hawk.Agent.Domain.Entities.Test.Interfaces;

namespace MivoRia.Hawk.Agent.Domain.Entities.Test.Models
{
    /// <summary>
    /// Unlike the test models it derives from nothing, so it carries none of the BaseTest settings.
    /// Every string starts as null.
    /// </summary>
    internal class RequestHeader : IRequestHeader, IRequestHeaderMutable
    {

        /// <summary>
        /// size=0x4
        /// type=ChildHostPattern|int
        /// offset=0x2b0
        /// </summary>
        #region Public Properties
        public string ChildHostPattern { get; set; }

        /// <summary>
        /// size=0x4
        /// type=char[200]
        /// offset=0x108
        /// </summary>
        public string HeaderName { get; set; }

        /// <summary>
        /// size=0x4
        /// type=AvailableRequestHeaderType|int
        /// offset=0x0
        /// </summary>
        public AvailableRequestHeaderType RequestHeaderTypeId { get; set; }

        /// <summary>
        /// size=0x4
        /// type=char[1000]
        /// offset=0x4fc
        /// </summary>
        public string RequestValue { get; set; }

        #endregion Public Properties
        #region Explicit Interface Properties
       
        /// <summary>
        /// The pattern is kept as a plain string and is not compiled or matched here.
        /// </summary>
        string IRequestHeaderMutable.ChildHostPattern
        {
            get { return ChildHostPattern; }
            set { ChildHostPattern = value; }
        }

        string IRequestHeaderMutable.HeaderName
        {
            get { return HeaderName; }
            set { HeaderName = value; }
        }

        AvailableRequestHeaderType IRequestHeaderMutable.RequestHeaderTypeId
        {
            get { return RequestHeaderTypeId; }
            set { RequestHeaderTypeId = value; }
        }

        /// <summary>
        /// The value is stored as given. No character or length check runs, whatever fixed sizes
        /// the summaries list.
        /// </summary>
        string IRequestHeaderMutable.RequestValue
        {
            get { return RequestValue; }
            set { RequestValue = value; }
        }

        #endregion Explicit Interface Properties
    }
}
