/*
 * Registers one IRuleSet implementation per monitor type with Autofac, keyed by the
 * AvailableMonitorTypeFlags value that DebugOnErrorRuleSetFactory.Create passes to ResolveKeyed.
 * Every registration is SingleInstance, so the container builds each rule set on its first
 * resolution and returns that same object to every later caller. Each constructor, with its
 * UpdateRulesFromPolicy call, therefore runs once per container. A monitor type missing from this
 * list cannot be produced by the factory. A key must be one exact enum value, because Autofac
 * compares keys by equality rather than by flag bits.
 */
using Autofac;

using MivoRia.Agent.Domain.Entities.Hawk.Enumerations;
using MivoRia.Agent.Foundation.Container;
using MivoRia.Agent.Services.TestEng.Library.Interfaces;

namespace MivoRia.Agent.Services.TestEng.Library.Internal.BusinessObjects.RuleEngine;

internal class RuleEngineAutoModule : AutoRegisterModule
{
    /// <summary>
    /// Keys must stay unique: if a second type were keyed under the same flag, Autofac would return
    /// the last one registered for that key.
    /// </summary>
    protected override void Load(ContainerBuilder builder)
    {
        // The three ping variants share AbstractPingRuleSet and differ only in the child monitor
        // type of their packet-loss rule.
        builder.RegisterType<SyntheticNodePingRuleSet>().Keyed<IRuleSet>(AvailableMonitorTypeFlags.Ping).SingleInstance();
        builder.RegisterType<SyntheticNodePingTcpRuleSet>().Keyed<IRuleSet>(AvailableMonitorTypeFlags.PingTcp).SingleInstance();
        builder.RegisterType<SyntheticNodePingUdpRuleSet>().Keyed<IRuleSet>(AvailableMonitorTypeFlags.PingUdp).SingleInstance();

        // The Web key resolves the single-object rule set and WebApi resolves the emulated API
        // one; both derive from AbstractWebRuleSet.
        builder.RegisterType<SyntheticNodeSingleObjectRuleSet>().Keyed<IRuleSet>(AvailableMonitorTypeFlags.Web).SingleInstance();
        builder.RegisterType<SyntheticNodeEmulatedApiRuleSet>().Keyed<IRuleSet>(AvailableMonitorTypeFlags.WebApi).SingleInstance();

        builder.RegisterType<SyntheticNodeFtpRuleSet>().Keyed<IRuleSet>(AvailableMonitorTypeFlags.Ftp).SingleInstance();
        builder.RegisterType<SyntheticNodeSftpRuleSet>().Keyed<IRuleSet>(AvailableMonitorTypeFlags.Sftp).SingleInstance();
        
        // Smtp, Imap, Mqtt and Ntp build their own rule lists in SetupRules; most of the others
        // add no rules of their own.
        builder.RegisterType<SyntheticNodeSmtpRuleSet>().Keyed<IRuleSet>(AvailableMonitorTypeFlags.Smtp).SingleInstance();
        builder.RegisterType<SyntheticNodeSshRuleSet>().Keyed<IRuleSet>(AvailableMonitorTypeFlags.Ssh).SingleInstance();
        builder.RegisterType<SyntheticNodeImapRuleSet>().Keyed<IRuleSet>(AvailableMonitorTypeFlags.Imap).SingleInstance();
        builder.RegisterType<SyntheticNodeMqttRuleSet>().Keyed<IRuleSet>(AvailableMonitorTypeFlags.Mqtt).SingleInstance();
        builder.RegisterType<SyntheticNodeDnsExperienceRuleSet>().Keyed<IRuleSet>(AvailableMonitorTypeFlags.DnsExperience).SingleInstance();
        builder.RegisterType<SyntheticNodeDnsDirectRuleSet>().Keyed<IRuleSet>(AvailableMonitorTypeFlags.DnsDirect).SingleInstance();
        builder.RegisterType<SyntheticNodePortTcpRuleSet>().Keyed<IRuleSet>(AvailableMonitorTypeFlags.PortTcp).SingleInstance();
        builder.RegisterType<SyntheticNodePortUdpRuleSet>().Keyed<IRuleSet>(AvailableMonitorTypeFlags.PortUdp).SingleInstance();
        builder.RegisterType<SyntheticNodeEdgeRuleSet>().Keyed<IRuleSet>(AvailableMonitorTypeFlags.Edge).SingleInstance();
        builder.RegisterType<SyntheticNodeBrowserChromeRuleSet>().Keyed<IRuleSet>(AvailableMonitorTypeFlags.BrowserChrome).SingleInstance();
        builder.RegisterType<SyntheticNodeBrowserMobileRuleSet>().Keyed<IRuleSet>(AvailableMonitorTypeFlags.BrowserMobile).SingleInstance();
        builder.RegisterType<SyntheticNodeStreamingRuleSet>().Keyed<IRuleSet>(AvailableMonitorTypeFlags.Streaming).SingleInstance();
        builder.RegisterType<SyntheticNodeNtpRuleSet>().Keyed<IRuleSet>(AvailableMonitorTypeFlags.Ntp).SingleInstance();
    }
}
