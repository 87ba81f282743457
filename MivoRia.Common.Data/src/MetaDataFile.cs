using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Utility;

namespace MivoRia.Common.Data
{
	/// <summary>
	/// Base for files whose records are described by a DataFieldCollection rather than by a class
	/// loaded at run time.
	/// </summary>
	public abstract class MetaDataFile : BaseDataFile
	{
		#region Constructors (1)

		protected MetaDataFile()
		{
		}

		#endregion Constructors

		#region Properties (2)

		public DataFieldCollection Fields
		{
			get { return _fields; }
			set { _fields = value; }
		}

		public DataRecord DataRecordObject
		{
			get { return _dataRecord; }
		}

		#endregion Properties

		#region Methods (5)

		public override object CloneRecord()
		{
			return _dataRecord.Clone();
		}

		/// <summary>
		/// This method is normally used by the base class and calls the appropriate virtual method to
		/// read the record.
		/// </summary>
		/// <returns>true if successful, else false.</returns>
		public override bool ReadRecord()
		{
			// The same DataRecord instance is refilled on every read. Callers that keep a record
			// must use CloneRecord.
			return ReadRecord( _dataRecord );
		}

		/// <summary>
		/// This method is normally used by the base class and calls the appropriate virtual method to
		/// write the record.
		/// </summary>
		public override void WriteRecord( object record )
		{
			WriteRecord( ( DataRecord )record );
		}

		public override void OpenRead()
		{
			// The record layout must be built from the fields before the base class opens the
			// file, because reading fills this record.
			_dataRecord.SetupData( _fields );
			Data = _dataRecord;
			// The parameters copy the fields, so changing Fields after OpenRead does not change
			// the formatter.
			DataFormatterParameters = new MetaDataFormatterParameters( _fields, SortProperties, SelectedProperties, IncludeSelectedProperties );

			base.OpenRead();
		}

		public BaseDataFormatterParameters GetDataFormatterParameters()
		{
			return new MetaDataFormatterParameters( _fields, SortProperties, SelectedProperties, IncludeSelectedProperties );
		}

		#endregion Methods

		#region Protected Methods (2)

		protected abstract bool ReadRecord( DataRecord record );

		protected abstract void WriteRecord( DataRecord record );

		#endregion Protected Methods

		#region Protected Fields (2)

		protected DataFieldCollection _fields = new DataFieldCollection();
		protected DataRecord _dataRecord = new DataRecord();

		#endregion Protected Fields
	}
}
