using System;

namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
    /// <summary>
    /// One record per change. ObjectId plus ObjectTypeId identify the item, and both type ids are
    /// bytes, so their enums must stay within 0 to 255.
    /// </summary>
    public interface IChangeLog
    {
        long Id { get; set; }

        /// <summary>
        /// Identifier for the relevant data item
        /// </summary>
        long ObjectId { get; set; }

        /// <summary>
        /// <see cref="PortalChangeObjectType"/>
        /// </summary>
        byte ObjectTypeId { get; set; }

        /// <summary>
        /// <see cref="Enumerations.PortalChangeType"/>
        /// </summary>
        byte ChangeTypeId { get; set; }

        int FormatVersion { get; set; }

        string ChangeData { get; set; }

        IContactObject ContactObject { get; set; }

        int? ChangeContactId { get; set; }

        /// <summary>
        /// Unlike ChangeContactId, this is not nullable, so a value must be set even when no
        /// contact is.
        /// </summary>
        int ChangeContactSourceId { get; set; }

        DateTime ChangeDate { get; set; }
    }
}
