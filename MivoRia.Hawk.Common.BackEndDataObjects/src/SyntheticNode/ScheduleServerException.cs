/*
 * Turns a scheduler status code into an exception whose message is a fixed sentence describing
 * that code. The code-taking constructor passes the code to a static lookup inside the
 * base-constructor call. That sets Exception.Message before the constructor body stores the same
 * code in ErrorCode. The other two constructors leave ErrorCode at the enum's default and take
 * either no message or a caller-supplied one. Codes with no matching case fall through to a
 * generic sentence built from the code's number and name.
 */
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using System;
using System.Linq;

namespace MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode
{
    /// <summary>
    /// Carries both a readable message and the raw status, so callers can branch on ErrorCode
    /// instead of parsing Message. The two match right after the code-taking constructor runs, but
    /// ErrorCode has a public setter and can later be changed without touching Message.
    /// </summary>
    public class ScheduleServerException : Exception
    {
        /// <summary>
        /// Holds the enum's zero value when either of the other constructors is used. A zero
        /// ErrorCode therefore does not by itself show that the code-taking constructor received
        /// that value.
        /// </summary>
        public AvailableSchedulerStatusCode ErrorCode { get; set; }

        /// <summary>
        /// Leaves Message at the base Exception default and ErrorCode at its default; nothing in
        /// this class fills them in later.
        /// </summary>
        public ScheduleServerException()
        {

        }

        /// <summary>
        /// Example: passing FeederNoContent gives Message "No data returned for the given feeder
        /// request, ..." and ErrorCode FeederNoContent. The lookup runs as a constructor argument,
        /// before the instance exists, which is why it has to be static.
        /// </summary>
        public ScheduleServerException(AvailableSchedulerStatusCode error)
            : base(CodeToMessage(error))
        {
            // Assigned after the base call, from the same input that produced Message, so the two
            // start out matching.
            ErrorCode = error;
        }

