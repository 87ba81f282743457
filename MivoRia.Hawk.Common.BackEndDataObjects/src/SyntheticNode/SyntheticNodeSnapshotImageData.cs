/*
 * Holds one snapshot image's position in a sequence, its time offset in milliseconds, its height
 * and width, and, from version 2 on, its count of completed response bytes. It moves these values
 * between binary streams, JSON arrays, HTML monitor rows and random test values. The inherited
 * Version decides the layout in each case: version 1 and below carry no byte count, and higher
 * versions add it as the last field. Readers and writers use the same field order: index, time
 * offset, height, width, then bytes. An attached ImageCaptureData receives byte count updates only
 * through the property setter.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Runtime.Serialization;

using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.CaptureServer.Library;

namespace MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode
{
	[Serializable]
	[DataContract]
	public class SyntheticNodeSnapshotImageData : BaseVersionedData, ICloneable, IEquatable<SyntheticNodeSnapshotImageData>, IJsonReaderWriter, IJsonReader, IJsonWriter, IKey, IRandomize
	{
		public const Byte CurrentVersionValue = 2;
		public const string RandomizeVersionKey = "SyntheticNodeSnapshotImageData.Version";
		public const string RandomizeCompletedResponseBytesKey = "SyntheticNodeSnapshotImageData.CompletedResponseBytes";
		public const string RandomizeIndexKey = "SyntheticNodeSnapshotImageData.Index";
		public const string RandomizeTimeOffsetMSecKey = "SyntheticNodeSnapshotImageData.TimeOffsetMsec";
		public const string RandomizeHeightKey = "SyntheticNodeSnapshotImageData.Height";
		public const string RandomizeWidthKey = "SyntheticNodeSnapshotImageData.Width";

		/// <summary>
		/// These are JSON array lengths: the version element plus four fields for version 1, with
		/// the byte count added for version 2.
		/// </summary>
		private const int JsonSizeV1 = 5;
		private const int JsonSizeV2 = 6;

		private UInt16 _index = 0;
		private UInt16 _height = 0;
		private UInt16 _width = 0;
		private int _completedResponseBytes = 0;
		private int _timeOffsetMSec = 0;
		/// <summary>
		/// This optional linked capture is not serialized, copied, compared or cleared by this
		/// class.
		/// </summary>
		private ImageCaptureData _imageCaptureData = null;

		#region Randomize Configuration

		/// <summary>
		/// Only one value is given, the current version, so randomized records default to the
		/// version 2 layout.
		/// </summary>
		private static readonly RandomizeParameter RandomizeVersion = new RandomizeParameter(
									// name
									RandomizeVersionKey,
									// parameters
									(long)SyntheticNodeSnapshotImageData.CurrentVersionValue
								);
		/// <summary>
		/// Random byte counts lie between 1,000,000 and 10,000,000 and are drawn only when the
		/// randomized version is above 1.
		/// </summary>
		private static readonly RandomizeParameter RandomizeCompletedResponseBytes = new RandomizeParameter(
													RandomizeCompletedResponseBytesKey,
													1000000, // Min: 1 MBytes
													10000000 // Max: 10 MBytes
												);
		private static readonly RandomizeParameter RandomizeIndex = new RandomizeParameter(
													RandomizeIndexKey,
													1,
													50 // Max: 50
												);
		private static readonly RandomizeParameter RandomizeTimeOffsetMSec = new RandomizeParameter(
													RandomizeTimeOffsetMSecKey,
													0, // Min
													10000 // Max: 10 Sec
												);
		private static readonly RandomizeParameter RandomizeHeight = new RandomizeParameter(
													RandomizeHeightKey,
													250, // Min
													1000 // Max
												);
		private static readonly RandomizeParameter RandomizeWidth = new RandomizeParameter(
													RandomizeWidthKey,
													250, // Min
													1000 // Max
												);

		#endregion

		#region Public Properties

		[DataMember]
		public Int32 CompletedResponseBytes
		{
			get { return _completedResponseBytes; }
			// The setter mirrors the value into the attached capture so both stay in step. Read,
			// Randomize and Clear assign the field directly and skip this.
			set 
			{ 
				_completedResponseBytes = value;
				
				if (null != _imageCaptureData)
				{
					_imageCaptureData.CompletedResponseBytes = value;
				}
			}
		}

		[DataMember]
		public UInt16 Height
		{
			get { return _height; }
			set { _height = value; }
		}

		[DataMember]
		public UInt16 Index
		{
			get { return _index; }
			set { _index = value; }
		}

		[DataMember]
		public UInt16 Width
		{
			get { return _width; }
			set { _width = value; }
		}

		[DataMember]
		public Int32 TimeOffsetMSec
		{
			get { return _timeOffsetMSec; }
			set { _timeOffsetMSec = value; }
		}

		public ImageCaptureData ImageCapture
		{
			get { return _imageCaptureData; }
			set { _imageCaptureData = value; }
		}

		public override Byte CurrentVersion
		{
			get { return CurrentVersionValue; }
		}

		#endregion

		#region Public Properties

		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Naming", "CA1704")]
		public virtual int JsonSize
		{
			get
			{
				// Version 0 or 1 gives 5 and anything higher gives 6. JSON Read depends on this
				// once it has set Version from the array.
				return ((Version <= 1)
							? JsonSizeV1
							: JsonSizeV2
					);
			}
		}

		#endregion

		#region IKey Members

		public Object Key
		{
			// The index alone is the key, boxed as UInt16, so two snapshots with the same index
			// but different sizes share a key.
			get { return _index; }
		}

		#endregion

		#region Construction

		public SyntheticNodeSnapshotImageData()
			: base()
		{

		}

		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1054")]
		public SyntheticNodeSnapshotImageData(
						UInt16 index,
						UInt16 height,
						UInt16 width,
						Int32 timeOffsetMSec
					) : base()
		{
			_index = index;
			_height = height;
			_width = width;
			_timeOffsetMSec = timeOffsetMSec;
		}

		/// <summary>
		/// Only the scalar fields are copied; the image capture link stays null in the copy.
		/// </summary>
		public SyntheticNodeSnapshotImageData(SyntheticNodeSnapshotImageData copyFrom)
			: base(copyFrom)
		{
			_index = copyFrom._index;
			_height = copyFrom._height;
			_width = copyFrom._width;
			_timeOffsetMSec = copyFrom._timeOffsetMSec;

			_completedResponseBytes = copyFrom._completedResponseBytes;
		}

		#endregion

		#region Public Methods

		/// <summary>
		/// This passes the call to the shared utility, adding this class's current version and
		/// version key, to build a parameter set for the requested version.
		/// </summary>
		public static IDictionary<string, RandomizeParameter> GetVersionParameters(
										byte version, 
										IDictionary<string, RandomizeParameter> parameters
									)
		{
			return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
		}

		public override String ToString()
		{
			StringBuilder result = new StringBuilder();

			// The time offset is shown in seconds with three decimals, so 1500 msec prints as
			// toff=1.500.
			result.AppendFormat(
					System.Globalization.CultureInfo.InvariantCulture,
					"idx={0}, toff={1:f3}, h={2}, w={3}",
					_index,
					((double)_timeOffsetMSec) / 1000,
					_height,
					_width
				);

			// A zero or negative byte count, as in version 1 records, is left out of the text.
			if (0 < _completedResponseBytes)
			{
				result.AppendFormat(
					System.Globalization.CultureInfo.InvariantCulture,
					", d={0}",
					_completedResponseBytes
				);
			}

			return result.ToString();
		}

		#region ICloneable Members

		public Object Clone()
		{
			Object result = new SyntheticNodeSnapshotImageData(this);

			return result;
		}

		#endregion

		#region IBinaryReaderWriter Members

		public override void Write(BinaryWriter writer)
		{
			base.Write(writer);

			// Version is read after base.Write, so the version just written decides whether the
			// byte count follows.
			Byte version = Version;

			writer.Write(_index);
			writer.Write(_timeOffsetMSec);
			writer.Write(_height);
			writer.Write(_width);

			if (1 < version)
			{
				writer.Write(_completedResponseBytes);
			}

			// The end marker comes last, and Read expects it after exactly the same fields.
			BinaryFileUtility.WriteEndOfRecord(writer);

		}

		public override void Read(BinaryReader reader)
		{
			base.Read(reader);

			// Version is taken after base.Read, mirroring Write, so the same version test decides
			// whether a byte count is read.
			Byte version = Version;

			_index = reader.ReadUInt16();
			_timeOffsetMSec = reader.ReadInt32();
			_height = reader.ReadUInt16();
			_width = reader.ReadUInt16();

			// For version 1 input the byte count keeps whatever value the object already held,
			// because this reader does not reset it as the JSON reader does.
			if (1 < version)
			{
				_completedResponseBytes = reader.ReadInt32();
			}

			BinaryFileUtility.ReadEndOfRecord(reader);
		}

		#endregion

		#region IJsonReaderWriter Members

		public void Write(out JsonObject writer)
		{
			// Capacity uses the version-dependent size, so a version 1 record reserves five slots
			// and a version 2 record six; List grows as needed, so this only affects the
			// initial allocation.
			List<JsonObject> values = new List<JsonObject>(this.JsonSize);
			Byte version = Version;

			values.Add(new JsonObject((long)version));
			values.Add(new JsonObject((long)_index));
			values.Add(new JsonObject((long)_timeOffsetMSec));
			values.Add(new JsonObject((long)_height));
			values.Add(new JsonObject((long)_width));

			if (1 < version)
			{
				values.Add(new JsonObject((long)_completedResponseBytes));
			}

			writer = new JsonObject(values);
		}

		public void Read(JsonObject reader)
		{
			// The first check requires only the five-element minimum so the version element can be
			// read. The array is then checked again against the length that version requires.
			reader.ValidateArray(JsonSizeV1);
			IList<JsonObject> values = reader.ArrayObject;

			int arrayIndex = 0;

			// Setting Version here changes JsonSize for the next check. A value of 2, for example,
			// makes the six-element check apply.
			base.Version = (byte)(values[arrayIndex++].IntegerObject);

			reader.ValidateArray(JsonSize);
			byte version = Version;

			// The count is reset so that a version 1 array leaves no stale value behind.
			_completedResponseBytes = 0;

			_index = (UInt16)(values[arrayIndex++].IntegerObject);
			_timeOffsetMSec = (int)(values[arrayIndex++].IntegerObject);
			_height = (UInt16)(values[arrayIndex++].IntegerObject);
			_width = (UInt16)(values[arrayIndex++].IntegerObject);

			if (1 < version)
			{
				_completedResponseBytes = (Int32)(values[arrayIndex++].IntegerObject);
			}
		}

		#endregion
		
		#region ConversionCodeGeneratedObject Members

		public override string GetMonitorHeader(MonitorFormat format)
		{
			HtmlWriter html = new HtmlWriter();

			// The header columns follow the same order as the cells written by GetMonitorContent;
			// format is not used.
			html.Table()
					.Tr()
						.Th("Index")
						.Th("Time-Offset (msec)")
						.Th("Height")
						.Th("Width")
						.Th("Completed-Response-Bytes")
					.TrEnd();

			return html.ToString();
		}

		public override string GetMonitorContent(MonitorFormat format)
		{
			HtmlWriter html = new HtmlWriter();

			// A non-positive byte count shows as a non-breaking space, so the row keeps all five
			// cells.
			html.Tr()
					.Td(_index, "right")
					.Td(_timeOffsetMSec, "right")
					.Td(_height, "right")
					.Td(_width, "right")
					.Td(((0 < _completedResponseBytes) ? _completedResponseBytes.ToString(System.Globalization.CultureInfo.InvariantCulture) : "&nbsp;"), "right")
				.TrEnd();

			return html.ToString();

		}


		#endregion
		#region IEquatable<SyntheticNodeSnapshotImageData> Members

		public bool Equals(SyntheticNodeSnapshotImageData other)
		{
			// Base state and all five scalar fields are compared; the image capture link is
			// ignored.
			bool result = (base.Equals(other)
							&& this._index.Equals(other._index)
							&& this._timeOffsetMSec.Equals(other._timeOffsetMSec)
							&& this._height.Equals(other._height)
							&& this._width.Equals(other._width)
							&& this._completedResponseBytes.Equals(other._completedResponseBytes)
						);

			return result;
		}

		#endregion

		#region IRandomize Members

		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Usage", "CA1806")]
		public void Randomize(IDictionary<string, RandomizeParameter> parameters)
		{
			{
				// Version is drawn first because it decides below whether a byte count is
				// generated.
				Version = RandomizeUtility.RandomByte(parameters, RandomizeVersion);
			}

			_index = RandomizeUtility.RandomUShort(parameters, RandomizeIndex);
			_timeOffsetMSec = RandomizeUtility.RandomInt(parameters, RandomizeTimeOffsetMSec);
			_height = RandomizeUtility.RandomUShort(parameters, RandomizeHeight);
			_width = RandomizeUtility.RandomUShort(parameters, RandomizeWidth);

			Byte version = Version;

			// The count is cleared so that version 1 results carry no byte count, matching their
			// serialized layout.
			_completedResponseBytes = 0;

			if (1 < version)
			{
				_completedResponseBytes = RandomizeUtility.RandomInt(parameters, RandomizeCompletedResponseBytes);
			}

		}

		#endregion

		#region IClear Members

		/// <summary>
		/// The scalar fields are reset, while Version and the image capture link stay as they are.
		/// </summary>
		public void Clear()
		{
			_index = 0;
			_timeOffsetMSec = 0;
			_height = 0;
			_width = 0;
			_completedResponseBytes = 0;
		}

		#endregion

		#endregion

	}
}
