/*
 * Loads a list of restricted-IP entries from a compressed feeder file, in binary or text form, and
 * answers address and machine lookups against it. Each read builds a fresh list and a dictionary
 * of the machine entries, then swaps both in together under _lockObject, so a lookup never pairs
 * the list from one load with the dictionary from another. IsMatch delegates to
 * RestrictedIPUtility with only-allow-restricted semantics. IsMachineMatch validates the header
 * values before consulting the dictionary. Writing serializes the current list in the same form it
 * was read.
 */
using System;
using System.Collections.Generic;

using MivoRia.Common.Core;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;

using MivoRia.Common.Interfaces.Core;

using MivoRia.Common.Server.Feeder;


namespace MivoRia.Common.Server.Restricted
{
	public class RestrictedIPFeederJob : FeederJob, IMonitorQuery
	{
		private const string FeederFileNameBinary = "feeder_restricted_ip.dat.gz";
		private const string FeederFileNameText = "feeder_restricted_ip.txt.gz";

		// For parameters
		private bool _isBinary = true;

		// Remainder of implementation
		private List<RestrictedIPData> _listData = new List<RestrictedIPData>();
		/// <summary>
		/// Keyed by each machine entry's MachineNameMACAddressKey. It stays null when the last load
		/// had no machine entries, in which case IsMachineMatch returns false.
		/// </summary>
		private Dictionary<string, RestrictedIPData> _dictionaryMachines = null;
		/// <summary>
		/// Guards the swap in DoWorkReading and the reads in ListData, Count, IsMatch and
		/// IsMachineMatch.
		/// </summary>
		private object _lockObject = new object();

		public RestrictedIPFeederJob(bool useConnection): this(useConnection, true, null)
		{}

		public RestrictedIPFeederJob(bool useConnection, bool isBinary): this(useConnection, isBinary, FeederFileNameBinary, null)
		{}

		public RestrictedIPFeederJob(bool useConnection, bool isBinary, string dirName): this(useConnection, isBinary, FeederFileNameBinary, dirName)
		{}

		/// <summary>
		/// The fileName argument only takes effect in binary mode; text mode replaces it with the
		/// text feeder name. Compression is turned on in every case.
		/// </summary>
		public RestrictedIPFeederJob(bool useConnection, bool isBinary, string fileName, string dirName) : base(useConnection, fileName, dirName)
		{
			// Store parameters
			_isBinary = isBinary;
			if(!_isBinary)
			{
				FileName = FeederFileNameText;
			}

			IsCompressed = true;
		}

		/// <summary>
		/// Returns the live list reference, not a copy. A later load installs a new list, so a
		/// reference taken earlier keeps the older contents.
		/// </summary>
		public IList<RestrictedIPData> ListData
		{
			get
			{
				lock(_lockObject)
				{
					return _listData;
				}
			}
		}

		public override int Count
		{
			get
			{
				lock(_lockObject)
				{
					return _listData.Count;
				}
			}
		}

		public virtual string MonitorName
		{
			get
			{
				return "restricted-ip";
			}
		}

		public virtual string MonitorDescription
		{
			get
			{
				return "Displays the restricted-IP addresses, whereby only users coming from those addresses can view monitoring information.";
			}
		}

		/// <summary>
		/// The list reference is taken once through ListData, so the count shown comes from a
		/// single load. The entries are rendered only when there are any, followed by a rule, the
		/// cached feeder metrics and the closing tags.
		/// </summary>
		public string GetMonitorResults(IDictionary<string, string> parameters, IMonitorQueryResponseContext responseContext)
		{
			// Declare variables
			HtmlWriter responseWriter = new HtmlWriter();

			// Format
			const MonitorFormat format = MonitorFormat.Html;

			IList<RestrictedIPData> listThis;

			// Copy list
			listThis = this.ListData;

			// Output title
			responseWriter.Append(MonitorQuerySingleton.GetMonitorResultsTitle(format, MonitorName));

			// Output statistics
			responseWriter.Table().
				Tr().Th("Count").TrEnd().
				Tr().Td(listThis.Count).TrEnd().
				TableEnd();

			if(0 < listThis.Count)
			{
				// Output the machine contents
				responseWriter.Append(MonitorQuerySingleton.GetMonitorHeaderContentFooter<RestrictedIPData>(format, _listData, -1));
			}

			// Output a horizontal rule
			responseWriter.Hr();

			// Add the monitor content
			GetCachedMetricMonitorContent(format, responseWriter, _cachedMetrics.ListData, "feeder-metrics");

			// Finish
			responseWriter.BodyEndHtmlEnd();

			return responseWriter.ToString();
		}

		/// <summary>
		/// Gives the base class no header object. DoWorkReading and DoWorkWriting build their own
		/// BaseFileHeader for binary files.
		/// </summary>
		protected override IBinaryReaderWriter CreateHeader()
		{
			// No header
			return null;
		}

