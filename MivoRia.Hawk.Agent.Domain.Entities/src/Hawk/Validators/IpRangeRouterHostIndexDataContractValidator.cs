/*
 * Checks the start, end and router-host fields of one IP range index entry against their type
 * bounds, throwing at the first one out of range. Each bound is tested on its own, and Start is
 * never compared with End.
 */
using System;
using MivoRia.Hawk.Agent.Domain.Entities.Hawk.Interfaces;

namespace MivoRia.Hawk.Agent.Domain.Entities.Hawk.Validators
{
    /// <summary>
    /// Class to validate Ip range router host index data contract entities.
    /// </summary>
    internal class IpRangeRouterHostIndexDataContractValidator : IValidator<IIpRangeRouterHostIndexDataContract>
    {
        #region - Public Methods -


        public void Validate(IIpRangeRouterHostIndexDataContract value)
        {
            // End is checked before Start, so when both fail the reported name is End.
            if (value.End != default(long) && value.End < long.MinValue)
            {
                throw new ArgumentOutOfRangeException("End < long.min");
            }
            if (value.End > long.MaxValue)
            {
                throw new ArgumentOutOfRangeException("End > long.max");
            }
            // A zero RouterHostId skips both of its checks.
            if (value.RouterHostId != default(int) && value.RouterHostId < int.MinValue)
            {
                throw new ArgumentOutOfRangeException("RouterHostId < int.min");
            }
            if (value.RouterHostId != default(int) && value.RouterHostId > int.MaxValue)
            {
                throw new ArgumentOutOfRangeException("RouterHostId > int.max");
            }
            if (value.Start != default(long) && value.Start < long.MinValue)
            {
                throw new ArgumentOutOfRangeException("Start < long.min");
            }
            if (value.Start > long.MaxValue)
            {
                throw new ArgumentOutOfRangeException("Start > long.max");
            }
        }


        #endregion
    }

}
