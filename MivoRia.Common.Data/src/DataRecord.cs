using System;
using System.Data.SqlClient;
using System.IO;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Utility;

namespace MivoRia.Common.Data
{
	/// <summary>
	/// Holds basic data for a record. Includes clone, binary serialization, and text serialization.
	/// </summary>
	[Serializable]
	public class DataRecord : IBinaryReaderWriter, ITextReaderWriter, System.ICloneable
	{
		private System.Collections.Generic.List<BaseData> _listData;

		/// <summary>
		/// The number of core data objects contained in the list
		/// </summary>
		public int Count { get { return _listData.Count; } }

		/// <summary>
		/// Initialization constructor
		/// </summary>
		public DataRecord()
		{
			_listData = new System.Collections.Generic.List<BaseData>();
		}
		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="capacity">The capacity to initialize list</param>
		public DataRecord( int capacity )
		{
			_listData = new System.Collections.Generic.List<BaseData>( capacity );
		}

		/// <summary>
		/// Interface for indexing the data
		/// </summary>
		/// <param name="index"></param>
		/// <returns></returns>
		public BaseData this[int index] { get { return _listData[index]; } }

		/// <summary>
		/// Clone this instance
		/// </summary>
		/// <returns></returns>
		public Object Clone()
		{
			DataRecord recordNew = new DataRecord( _listData.Count );
			int count = _listData.Count, i = 0;
			while ( i < count )
			{
				BaseData baseDataClone = _listData[i++];
				recordNew.Add( (BaseData)baseDataClone.Clone() );
			}
			return recordNew;
		}

		/// <summary>
		/// Reads the data from the reader
		/// </summary>
		/// <param name="reader"></param>
		public void Read( BinaryReader reader )
		{
			// Each element must already have its type, for example from SetupData; the record's
			// shape is not stored in the stream, so it must match the one used to write it.
			int i = 0, count = _listData.Count;
			while ( i < count )
			{
				BaseData baseData = _listData[i++];
				baseData.ReadBinary( reader );
			}
		}
		/// <summary>
		/// Reads the data from the reader
		/// </summary>
		/// <param name="reader"></param>
		public void Read( TextFile reader )
		{
			int i = 0, count = _listData.Count;
			while ( i < count )
			{
				BaseData baseData = _listData[i];
				// The field index and total count are passed so the reader can handle the last
				// field of a line differently.
				baseData.ReadText( reader.ReadNextField( i++, count ) );
			}
		}

		/// <summary>
		/// Write the data to the writer
		/// </summary>
		/// <param name="writer"> </param>
		public void Write( BinaryWriter writer )
		{
			int i = 0, count = _listData.Count;
			while ( i < count )
			{
				BaseData baseData = _listData[i++];
				baseData.WriteBinary( writer );
			}
		}
		/// <summary>
		/// Write the data to the writer
		/// </summary>
		/// <param name="writer"> </param>
		public void Write( TextFile writer )
		{
			int i = 0, count = _listData.Count;
			while ( i < count )
			{
				BaseData baseData = _listData[i];
				// The pre-increment marks the last field: with 3 fields the flag is true only when
				// i becomes 3. String values are flagged so the writer can treat them differently.
				writer.WriteNextField( baseData.ToString(), ++i == count, baseData is StringData );
			}
		}

		/// <summary>
		/// Add data
		/// </summary>
		/// <param name="data"></param>
		public void Add( BaseData data )
		{
			_listData.Add( data );
		}

		/// <summary>
		/// Sets up the data from the data fields. This is where the default(most likely null) data is set
		/// </summary>
		/// <param name="fields"></param>
		public void SetupData( DataFieldCollection fields )
		{
			int i = 0, count = fields.Count;
			DataField field;

			// Rebuilds the record to match the fields in order, each element a fresh copy of that
			// field's default data.
			_listData.Clear();
			while ( i < count )
			{
				field = fields[i++];
				_listData.Add( field.CloneData() );
			}
		}

		/// <summary>
		/// Clear the list
		/// </summary>
		public void Clear()
		{
			_listData.Clear();
		}
	}
}
