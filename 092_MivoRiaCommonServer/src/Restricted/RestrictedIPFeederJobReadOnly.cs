/*
 * Provides a single read-only restricted-IP feeder for internal monitoring. Init creates it once
 * with useConnection set to false, which makes Add and Clear no-ops, and registers it with the
 * monitor query list. After each successful load, it forwards the entries that have an address to
 * the WCF and web monitor services.
 */
using System.Collections.Generic;

using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Server.Monitor;
using MivoRia.Common.Server.WebMonitor;



namespace MivoRia.Common.Server.Restricted
{
	public class RestrictedIPFeederJobReadOnly : RestrictedIPFeederJob
	{
		public const string ClassName = "RestrictedIPFeederJobReadOnly";

		protected const string FeederFileNameBinary = "feeder_restricted_ip_internal_monitoring.dat.gz";
		protected const string FeederFileNameText = "feeder_restricted_ip_internal_monitoring.txt.gz";
		private static object _lockRestrictedIPFeeder = new object();
		private static RestrictedIPFeederJobReadOnly _instance = null;

		/// <summary>
		/// FeederFileNameBinary here resolves to this class's internal-monitoring file name, and
		/// binary mode is fixed.
		/// </summary>
		protected RestrictedIPFeederJobReadOnly(bool useConnection): base(useConnection, true, FeederFileNameBinary, null)
		{
		}

		/// <summary>
		/// Null until Init has run.
		/// </summary>
		public static RestrictedIPFeederJobReadOnly Instance
		{
			get
			{
				return _instance;
			}
		}

		public override string MonitorName
		{
			get
			{
				return base.MonitorName + "-internal-monitoring";
			}
		}

		public override string MonitorDescription
		{
			get
			{
				return "Displays the internal-monitoring restricted-IP addresses, whereby only machines coming from those addresses can make monitoring requests upon the given server application.";
			}
		}

		/// <summary>
		/// A second call throws SingletonAlreadyInitializedException instead of returning the
		/// existing instance.
		/// </summary>
		public static RestrictedIPFeederJobReadOnly Init()
		{
			lock(_lockRestrictedIPFeeder)
			{
				if(null == _instance)
				{
					_instance = new RestrictedIPFeederJobReadOnly(false);
					MonitorQuerySingleton.Instance.Add(_instance);
				}
				else
				{
					throw new SingletonAlreadyInitializedException(ClassName);
				}
			}

			return _instance;
		}

		protected override bool DoWorkReading()
		{
			// Declare variables
			bool toReturn = base.DoWorkReading();

			// Check for success
			if(toReturn)
			{
				IList<RestrictedIPData> list = this.ListData;
				List<RestrictedIPData> listSimple = null;
				int count = list.Count;
				if(0 < count)
				{
					// Entries with a null Address are dropped. When the load produced no entries,
					// both services receive null rather than an empty list.
					listSimple = new List<RestrictedIPData>(count);
					for(int index = 0; index < count; index++)
					{
						RestrictedIPData data = list[index];
						if(null != data.Address)
						{
							listSimple.Add(data);
						}
					}
				}

				// Set the server data
				WcfMonitorService.SetRestrictedIPData(listSimple);
				WebMonitorService.SetRestrictedIPData(listSimple);
			}

			return toReturn;
		}
	}
}
