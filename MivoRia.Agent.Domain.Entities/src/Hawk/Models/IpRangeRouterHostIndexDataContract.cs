/*
 * Stores one index row: a Start and End pair of longs and the RouterHostId they map to. It can be
 * read through IIpRangeRouterHostIndexDataContract and set through its mutable counterpart.
 */
namespace MivoRia.Agent.Domain.Entities.Hawk.Models
{
    using Interfaces;

    /// <inheritdoc cref="IIpRangeRouterHostIndexDataContract" />
    internal class IpRangeRouterHostIndexDataContract : IIpRangeRouterHostIndexDataContract,
        IIpRangeRouterHostIndexDataContractMutable
    {
        /// <inheritdoc />
        public long End { get; set; }

        /// <inheritdoc />
        public int RouterHostId { get; set; }

        /// <inheritdoc />
        public long Start { get; set; }

        /// <summary>
        /// Nothing here ties End to Start, and an End smaller than Start is stored as given, so any
        /// ordering rule belongs to the code that fills this object.
        /// </summary>
        long IIpRangeRouterHostIndexDataContract.End
        {
            get { return End; }
        }

        long IIpRangeRouterHostIndexDataContractMutable.End
        {
            get { return End; }
            set { End = value; }
        }

        int IIpRangeRouterHostIndexDataContract.RouterHostId
        {
            get { return RouterHostId; }
        }

        int IIpRangeRouterHostIndexDataContractMutable.RouterHostId
        {
            get { return RouterHostId; }
            set { RouterHostId = value; }
        }

        long IIpRangeRouterHostIndexDataContract.Start
        {
            get { return Start; }
        }

        long IIpRangeRouterHostIndexDataContractMutable.Start
        {
            get { return Start; }
            set { Start = value; }
        }
    }
}
