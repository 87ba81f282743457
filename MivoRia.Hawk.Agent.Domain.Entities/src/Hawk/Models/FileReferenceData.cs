/*
 * Holds a small file reference: id, division id, file name and a checksum kept as a string, with
 * no file contents.
 */
namespace MivoRia.Hawk.Agent.Domain.Entities.Hawk.Models
{
    using Interfaces;

    /// <summary>
    /// Unlike FeederFileReference, this class has no file bytes, type, active flag or change date,
    /// and its checksum is text rather than a byte array. Each value is stored once and exposed
    /// read-only and read-write through the two interfaces.
    /// </summary>
    internal class FileReferenceData : IFileReferenceData, IFileReferenceDataMutable
    {
        #region Implementation of IFileReferenceData

        /// <inheritdoc />
        string IFileReferenceData.Checksum => this.Checksum;

        /// <inheritdoc />
        string IFileReferenceDataMutable.Checksum
        {
            get => this.Checksum;
            set => this.Checksum = value;
        }

        /// <inheritdoc />
        int IFileReferenceData.DivisionId => this.DivisionId;

        /// <inheritdoc />
        int IFileReferenceDataMutable.DivisionId
        {
            get => this.DivisionId;
            set => this.DivisionId = value;
        }

        /// <inheritdoc />
        string IFileReferenceData.FileName => this.FileName;

        /// <inheritdoc />
        string IFileReferenceDataMutable.FileName
        {
            get => this.FileName;
            set => this.FileName = value;
        }

        /// <inheritdoc />
        int IFileReferenceData.Id => this.Id;

        /// <inheritdoc />
        int IFileReferenceDataMutable.Id
        {
            get => this.Id;
            set => this.Id = value;
        }

        #endregion

        #region Implementation of IFileReferenceData for auto-gen

        /// <summary>
        /// No format is enforced on the checksum text, so any string or null is accepted.
        /// </summary>
        public string Checksum { get; set; }

        public int DivisionId { get; set; }

        public string FileName { get; set; }

        public int Id { get; set; }

        #endregion Implementation of IFileReferenceData for auto-gen
        #region Implementation of IFileReferenceDataMutable for auto-gen
        #endregion Implementation of IFileReferenceDataMutable for auto-gen
    }
}
