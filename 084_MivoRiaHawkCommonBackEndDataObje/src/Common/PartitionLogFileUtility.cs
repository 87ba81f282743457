#if NETCOREAPP3_1_OR_GREATER
using System;
using System.Globalization;
using System.Text.RegularExpressions;
using MivoRia.Common.Core;
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Log;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Common
{
	public static class PartitionLogFileUtility
	{
		private const string FileNamePrefix = "partition";

		public static readonly ConfigParameterIntegerLimits PartitionIdLimits = new ConfigParameterIntegerLimits(0, 0, 1000);
		private static readonly Regex RegexPartitionIdFromFileName = new Regex(@"^.*partition_(\d+)_.*", RegexOptions.Compiled | RegexOptions.IgnoreCase);

		public static string GetFileNamePrefix(int partitionId)
		{
			return string.Format(CultureInfo.InvariantCulture, "{0}_{1}", FileNamePrefix, partitionId);
		}

		public static string GetFileSearchPattern(int partitionId)
		{
			return GetFileSearchPattern(partitionId, true);
		}


		public static string GetFileSearchPattern(int partitionId, bool allowExtraTextAtEnd, bool isCompressed = true)
		{
			return LogFile.GetLogFilePattern(GetFileNamePrefix(partitionId), "*", isCompressed, allowExtraTextAtEnd);
		}

		public static BaseFileHeader GetFileHeader(int partitionId)
		{
			return new BaseFileHeader(18, partitionId);
		}

		public static int GetPartitionIdFromFileName(string fileName)
		{
			if (fileName == null) throw new ArgumentNullException(nameof(fileName));
			int partitionId = 0;
			Match match = RegexPartitionIdFromFileName.Match(fileName);
			if (match.Success) int.TryParse(match.Groups[1].ToString(), out partitionId);
			return partitionId;
		}
	}
}
#endif
