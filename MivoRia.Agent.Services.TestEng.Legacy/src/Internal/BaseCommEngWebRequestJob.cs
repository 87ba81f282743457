/*
 * Sends a job's HTTP POST through the CommEng messaging gateway and blocks until an asynchronous
 * reply arrives or a timeout passes. DoWebRequest builds the request message from the URL and the
 * acquired post data, hands it to the gateway with a callback, and waits on the cancellation
 * token's wait handle. DoContentAvailable validates the reply and cancels the token to wake that
 * wait. A mutex shared by the callback and the waiting method keeps the callback from running
 * while the method disposes its token source and mutex. Subclasses adjust the headers, message
 * creation and reply handling through the virtual methods.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net;
using System.Threading;
using MivoRia.Agent.Services.Messages;
using MivoRia.Agent.Services.Messages.Interfaces.CommEng;
using MivoRia.Common.Core.Web;

namespace MivoRia.Agent.Services.TestEng.Legacy.Internal
{
    internal abstract class BaseCommEngWebRequestJob : BaseWebRequestJob
    {
        /// <summary>
        /// Seconds DoWebRequest waits for the reply; the value is multiplied by 1000 for the wait,
        /// so the default 45 gives 45000 ms.
        /// </summary>
        protected int MaxCommEngResponseWaitSec { get; set; } = DefaultMaxCommEngResponseWaitSec;

        /// <summary>
        /// Shared pool instance that supplies both the messaging gateway and the request message
        /// factory; it is set once in the constructor.
        /// </summary>
        protected LogServerResponseQueueJobPool _logServerResponseJobPool;

        private const int DefaultMaxCommEngResponseWaitSec = 45;
        private const string HttpContentTypeHeaderName = "Content-Type";
        private const string HttpToCommEngHeaderName = "CommEng-CoreRequest";
        private const string HttpToCommEngHeaderValue = @"1";
        private const string HttpContentTypeHeaderValueFormat = @"application/x-www-form-urlencoded";
        private const string SendDataEncoding = @"utf-8";

        protected BaseCommEngWebRequestJob(string timeIntervalKey, string serverUrl) : base(timeIntervalKey, serverUrl)
        {
            _logServerResponseJobPool = LogServerResponseQueueJobPool.Instance;
        }

        protected virtual string GetNextWebRequestHeaders()
        {
            return null;
        }

        /// <summary>
        /// Extra text placed in the warning logged when DoWebRequest fails; empty by default.
        /// </summary>
        protected virtual string GetJobDetails()
        {
            return string.Empty;
        }

        protected override bool DoWebRequest()
        {
            UniqueMessageId senderId;
            var ret = true;
            var urlString = GetNextWebRequestUrl();

            using (var callbackBusy = new Mutex(false))
            using (var tokenSource = new CancellationTokenSource())
            {
                // Stays Invalid if anything fails before the message is built, so the warning log
                // then shows Invalid.
                senderId = UniqueMessageId.Invalid;

                try
                {
                    Clear();

                    var nextWebRequestHeaders = GetNextWebRequestHeaders();

                    PostData = AcquirePostData();

                    var outboundMessage = MakeRequestContentMessage(urlString, PostData);

                    senderId = outboundMessage.MessageId;

                    Log?.Info($@"{GetType().Name}.{nameof(DoWebRequest)} - Dispatching {nameof(IRequestContentMessage)} "
                              + $@"to CommEng, senderId={senderId}, url='{urlString}'");

                    // The callback may run on another thread. It writes the shared ret and signals
                    // completion by cancelling tokenSource, either through DoContentAvailable or
                    // in its own error path.
                    _logServerResponseJobPool.DynamicResponseMessagingGateway.DeliverMessage<IContentAvailableMessage>(
                        outboundMessage,
                        contentAvailable =>
                        {
                            var mutextAcquired = false;

                            try
                            {
                                // Holding the mutex keeps the callback and the finally block below
                                // from overlapping, so the token source is not disposed while the
                                // callback uses it.
                                mutextAcquired = callbackBusy.WaitOne();

                                ret = DoContentAvailable(
                                    senderId,
                                    contentAvailable.Content,
                                    contentAvailable.StatusMessage,
                                    contentAvailable.Metadata,
                                    tokenSource);
                            }
                            catch (AbandonedMutexException)
                            {
                                ret = false;
                                // An abandoned mutex is still owned by this thread once the
                                // exception is raised, so the finally block must release it.
                                mutextAcquired = true;
                            }
                            catch (Exception ex)
                            {
                                ret = false;

                                // ObjectDisposedException means DoWebRequest already returned and
                                // disposed the mutex or token source, so it is swallowed. Any
                                // other error cancels the token to wake the wait before it is
                                // rethrown. For example, a non-null status message makes
                                // DoContentAvailable throw, ret becomes false, the wait ends early
                                // and DoWebRequest returns false.
                                if (ex is ObjectDisposedException == false)
                                {
                                    tokenSource.Cancel();
                                    throw;
                                }
                            }
                            finally
                            {
                                if (mutextAcquired)
                                {
                                    try
                                    {
                                        callbackBusy.ReleaseMutex();
                                    }
                                    catch
                                    {
                                        // ignored
                                    }
                                }
                            }
                        });

                    // The wait handle is set once cancellation is requested, so it doubles as the
                    // completion signal. With the default of 45, no reply within 45000 ms leads to
                    // the timeout exception.
                    if (tokenSource.Token.WaitHandle.WaitOne(MaxCommEngResponseWaitSec * 1000) == false)
                    {
                        tokenSource.Cancel();

                        throw new WebException($"No response from CommEng after {MaxCommEngResponseWaitSec} seconds.");
                    }
                }
                catch (Exception ex)
                {
                    // Cancelling here makes any late callback treat the request as finished and
                    // ignore its reply.
                    tokenSource.Cancel();

                    Log?.Warn("{0}.DoWebRequest - {1} - {2}senderId={6}, url=\"{3}\", message=\"{4}\"\r\n{5}",
                        GetType().Name,
                        GetJobDetails(),
                        ex.GetType().Name,
                        urlString,
                        ex.Message,
                        ex.StackTrace,
                        senderId);

                    // Errors from building the message also end here and return false, for example
                    // a malformed URL rejected by the Uri constructor.
                    HandleException(ex);

                    return false;
                }
                finally
                {
                    // Ensure this wait group exits before tokenSource is disposed
                    callbackBusy.WaitOne();
                    callbackBusy.ReleaseMutex();
                }

                Log?.Info($@"{GetType().Name}.{nameof(DoWebRequest)} - exiting, ret={ret}");

                return ret;
            }
        }

        /// <summary>
        /// Produces a form-urlencoded Content-Type header plus the CommEng-CoreRequest marker
        /// header set to 1.
        /// </summary>
        protected virtual KeyValuePair<string, string>[] CreateHttpHeaders()
        {
            return new[]
            {
                KeyValuePair.Create(
                    HttpContentTypeHeaderName,
                    string.Format(CultureInfo.InvariantCulture, HttpContentTypeHeaderValueFormat, SendDataEncoding)),
                KeyValuePair.Create(HttpToCommEngHeaderName, HttpToCommEngHeaderValue)
            };
        }

        /// <summary>
        /// Wraps the single URI, header set and payload in one-element collections, because the
        /// factory takes lists.
        /// </summary>
        protected virtual IRequestContentMessage CreateRequestContentMessage(Uri uri,
            KeyValuePair<string, string>[] httpHeaders, IReadOnlyList<byte> encodedSendData)
        {
            return _logServerResponseJobPool.RequestContentMessageFactory.Create(
                new[] { uri },
                new[] { httpHeaders },
                new List<IReadOnlyList<byte>> { encodedSendData });
        }

        /// <summary>
        /// Returns false without validating when the token is already cancelled. That happens after
        /// a timeout or after an earlier failure.
        /// </summary>
        protected virtual bool DoContentAvailable(UniqueMessageId senderId, byte[] content, string statusMessage,
            IReadOnlyList<KeyValuePair<string, string>> responseHeaders, CancellationTokenSource cancellationTokenSource)
        {
            var ret = false;

            // Callback happened after job already shut down... ignore it
            if (cancellationTokenSource.IsCancellationRequested)
            {
                Log?.Warn($@"{GetType().Name}.{nameof(DoContentAvailable)} - cancellation token cancelled due to " 
                          + $@"CommEng response wait timeout, ignoring response, senderId={senderId}");
                
                return ret;
            }

            if (statusMessage != null)
            {
                // The callback's catch cancels the token and rethrows this exception, so
                // DoWebRequest returns false.
                throw new WebException(@"CommEng: " + statusMessage);
            }

            Log?.Info($@"{GetType().Name}.{nameof(DoContentAvailable)} - calling {nameof(ValidateResponseData)}, "
                      + $@"senderId={senderId}");
            
            ret = ValidateResponseData(content);

            // Cancellation is the signal that releases the wait in DoWebRequest, while ret carries
            // the validation result back to it.
            cancellationTokenSource.Cancel();

            return ret;
        }

        protected virtual IRequestContentMessage MakeRequestContentMessage(string url, byte[] resultData)
        {
            var httpHeaders = CreateHttpHeaders();

            return CreateRequestContentMessage(new Uri(url), httpHeaders, resultData);
        }
    }
}
