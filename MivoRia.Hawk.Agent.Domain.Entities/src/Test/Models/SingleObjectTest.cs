/*
 * Extends WebTest with the HTTP method to send, held as an HttpMethod. The explicit
 * ISingleObjectTestMutable member forwards to it.
 */
using MivoRia.Hawk.Agent.Domain.Entities.Test.Interfaces;
using System.Net.Http;

namespace MivoRia.Hawk.Agent.Domain.Entities.Test.Models
{
    internal class SingleObjectTest : WebTest, ISingleObjectTest, ISingleObjectTestMutable
    {

        /// <summary>
        /// size=0x4
        /// type=char[10]
        /// offset=0x95b4
        /// </summary>
        #region Public Properties
        public HttpMethod HttpVerb { get; set; }

        #endregion Public Properties
        #region Explicit Interface Properties

        /// <summary>
        /// The method is null until set, and nothing here supplies a default verb.
        /// </summary>
        HttpMethod ISingleObjectTestMutable.HttpVerb
        {
            get { return HttpVerb; }
            set { HttpVerb = value; }
        }

        #endregion Explicit Interface Properties
    }
}
