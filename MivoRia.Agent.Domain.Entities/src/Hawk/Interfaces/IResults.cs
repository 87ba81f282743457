/*
 * Wraps one set of monitor results: division id, instantaneous flag, monitor type, result id, and
 * up to two IIResultsData payloads, primary 'rd' and secondary 'rs'. Both payloads may be null and
 * sit in serialization groups marked CanOmitIfEmpty. On the settable side the payloads carry
 * FromMutableSerializationAddMethod with an IIResultsDataMutable return type. The settable
 * defaults are false, NotDefined and version 17.
 */
namespace MivoRia.Agent.Domain.Entities.Hawk.Interfaces
{
    using MivoRia.Agent.Domain.Entities.Hawk.Enumerations;
    using MivoRia.Agent.Foundation.Container.Attributes;
    using MivoRia.Agent.Foundation.Object.Interfaces;

    public interface IResults : ISerializable
    {
        [FromSerialization(Name = "d")]
        int DivisionId { get; }

        [FromSerialization(Name = "i")]
        bool IsInstantaneous { get; }

        [FromSerialization(Name = "t")]
        AvailableMonitorType MonitorTypeValue { get; }

        [FromSerialization(Name = "rd", CanOmitInIString = true)]
        [FromSerializationGroup(Name = nameof(ResultsData), CanOmitIfEmpty = true)]
        IIResultsData? ResultsData { get; }
        
        /// <summary>
        /// The secondary payload has the same type and attribute shape as ResultsData, under key
        /// 'rs' and its own group name.
        /// </summary>
        [FromSerialization(Name = "rs", CanOmitInIString = true)]
        [FromSerializationGroup(Name = nameof(ResultsDataSecondary), CanOmitIfEmpty = true)]
        IIResultsData? ResultsDataSecondary { get; }

        [FromSerialization(Name = "ri")]
        long ResultsId { get; }

        [FromSerialization(Name = "v")]
        byte Version { get; }
    }

    public interface IResultsMutable
    {
        [FromMutableSerialization(Name = "d")]
        int DivisionId { get; set; }

        /// <summary>
        /// The bool and the enum each name an AsInt cast property, IsInstantaneousAsInt and
        /// MonitorTypeValueAsInt.
        /// </summary>
        [FromMutableSerialization(Name = "i", Default = (bool)false, CastProperty = "IsInstantaneousAsInt")]
        bool IsInstantaneous { get; set; }

        [FromMutableSerialization(Name = "t", Default = AvailableMonitorType.NotDefined, CastProperty = "MonitorTypeValueAsInt")]
        AvailableMonitorType MonitorTypeValue { get; set; }

        /// <summary>
        /// ReturnTypeOverride points the add method at IIResultsDataMutable, while the property
        /// itself keeps the read-only IIResultsData type.
        /// </summary>
        [FromMutableSerialization(Name = "rd", CanOmitInIString = true)]
        [FromMutableSerializationGroup(Name = nameof(ResultsData), CanOmitIfEmpty = true)]
        [FromMutableSerializationAddMethod(ReturnTypeOverride = typeof(IIResultsDataMutable))]
        IIResultsData? ResultsData { get; set; }
        
        [FromMutableSerialization(Name = "rs", CanOmitInIString = true)]
        [FromMutableSerializationGroup(Name = nameof(ResultsDataSecondary), CanOmitIfEmpty = true)]
        [FromMutableSerializationAddMethod(ReturnTypeOverride = typeof(IIResultsDataMutable))]
        IIResultsData? ResultsDataSecondary { get; set; }

        [FromMutableSerialization(Name = "ri")]
        long ResultsId { get; set; }

        [FromMutableSerialization(Name = "v", Default = (byte) 17)]
        byte Version { get; set; }
    }
}
