/*
 * Holds one bottleneck entry of a synthetic-node alert: a host string, an impact time in
 * milliseconds and a version byte. Each value is kept in one public auto-property with no checks.
 */
using System;
using MivoRia.Agent.Domain.Entities.Hawk.Interfaces;

namespace MivoRia.Agent.Domain.Entities.Hawk.Models
{
	internal class SyntheticNodeTriggeredAlertBottleneckData : ISyntheticNodeTriggeredAlertBottleneckData, ISyntheticNodeTriggeredAlertBottleneckDataMutable
	{
		#region Constructors
		public SyntheticNodeTriggeredAlertBottleneckData() { }
		#endregion

		#region Properties
		public string Host { get; set; }
		/// <summary>
		/// The read-only and mutable interface members forward to the same property, so a write
		/// through any path shows through the others.
		/// </summary>
		string ISyntheticNodeTriggeredAlertBottleneckData.Host => Host;
		string ISyntheticNodeTriggeredAlertBottleneckDataMutable.Host
		{
			get => Host;
			set => Host = value;
		}

		public int ImpactTimeMSec { get; set; }
		int ISyntheticNodeTriggeredAlertBottleneckData.ImpactTimeMSec => ImpactTimeMSec;
		int ISyntheticNodeTriggeredAlertBottleneckDataMutable.ImpactTimeMSec
		{
			get => ImpactTimeMSec;
			set => ImpactTimeMSec = value;
		}

		public byte Version { get; set; }
		byte ISyntheticNodeTriggeredAlertBottleneckData.Version => Version;
		byte ISyntheticNodeTriggeredAlertBottleneckDataMutable.Version
		{
			get => Version;
			set => Version = value;
		}
		#endregion
	}
}
