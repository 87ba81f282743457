/*
 * Maps a span given by Start and End longs to a router host id. Each value is stored once and
 * exposed read-only and read-write through the two interfaces.
 */
namespace MivoRia.Hawk.Agent.Domain.Entities.Hawk.Models
{
    using Interfaces;

    internal class IpRangeRouterHostIndexDataContract : IIpRangeRouterHostIndexDataContract,
        IIpRangeRouterHostIndexDataContractMutable
    {
        #region Implementation of IIpRangeRouterHostIndexDataContract

        /// <inheritdoc />
        long IIpRangeRouterHostIndexDataContract.End => this.End;

        /// <inheritdoc />
        long IIpRangeRouterHostIndexDataContractMutable.End
        {
            get => this.End;
            // Writing End through the mutable view changes the same property the read-only view
            // reads.
            set => this.End = value;
        }

        /// <inheritdoc />
        int IIpRangeRouterHostIndexDataContract.RouterHostId => this.RouterHostId;

        /// <inheritdoc />
        int IIpRangeRouterHostIndexDataContractMutable.RouterHostId
        {
            get => this.RouterHostId;
            set => this.RouterHostId = value;
        }

        /// <inheritdoc />
        long IIpRangeRouterHostIndexDataContract.Start => this.Start;

        /// <inheritdoc />
        long IIpRangeRouterHostIndexDataContractMutable.Start
        {
            get => this.Start;
            set => this.Start = value;
        }

        #endregion

        #region Implementation of IIpRangeRouterHostIndexDataContract for auto-gen

        /// <summary>
        /// Neither bound is checked: Start may exceed End, values may be negative, and whether End
        /// is inclusive is not decided here.
        /// </summary>
        public long End { get; set; }

        /// <summary>
        /// RouterHostId is a plain int with no check that it matches any router host record.
        /// </summary>
        public int RouterHostId { get; set; }

        public long Start { get; set; }

        #endregion Implementation of IIpRangeRouterHostIndexDataContract for auto-gen
        #region Implementation of IIpRangeRouterHostIndexDataContractMutable for auto-gen
        #endregion Implementation of IIpRangeRouterHostIndexDataContractMutable for auto-gen
    }
}
