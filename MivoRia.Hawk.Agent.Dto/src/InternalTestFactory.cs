/*
 * Builds an empty, mutable internal test for a monitor flag set. It converts the integer monitor
 * set id with the TypeDescriptor converter for MonitorSetId, asks the injected discriminator for
 * prioritized flag values, and takes the first one. It looks that flag up in a static table of
 * test interfaces and resolves the interface from the Autofac lifetime scope given to the
 * constructor. An ArgumentException is thrown when no flag comes back, or when the chosen flag is
 * missing from the table or mapped to null.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Autofac;
using MivoRia.Agent.Domain.ValueTypes.Tests;
using MivoRia.Hawk.Agent.Domain.Entities.Hawk.Enumerations;
using MivoRia.Hawk.Agent.Domain.Entities.Test.Interfaces;
using MivoRia.Hawk.Agent.Dto.Interfaces;
using MivoRia.Hawk.Agent.Domain.Entities.Hawk.Interfaces;
using MivoRia.Hawk.Agent.Domain.Entities.Hawk.Validators;
using System;
using System.Collections.Concurrent;

namespace MivoRia.Hawk.Agent.Dto
{
	internal class InternalTestFactory : IInternalTestFactory
	{
		protected virtual ILifetimeScope Scope { get; }
		protected virtual ITestMonitorTypeDiscriminatorBo TypeDiscriminator { get; }

		/// <summary>
		/// Several flags share one interface; for example, Ping, PingAdvanced and PingTrace all
		/// resolve IPingTest. Entries mapped to null, such as Backbone, FtpAdvanced or AdvancedUdp,
		/// are present but make GetEmptyInternalTest throw when they are picked first.
		/// </summary>
		private static readonly IDictionary<AvailableMonitorTypeFlags, System.Type> _MonitorTypeMap = new Dictionary<AvailableMonitorTypeFlags, System.Type>()
		{
			{ AvailableMonitorTypeFlags.Backbone, null},
			{  AvailableMonitorTypeFlags.BackboneTraceroute, null },
			{ AvailableMonitorTypeFlags.BackboneWebSocket, null },
			{ AvailableMonitorTypeFlags.BackboneSingleObjectStandard, typeof(IWebBrowserTest) },
			{ AvailableMonitorTypeFlags.BackboneSingleObjectAdvanced, typeof(IWebBrowserTest) },
			{ AvailableMonitorTypeFlags.BackboneWebAppAdvanced, typeof(IWebBrowserTest) },
			{ AvailableMonitorTypeFlags.Dns, typeof(IDnsTest) },
			{ AvailableMonitorTypeFlags.DnsAdvanced, typeof(IDnsTest) },
			{ AvailableMonitorTypeFlags.DnsTraceroute, typeof(IDnsTest) },
			{ AvailableMonitorTypeFlags.EmulatedMobile, typeof(IEmulatedTest) },
			{ AvailableMonitorTypeFlags.EmulatedMobileAdvanced, typeof(IEmulatedTest) },
			{ AvailableMonitorTypeFlags.EmulatedMobilePlus, typeof(IEmulatedPlusTest) },
			{ AvailableMonitorTypeFlags.Emulated3G, typeof(IEmulatedPlusTest) },
			{ AvailableMonitorTypeFlags.Ftp, typeof(IFtpTest) },
			{ AvailableMonitorTypeFlags.FtpAdvanced, null },
			{ AvailableMonitorTypeFlags.Mqtt, typeof(IMqttTest) },
			{ AvailableMonitorTypeFlags.Ping, typeof(IPingTest) },
			{ AvailableMonitorTypeFlags.PingAdvanced, typeof(IPingTest) },
			{ AvailableMonitorTypeFlags.PingTrace, typeof(IPingTest) },
			{ AvailableMonitorTypeFlags.SingleObjectStandard, null },
			{ AvailableMonitorTypeFlags.SingleObjectAdvanced, null },
			{ AvailableMonitorTypeFlags.AdvancedFtp, typeof(IFtpTest) },
			{ AvailableMonitorTypeFlags.SingleObject, typeof(ISingleObjectTest) },
			{ AvailableMonitorTypeFlags.Smtp, typeof(ISmtpTest) },
			{ AvailableMonitorTypeFlags.Ssh, typeof(ISshTest) },
			{ AvailableMonitorTypeFlags.Ssl, typeof(ISslTest) },
			{ AvailableMonitorTypeFlags.WebAppAdvanced, typeof(IWebBrowserTest) },
			{ AvailableMonitorTypeFlags.Traceroute, typeof(ITraceRouteTest) },
			{ AvailableMonitorTypeFlags.UkTraceroute, typeof(ITraceRouteTest) },
			{  AvailableMonitorTypeFlags.TracerouteAdvanced, typeof(ITraceRouteTest) },
			{ AvailableMonitorTypeFlags.WebSocket, typeof(IWebSocketTest) },
			{ AvailableMonitorTypeFlags.AdvancedUdp, null }
		};

		public InternalTestFactory(ILifetimeScope globalScope, ITestMonitorTypeDiscriminatorBo typeDiscriminator)
		{
			Scope = globalScope;
			TypeDiscriminator = typeDiscriminator;
		}

		public IBaseTestMutable GetEmptyInternalTest(AvailableMonitorTypeFlags monitorFlags, System.Int32 monitorSetId)
		{
			var monitorSet = (MonitorSetId)TypeDescriptor.GetConverter(typeof(MonitorSetId)).ConvertFrom(monitorSetId);
			var prio = TypeDiscriminator.GetPrioritizedMonitorTypes(monitorFlags, monitorSet);
			// Count enumerates the returned sequence, and First enumerates it again, which is only
			// harmless when the sequence gives the same items both times.
			if (prio.Count() == 0)
			{
				throw new System.ArgumentException($"No valid {nameof(AvailableMonitorTypeFlags)} can be extracted from {nameof(monitorFlags)}");
			}

			AvailableMonitorTypeFlags extractedFlag = prio.First();
			Type itype = null;
			// TryGetValue leaves itype null for a missing key, so an unmapped flag and a
			// null-mapped flag reach the same exception below.
			_MonitorTypeMap.TryGetValue(extractedFlag, out itype);

			if (itype == null)
			{
				throw new ArgumentException($"No internal test type found for {extractedFlag}. ");
			}

			// The resolved service is cast directly, so the implementation registered for each
			// mapped interface must implement IBaseTestMutable or an InvalidCastException follows.
			return (IBaseTestMutable)Scope.Resolve(itype);
		}
	}
}
