/*
 * Implements the node policy interfaces as a Policy subclass whose properties start from constants
 * and read-only statics in a nested Default class. Construction needs a network utility: the
 * constructor first fills Default's static InstanceId from the default adapter's MAC address, then
 * copies that into the instance property, and only after that calls PopulateProperties. Default is
 * shared by every NodePolicy, so each construction overwrites its InstanceId.
 */
using System.Drawing;

using MivoRia.Agent.Business.GlobalPolicies.ValueTypes;
using MivoRia.Agent.Domain.Entities.Hawk.Enumerations;
using MivoRia.Agent.Domain.ValueTypes.Tests;
using MivoRia.Agent.Foundation.Network.Interfaces;
using MivoRia.Agent.Foundation.Policy;

using INodePolicy	= MivoRia.Agent.Business.GlobalPolicies.Interfaces.INodePolicy;    // need these to avoid confusion
using INodePolicy2	= MivoRia.Agent.Business.GlobalPolicies.Interfaces.INodePolicy2;
using INodePolicy3	= MivoRia.Agent.Business.GlobalPolicies.Interfaces.INodePolicy3;





namespace
	MivoRia.Agent.Business.GlobalPolicies.Internal;



internal class
	NodePolicy :
	Policy,
	INodePolicy3,
	INodePolicy2
{
	public uint							AsnNumber					{get; private set;}	=
		Default.AsnNumber;

	public byte							CoresAllowed				{get; private set;} =
		Default.CoresAllowed;

	public string						IspName						{get; private set;} =
		Default.IspName;

	public PointF						GeoLocation					{get; private set;} =
		Default.GeoLocation;

	public LocationId					Location					{get; private set;} =
		Default.Location;

	public string						LocationName				{get; private set;} =
		Default.LocationName;

	public AvailableSyntheticNetworkType	NodeType				{get; private set;} =
		Default.NodeType;

	public bool							IsNodePaused				{get; private set;} =
		Default.IsNodePaused;

	public bool							CanRunScheduledTests		{get; private set;} =
		Default.CanRunScheduledTests;

	public bool							CanRunInstantTests			{get; private set;} =
		Default.CanRunInstantTests;

	public bool							IgnoreTestDataSizeLimits	{get; private set;} =
		Default.IgnoreTestDataSizeLimits;

	public bool							RequireSecureCoreCommunications	{get; private set;} =
		Default.RequireSecureCoreCommunications;

	public string						City						{get; private set;} =
		Default.City;

	public byte							ContinentId					{get; private set;} =
		Default.ContinentId;

	public string						Country						{get; private set;} =
		Default.Country;

	public TimeSpan						SpanNodeToServerOffset		{get; private set;} =
		Default.SpanNodeToServerOffset;

	/// <summary>
	/// Has no initializer because property initializers run before the constructor body, when
	/// Default.InstanceId would still be default(MachineId), which is MachineId.Invalid; the
	/// constructor assigns the real value instead.
	/// </summary>
	public MachineId					InstanceId					{get; private set;}

	public string						InstanceName				{get; private set;} =
		Default.InstanceName;





	/// <summary>
	/// Every boolean default is false and NodeType is OffLine, so a node left at these values is
	/// neither paused nor allowed to run scheduled or instant tests.
	/// </summary>
	private static class
		Default
	{
		public const uint								AsnNumber						= 0;
		public const byte								ContinentId						= 0;
		public const byte								CoresAllowed					= 0;
		public const AvailableSyntheticNetworkType		NodeType						= AvailableSyntheticNetworkType.OffLine;
		public const bool								IsNodePaused					= false;
		public const bool								CanRunScheduledTests			= false;
		public const bool								CanRunInstantTests				= false;
		public const bool								IgnoreTestDataSizeLimits		= false;
		public const bool								RequireSecureCoreCommunications	= false;

		public static readonly string					City							= string.Empty;
		public static readonly string					Country							= string.Empty;
		public static readonly string					IspName							= string.Empty;
		public static readonly PointF					GeoLocation						= new( 0, 0 );
		public static readonly LocationId				Location						= LocationId.Invalid;
		public static readonly string					LocationName					= string.Empty;
		public static readonly TimeSpan					SpanNodeToServerOffset			= default( TimeSpan );



		public static MachineId								InstanceId						{get; private set;}

		/// <summary>
		/// Read once when Default's static fields are initialized, so a later change of host name
		/// is not reflected in this value.
		/// </summary>
		public static readonly string						InstanceName					= System.Environment.MachineName;

		internal static void
			Initialize
		(
			INetworkUtility	networkUtility
		)
		{
			// MachineId's constructor throws ArgumentNullException if the adapter MAC is null and
			// ArgumentOutOfRangeException if it is empty or whitespace; either exception
			// propagates out of the NodePolicy constructor.
			InstanceId										= new MachineId( networkUtility.DefaultNetworkAdapterMac );
		}
	}



	public
		NodePolicy
	(
		ISystemPolicy			systemPolicy,
		IPolicyDictionary		policyDictionary,
		INetworkUtility			networkUtility
	)
		: base( systemPolicy, policyDictionary )
	{
		// Checked here because Default.Initialize dereferences networkUtility; the base
		// constructor has already run by this point.
		if( networkUtility is null )
			throw new ArgumentNullException( nameof(networkUtility) );

		Default.Initialize( networkUtility );

		// MUST set these first
		InstanceId = Default.InstanceId;

		PopulateProperties();
	}
}
