/*
 * Holds the outcome of one host name lookup: an error code, the name asked for, the address found
 * and the time the lookup took. Instances come only from Create, and no property can change after
 * construction.
 */
using System.Net;
using MivoRia.Agent.Domain.ValueTypes.Time;

namespace MivoRia.Agent.Monitor.Sdk.Entities
{
    public class DnsResult
    {
        #region Public Properties
        public string ErrorCode { get; }

        public string HostName { get; }

        public IPAddress Address { get; }

        public TimeFrame DnsTiming { get; }

        /// <summary>
        /// Passes its arguments straight to the private constructor without checking them, so null
        /// or empty values are stored as given.
        /// </summary>
        public static DnsResult Create(string errorCode, string hostName, IPAddress address, TimeFrame dnsTiming)
        {
            return new DnsResult(errorCode, hostName, address, dnsTiming);
        }

        #endregion

        #region .Ctor

        private DnsResult(string errorCode, string hostName, IPAddress address, TimeFrame dnsTiming)
        {
            ErrorCode = errorCode;
            HostName = hostName;
            Address = address;
            DnsTiming = dnsTiming;
        }

        #endregion
    }
}
