/*
 * Carries one request header entry as a data object exposed through a read-only interface and a
 * mutable interface. Both sets of explicit members forward to the public auto-properties, so there
 * is one stored value per property. Nothing here checks, trims or transforms what is stored.
 */
using MivoRia.Agent.Domain.Entities.Hawk.Enumerations;
using MivoRia.Agent.Domain.Entities.Hawk.Interfaces;
using System;

namespace MivoRia.Agent.Domain.Entities.Hawk.Models
{
    internal class FeederAssociatedRequestHeaderFlyweight
        : IFeederAssociatedRequestHeaderFlyweight
        , IFeederAssociatedRequestHeaderFlyweightMutable
    {
        /// <summary>
        /// Leaves the three strings null, RequestHeaderTypeId at its zero enum value and Version at
        /// 0 until a caller fills them through the class or the mutable view.
        /// </summary>
        public FeederAssociatedRequestHeaderFlyweight()
        {            
        }

        public string ChildHostPattern { get; set; }
        public string HeaderName { get; set; }
        public AvailableRequestHeaderType RequestHeaderTypeId { get; set; }
        /// <summary>
        /// Stored exactly as assigned, so a null or empty value reaches readers of both views
        /// unchanged.
        /// </summary>
        public string RequestValue { get; set; }
        public byte Version { get; set; }

        string IFeederAssociatedRequestHeaderFlyweight.ChildHostPattern => ChildHostPattern;
        string IFeederAssociatedRequestHeaderFlyweightMutable.ChildHostPattern
        {
            get => ChildHostPattern;
            set => ChildHostPattern = value;
        }

        string IFeederAssociatedRequestHeaderFlyweight.HeaderName => HeaderName;
        string IFeederAssociatedRequestHeaderFlyweightMutable.HeaderName
        {
            get => HeaderName;
            set => HeaderName = value;
        }

        AvailableRequestHeaderType IFeederAssociatedRequestHeaderFlyweight.RequestHeaderTypeId => RequestHeaderTypeId;
        AvailableRequestHeaderType IFeederAssociatedRequestHeaderFlyweightMutable.RequestHeaderTypeId
        {
            get => RequestHeaderTypeId;
            set => RequestHeaderTypeId = value;
        }

        string IFeederAssociatedRequestHeaderFlyweight.RequestValue => RequestValue;
        string IFeederAssociatedRequestHeaderFlyweightMutable.RequestValue
        {
            get => RequestValue;
            set => RequestValue = value;
        }

        byte IFeederAssociatedRequestHeaderFlyweight.Version => Version;
        byte IFeederAssociatedRequestHeaderFlyweightMutable.Version
        {
            get => Version;
            set => Version = value;
        }
    }
}
