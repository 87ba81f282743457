using System;

namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
    /// <summary>
    /// Only adds at the end, does not switch existing enum as it will be persisted in the database. 
    /// </summary>
    [Flags]
    public enum AvailableAlertGroupItemFlags
    {
        /// <summary>
        /// Default value, does nothing
        /// </summary>
        None = 0,
        /// <summary>
        /// The client track the page as failures, not just the node error code 200. 
        /// </summary>
        TreatAsPageFailure = 2,
        /// <summary>
        /// The client uses a moving window analysus.
        /// </summary>
        TreatAsMovingWindow = 4,
        /// <summary>
        /// The client does not render the scatterplot image and set its value to null.
        /// </summary>
        OmitScatterplotImage = 8, //2 ^ 3
        /// <summary>
        /// An alert is to be triggered on unique node failurees
        /// </summary>
        TriggerByUniqueNodes = 16,
        /// <summary>
        /// Check for consecutive alert conditions
        /// </summary>
        CheckForConsecutivity = 32,
        /// <summary>
        /// Set to true when client must match all records. It is possible to have 
        /// client match all records but at the same time have 0 filter records. 
        /// This means that client must always match all records. In the case of 
        /// a client that contains no filter records meaning the user has set 
        /// the alert to always be triggered.
        /// </summary>
        MatchAllRecords = 64,
        /// <summary>
        /// Allows to ignore DNS global alerts.
        /// </summary>
        IgnoreSystemErrors = 128,
        /// <summary>
        /// Triggers based on ASN, information must be correct
        /// </summary>
        MatchByAsn = 256,
        /// <summary>
        /// This flag is about identifying if a client is associated to a ENL monitor or a WPT monitor.
        /// Should not be used but for backward compatibility.
        /// </summary>
        IsAlertForEnterpriseLightNode = 512,
        /// <summary>
        /// If set then you must wait for all instances to trigger before the client goes critical. 
        /// Otherwise client goes critical when one or more instances trigger.
        /// Internet Sonar option.
        /// </summary>
        AllInstancesTriggered = 1024,
        /// <summary>
        ///0 for 5 minutes intervals, 1 for 1 minute intervals
        /// Internet Sonar option.
        /// </summary>
        UseOneMinuteIntervals = 2048,
        // members the BackEndDataObjects code (022/084) uses
        DoAllInstancesTriggered = 4096,
        DoCheckForConsecutivity = 8192,
        DoMatchAllRecords = 16384,
        DoMatchByAsn = 32768,
        DoOmitScatterplotImage = 65536,
        DoTreatAsMovingWindow = 131072,
        DoTreatAsPageFailure = 262144,
        DoTriggerByUniqueNodes = 524288,
        DoUseOneMinuteIntervals = 1048576
    }
}