		/// <summary>
		/// Touches the shared fields only in the final locked swap, so lookups keep using the
		/// previous data while the file is parsed.
		/// </summary>
		protected override bool DoWorkReading()
		{
			// Declare variables
			string fileName = this.DirectoryWorkingFileName;
			// The capacity is the previous load's size with a floor of 100. For example, 40
			// earlier entries give 100, and 250 give 250.
			List<RestrictedIPData> list = new List<RestrictedIPData>(Math.Max(_listData.Count, 100));
			Dictionary<string, RestrictedIPData> dictionaryMachines = null;
			int count;

			// Check binary
			if(_isBinary)
			{
				BaseFileHeader header = new BaseFileHeader();

				// Read
				BinaryFile.Deserialize<RestrictedIPData>(fileName, header, list, true, this.Log, SleepMSecWhenAnotherProcessControlsFile);
			}
			else
			{
				// Read
				TextFile.Deserialize<RestrictedIPData>(fileName, list, true, this.Log, SleepMSecWhenAnotherProcessControlsFile);
			}

			count = list.Count;
			if(0 < count)
			{
				RestrictedIPData data;

				// Machines are counted first so the dictionary can be sized up front at 1 + 1.5
				// times the count; for example, 10 machines give a capacity of 16. If two entries
				// share a key, the later one wins.
				int countMachines = 0;

				// Count Machine objects
				for(int index = 0; index < count; index++)
				{
					data = list[index];
					if(data.IsMachine)
					{
						countMachines++;
					}
				}

				if(0 < countMachines)
				{
					// Create the dictionary
					dictionaryMachines = new Dictionary<string, RestrictedIPData>((int)(1.0 + 1.5 * countMachines));

					// Copy into dictionary
					for(int index = 0; index < count; index++)
					{
						data = list[index];
						if(data.IsMachine)
						{
							dictionaryMachines[data.MachineNameMACAddressKey] = data;
						}
					}
				}
			}

			lock (_lockObject)
			{
				_listData = list;
				_dictionaryMachines = dictionaryMachines;
			}

			return true;
		}

		protected override bool DoWorkWriting()
		{
			// Declare variables
			string fileName = this.DirectoryOutputFileName;
			IList<RestrictedIPData> list;

			list = ListData;

			if(_isBinary)
			{
				BaseFileHeader header = new BaseFileHeader((byte)4);
				header.Count = list.Count;

				// Write
				BinaryFile.Serialize<RestrictedIPData>(fileName, header, list, true, this.Log);
			}
			else
			{
				// Write
				TextFile.Serialize<RestrictedIPData>(fileName, list, true, this.Log);
			}

			return true;
		}

		public bool IsMatch(string domainOrIPAddress)
		{
			// Declare variables
			RestrictedIPData data;

			return IsMatch(domainOrIPAddress, out data);
		}

		/// <summary>
		/// Runs with onlyAllowRestricted set to true, so the result is true for a localhost form or
		/// an address found in the list, and false otherwise.
		/// </summary>
		public bool IsMatch(string domainOrIPAddress, out RestrictedIPData data)
		{
			lock (_lockObject)
			{
				return RestrictedIPUtility.IsMatchDomainOrIPAddress(domainOrIPAddress, _listData, true, out data);
			}
		}

		public bool IsMachineMatch(string headerIdentifierMachineName, string headerIdentifierMACAddress, DateTime utcNow, out RestrictedIPData machine, out string machineName, out string macAddress)
		{
			// Declare variables
			HttpHeaderUtility.InvalidMachineReason invalidReason;

			return IsMachineMatch(headerIdentifierMachineName, headerIdentifierMACAddress, utcNow, out machine, out machineName, out macAddress, out invalidReason);
		}

		/// <summary>
		/// Returns true only when the machine-name header validates, the MAC-address header is
		/// absent or validates, and a dictionary entry is found. When a validation fails, it
		/// returns false with the reason set by HttpHeaderUtility.
		/// </summary>
		public bool IsMachineMatch(string headerIdentifierMachineName, string headerIdentifierMACAddress, DateTime utcNow, out RestrictedIPData machine, out string machineName, out string macAddress, out HttpHeaderUtility.InvalidMachineReason invalidReason)
		{
			// Declare variables
			bool toReturn = false;
			const DateTimeUtility.Format dateIndex = DateTimeUtility.Format.DateTime;
			const DateTimeUtility.Format dateIndexMACAddress = DateTimeUtility.Format.DateTimeUtc;
			string userAgentMACAddress;
			// An absent MAC header is allowed: its validation is skipped and macAddress stays null
			// when the key is built.
			bool isMissingMACAddress = string.IsNullOrEmpty(headerIdentifierMACAddress);

			machine = null;
			macAddress = null;
			invalidReason = HttpHeaderUtility.InvalidMachineReason.None;

			// Validate machine identifier
			if(HttpHeaderUtility.ValidateMachineIdentifier(utcNow, headerIdentifierMachineName, out machineName, ref invalidReason, dateIndex))
			{
				// Validate MAC Address identifier
				if(isMissingMACAddress || HttpHeaderUtility.ValidateMACAddressIdentifier(utcNow, headerIdentifierMACAddress, out macAddress, out userAgentMACAddress, ref invalidReason, dateIndexMACAddress))
				{
					// Declare variables
					string machineNameMACAddressKey = RestrictedIPData.GetMachineNameMACAddressKey(machineName, macAddress, false);

					lock (_lockObject)
					{
						if(_dictionaryMachines != null)
						{
							// See if machine names match
							// Use only MachineName, for compatibility with legacy restricted-IP list files
							toReturn = _dictionaryMachines.TryGetValue(machineNameMACAddressKey, out machine);
							if(!toReturn && !string.IsNullOrEmpty(macAddress))
							{
								toReturn = _dictionaryMachines.TryGetValue(machineName, out machine);
							}

							// Only for error reporting:  the MAC address is missing and has not been given
							if(!toReturn & isMissingMACAddress)
							{
								invalidReason |= HttpHeaderUtility.InvalidMachineReason.MissingX_MACAddress;
							}
						}
					}
				}
			}

			return toReturn;
		}

		/// <summary>
		/// Has an effect only when the job was built with useConnection set to true, and the same
		/// holds for Clear.
		/// </summary>
		public void Add(RestrictedIPData data)
		{
			if(this.UseConnection)
			{
				_listData.Add(data);
			}
		}

		public void Clear()
		{
			if(this.UseConnection)
			{
				_listData.Clear();
			}
		}
	}
}
