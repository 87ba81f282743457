/*
 * Declares the read-only and mutable views of a schedule server response, pairing each property on
 * the same short key ("g", "i", "glo", "m", "r", "t", "v") so both views map to one serialized
 * form. The mutable view adds what the read-only one lacks: defaults, a cast property for the
 * monitor type, and an add-method marker for the global variable list.
 */
namespace MivoRia.Agent.Domain.Entities.Hawk.Interfaces
{
    using System;
    using System.Collections.Generic;

    using MivoRia.Agent.Domain.Entities.Hawk.Enumerations;
    using MivoRia.Agent.Foundation.Container.Attributes;
    using MivoRia.Agent.Foundation.Object.Interfaces;

    public interface IScheduleServerResponseData
    {
        /// <summary>
        /// Nullable, so a missing group number stays distinct from group 0.
        /// </summary>
        [FromSerialization(Name = "g", CanOmitInIString = true)]
        byte? GroupNumber { get; }

        [FromSerialization(Name = "i", CanOmitInIString = true)]
        bool IsInstantaneous { get; }

        /// <summary>
        /// Serialized under the "glo" key, matching the mutable view.
        /// </summary>
        [FromSerialization(Name = "glo", CanOmitInIString = true)]
        IReadOnlyList<IGlobalVariableDataContract>? ListGlobalVariablesDataContract
        {
            get;
        }

        [FromSerialization(Name = "m")]
        AvailableMonitorType MonitorType { get; }

        /// <summary>
        /// "r" and "t" have neither a default nor an omit flag on either view.
        /// </summary>
        [FromSerialization(Name = "r")]
        DateTime ReportWindowUtc { get; }

        [FromSerialization(Name = "t")]
        long TestId { get; }

        [FromSerialization(Name = "v")]
        byte Version { get; }
    }

    /// <summary>
    /// Mutable schedule response; changes must keep both
    /// views aligned.
    /// </summary>
    public interface IScheduleServerResponseDataMutable
    {
        [FromMutableSerialization(Name = "g", CanOmitInIString = true)]
        byte? GroupNumber { get; set; }

        /// <summary>
        /// Default false and the omit flag together mean an absent "i" and a false value read the
        /// same way.
        /// </summary>
        [FromMutableSerialization(Name = "i", Default = (bool) false, CanOmitInIString = true)]
        bool IsInstantaneous { get; set; }

        /// <summary>
        /// Nullable list that carries the collection add-method marker, which the read-only view
        /// does not have.
        /// </summary>
        [FromMutableSerialization(Name = "glo", CanOmitInIString = true)]
        [FromMutableSerializationAddMethodWithCollection]
        IList<IGlobalVariableDataContract>? ListGlobalVariablesDataContract { get; set; }

        /// <summary>
        /// Sent as an int via MonitorTypeAsInt and defaults to NotDefined.
        /// </summary>
        [FromMutableSerialization(Name = "m", Default = AvailableMonitorType.NotDefined, CastProperty = "MonitorTypeAsInt")]
        AvailableMonitorType MonitorType { get; set; }

        [FromMutableSerialization(Name = "r")]
        DateTime ReportWindowUtc { get; set; }

        [FromMutableSerialization(Name = "t")]
        long TestId { get; set; }

        [FromMutableSerialization(Name = "v", Default = (byte)1)]
        byte Version { get; set; }
    }
}
