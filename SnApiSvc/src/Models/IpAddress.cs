/*
 * Network address with a prefix length, compared by value: two instances are equal when the
 * address strings match under the invariant culture ignoring case and the prefix lengths are the
 * same.
 */
using MivoRia.Hawk.Agent.Service.Api.Interfaces;
using System;

namespace MivoRia.Hawk.Agent.Service.Api.Models
{
    public class IpAddress : IIpAddress
    {
        public string address
        {
            get;
            set;
        }

        public int prefix_length
        {
            get;
            set;
        }

        public bool Equals(IpAddress other)
        {
            if (other is null)
            {
                return false;
            }
            else if (ReferenceEquals(other, this))
            {
                return true;
            }
            // For example "FE80::1" with 64 equals "fe80::1" with 64, while "fe80::1" with 48 does
            // not.
            return string.Equals(address, other.address, StringComparison.InvariantCultureIgnoreCase) &&
                prefix_length == other.prefix_length;
        }

        public override bool Equals(object obj)
        {
            if (obj is null)
            {
                return false;
            }
            else if (ReferenceEquals(this, obj))
            {
                return true;
            }
            else if (obj.GetType() != GetType())
            {
                return false;
            }
            return Equals(obj as IpAddress);
        }
    }
}
