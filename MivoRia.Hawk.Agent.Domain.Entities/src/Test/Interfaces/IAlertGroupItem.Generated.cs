using System;
using AlertGroupItemBitFlags = MivoRia.Hawk.Agent.Domain.Entities.Hawk.Enumerations.AvailableAlertGroupItemFlags;
using AlertSubtypeId = MivoRia.Hawk.Agent.Domain.Entities.Hawk.Enumerations.AvailableAlertSubtype;
using AlertTriggerLevelId = MivoRia.Hawk.Agent.Domain.Entities.Hawk.Enumerations.AvailableAlertTriggerLevel;
using AlertTriggerTypeId = MivoRia.Hawk.Agent.Domain.Entities.Hawk.Enumerations.AvailableAlertTriggerType;
using AlertTypeId = MivoRia.Hawk.Agent.Domain.Entities.Hawk.Enumerations.AvailableAlertType;
using AssociatedObjectId = System.Int32;
using FilterType = MivoRia.Hawk.Agent.Domain.Entities.Hawk.Enumerations.AvailableAlertGroupItemFilterType;
using FilterTypeValue = System.String;
using Id = System.Int32;
using IsActive = System.Boolean;
using MetricTypeId = MivoRia.Hawk.Agent.Domain.Entities.Hawk.Enumerations.AvailablePartitionTestReportMetricType;
using SyntheticErrorTypeBitFlags = MivoRia.Hawk.Agent.Domain.Entities.Hawk.Enumerations.AvailableSyntheticErrorTypeFlags;
using TriggerOperatorTypeId = MivoRia.Hawk.Agent.Domain.Entities.Hawk.Enumerations.AvailableOperatorType;
using TriggerRegexMatch = System.String;
using MivoRia.Hawk.Agent.Domain.Entities.Hawk.Interfaces;

namespace MivoRia.Hawk.Agent.Domain.Entities.Test.Interfaces
{
	/// <summary>
	/// Represents the interface that defines the members available to ?
	/// </summary>


	[SourceEntityMapping(typeof(IFeederAlertGroupItem))]
	public interface IAlertGroupItem
	{
		/// <summary>
		/// Represents Indicates which metrics to take into account for the alerts associated with the object
		/// </summary>
		[SourceEntityMapping(typeof(IFeederAlertGroupItem), PropertyName =	"AlertGroupItemBitFlags")]
		AlertGroupItemBitFlags AlertGroupItemBitFlags { get; }

		/// <summary>
		/// Represents Specifies which element (low, average, or high) of a certain alert type string, bandwidth, captureSize, captureTime, customDcc, myMivoRia, or startRenderTime) returns the sum, average, or minimum value for an alert.
		/// </summary>
		[SourceEntityMapping(typeof(IFeederAlertGroupItem), PropertyName =	"AlertSubtypeId")]
		AlertSubtypeId AlertSubtypeId { get; }

		/// <summary>
		/// Represents Specifies whether the alert trigger applies to a single site or a group of sites.
		/// </summary>
		[SourceEntityMapping(typeof(IFeederAlertGroupItem), PropertyName =	"AlertTriggerLevelId")]
		AlertTriggerLevelId AlertTriggerLevelId { get; }

		/// <summary>
		/// Represents Specifies the type of error event for which an alert is issued.
		/// </summary>
		[SourceEntityMapping(typeof(IFeederAlertGroupItem), PropertyName =	"AlertTriggerTypeId")]
		AlertTriggerTypeId AlertTriggerTypeId { get; }

		/// <summary>
		/// Represents Specifies the alert type. Values: availability, captureSize, captureTime, customDcc, item, myMivoRia, pageError, requestError, ttfb, wire
		/// </summary>
		[SourceEntityMapping(typeof(IFeederAlertGroupItem), PropertyName =	"AlertTypeId")]
		AlertTypeId AlertTypeId { get; }

		/// <summary>
		/// Represents A correlation to the agent-side data structure for which this object associates
		/// </summary>
		[CpValueType("TBD database id")]
		[SourceEntityMapping(typeof(IFeederAlertGroupItem), PropertyName =	"AssociatedObjectId")]
		AssociatedObjectId AssociatedObjectId { get; }

		/// <summary>
		/// Represents Specifies the type of filtering to apply to the trace commands for this alert: Cookie, CPU Time, Customer Data Center, Host, Network, Request Data, Request Response, Resolved IP, SSL Handshake, Wire Time
		/// </summary>
		[SourceEntityMapping(typeof(IFeederAlertGroupItem), PropertyName =	"FilterType")]
		FilterType FilterType { get; }

		/// <summary>
		/// Represents An associated value to the FilterType
		/// </summary>
		[SourceEntityMapping(typeof(IFeederAlertGroupItem), PropertyName =	"FilterTypeValue")]
		FilterTypeValue FilterTypeValue { get; }

		/// <summary>
		/// Represents Unique identifier of the record.
		/// </summary>
		[CpValueType("TBD database id")]
		[SourceEntityMapping(typeof(IFeederAlertGroupItem), PropertyName =	"Id")]
		Id Id { get; }

		/// <summary>
		/// Represents Indicates if the alert is enabled for the object for which is associates, or not
		/// </summary>
		[SourceEntityMapping(typeof(IFeederAlertGroupItem), PropertyName =	"IsActive")]
		IsActive IsActive { get; }

		/// <summary>
		/// Represents Indicates which metrics to take into account for the alerts associated with the object
		/// </summary>
		[SourceEntityMapping(typeof(IFeederAlertGroupItem), PropertyName =	"MetricTypeId")]
		MetricTypeId MetricTypeId { get; }

		/// <summary>
		/// Represents Indicates if which error types are allowed to result in an alert being raised
		/// </summary>
		[SourceEntityMapping(typeof(IFeederAlertGroupItem), PropertyName =	"SyntheticErrorTypeBitFlags")]
		SyntheticErrorTypeBitFlags SyntheticErrorTypeBitFlags { get; }

		/// <summary>
		/// Represents Aids in the calculation of determining when an alert should be triggered.
		/// </summary>
		[SourceEntityMapping(typeof(IFeederAlertGroupItem), PropertyName =	"TriggerOperatorTypeId")]
		TriggerOperatorTypeId TriggerOperatorTypeId { get; }

		/// <summary>
		/// Represents Specifies values in an HTTP Response Header to search for when determining when an alert should be triggered. Used with Request String and Response String alert types
		/// </summary>
		[SourceEntityMapping(typeof(IFeederAlertGroupItem), PropertyName =	"TriggerRegexMatch")]
		TriggerRegexMatch TriggerRegexMatch { get; }
	}
}
