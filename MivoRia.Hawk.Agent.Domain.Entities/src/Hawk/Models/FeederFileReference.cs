/*
 * Holds one file record behind two views: its id, division id, name, type, raw bytes, checksum,
 * active flag, reference name and change date. Each value is implemented explicitly twice. The
 * read-only interface gets a getter, and the mutable interface gets a getter and a setter. Both
 * forward to the same public auto-property below, so a write through the mutable view or the
 * public property shows at once through the read-only view. The class does no validation or
 * derivation, and every value is exactly what was last assigned.
 */
namespace MivoRia.Hawk.Agent.Domain.Entities.Hawk.Models
{
    using System;

    using Interfaces;

    /// <inheritdoc cref="IFeederFileReference" />
    /// <inheritdoc cref="IFeederFileReferenceMutable" />
    /// <seealso cref="IFeederFileReference" />
    /// <seealso cref="IFeederFileReferenceMutable" />
    internal class FeederFileReference : IFeederFileReference, IFeederFileReferenceMutable
    {
        #region Implementation of IFeederFileReference

        /// <inheritdoc />
        DateTime IFeederFileReference.ChangeDate => this.ChangeDate;

        /// <inheritdoc />
        DateTime IFeederFileReferenceMutable.ChangeDate
        {
            get => this.ChangeDate;
            set => this.ChangeDate = value;
        }

        /// <inheritdoc />
        byte[] IFeederFileReference.Checksum => this.Checksum;

        /// <inheritdoc />
        byte[] IFeederFileReferenceMutable.Checksum
        {
            get => this.Checksum;
            // The setter stores the array reference as given. The checksum is not recomputed from
            // FileData, and nothing here checks that the two agree.
            set => this.Checksum = value;
        }

        /// <inheritdoc />
        int IFeederFileReference.DivisionId => this.DivisionId;

        /// <inheritdoc />
        int IFeederFileReferenceMutable.DivisionId
        {
            get => this.DivisionId;
            set => this.DivisionId = value;
        }

        /// <inheritdoc />
        byte[] IFeederFileReference.FileData => this.FileData;

        /// <inheritdoc />
        byte[] IFeederFileReferenceMutable.FileData
        {
            // Returns the stored array itself, so a caller that changes its elements changes the
            // data held here, including what the read-only view returns.
            get => this.FileData;
            set => this.FileData = value;
        }

        /// <inheritdoc />
        string IFeederFileReference.FileName => this.FileName;

        /// <inheritdoc />
        string IFeederFileReferenceMutable.FileName
        {
            get => this.FileName;
            set => this.FileName = value;
        }

        /// <inheritdoc />
        string IFeederFileReference.FileType => this.FileType;

        /// <inheritdoc />
        string IFeederFileReferenceMutable.FileType
        {
            get => this.FileType;
            set => this.FileType = value;
        }

        /// <inheritdoc />
        int IFeederFileReference.Id => this.Id;

        /// <inheritdoc />
        int IFeederFileReferenceMutable.Id
        {
            get => this.Id;
            set => this.Id = value;
        }

        /// <inheritdoc />
        bool IFeederFileReference.IsActive => this.IsActive;

        /// <inheritdoc />
        bool IFeederFileReferenceMutable.IsActive
        {
            get => this.IsActive;
            set => this.IsActive = value;
        }

        /// <inheritdoc />
        string IFeederFileReference.ReferenceName => this.ReferenceName;

        /// <inheritdoc />
        string IFeederFileReferenceMutable.ReferenceName
        {
            get => this.ReferenceName;
            set => this.ReferenceName = value;
        }

        #endregion Implementation of IFeederFileReference

        #region Implementation of IFeederFileReference for auto-gen

        /// <summary>
        /// If never assigned, this is DateTime.MinValue, the default for DateTime. No time zone or
        /// Kind is applied on assignment.
        /// </summary>
        public DateTime ChangeDate { get; set; }

        public byte[] Checksum { get; set; }

        public int DivisionId { get; set; }

        public byte[] FileData { get; set; }

        public string FileName { get; set; }

        public string FileType { get; set; }

        public int Id { get; set; }

        /// <summary>
        /// Defaults to false, so a newly created instance is inactive until a caller sets it.
        /// </summary>
        public bool IsActive { get; set; }

        public string ReferenceName { get; set; }

        #endregion Implementation of IFeederFileReference for auto-gen
        #region Implementation of IFeederFileReferenceMutable for auto-gen
        #endregion Implementation of IFeederFileReferenceMutable for auto-gen
    }
}
