/*
 * Adds an HTTP method and a continuous run frequency to WebTest, each forwarded by an explicit
 * mutable member.
 */
using MivoRia.Agent.Domain.Entities.Test.Interfaces;
using System.Net.Http;

namespace MivoRia.Agent.Domain.Entities.Test.Models
{
    internal class SingleObjectTest : WebTest, ISingleObjectTest, ISingleObjectTestMutable
    {
        /// <summary>
        /// HttpMethod is a class, so this is null until assigned.
        /// </summary>
        public HttpMethod HttpVerb { get; set; }

        /// <summary>
        /// A short, so it cannot exceed 32767 ms.
        /// </summary>
        public short ContinuousFrequencyMSec { get; set; }

        #region Implementation of ISingleObjectTestMutable

        HttpMethod ISingleObjectTestMutable.HttpVerb
        {
            get => HttpVerb;
            set => HttpVerb = value;
        }

        short ISingleObjectTestMutable.ContinuousFrequencyMSec
        {
            get => ContinuousFrequencyMSec;
            set => ContinuousFrequencyMSec = value;
        }
        #endregion
    }
}
