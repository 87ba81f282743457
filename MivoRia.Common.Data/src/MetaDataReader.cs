/*
 * Sets up a reader for records that are described by field definitions. Load picks a binary or
 * text MetaDataFile based on IsBinary and copies the input options onto it. When no fields were
 * set, it deserializes them from the control file before handing them to that file. The Fields
 * setter validates each field and keeps only the non-fixed, non-referential ones, numbering them
 * from 0. PrepareInput caches the current record as a DataRecord, and ApplyRecordToLogic passes
 * the fields and that record to _logic.
 */
using System;
using System.Collections.Generic;
using System.IO;
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Threading;

namespace MivoRia.Common.Data
{
	public class MetaDataReader : BaseDataReader
	{
		#region Constructors (3)

		public MetaDataReader()
		{
		}

		public MetaDataReader( string controlFile )
		{
			ControlFile = controlFile;
		}
		
		public MetaDataReader( List< DataField > fields )
		{
			Fields = new DataFieldCollection( fields );
		}

		public MetaDataReader( DataFieldCollection fields )
		{
			Fields = fields;
		}

		#endregion Constructors

		#region Properties (2)

		public string ControlFile
		{
			get { return _controlFile; }
			set
			{
				// A blank or whitespace-only path becomes null, which makes Load skip the control
				// file.
				if( ( null != value ) && ( 0 < value.Trim().Length ) )
				{
					_controlFile = value.Trim();
				}
				else
				{
					_controlFile = null;
				}
			}
		}

		public DataFieldCollection Fields
		{
			get { return _fields; }
			set
			{
				if( null != value )
				{
					int index = 0;
					_fields = new DataFieldCollection();

					foreach( DataField f in value )
					{
						// Validate runs on every field, including the ones that are then skipped.
						f.Validate();
						if( f.IsNonFixedAndNonReferential )
						{
							// DataIndex counts only the kept fields, so for A (kept), B (skipped)
							// and C (kept) the indices are 0 and 1; the passed field objects
							// themselves are changed.
							f.DataIndex = index++;
							_fields.Add( f );
						}
					}
				}
				else
				{
					_fields = null;
				}
			}
		}

		#endregion Properties

		#region Methods (3)

		/// <summary>
		/// Load the reader.
		/// </summary>
		public override void Load()
		{
			MetaDataFile inputFile;
			Exception recentException = null;

			if( IsBinary )
			{
				BinaryMetaDataFile bmdf = new BinaryMetaDataFile();
				bmdf.RecordSeparator = RecordSeparatorBinary;
				DataFileInput = bmdf;
			}
			else
			{
				TextMetaDataFile tmdf = new TextMetaDataFile();
				tmdf.RecordSeparator = RecordSeparatorText;
				tmdf.FieldEscaper = TextFieldEscaper;
				tmdf.FieldSeparator = TextFieldSeparator;
				DataFileInput = tmdf;
			}

			inputFile = ( MetaDataFile )DataFileInput;
			inputFile.IncludeSelectedProperties = IncludeSelectedProperties;
			inputFile.IsCompressed = IsCompressedInput;
			inputFile.MemoryStreamInitialCapacity = MemoryStreamInitialCapacityInput;
			inputFile.MemoryStreamObject = MemoryStreamInput;
			inputFile.SelectedProperties = SelectedProperties;
			inputFile.SortProperties = SortProperties;
			inputFile.UseMemoryStream = UseMemoryStreamInput;

			// The control file is read only when no fields were set. It is tried first as a DbBulk
			// and, if that throws, as a plain DataFieldCollection, and the last exception is kept
			// for the error thrown below.
			if( ( null == _fields ) && ( null != _controlFile ) && File.Exists( _controlFile ) )
			{
				try
				{
					DbBulk dbBulk = DbBulk.Deserialize( _controlFile );
					Fields = dbBulk.FieldCollection;
				}
				catch( Exception ex )
				{
					recentException = ex;

					try
					{
						Fields = DataFieldCollection.Deserialize( _controlFile );
					}
					catch( Exception ex2 )
					{
						recentException = ex2;
					}
				}
			}

			if( null != _fields )
			{
				// A collection whose fields were all filtered out is empty, and that case is
				// reported separately from having no fields at all.
				if( 0 < _fields.Count )
				{
					inputFile.Fields = _fields;
				}
				else
				{
					throw new MetaDataReaderException( "No non-fixed and non-referential 'DataFields' were set for the given MetaDataReader." );
				}
			}
			else
			{
				throw new MetaDataReaderException( "No 'DataFields' were set for the given MetaDataReader.", recentException );
			}
		}

		protected override void PrepareInput()
		{
			base.PrepareInput();

			// Cast is done for quick processing later, such that the overhead when running is minimal.
			_dataRecord = Data as DataRecord;
		}

		public override void ApplyRecordToLogic()
		{
			_logic.ApplyMetaData( _fields, _dataRecord );
		}

		#endregion Methods

		#region Fields (3)

		private DataRecord _dataRecord;
		private DataFieldCollection _fields;
		private string _controlFile;

		#endregion Fields
	}
}
