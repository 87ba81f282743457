/*
 * Holds one file reference record in six settable auto-properties and offers it through two views:
 * IFileReferenceData for reading and IFileReferenceDataMutable for reading and writing. Each
 * explicit interface member forwards to the matching public property. A value set through the
 * mutable view, or directly on the class, is therefore seen at once through the read-only view,
 * because there is only one stored value.
 */
namespace MivoRia.Agent.Domain.Entities.Hawk.Models
{
    using Interfaces;

    /// <inheritdoc cref="IFileReferenceData" />
    internal class FileReferenceData : IFileReferenceData, IFileReferenceDataMutable
    {
        /// <inheritdoc />
        public string Checksum { get; set; }

        /// <inheritdoc />
        public int DivisionId { get; set; }

        /// <inheritdoc />
        public string FileName { get; set; }

        /// <inheritdoc />
        public string FileReferenceName { get; set; }

        /// <inheritdoc />
        public int Id { get; set; }

        /// <inheritdoc />
        public byte Version { get; set; }

        /// <summary>
        /// This member has only a getter, so a caller holding just IFileReferenceData cannot change
        /// the checksum through this view.
        /// </summary>
        string IFileReferenceData.Checksum
        {
            get { return Checksum; }
        }

        string IFileReferenceDataMutable.Checksum
        {
            get { return Checksum; }
            set { Checksum = value; }
        }

        int IFileReferenceData.DivisionId
        {
            get { return DivisionId; }
        }

        int IFileReferenceDataMutable.DivisionId
        {
            get { return DivisionId; }
            set { DivisionId = value; }
        }

        string IFileReferenceData.FileName
        {
            get { return FileName; }
        }

        string IFileReferenceDataMutable.FileName
        {
            get { return FileName; }
            set { FileName = value; }
        }

        string IFileReferenceData.FileReferenceName
        {
            get { return FileReferenceName; }
        }

        string IFileReferenceDataMutable.FileReferenceName
        {
            get { return FileReferenceName; }
            set { FileReferenceName = value; }
        }

        int IFileReferenceData.Id
        {
            get { return Id; }
        }

        int IFileReferenceDataMutable.Id
        {
            get { return Id; }
            set { Id = value; }
        }

        /// <summary>
        /// Version is a byte, so any stored value lies between 0 and 255; a wider number must be
        /// range-checked before it is assigned.
        /// </summary>
        byte IFileReferenceData.Version
        {
            get { return Version; }
        }

        byte IFileReferenceDataMutable.Version
        {
            get { return Version; }
            set { Version = value; }
        }
    }
}
