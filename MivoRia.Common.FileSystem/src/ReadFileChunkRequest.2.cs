/*
 * Carries a request to read one file chunk: the file and position from the base request, plus the
 * read length, whether compression is allowed and whether HTML is escaped for display.
 * OverrideHtml has no DataMember, so it is not serialized.
 */
using System.Runtime.Serialization;

namespace MivoRia.Common.FileSystem
{
	/// <summary></summary>
	[DataContract(Namespace = "mivoria.com")]
	public class ReadFileChunkRequest : FileChunkRequest
	{
		bool _useCompression;
		/// <summary>
		/// A new request reads the service's maximum chunk size until ReadLength is set.
		/// </summary>
		int _readLength = WcfFileSystemService.MaxChunkSize;
		bool _overrideHtml;

		/// <summary></summary>
		[DataMember]
		public bool UseCompression
		{
			get { return _useCompression; }
			set { _useCompression = value; }
		}
		
		/// <summary></summary>
		[DataMember]
		public int ReadLength
		{
			get { return _readLength; }
			// Positive lengths go through the service's chunk-size limits; zero and negatives are
			// stored as 0.
			set { _readLength = 0 < value ? WcfFileSystemService.ParameterMaxChunkSizeLimits.Validate(value) : 0; }
		}

		/// <summary></summary>
		public bool OverrideHtml
		{
			get { return _overrideHtml; }
			set { _overrideHtml = value; }
		}

		/// <summary></summary>
		public ReadFileChunkRequest()
			:
			base()
		{ }
		/// <summary></summary>
		/// <param name="fullName"></param>
		/// <param name="filePosition"></param>
		/// <param name="readLength"></param>
		/// <param name="useCompression"></param>
		/// <param name="overrideHtml"></param>
		/// <param name="useCheckSum"></param>
		public ReadFileChunkRequest(string fullName, long filePosition, int readLength, bool useCompression, bool overrideHtml = false, bool useCheckSum = false)
			:
			base(fullName, filePosition, useCheckSum)
		{
			_useCompression = useCompression;
			// Set through the property, so the constructor's length gets the same limit handling.
			ReadLength = readLength;
			_overrideHtml = overrideHtml;
		}
	}
}
