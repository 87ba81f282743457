using System.IO;
using MivoRia.Common.Core.IO;

namespace MivoRia.Common.Server.Feeder
{
	/// <summary>
	/// Adds one full-versus-incremental flag to the base header; the flag is written after the base
	/// fields.
	/// </summary>
	public class DeltaFullFeederFileHeader : BaseFileHeader
	{
		private bool _isFullFeed;

		/// <summary>
		/// Gets or sets whether the file is a full feed
		/// </summary>
		public bool IsFullFeed
		{
			get
			{
				return _isFullFeed;
			}
			set
			{
				_isFullFeed = value;
			}
		}

		/// <summary>
		/// Default constructor
		/// </summary>
		public DeltaFullFeederFileHeader()
		{

		}

		/// <summary>
		/// Constructor
		/// </summary>
		public DeltaFullFeederFileHeader(byte version) : base(version)
		{

		}

		/// <summary>
		/// Constructor
		/// </summary>
		public DeltaFullFeederFileHeader(byte version, long id) : base(version, id)
		{

		}

		#region protected methods

		/// <summary>
		/// Performs a no-end-of-header read on the specified input buffer. Call derived classes should override
		/// this method instead of the Read() method directly. Implementations should perform no seeking, as   
		/// the base class will position the stream where Read() was originally called.
		/// </summary>
		protected override void ReadNoEndOfHeader(BinaryReader reader)
		{
			// Read order must match WriteNoEndOfHeader: base fields first, then one Boolean byte.
			base.ReadNoEndOfHeader(reader);
			_isFullFeed = reader.ReadBoolean();
		}

		/// <summary>
		/// Performs a no-end-of-header write on the specified output buffer. All derived classes should override
		/// this method instead of the Write() method directly. Implementations should perform no seeking, as 
		/// the base class will position the stream where Write() was originally called.
		/// </summary>
		protected override void WriteNoEndOfHeader(BinaryWriter writer)
		{
			base.WriteNoEndOfHeader(writer);
			// BinaryWriter stores the bool as a single byte.
			writer.Write(_isFullFeed);
		}

		#endregion
	}
}
