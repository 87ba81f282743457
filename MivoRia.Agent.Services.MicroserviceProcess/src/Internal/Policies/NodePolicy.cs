/*
 * Implements INodePolicy as a policy class built on the shared Policy base, which receives the
 * system policy and policy dictionary. Starting values come from a nested Default class for some
 * properties and from type defaults for the rest.
 */
using System.Drawing;
using MivoRia.Agent.Domain.Entities.Hawk.Enumerations;
using MivoRia.Agent.Domain.ValueTypes.Tests;
using MivoRia.Agent.Foundation.Policy;
using MivoRia.Agent.Services.MicroserviceProcess.Interfaces.Policies;

namespace MivoRia.Agent.Services.MicroserviceProcess.Internal.Policies
{
    internal class NodePolicy : Policy, INodePolicy
    {
        /// <summary>
        /// Of these values, only ISP name, geo location, location id and location name are wired
        /// into property initializers below.
        /// </summary>
        private static class Default
        {
            public const uint AsnNumber = 0;
            public const byte CoresAllowed = 0;
            public static readonly string IspName = string.Empty;
            public static readonly PointF GeoLocation = new PointF(0, 0);
            public static readonly LocationId Location = LocationId.Invalid;
            public static readonly string LocationName = string.Empty;
            public const AvailableSyntheticNetworkType NodeType = AvailableSyntheticNetworkType.Windows;
            public const bool IsNodePaused = false;
            public const bool CanRunScheduledTests = false;
            public const bool CanRunInstantTests = false;
            public const bool IgnoreTestDataSizeLimits = false;
            public const bool RequireSecureCoreCommunications = false;
        }

        public NodePolicy(ISystemPolicy systemPolicy, IPolicyDictionary policyDictionary) : base(systemPolicy, policyDictionary)
        {
        }

        /// <summary>
        /// AsnNumber and the properties from NodeType down have no initializer, so they start at
        /// the type default: 0 for numbers, false for flags, and the enum's zero value for
        /// NodeType.
        /// </summary>
        public uint AsnNumber { get; private set; }
        /// <summary>
        /// IspName and LocationName begin as empty strings rather than null, so a fresh instance
        /// always returns a non-null string.
        /// </summary>
        public string IspName { get; private set; } = Default.IspName;
        public PointF GeoLocation { get; private set; } = Default.GeoLocation;
        public LocationId Location { get; private set; } = Default.Location;
        public string LocationName { get; private set; } = Default.LocationName;
        public AvailableSyntheticNetworkType NodeType { get; private set; }
        public byte CoresAllowed { get; private set; }
        public bool IsNodePaused { get; private set; }
        public bool CanRunScheduledTests { get; private set; }
        public bool CanRunInstantTests { get; private set; }
        public bool IgnoreTestDataSizeLimits { get; private set; }
        public bool RequireSecureCoreCommunications { get; private set; }
    }
}
