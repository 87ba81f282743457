/*
 * Holds one file record with its raw bytes, a checksum, a name and type, the owning division id,
 * an active flag and a version, and exposes it through two views. Every property is backed by one
 * public auto-property. The read-only interface forwards only the getter, and the mutable
 * interface forwards both getter and setter. A value written through the class or through the
 * mutable view is therefore what the read-only view returns next.
 */
using MivoRia.Agent.Domain.Entities.Hawk.Interfaces;

namespace MivoRia.Agent.Domain.Entities.Hawk.Models
{
    internal class FeederFileReference : IFeederFileReference, IFeederFileReferenceMutable
    {
        public DateTime ChangeDate { get; set; }

        DateTime IFeederFileReference.ChangeDate => ChangeDate;

        DateTime IFeederFileReferenceMutable.ChangeDate { get => ChangeDate; set => ChangeDate = value; }

        /// <summary>
        /// The read-only view returns this same array instance, not a copy, so changing its
        /// elements changes what every view sees. Only replacing the whole array goes through the
        /// setter.
        /// </summary>
        public byte[] Checksum { get; set; }

        byte[] IFeederFileReference.Checksum => Checksum;

        byte[] IFeederFileReferenceMutable.Checksum { get => Checksum; set => Checksum = value; }

        public int DivisionId { get; set; }

        int IFeederFileReference.DivisionId => DivisionId;

        int IFeederFileReferenceMutable.DivisionId { get => DivisionId; set => DivisionId = value; }

        public byte[] FileData { get; set; }

        byte[] IFeederFileReference.FileData => FileData;

        byte[] IFeederFileReferenceMutable.FileData { get => FileData; set => FileData = value; }

        public string FileName { get; set; }

        string IFeederFileReference.FileName => FileName;

        string IFeederFileReferenceMutable.FileName { get => FileName; set => FileName = value; }

        public string FileType { get; set; }

        string IFeederFileReference.FileType => FileType;

        string IFeederFileReferenceMutable.FileType { get => FileType; set => FileType = value; }

        public int Id { get; set; }

        int IFeederFileReference.Id => Id;

        int IFeederFileReferenceMutable.Id { get => Id; set => Id = value; }

        public bool IsActive { get; set; }

        bool IFeederFileReference.IsActive => IsActive;

        bool IFeederFileReferenceMutable.IsActive { get => IsActive; set => IsActive = value; }

        public string ReferenceName { get; set; }

        string IFeederFileReference.ReferenceName => ReferenceName;

        string IFeederFileReferenceMutable.ReferenceName { get => ReferenceName; set => ReferenceName = value; }

        /// <summary>
        /// A byte, so the version holds 0 to 255.
        /// </summary>
        public byte Version { get; set; }

        byte IFeederFileReference.Version => Version;

        byte IFeederFileReferenceMutable.Version { get => Version; set => Version = value; }
    }
}
