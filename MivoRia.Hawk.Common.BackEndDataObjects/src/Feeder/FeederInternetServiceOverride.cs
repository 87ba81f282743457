/*
 * Holds one Internet-service override row and the associated service rows attached to it, and
 * serializes both in a versioned binary format. The constructor copies the scalar columns from an
 * InternetServiceOverride, and AddAssociatedOverride collects the child rows. Write and Read put
 * the child list after whatever the base class handles, so both must keep the same order of
 * fields.
 */
using System;
using System.Collections.Generic;
using System.IO;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.DataObjectsEF;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder
{
    /// <summary>
    /// An Internet-service override of one object (test, folder, product, division...): adds,
    /// replaces or excludes the services listed in its associated rows.
    /// </summary>
    public class FeederInternetServiceOverride : BaseVersionedDataAutoMember, IKey
    {
        /// <summary>
        /// Returned through CurrentVersion as the format version of this binary layout.
        /// </summary>
        public const byte CurrentVersionValue = 1;

        [AutoMember(RndMinValue = 1)]
        public int Id { get; set; }

        [AutoMember]
        public byte ObjectTypeIdValue { get; set; }

        [AutoMember]
        public long ObjectId { get; set; }

        [AutoMember]
        public byte OverrideTypeValue { get; set; }

        [AutoMember]
        public DateTime ChangeDate { get; set; }

        /// <summary>
        /// Null until the first associated row is added, so code that reads it must handle a null
        /// list as well as an empty one.
        /// </summary>
        public List<AssociatedInternetServiceOverride> ListOverrides { get; private set; }

        public AvailableObjectType ObjectTypeId => (AvailableObjectType)ObjectTypeIdValue;
        public AvailableInternetServiceOverrideType OverrideType => (AvailableInternetServiceOverrideType)OverrideTypeValue;
        public override byte CurrentVersion => CurrentVersionValue;
        public object Key => Id;

        public FeederInternetServiceOverride() { }

        public FeederInternetServiceOverride(InternetServiceOverride data)
        {
            Id = data.Id;
            ObjectTypeIdValue = data.ObjectTypeId;
            ObjectId = data.ObjectId;
            OverrideTypeValue = data.OverrideType;
            ChangeDate = data.ChangeDate;
        }

        /// <summary>
        /// Creates the list on first use and does not check for duplicates, so adding the same row
        /// twice stores it twice.
        /// </summary>
        public void AddAssociatedOverride(AssociatedInternetServiceOverride associatedOverride)
        {
            (ListOverrides ??= new List<AssociatedInternetServiceOverride>()).Add(associatedOverride);
        }

        public override void Write(BinaryWriter writer)
        {
            base.Write(writer);
            // A null list is written as a count of 0, and Read then leaves ListOverrides null, so
            // a null list and an empty list both read back as null.
            writer.Write(ListOverrides?.Count ?? 0);
            foreach (var item in ListOverrides ?? new List<AssociatedInternetServiceOverride>())
            {
                writer.Write(item.Id);
                writer.Write(item.InternetServiceId);
            }
        }

        public override void Read(BinaryReader reader)
        {
            base.Read(reader);
            // Resetting first stops a reused instance from appending to rows left by an earlier
            // read; each child gets this object's Id, already set by base.Read, because only the
            // child Id and service id are stored.
            ListOverrides = null;
            // Reads count pairs of 16-bit values after the count, for example a count of 2
            // consumes four Int16 values.
            for (var count = reader.ReadInt32(); 0 < count; count--)
                AddAssociatedOverride(new AssociatedInternetServiceOverride { Id = reader.ReadInt16(), InternetServiceId = reader.ReadInt16(), InternetServiceOverrideId = Id });
        }
    }
}
