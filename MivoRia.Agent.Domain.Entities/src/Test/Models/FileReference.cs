/*
 * Holds a file's checksum, division, names and id, with explicit mutable-interface members
 * forwarding to the public properties so both views share one stored value.
 */
using MivoRia.Agent.Domain.Entities.Test.Interfaces;

namespace MivoRia.Agent.Domain.Entities.Test.Models
{
	/// <summary>
	/// Id has no mutable-interface forwarder, so it cannot be set through IFileReferenceMutable.
	/// </summary>
	internal class FileReference : IFileReference, IFileReferenceMutable
	{
		#region Property: Checksum

		public string Checksum { get; set; }

		/// <inheritdoc />
		string IFileReferenceMutable.Checksum
		{
			get => Checksum;
			// Writes land on the public property, so a value set through IFileReferenceMutable is
			// read back unchanged through the class.
			set => Checksum = value;
		}

		#endregion

		#region Property: DivisionId

		/// <summary>
		/// A plain int, so it reads 0 until assigned.
		/// </summary>
		public int DivisionId { get; set; }

		/// <inheritdoc />
		int IFileReferenceMutable.DivisionId
		{
			get => DivisionId;
			set => DivisionId = value;
		}

		#endregion

		#region Property: FileName

		public string FileName { get; set; }

		/// <inheritdoc />
		string IFileReferenceMutable.FileName
		{
			get => FileName;
			set => FileName = value;
		}

		#endregion

		#region Property: Id

		public int Id { get; set; }

		#endregion

		#region Property: ReferenceName

		public string ReferenceName { get; set; }

		/// <inheritdoc />
		string IFileReferenceMutable.ReferenceName
		{
			get => ReferenceName;
			set => ReferenceName = value;
		}

		#endregion
	}
}
