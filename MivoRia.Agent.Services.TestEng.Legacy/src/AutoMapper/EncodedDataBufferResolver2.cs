/*
 * AutoMapper resolver that treats its source member as a key into a metric item's MetricData to
 * find an EncodedDataBuffer. It runs the buffer's bytes through the cache utility and decodes them
 * from the buffer's named encoding. The data-cache provider and file system come from the mapping
 * context items when present, else from the singleton container.
 */
#region using

using System;
using System.Linq;
using System.Text;

using AutoMapper;
using MivoRia.Agent.Monitor.Domain.DataTypes;
using MivoRia.Agent.Monitor.Domain.Entities;
using MivoRia.Agent.Monitor.Sdk.Interfaces;
using MivoRia.Agent.Monitor.Sdk.Utilities;
using MivoRia.Agent.Services.TestEng.Legacy.AutoMapper.Utilities;
using MivoRia.Agent.Services.TestEng.Legacy.Internal;

using Newtonsoft.Json;

#endregion

namespace MivoRia.Agent.Services.TestEng.Legacy.AutoMapper
{
	public class EncodedDataBufferResolver2 : IMemberValueResolver<IMetricItem, object, string, string>
	{
		/// <summary>
		/// Both fields are reassigned at the start of every Resolve call, so they hold only the
		/// dependencies for the call in progress.
		/// </summary>
		private IDataCacheProvider _dataCacheProvider;
		private System.IO.Abstractions.IFileSystem _fileSystemAbstraction;

		public string Resolve(IMetricItem source, object destination, string key, string destMember, ResolutionContext context)
		{
			if (!context.Items.TryGetValue("DataCacheProviderKey", out _dataCacheProvider))
				_dataCacheProvider = TemporaryManualContainerSingleton.Instance.DataCacheProvider;
			if (!context.Items.TryGetValue("FileSystemAbstractionKey", out _fileSystemAbstraction))
				_fileSystemAbstraction = TemporaryManualContainerSingleton.Instance.FileSystem;

			EncodedDataBuffer buffer;
			// A null source, a missing MetricData, a missing key or a buffer without data falls
			// through and returns destMember unchanged.
			if (source?.MetricData != null && source.MetricData.TryGetValue(key, out buffer))
			{

				if (buffer?.HasData == true)
				{
					var data = buffer.Data.ToArray();
					Encoding sourceEncoding = null;
					// There is no catch here, so an unknown encoding name or a throwing cache step
					// propagates to the mapper.
					data = DataCacheUtilityFactory.Create(_dataCacheProvider,
						_fileSystemAbstraction).GetDataFromCache(data);

					if ((data != null) && (data.Length > 0))
					{
						sourceEncoding = Encoding.GetEncoding(buffer.EncodingWebName);
						Encoding destEncoding = Encoding.Unicode;
						var convertedData = Encoding.Convert(sourceEncoding, destEncoding, data);
						destMember = Encoding.Unicode.GetString(convertedData);
					}
				}
			}

			return destMember;
		}
	}
}
