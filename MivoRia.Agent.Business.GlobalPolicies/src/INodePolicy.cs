/*
 * Declares, as read-only contracts, the per-node settings a node policy exposes, each property
 * tagged with a PolicyDescription text and the root interface marked for synchronization on
 * startup. INodePolicy holds the network, capacity, location and test-permission values;
 * INodePolicy2 extends it with city, continent, country and a node-to-server time offset;
 * INodePolicy3 adds the instance identity as a MachineId and a host name. NodePolicy implements
 * INodePolicy3 and so all three, which means a caller holding the narrowest interface it needs
 * still reaches the same object.
 */
using System.Drawing;

using MivoRia.Agent.Business.GlobalPolicies.ValueTypes;
using MivoRia.Agent.Domain.Entities.Hawk.Enumerations;
using MivoRia.Agent.Domain.ValueTypes.Tests;
using MivoRia.Agent.Foundation.Policy;
using MivoRia.Agent.Foundation.Policy.Attributes;



namespace
	MivoRia.Agent.Business.GlobalPolicies.Interfaces;



[PolicyDescription( "System-level policy settings which contains all node-level details." )]
[PolicySynchronization( PolicySynchronizationMode.SyncOnStartup )]
public interface
	INodePolicy
{
	[PolicyDescription( "This is the number assigned to the Autonomous System Network to which this node machine belongs." )]
	uint AsnNumber
	{
		get;
	}



	/// <summary>
	/// As a byte the value ranges from 0 to 255; NodePolicy defaults it to 0.
	/// </summary>
	[PolicyDescription( "This is the numeric value part of the node size (e.g., A1, A2, etc.) and is used in calculating " +
						"test processing and handling capacity of the Agent." )]
	byte CoresAllowed
	{	get;
	}



	[PolicyDescription( "Name of the ISP to which this node machine belongs." )]
	string IspName
	{
		get;
	}



	/// <summary>
	/// PointF holds single-precision X and Y values; NodePolicy's default is (0, 0), which equals
	/// default(PointF), the value the description treats as unset.
	/// </summary>
	[PolicyDescription( "This is the physical geo location of the node machine on the Earth. The default location will be considered location not set." )]
	PointF GeoLocation
	{
		get;
	}



	[PolicyDescription( "This is the id of the synthetic node to which this machine belongs." )]
	LocationId Location
	{
		get;
	}



	[PolicyDescription( "This is the name of the synthetic node to which this machine belongs." )]
	string LocationName
	{
		get;
	}



	[PolicyDescription( "This is the node network type assigned to the synthetic node to which this machine belongs." )]
	AvailableSyntheticNetworkType NodeType
	{
		get;
	}



	[PolicyDescription( "If true, the synthetic node to which this machine belongs has been paused from executing all tests." )]
	bool IsNodePaused
	{
		get;
	}



	[PolicyDescription( "If true, scheduled tests are allowed to be executed." )]
	bool CanRunScheduledTests
	{
		get;
	}



	[PolicyDescription( "If true, instant tests are allowed to be executed." )]
	bool CanRunInstantTests
	{
		get;
	}



	[PolicyDescription( "If true, limits on test monitor response content and capture data are ignored and is allowed to be unlimited." )]
	bool IgnoreTestDataSizeLimits
	{
		get;
	}



	[PolicyDescription( "If true, all communications to Core servers must be secured." )]
	bool RequireSecureCoreCommunications
	{
		get;
	}

}



/// <summary>
/// Only the getters declared here are new; every INodePolicy member is inherited unchanged.
/// </summary>
public interface
	INodePolicy2 : INodePolicy
{
	[PolicyDescription( "Provides the City of the node." )]
	string		City
		{get;}



	[PolicyDescription( "Provides the Continent Id of the node." )]
	byte		ContinentId
		{get;}



	[PolicyDescription( "Provides the Country of the node." )]
	string		Country
		{get;}



	[PolicyDescription( "Provides the span node to server offset." )]
	TimeSpan		SpanNodeToServerOffset
		{get;}
}



public interface
	INodePolicy3	: INodePolicy2, INodePolicy
{
	/// <summary>
	/// MachineId's constructor rejects null, empty and whitespace input, so any InstanceId built
	/// from a string carries text; only default(MachineId), which is MachineId.Invalid, has none.
	/// </summary>
	[PolicyDescription( "Provides the unique activation identifier for this Synthetic Agent instance. This is in " +
						"the form of a 12-hexidecimal-digit MAC address (example: '00225599AACCDDFF'). If not overridden, " +
						"this defaults to the MAC address of the first active IPv4 network adapter. " +
						"This entry must not be an empty string." )]
	MachineId InstanceId
	{
		get;
	}

	[PolicyDescription( "Provides the unique activation hostname for this Synthetic Agent instance. If not overridden, " +
						"this defaults to the current hostname of the machine. " +
						"This entry must not be an empty string." )]
	string InstanceName
	{
		get;
	}
}