        /// <summary>
        /// For failures described by free text. ErrorCode stays at its default, so code that
        /// inspects it cannot tell this case from a zero-valued status.
        /// </summary>
        public ScheduleServerException(string message) : base(message)
        {

        }
        /// <summary>
        /// A mapping with no side effects: one input code yields one fixed string. It never returns
        /// null, because every branch, default included, returns a literal or a formatted string.
        /// </summary>
        private static string CodeToMessage(AvailableSchedulerStatusCode error)
        {
            // The cases cover success and informational statuses as well as failures, such as
            // NoError and the two authorized-request codes. Building this exception therefore does
            // not by itself mean the status was a failure.
            switch (error)
            {
                // Even the no-error status maps to a message, so an exception built from it
                // carries text saying nothing went wrong.
                case AvailableSchedulerStatusCode.NoError:
                    {
                        return "No error was logged.";
                    }
                case AvailableSchedulerStatusCode.RequestFromInactiveOrInvalidNode:
                    {
                        return "The request originated from a node that was inactive or invalid.";
                    }
                case AvailableSchedulerStatusCode.ServerMachineInactive:
                    {
                        return "The server machine is inactive.";
                    }
                case AvailableSchedulerStatusCode.InvalidActionRequested:
                    {
                        return "An invalid action was requested.";
                    }
                // Scheduled, instant and playback lookups each have their own not-found code, so
                // the message can name which queue or cache missed.
                case AvailableSchedulerStatusCode.ScheduledTestRequestNotFound:
                    {
                        return "The request to the scheduled test wasn't found.";
                    }
                case AvailableSchedulerStatusCode.ScheduleTestResponseMissingID:
                    {
                        return "The response is missing an ID.";
                    }
                case AvailableSchedulerStatusCode.ScheduleTestResponseAlreadyReceived:
                    {
                        return "The resposne for this test was already received.";
                    }
                case AvailableSchedulerStatusCode.ScheduledRequestTestNotFoundInQueue:
                    {
                        return "The scheduled test could not be found in the node's queue.";
                    }
                case AvailableSchedulerStatusCode.InstantRequestTestNotFoundInQueue:
                    {
                        return "The instant test could not be found in the node's queue.";
                    }
                case AvailableSchedulerStatusCode.PlaybackResponseIDNotFoundInQueue:
                    {
                        return "The playback response ID wasn't found in the node's queue.";
                    }
                case AvailableSchedulerStatusCode.PlaybackResponseDataCorrupt:
                    {
                        return "The playback response data is corrupt.";
                    }
                case AvailableSchedulerStatusCode.PlaybackResponseDataNotFoundInCache:
                    {
                        return "The playback response data wasn't found in the playback cache.";
                    }
                case AvailableSchedulerStatusCode.PlaybackResponseDataCorruptPageFailure:
                    {
                        return "The playback response data wasn't cached due to the data having a page failure.";
                    }
                // The instant-test codes from here through LocationNotAllowedInstantTests describe
                // why an instant-test request was refused. They range from queue capacity to node,
                // division, payload, monitor-set, ID and location checks.
                case AvailableSchedulerStatusCode.ScheduleServerInstantaneousQueueFull:
                    {
                        return "The Schedule-Server's instantaneous queue is full.";
                    }
                case AvailableSchedulerStatusCode.InstantTestNoAssignedSyntheticNode:
                    {
                        return "The instant test did not have an assigned Synthetic node.";
                    }
                case AvailableSchedulerStatusCode.InstantTestUnauthorizedIPAddress:
                    {
                        return "The instant-test request was not sent by an authorized IP-Address.";
                    }
                case AvailableSchedulerStatusCode.InstantTestDivisionIDInactiveOrInvalid:
                    {
                        return "The division id of the instant-test request is either invalid or inactive.";
                    }
                case AvailableSchedulerStatusCode.InstantTestNoSyntheticNodeTest:
                    {
                        return "The instant-test request did not have a payload for a SyntheticNodeTest object.";
                    }
                case AvailableSchedulerStatusCode.InstantTestMonitorSetNotAvailable:
                    {
                        return "The instant-test referenced an unavailable monitor-set.";
                    }
                case AvailableSchedulerStatusCode.InstantTestDuplicateID:
                    {
                        return "The instant-test was rejected because the ID is already being used.";
                    }
                case AvailableSchedulerStatusCode.InstantTestInvalidNode:
                    {
                        return "The instant-test was rejected because the assigned Synthetic node was either invalid, inactive or paused.";
                    }
                case AvailableSchedulerStatusCode.InstantTestInvalidTestID:
                    {
                        return "The instant-test was rejected because the test's ID was invalid.";
                    }
                case AvailableSchedulerStatusCode.LocationNotAllowedInstantTests:
                    {
                        return "The location does not allow instant-tests.";
                    }
                // Feeder codes come next. FeederNoContent covers both an empty data set and an
                // unchanged one, so its message does not separate the two.
                case AvailableSchedulerStatusCode.FeederInvalidType:
                    {
                        return "The feeder request had an invalid feeder type.";
                    }
                case AvailableSchedulerStatusCode.FeederInvalidChangeDate:
                    {
                        return "The feeder request's change-date is invalid.";
                    }
                case AvailableSchedulerStatusCode.FeederNoContent:
                    {
                        return "No data returned for the given feeder request, either because of no data existing or no new data.";
                    }
                // Token codes: not-set, invalid, too-many and expired are rejections. The two
                // AuthorizedRequest codes that follow report acceptance and a newly issued token.
                case AvailableSchedulerStatusCode.AuthorizationTokenNotSet:
                    {
                        return "The token wasn't set.";
                    }
                case AvailableSchedulerStatusCode.AuthorizationTokenInvalid:
                    {
                        return "The token was invalid for the given Synthetic-Node, likely because the token data wasn't in cache, no tokens assigned for the machine or the token is not assigned to the machine.";
                    }
                case AvailableSchedulerStatusCode.AuthorizationTokenInvalidTooManyTokens:
                    {
                        return "Too many tokens have been associated with the given machine.";
                    }
                case AvailableSchedulerStatusCode.AuthorizationTokenExpired:
                    {
                        return "The token has expired.";
                    }
                case AvailableSchedulerStatusCode.AuthorizedRequest:
                    {
                        return "The request was accepted and a new token was issued.";
                    }
                case AvailableSchedulerStatusCode.AuthorizedRequestNewToken:
                    {
                        return "The request was accepted and a new token was issued to replace the token that is nearly expired.";
                    }
                // The message for CM2NotReady asks the caller to retry after about thirty seconds.
                // The text is all this code supplies; no retry happens here.
                case AvailableSchedulerStatusCode.CM2NotReady:
                    {
                        return "The schedule feeders are not ready to handle the configuration request, try again shortly (~30 seconds).";
                    }
                // The CM2Sync and CM2UpdateCM1 cases describe why a configuration request was
                // rejected, by node state, missing monitor sets, sync type or payload content.
                case AvailableSchedulerStatusCode.CM2SyncInvalidRequestOrNotActiveOrInvalidNode:
                    {
                        return "The requested node is paused, inactive or invalid.";
                    }
                case AvailableSchedulerStatusCode.CM2SyncMissingMonitorSet:
                    {
                        return "The requested node is lacking monitor sets.";
                    }
                case AvailableSchedulerStatusCode.CM2SyncMissingMonitorSetOnIPs:
                    {
                        return "The requested node machine is lacking monitor sets.";
                    }
                case AvailableSchedulerStatusCode.CM2UpdateCM1InactiveOrInvalid:
                    {
                        return "The request came from a Synthetic-Population that is inactive or invalid.";
                    }
                case AvailableSchedulerStatusCode.CM2UpdateCM1InvalidSyncType:
                    {
                        return "The synchronization type was invalid, coming from another Synthetic-Population.";
                    }
                case AvailableSchedulerStatusCode.CM2UpdateCM1NoSynchronizableData:
                    {
                        return "The payload did not contain synchronizable data.";
                    }
                case AvailableSchedulerStatusCode.CM2UpdateCM1LackingSiblingData:
                    {
                        return "The configuration request was rejected due to lacking sibling data.";
                    }
                // Has no prefix group of its own; it ties a missing queue job to a monitor set and
                // location pair.
                case AvailableSchedulerStatusCode.TestQueueJobNotFound:
                    {
                        return "The test queue job for this monitor set/location combination was not found.";
                    }
                // File-system codes separate a malformed file id from an unknown one. They also
                // separate a missing or invalid checksum from one that does not match the stored
                // file.
                case AvailableSchedulerStatusCode.FileSystemFileIdInvalid:
                    {
                        return "The file-id provided was not valid.";
                    }
                case AvailableSchedulerStatusCode.FileSystemFileNotFound:
                    {
                        return "The file-id provided did not match a known file.";
                    }
                case AvailableSchedulerStatusCode.FileSystemChecksumInvalid:
                    {
                        return "Could not find a checksum or it was invalid.";
                    }
                case AvailableSchedulerStatusCode.FileSystemChecksumNotMatched:
                    {
                        return "The checksum provided did not match the checksum of the file with the provided file-id.";
                    }
                // The BGP-prefixed codes cover pull-side outcomes (nothing to do, bad MD5
                // passwords) and push-side outcomes (report window, peer addresses, full state,
                // payload size). They also cover request-level problems such as missing input, an
                // unaccepted version, or data that could not be deserialized.
                case AvailableSchedulerStatusCode.BGPRequestLackingData:
                    {
                        return "The BGP request was rejected due to the schedule feeders not being ready to handle the request.";
                    }
                case AvailableSchedulerStatusCode.BGPRequestPayloadInputMissing:
                    {
                        return "Indicates the BGP request data was missing input data.";
                    }
                case AvailableSchedulerStatusCode.BGPRequestMissingMachineName:
                    {
                        return "The BGP request was rejected due to not receiving a machine name in the request's input data.";
                    }
                // The NothingTodo codes report an empty result rather than a rejection of the
                // request's content.
                case AvailableSchedulerStatusCode.BGPNothingTodoClientASNs:
                    {
                        return "Indicates the BGP pull request data for client-asns has no data to return.";
                    }
                case AvailableSchedulerStatusCode.BGPMD5PasswordFailures:
                    {
                        return "Indicates the BGP pull request (for peers) encountered at least one bad MD5Password.";
                    }
                case AvailableSchedulerStatusCode.BGPNothingTodoTests:
                    {
                        return "Indicates the BGP pull request data for tests has no changes, and thus no new test data is to send back to the BGP RAI server.";
                    }
                case AvailableSchedulerStatusCode.BGPReportWindowMissing:
                    {
                        return "Indicates the BGP push request data was missing a report-window (UTC) timestamp.";
                    }
                case AvailableSchedulerStatusCode.BGPReportWindowInvalid:
                    {
                        return "Indicates the BGP push request data contains an invalid report window (UTC) timestamp.";
                    }
                case AvailableSchedulerStatusCode.BGPPeerAddressMissing:
                    {
                        return "Indicates the BGP push request data is lacking any valid BGP peer addresses.";
                    }
                case AvailableSchedulerStatusCode.BGPFullStateMissing:
                    {
                        return "Indicates the BGP push request data is missing full-state test data for a full-state-only push.";
                    }
                case AvailableSchedulerStatusCode.BGPNothingLogged:
                    {
                        return "Indicates the BGP push request data didn't result in any logged updates.";
                    }
                case AvailableSchedulerStatusCode.BGPFullStateNotPermitted:
                    {
                        return "Indicates the BGP push request data is a 'full-state' and is not permitted.";
                    }
                case AvailableSchedulerStatusCode.BGPPayloadTooBig:
                    {
                        return "Indicates the BGP payload is too big.";
                    }
                // The RIS-Live and full-state cases report pushes that are refused by permission
                // rather than for malformed data.
                case AvailableSchedulerStatusCode.BGPRISLivePushNotPermitted:
                    {
                        return "Indicates RIS-Live push request data isn't permitted.";
                    }
                case AvailableSchedulerStatusCode.BGPRAIVersionTooOld:
                    {
                        return "Indicates that the RAI version is too old to be accepted by Core.";
                    }
                case AvailableSchedulerStatusCode.BGPRequestDataCorrupt:
                    {
                        return "Indicates the BGP request data was received, but couldn't be successfully deserialized.";
                    }
                // Error is the catch-all for a failure of unknown cause. It is distinct from
                // default, which handles codes that have no case at all.
                case AvailableSchedulerStatusCode.Error:
                    {
                        return "An unkown error occurred.";
                    }
                // Reached for any code without a case, including values that match no named
                // member, so an unexpected input still yields a message instead of an exception.
                default:
                    {
                        // {0} prints the code cast to byte, and {1} prints the enum's ToString.
                        // That gives the member name, or the number again when the value has no
                        // named member, so an unnamed value appears as its number twice.
                        return string.Format("Error Code {0}: {1} has not had a diagnostic error message written out yet.", (byte)error, error);
                    }
            }

        }
    }
}
