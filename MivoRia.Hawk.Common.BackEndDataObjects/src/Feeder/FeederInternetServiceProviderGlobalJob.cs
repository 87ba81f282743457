/*
 * Holds a global list of internet service providers that is reloaded from the
 * InternetServiceProviderGlobal table or read back from a compressed feed file. When this job
 * writes, the list is saved to that file and handed to FeederMachineJob for distribution. When the
 * process keeps the dictionary, each successful DoWork triggers UpdateIspGlobalsByKeyDictionary.
 * That method builds an upper-cased name index outside the lock and swaps it in under
 * _lockDictionary, where Find reads it. Init creates the single instance per process.
 */
using MivoRia.Common.Core;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Log;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Common.Server.Feeder;
using MivoRia.Hawk.Common.DataObjectsEF;
using MivoRia.Hawk.Common.Interfaces;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder
{
	public class FeederInternetServiceProviderGlobalJob : DictionaryFeederJob<int, FeederInternetServiceProviderGlobal>
	{
		public const string ClassName = "FeederInternetServiceProviderGlobalJob";
		private const string FeederFileName = "feeder_internet_service_provider_global.dat.gz";
		private static FeederInternetServiceProviderGlobalJob _instance;
		FeederMachineJob _feederMachineJob;
		private static object _lockObject = new object();

		// Lookups
		Dictionary<string, FeederInternetServiceProviderGlobal> _dictionaryIspGlobalsByKey;

		public static FeederInternetServiceProviderGlobalJob Instance
		{
			get { return _instance; }
		}

		public override string MonitorName
		{
			get { return "internet-service-provider-global"; }
		}

		public override string MonitorDescription
		{
			get { return string.Format(CultureInfo.InvariantCulture, "Displays either the {0} totals or a specific {0}'s detailed information " +
				" via the parameter 'id', provided that the process is not a feeder process.\n" +
				"Alternatively, you can also search by name via the case-insensitive, regular-expression parameter 'name',"+
				" provided the class type possesses an 'IName' interface.\n" +
				"Use the format parameter 'fmt' to return the matched results in another format besides HTML," +
				" such as: json, csv, binary, binarygzip",
				nameof(InternetServiceProviderGlobal)); }
		}

		protected FeederInternetServiceProviderGlobalJob(bool useConnection, bool useConnectionWithDictionary)
			: base(useConnection, useConnectionWithDictionary, FeederFileName)
		{
			IsCompressed = true;
			RunFrequencySec = 8 * 60 * 60;	// 8 hours
		}

		public static FeederInternetServiceProviderGlobalJob Init(bool useConnection)
		{
			return Init(useConnection, false);
		}

		/// <summary>
		/// Creates the single instance and registers it for monitor queries. A second call throws
		/// SingletonAlreadyInitializedException rather than returning the existing instance.
		/// </summary>
		public static FeederInternetServiceProviderGlobalJob Init(bool useConnection, bool useConnectionWithDictionary)
		{
			lock (_lockObject)
			{
				if (_instance == null)
				{
					_instance = new FeederInternetServiceProviderGlobalJob(useConnection, useConnectionWithDictionary);
					MonitorQuerySingleton.Instance.Add(_instance);
				}
				else
				{
					throw new SingletonAlreadyInitializedException(ClassName);
				}
			}
			return _instance;
		}

		/// <summary>
		/// When this process keeps the dictionary, the name index is refreshed after every
		/// successful base run, with no check on whether new data arrived.
		/// </summary>
		public override bool DoWork()
		{
			bool returnValue = base.DoWork();

			if (returnValue && UseConnectionWithDictionary)
			{
				UpdateIspGlobalsByKeyDictionary();
			}

			return returnValue;
		}

		protected override void Initialize()
		{
			_feederMachineJob = FeederMachineJob.Instance;
			base.Initialize();
		}

		protected override IBinaryReaderWriter CreateHeader()
		{
			return new BaseFileHeader(FeederInternetServiceProviderGlobal.CurrentVersionValue);
		}

		/// <summary>
		/// Stops when MachineJobUtility.ValidateFeederJob rejects the job. A successful write is
		/// sent only to log servers and partition updater services for real users.
		/// </summary>
		protected override bool DoWorkWriting()
		{
			if (!MachineJobUtility.ValidateFeederJob(this, _feederMachineJob))
			{
				return false;
			}

			bool returnValue = base.DoWorkWriting();

			if (returnValue && _feederMachineJob != null)
			{
				_feederMachineJob.SendFileToServers(DirectoryOutputFileName, FileName,
					FeederMachineJob.SendToMachineFlags.LogServersRealUser | FeederMachineJob.SendToMachineFlags.PartitionUpdaterServicesRealUser);
			}

			return returnValue;
		}

		protected override void DoWorkWritingQuery()
		{
			LoggerTimer LoggerTimer = new LoggerTimer(Log);
			FeederInternetServiceProviderGlobal feederIspGlobal;
			IHawkDataContext hawkDataContext = FeederUtilityEF.GetHawkDataContextEF(Connection, 300);

			IQueryable<InternetServiceProviderGlobal> ispList = hawkDataContext.InternetServiceProviderGlobal;

			// A full read is forced when the schedule calls for one, when the dictionary is
			// kept but still empty, or when no change date has been recorded yet.
			bool isTimeToDoFullFeed = IsTimeToDoFullFeed() || (UseConnectionWithDictionary && CountDictionary == 0) || MaxChangeDateUtc.Equals(DateTime.MinValue);

			DateTime dateTimeMax = DateTime.MinValue;

			if (!isTimeToDoFullFeed)
			{
				// The probe runs only once a full read has recorded a date.
				if (!MaxChangeDateUtc.Equals(DateTime.MinValue))
				{
					IQueryable<InternetServiceProviderGlobal> enumerableNewer =
							ispList.Where(newer => (newer.CreateDate > MaxChangeDateUtc));
					isTimeToDoFullFeed = enumerableNewer.Count() > 0;
				}
			}

			// Re-reads the whole table and sets MaxChangeDateUtc to the newest CreateDate seen,
			// which the next run's probe compares against.
			if (isTimeToDoFullFeed)
			{
				IQueryable<InternetServiceProviderGlobal> isps = ispList.Select(isp => isp);
				foreach (var isp in isps)
				{
					if (isp.CreateDate > dateTimeMax)
					{
						dateTimeMax = isp.CreateDate;
					}

					feederIspGlobal = new FeederInternetServiceProviderGlobal(isp);
					Add(feederIspGlobal);
				}

				MaxChangeDateUtc = dateTimeMax;
				LoggerTimer.Counter = CountList;
			}

			LoggerTimer.Stop();
		}

		protected override object GetMonitorItem(long id)
		{
			return this[(int)id];
		}

		/// <summary>
		/// Null or empty names return null. Keys are stored upper-invariant, so pass
		/// isUpperCasedAlready = true only with a name already in that form; a mixed-case name
		/// would miss.
		/// </summary>
		public FeederInternetServiceProviderGlobal Find(string ispName, bool isUpperCasedAlready = false)
		{
			FeederInternetServiceProviderGlobal ispGlobal = null;

			if (!string.IsNullOrEmpty(ispName))
			{
				lock (_lockDictionary)
				{
					_dictionaryIspGlobalsByKey?.TryGetValue(isUpperCasedAlready ? ispName : ispName.ToUpperInvariant(), out ispGlobal);
				}
			}

			return ispGlobal;
		}

		/// <summary>
		/// Takes the dictionary reference under the lock, builds the name index outside it with
		/// capacity max(17, 1 + 2 * count), then swaps it in under the lock. Providers whose names
		/// differ only in case share one key, and the last one enumerated wins.
		/// </summary>
		[SuppressMessage("Microsoft.Naming", "CA1704")]
		public void UpdateIspGlobalsByKeyDictionary()
		{
			LoggerTimer LoggerTimer = new LoggerTimer(Log);
			Dictionary<int, FeederInternetServiceProviderGlobal> dictionary;

			lock (_lockDictionary)
			{
				dictionary = _dictionary;
			}

			int countInternetServiceProviderGlobals = dictionary?.Count ?? 0;

			Dictionary<string, FeederInternetServiceProviderGlobal> dictionaryIspGlobalsByKey =
												new Dictionary<string, FeederInternetServiceProviderGlobal>(Math.Max(17, 1 + 2 * countInternetServiceProviderGlobals));

			if (countInternetServiceProviderGlobals > 0)
			{
				FeederInternetServiceProviderGlobal ispGlobal;

				foreach (var kvp in dictionary)
				{
					ispGlobal = kvp.Value;

					dictionaryIspGlobalsByKey[ispGlobal.Name.ToUpperInvariant()] = ispGlobal;
				}

				LoggerTimer.Counter = countInternetServiceProviderGlobals;
			}

			lock (_lockDictionary)
			{
				_dictionaryIspGlobalsByKey = dictionaryIspGlobalsByKey;
			}

			LoggerTimer.Stop();
		}
	}
}
