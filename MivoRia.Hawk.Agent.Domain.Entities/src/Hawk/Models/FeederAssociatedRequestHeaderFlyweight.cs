/*
 * Carries one request header setting: a header name, a value, a header type and a child host
 * pattern, all kept as plain public properties. A read-only interface and a mutable interface are
 * implemented explicitly over those same properties. Changes made through the class or the mutable
 * view therefore show up in the read-only view.
 */
using MivoRia.Hawk.Agent.Domain.Entities.Hawk.Enumerations;
using MivoRia.Hawk.Agent.Domain.Entities.Hawk.Interfaces;
using System.Net.Http.Headers;
using System.Runtime.CompilerServices;

namespace MivoRia.Hawk.Agent.Domain.Entities.Hawk.Models
{
    internal class FeederAssociatedRequestHeaderFlyweight : IFeederAssociatedRequestHeaderFlyweight, IFeederAssociatedRequestHeaderFlyweightMutable
    {
        string IFeederAssociatedRequestHeaderFlyweight.ChildHostPattern => this.ChildHostPattern;
        string IFeederAssociatedRequestHeaderFlyweightMutable.ChildHostPattern { get => ChildHostPattern; set => ChildHostPattern = value; }
        string IFeederAssociatedRequestHeaderFlyweight.HeaderName => this.HeaderName;
        string IFeederAssociatedRequestHeaderFlyweightMutable.HeaderName { get => this.HeaderName; set => this.HeaderName = value; }
        AvailableRequestHeaderType IFeederAssociatedRequestHeaderFlyweight.RequestHeaderTypeId => this.RequestHeaderTypeId;
        AvailableRequestHeaderType IFeederAssociatedRequestHeaderFlyweightMutable.RequestHeaderTypeId { get => this.RequestHeaderTypeId; set => this.RequestHeaderTypeId = value; }
        string IFeederAssociatedRequestHeaderFlyweight.RequestValue => this.RequestValue;
        string IFeederAssociatedRequestHeaderFlyweightMutable.RequestValue { get => this.RequestValue; set => this.RequestValue = value; }

        /// <summary>
        /// None of these strings is checked or pre-processed here. ChildHostPattern and HeaderName
        /// are stored exactly as set and default to null.
        /// </summary>
        public string ChildHostPattern { get; set; }
        public string HeaderName { get; set; }
        public AvailableRequestHeaderType RequestHeaderTypeId { get; set; }
        public string RequestValue { get; set; }
    }
}
