/*
 * Turns an EncodedDataBuffer into a .NET string for AutoMapper. The buffer's bytes are passed
 * through the cache utility, which is built from the container's data-cache provider and file
 * system, and the result is decoded from the buffer's named encoding. The AutoMapper entry point
 * forwards the source member to the single-argument Resolve, which can also be called directly.
 * Any exception is logged when a logger exists and gives null.
 */
#region using
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Text;
using AutoMapper;
using MivoRia.Agent.Monitor.Domain.DataTypes;
using MivoRia.Agent.Monitor.Sdk.Interfaces;
using MivoRia.Agent.Monitor.Sdk.Utilities;
using MivoRia.Agent.Services.TestEng.Legacy.AutoMapper.Utilities;
using MivoRia.Agent.Services.TestEng.Legacy.Internal;
using MivoRia.Common.Interfaces.Core;
#endregion

namespace MivoRia.Agent.Services.TestEng.Legacy.AutoMapper
{
	[SuppressMessage("ReSharper", "PropertyCanBeMadeStatic.Local")]
	public class EncodedDataBufferResolver : IMemberValueResolver<object, object, EncodedDataBuffer, string>
	{
		/// <summary>
		/// Each access reads the shared singleton container rather than a stored field.
		/// </summary>
		protected IDataCacheProvider DataCacheProvider => TemporaryManualContainerSingleton.Instance.DataCacheProvider;
		protected System.IO.Abstractions.IFileSystem FileSystem => TemporaryManualContainerSingleton.Instance.FileSystem;
		protected ILogger Log => TemporaryManualContainerSingleton.Instance.Log;

		public string Resolve(object source, object destination, EncodedDataBuffer sourceMember, string destinationMember, ResolutionContext context)
		{
			return Resolve(sourceMember);
		}

		public string Resolve(EncodedDataBuffer source)
		{
			string value = null;
			if (source?.HasData == true)
			{
				var data = source.Data.ToArray();
				Encoding sourceEncoding = null;
				try
				{
					// The raw bytes are replaced by whatever the cache utility returns; a null or
					// empty result skips decoding and leaves the value null.
					data = DataCacheUtilityFactory.Create(DataCacheProvider, FileSystem).GetDataFromCache(data);

					if ((data != null) && (data.Length > 0))
					{
						sourceEncoding = Encoding.GetEncoding(source.EncodingWebName);
						Encoding destEncoding = Encoding.Unicode;
						// Converting to UTF-16 and then reading with Encoding.Unicode amounts to
						// decoding the bytes with the source encoding.
						var convertedData = Encoding.Convert(sourceEncoding, destEncoding, data);
						value = Encoding.Unicode.GetString(convertedData);
					}
				}
				catch (Exception ex)
				{
					if (Log != null)
					{
						// If the cache step throws, sourceEncoding is still null, so the message
						// names no encoding.
						Log.Warn(GetType().Name + " cannot convert " + sourceEncoding?.WebName + " to Unicode");
						Log.Exception(ex);
					}
				}
			}

			return value;
		}
	}
}
