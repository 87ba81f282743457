/*
 * Runs one IMAP monitoring check and records its timings and error code in the current metric. Get
 * rewrites the URL scheme and times DoGet, which performs these steps in order: connect,
 * authenticate, an optional search and fetch, an optional append of a composed message to a sent
 * folder, and logout. The optional steps are driven by the policy's post data, which
 * ProcessRequestPostData parses into a search term and message fields. Each step catches its own
 * exceptions and returns its timing and error code as a tuple. DoGet merges those tuples and
 * writes the metric in its finally block, so a failed run still reports what it measured.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using MivoRia.Agent.Monitor.Plugins.ImapTestMonitor.Domain.DataTypes;
using MivoRia.Agent.Monitor.Sdk.Utilities;
using MailKit;
using MailKit.Net.Imap;
using MailKit.Search;
using MailKit.Security;
using MimeKit;
using MimeKit.Text;
using Regex = MivoRia.Common.Shared.SafeRegex.Regex;
using Time = MivoRia.Agent.Domain.ValueTypes.Time;

namespace MivoRia.Agent.Monitor.Plugins.ImapTestMonitor
{
    internal class MonitorTestSession : TestSessionBase
    {
        /// <summary>
        /// Separates the header lines of the post data from the message body, as in a mail message.
        /// </summary>
        private const string DoubleCRLF = "\r\n\r\n";
        /// <summary>
        /// Server sent-folder names that are accepted as they stand. A lookup takes the first
        /// subfolder, in server order, whose name is any entry here, so the order of this array
        /// does not set priority.
        /// </summary>
        private static string[] CommonSentFolderNames = new string[] { "Sent Messages", "Sent Items", "Sent Mail", "Sent" };

        /// <summary>
        /// One client per session; DoGet connects and authenticates it, and every other helper
        /// reuses that connection.
        /// </summary>
        private ImapClient _imapClient;
        private readonly CancellationToken _cancellationToken;
        /// <summary>
        /// Set only by ChangeNameSpace and read by DoList and DoSelect, so ChangeNameSpace must run
        /// before either of them.
        /// </summary>
        private FolderNamespace _currentNamespace;
        /// <summary>
        /// Set by DoSelect when a folder name matches and read by DoFetchList; it keeps its
        /// previous value when no name matches.
        /// </summary>
        private IMailFolder _currentMailFolder;

        /// <summary>
        /// Each pattern is anchored and case-insensitive, and group 2 starts at the first non-blank
        /// character after the colon. For example, "Subject:   Hello" yields "Hello", while
        /// "subject:" followed only by blanks does not match. Because '.' also matches '\r', a CRLF
        /// line split on '\n' keeps a trailing '\r' in group 2, which the callers' Trim removes.
        /// </summary>
        private static readonly Regex RegexSearch = new Regex (@"^(search):\s*(\S.*)$", RegexOptions.IgnoreCase | RegexOptions.Compiled);
        private static readonly Regex RegexFrom = new Regex (@"^(from):\s*(\S.*)$", RegexOptions.IgnoreCase | RegexOptions.Compiled);
        private static readonly Regex RegexTo = new Regex (@"^(to):\s*(\S.*)$", RegexOptions.IgnoreCase | RegexOptions.Compiled);
        private static readonly Regex RegexCc = new Regex (@"^(cc):\s*(\S.*)$", RegexOptions.IgnoreCase | RegexOptions.Compiled);
        private static readonly Regex RegexBcc = new Regex (@"^(bcc):\s*(\S.*)$", RegexOptions.IgnoreCase | RegexOptions.Compiled);
        private static readonly Regex RegexSubject = new Regex (@"^(subject):\s*(\S.*)$", RegexOptions.IgnoreCase | RegexOptions.Compiled);
        private static readonly Regex RegexBody = new Regex (@"^(body):\s*(\S.*)$", RegexOptions.IgnoreCase | RegexOptions.Compiled);

        public MonitorTestSession(Sdk.Interfaces.IMonitorContext context, FactoryInterfaces.ILoggerServicesFactory loggerServicesFactory, CancellationToken cancellationToken)
            : base(context, loggerServicesFactory)
        {
            // The client is created here but not connected; DoGet connects it with the rewritten
            // URL.
            _imapClient = new ImapClient ();
            _cancellationToken = cancellationToken;
        }

        public override Agent.Monitor.Domain.Entities.ITestResults EndSession ()
        {
            // Adds nothing to the base result; the metric was filled in during Get.
            Agent.Monitor.Domain.Entities.ITestResults rv = base.EndSession ();
            return rv;
        }

        public override void Get( Uri url )
        {
            // The base step and the port and host metrics are recorded against the rewritten
            // imap/imaps URI, not the one passed in.
            Uri recoveredUri = UriSchemeRecover (url);
            base.Get (recoveredUri);

            CurrentMetric.Port = (ushort)recoveredUri.Port;
            CurrentMetric.HostName = recoveredUri.Host;
            // The step timing spans the whole of DoGet, including DNS lookup and logout, whatever
            // errors occur inside it.
            Time.TimeFrame timeFrame = Context.TimingProvider.TimeExecution (() => DoGet (recoveredUri));
            CurrentStep.StepTiming = timeFrame;
        }

        private Uri UriSchemeRecover( Uri url )
        {
            UriBuilder uriBuilder = new UriBuilder (url);

            // Only the exact, case-sensitive scheme "cp-imap" maps to plain "imap". Every other
            // scheme, including one already set to "imap", becomes "imaps". Host, port and path
            // carry over from the builder unchanged.
            if (uriBuilder.Scheme.Equals ("cp-imap"))
            {
                uriBuilder.Scheme = "imap";
            }
            else
            {
                uriBuilder.Scheme = "imaps";
            }

            return uriBuilder.Uri;
        }
        
        private static string ExtractMailBody( string messageData )
        {
            // Finds the first blank line. With "subject: Hi\r\n\r\nHello" the index is 11 and the
            // body is "Hello". Post data that uses bare '\n' line endings has no CRLF pair, so it
            // yields null.
            int blankLineEnd = messageData.IndexOf (DoubleCRLF);

            // Returns null when no blank line is found (-1) and also when the data starts with one
            // (0), so header-less text never becomes a body.
            if (blankLineEnd <= 0)
            {
                return null;
            }

            return messageData.Substring (blankLineEnd + DoubleCRLF.Length);
        }

        private void DoGet( Uri url )
        {
            IPAddress ipAddress = null;
            Time.TimeFrame sendTime = Time.TimeFrame.Invalid;
            Time.TimeFrame authenticationTime = Time.TimeFrame.Invalid;
            Time.TimeFrame searchTime = Time.TimeFrame.Invalid;
            Time.TimeFrame fetchTime = Time.TimeFrame.Invalid;
            Time.TimeFrame logoutTime = Time.TimeFrame.Invalid;

            // Starts with an empty dictionary so that the ContainsKey checks in finally are valid
            // even when Connect throws before returning its segments.
            Dictionary<MailKitTimeSpecs, OptionalOut<Time.TimeFrame>> segmentDictionary = new Dictionary<MailKitTimeSpecs, OptionalOut<Time.TimeFrame>> ();

            // Zero means that nothing was sent; finally writes MessageSize only when this is
            // non-zero.
            int messageSize = 0;
            Exception ex = null;
            string errorCode = null;

            try
            {
                // A policy user name or password equal to the Invalid marker becomes an empty
                // string, so the credential object is always built.
                NetworkCredential loginCredential = new NetworkCredential (Policy.UserName == MivoRia.Agent.Domain.ValueTypes.Tests.TestUserName.Invalid ? string.Empty : Policy.UserName.ToString(), Policy.Password == MivoRia.Agent.Domain.ValueTypes.Tests.TestPassword.Invalid ? string.Empty : Policy.Password.ToString());

                // Links the test's cancellation to a deadline of SendAndReceiveTimeout
                // milliseconds. The (long) cast reads the policy value first, and the (int) cast
                // then narrows it for both CancelAfter and the client's Timeout.
                CancellationTokenSource cancellationTokenSource = CancellationTokenSource.CreateLinkedTokenSource (_cancellationToken);
                cancellationTokenSource.CancelAfter ((int)(long)Policy.SendAndReceiveTimeout);
                _imapClient.Timeout = (int)(long)Policy.SendAndReceiveTimeout;
                // Connect returns its per-segment timings (DNS, connect, wait), the resolved
                // address and any failure as a tuple instead of throwing for those failures. The
                // failure is mapped to an error code right away.
                Tuple<Dictionary<MailKitTimeSpecs, OptionalOut<Time.TimeFrame>>, IPAddress, Exception> connectionResult = _imapClient.Connect (url, cancellationTokenSource.Token,
                        Context.DnsProvider, Context.HostContext.TimingProvider, Policy.DnsAddressSelectionStrategy);
                segmentDictionary = connectionResult.Item1;
                ipAddress = connectionResult.Item2;
                ex = connectionResult.Item3;
                errorCode = ConvertExceptionToErrorCode (ex);

                // Disables the deadline after connecting. Authentication still uses this token, so
                // from here on only outer cancellation or the client's Timeout can stop it.
                cancellationTokenSource.CancelAfter (Timeout.Infinite);

                if (_imapClient.IsConnected)
                {
                    // Authentication is attempted only when the connect step reported no error,
                    // even if the socket is open.
                    if (errorCode == null)
                    {
                        // Errors are caught inside the timed lambda so the authentication time is
                        // still recorded when login fails. The specific code set here survives
                        // because the later steps run only when IsAuthenticated is true.
                        authenticationTime = Context.HostContext.TimingProvider.TimeExecution (() =>
						{
							try
							{
								// Takes XOAUTH2 out of the mechanisms MailKit may choose from, so
								// the user name and password are authenticated through another
								// SASL mechanism or a plain login.
								_imapClient.AuthenticationMechanisms.Remove ("XOAUTH2");
								_imapClient.Authenticate (loginCredential, cancellationTokenSource.Token);
							}
							catch (OperationCanceledException exception)
							{
								Log.Debug (string.Format ("{0}: {1}.{2} - {3}", MonitorName, nameof(MonitorTestSession), nameof(DoGet), exception));
								errorCode = "cp-imap.results.error.operation-timeout-failure";
							}
							catch (AuthenticationException exception)
							{
								Log.Debug (string.Format ("{0}: {1}.{2} - {3}", MonitorName, nameof(MonitorTestSession), nameof(DoGet), exception));
								errorCode = "cp-imap.results.error.authentication-failure";
							}
							catch (IOException exception)
							{
								Log.Debug (string.Format ("{0}: {1}.{2} - {3}", MonitorName, nameof(MonitorTestSession), nameof(DoGet), exception));
								errorCode = "cp-imap.results.error.connection-failure";
							}
							catch (Exception exception)
							{
								Log.Debug (string.Format ("{0}: {1}.{2} - {3}", MonitorName, nameof(MonitorTestSession), nameof(DoGet), exception));
								errorCode = "cp-imap.results.error.unknown-failure";
							}
						});

						// Search and send run only after a successful login. A failed login keeps
						// the error code set in the lambda and goes straight to logout.
						if (_imapClient.IsAuthenticated)
						{
                            // The post data bytes are read as UTF-8 text; null or empty post data
                            // skips both optional steps.
                            String opData = Policy.RequestPostData == null ? null : Encoding.UTF8.GetString(Policy.RequestPostData);
                            if (!string.IsNullOrEmpty(opData))
                            {
                                Tuple<SearchRequest, EmailRequest> requestPostDataResult = ProcessRequestPostData (opData);

                                // The search step runs only when the first line of the post data
                                // was a "search:" line.
                                if (requestPostDataResult.Item1 != SearchRequest.Invalid)
                                {
                                    Tuple<Time.TimeFrame, Time.TimeFrame, string, Exception> searchRequestResult = ExecuteSearchRequest (requestPostDataResult.Item1);

                                    searchTime = searchRequestResult.Item1;
                                    fetchTime = searchRequestResult.Item2;

                                    // Item3 is the string error code. Any search or fetch failure,
                                    // including an authentication or folder error, is reported
                                    // here under the single code search-failure.
                                    if (searchRequestResult.Item3 != null)
                                    {
                                        errorCode = "cp-imap.results.error.search-failure";
                                    }
                                }

                                // Sending runs after searching. When both fail, send-email-failure
                                // replaces search-failure, because this assignment comes later.
                                if (requestPostDataResult.Item2 != EmailRequest.Invalid)
                                {
                                    Tuple<Time.TimeFrame, int, string, Exception> sendEmailResult = ExecuteSendEmailRequest (requestPostDataResult.Item2);

                                    sendTime = sendEmailResult.Item1;
                                    messageSize = sendEmailResult.Item2;

                                    if (sendEmailResult.Item3 != null)
                                    {
                                        errorCode = "cp-imap.results.error.send-email-failure";
                                    }
                                }
                            }
                        }
                    }
                }

                // LOGOUT
                if (_imapClient.IsConnected)
                {
                    // Logout runs whenever the socket is still open, including after failed
                    // authentication or failed optional steps.
                    Tuple<Time.TimeFrame, string, Exception> logOutResult = DoLogOut ();
                    logoutTime = logOutResult.Item1;
                    // A logout error is recorded only when nothing earlier failed, so the first
                    // real failure stays the reported one.
                    if (errorCode == null)
                    {
                        errorCode = logOutResult.Item2;
                    }

                    // The exception from logout replaces any exception from connecting; it is null
                    // when logout succeeded.
                    ex = logOutResult.Item3;
                }
            }
            catch (ArgumentException exception)
            {
                Log.Debug (string.Format ("{0}: {1}.{2} - {3}", MonitorName, nameof(MonitorTestSession), nameof(DoGet), exception));
                errorCode = "cp-imap.results.error.invalid-host-name";
                ex = exception;
            }
            catch (IOException exception)
            {
                Log.Debug (string.Format ("{0}: {1}.{2} - {3}", MonitorName, nameof(MonitorTestSession), nameof(DoGet), exception));
                errorCode = "cp-imap.results.error.connection-failure";
                ex = exception;
            }
            catch (OperationCanceledException exception)
            {
                Log.Debug (string.Format ("{0}: {1}.{2} - {3}", MonitorName, nameof(MonitorTestSession), nameof(DoGet), exception));
                errorCode = "cp-imap.results.error.operation-timeout-failure";
            }
            catch (Exception exception)
            {
                Log.Debug (string.Format ("{0}: {1}.{2} - {3}", MonitorName, nameof(MonitorTestSession), nameof(DoGet), exception));
                errorCode = "cp-imap.results.error.unknown-failure";
                ex = exception;
            }
            finally
            {
                // Runs on every path, so partial timings from a failed run still reach the metric.
                ImapMetrics metrics = CurrentMetric;

                if (ipAddress != null)
                {
                    metrics.Address = ipAddress;
                }

                // Each connect segment is copied only when Connect supplied it and the entry is
                // not null; otherwise the metric keeps its previous value.
                if (segmentDictionary.ContainsKey (MailKitTimeSpecs.DnsTime) && segmentDictionary [ MailKitTimeSpecs.DnsTime ] != null)
                {
                    metrics.DnsTiming = segmentDictionary [ MailKitTimeSpecs.DnsTime ].Result;
                }

                if (segmentDictionary.ContainsKey (MailKitTimeSpecs.ConnectTime) && segmentDictionary [ MailKitTimeSpecs.ConnectTime ] != null)
                {
                    metrics.ConnectTiming = segmentDictionary [ MailKitTimeSpecs.ConnectTime ].Result;
                }

                if (segmentDictionary.ContainsKey (MailKitTimeSpecs.WaitTime) && segmentDictionary [ MailKitTimeSpecs.WaitTime ] != null)
                {
                    metrics.WaitTiming = segmentDictionary [ MailKitTimeSpecs.WaitTime ].Result;
                }

                // Steps that never ran keep TimeFrame.Invalid and leave their metric fields
                // untouched.
                if (!authenticationTime.IsInvalid)
                {
                    metrics.AuthenticationTiming = authenticationTime;
                }

                if (!searchTime.IsInvalid)
                {
                    metrics.SearchTiming = searchTime;
                }

                if (!fetchTime.IsInvalid)
                {
                    metrics.FetchTiming = fetchTime;
                }

                if (!sendTime.IsInvalid)
                {
                    metrics.SendTiming = sendTime;
                }

                if (!logoutTime.IsInvalid)
                {
                    metrics.LogoutTiming = logoutTime;
                }

                if (messageSize != 0)
                {
                    metrics.MessageSize = messageSize;
                }

                // Always written, so a successful run stores null as the error code.
                metrics.ErrorCode = errorCode;
            }
        }

        private Tuple<Time.TimeFrame, string, Exception> DoLogOut()
        {
            Time.TimeFrame logoutTime = Time.TimeFrame.Invalid;
            string errorCode = null;
            Exception ex = null;

            // The timing covers the disconnect whether it succeeds or throws, because both
            // exception handlers are inside the timed lambda.
            logoutTime = Context.TimingProvider.TimeExecution (() =>
            {
                try
                {
                    // A new CancellationToken() can never be cancelled, so logout is not cut short
                    // by the test's cancellation token.
                    _imapClient.Disconnect (true, new CancellationToken(), null, null);
                }
                catch (ObjectDisposedException objectDisposedException)
                {
                    // A disposed client is reported under its own code, separate from the general
                    // failure below.
                    errorCode = "cp-imap.results.error.unknown-internal-failure";
                    ex = objectDisposedException;
                }
                catch (Exception exception)
                {
                    errorCode = "cp-imap.results.error.unknown-failure";
                    ex = exception;
                }
            });

            return Tuple.Create (logoutTime, errorCode, ex);
        }

        private void ChangeNameSpace( ImapNameSpace availableNameSpaces, string path )
        {
            FolderNamespaceCollection folderNamespaceCollection;

            // Picks the collection to search; any enum value other than personal or shared falls
            // through to OtherNamespaces.
            switch ( availableNameSpaces )
            {
                case ImapNameSpace.PersonalNameSpaces:
                    {
                        folderNamespaceCollection = _imapClient.PersonalNamespaces;
                        break;
                    }
                case ImapNameSpace.SharedNameSpaces:
                    {
                        folderNamespaceCollection = _imapClient.SharedNamespaces;
                        break;
                    }
                default:
                    folderNamespaceCollection = _imapClient.OtherNamespaces;
                    break;
            }

            bool found = false;

            foreach ( FolderNamespace folderNamespace in folderNamespaceCollection )
            {
                // Requires an exact, case-sensitive path match, and the first match wins.
                if ( folderNamespace.Path == path )
                {
                    _currentNamespace = folderNamespace;
                    found = true;
                    break;
                }
            }

            if ( !found )
            {
                // On failure _currentNamespace keeps its previous value.
                throw new FolderNotFoundException ( "Can't find the namespace" );
            }
        }

        private Tuple<SearchRequest, EmailRequest> ProcessRequestPostData( string requestPostData )
        {
            // Splitting on '\n' always gives at least one element, so lines[0] below exists even
            // for one-line input. Lines keep any '\r'.
            string[] lines = requestPostData.Split ( '\n' );
            SearchRequest searchRequest = SearchRequest.Invalid;
            EmailRequest emailRequest = EmailRequest.Invalid;

            string from = null;
            string[] to = null;
            string[] cc = null;
            string[] bcc = null;
            string subject = null;
            string body = null;

            int lineCount = lines.Length;
            int i = 0;
            // A search term is recognized only on the very first line. A "search:" line anywhere
            // else is ignored.
            Match m = RegexSearch.Match (lines [ i ]);
            if (m.Success) {
                searchRequest = new SearchRequest (m.Groups [ 2 ].ToString ().Trim ());
                i += 1;
            }

            // Scans every remaining line, body lines included, so a body line such as "to: x" is
            // taken as a header while that field is still unset. For each field the first matching
            // line wins, and later duplicates fall through and are ignored.
            while (i < lineCount)
            {
                string line = lines [ i ];
                i += 1;

                if (from == null ) {
                    m = RegexFrom.Match (line);
                    if (m.Success) {
                        from = m.Groups [ 2 ].ToString ().Trim ();
                        continue;
                    }
                }

                if (to == null) {
                    m = RegexTo.Match (line);
                    if (m.Success) {
                        // Recipients are split on ';' without trimming each part. "a@x; b@x" gives
                        // "a@x" and " b@x", and a trailing ';' adds an empty entry.
                        to = m.Groups [ 2 ].ToString ().Trim ().Split ( ';' );
                        continue;
                    }
                }

                if (cc == null) {
                    m = RegexCc.Match (line);
                    if (m.Success) {
                        cc = m.Groups [ 2 ].ToString ().Trim ().Split ( ';' );
                        continue;
                    }
                }

                if (bcc == null) {
                    m = RegexBcc.Match (line);
                    if (m.Success) {
                        bcc = m.Groups [ 2 ].ToString ().Trim ().Split ( ';' );
                        continue;
                    }
                }

                if (subject == null) {
                    m = RegexSubject.Match (line);
                    if (m.Success) {
                        subject = m.Groups [ 2 ].ToString ().Trim ();
                        continue;
                    }
                }
            }

            // The body comes from the original text after the first CRLF blank line, not from the
            // scanned lines.
            body = ExtractMailBody (requestPostData);
            // Built from whatever fields were found; any field without a matching line is passed
            // as null.
            emailRequest = new EmailRequest ( from, to, cc, bcc, subject, body );

            return Tuple.Create (searchRequest, emailRequest);
        }

        private Tuple<Time.TimeFrame, int, string, Exception> ExecuteSendEmailRequest( EmailRequest request )
        {
            string errorCode = null;
            Exception ex = null;
            Time.TimeFrame sendTime = Time.TimeFrame.Invalid;
            int messageSize = 0;

            // As in the other step helpers, exceptions are turned into error codes inside the
            // timed lambda, so the send time covers failed attempts too.
            sendTime = Context.HostContext.TimingProvider.TimeExecution ( () =>
              {
                  try
                  {
                      // Works in the first personal namespace, which must exist for the indexer to
                      // succeed.
                      IMailFolder personalNameSpace = _imapClient.GetFolder (_imapClient.PersonalNamespaces [ 0 ]);
                      IEnumerable<IMailFolder> subfolders = personalNameSpace.GetSubfolders ();
                      // First choice is any subfolder whose name is one of the common sent-folder
                      // names.
                      IMailFolder sentFolder = subfolders.FirstOrDefault( x => CommonSentFolderNames.Contains( x.Name) );

                      if (sentFolder == null)
                      {
                          // A configured name that is itself one of the common names was already
                          // ruled out by the lookup above, so only a custom name is searched for
                          // here.
                          if ( !CommonSentFolderNames.Contains ( Policy.SentFolder ) )
                          {
                              sentFolder = subfolders.FirstOrDefault ( folder => folder.Name == Policy.SentFolder );
                          }

                          if (sentFolder == null)
                          {
                              // Falls back to creating the configured folder. Creation is
                              // attempted even when the configured name is a common one that the
                              // server lacks.
                              sentFolder = personalNameSpace.Create (Policy.SentFolder, true);
                          }
                      }

                      MimeMessage message = request.ToMimeMessage ();
                      // Counts bytes of the serialized message as UTF-16, which is two bytes per
                      // character for basic characters: a 500-character message gives 1000. The
                      // size is set before the append, so a failed append still reports it.
                      messageSize = Encoding.Unicode.GetByteCount ( message.ToString() );
                      sentFolder.Append (message);
                  }
                  catch ( ServiceNotAuthenticatedException serviceNotAuthenticatedException )
                  {
                      ex = serviceNotAuthenticatedException;
                      errorCode = "cp-imap.results.error.authentication-failure";
                  }
                  catch ( FolderNotFoundException folderNotFoundException )
                  {
                      ex = folderNotFoundException;
                      errorCode = "cp-imap.results.error.mailbox-not-found";
                  }
                  catch ( NotSupportedException notSupportedException )
                  {
                      ex = notSupportedException;
                      errorCode = "cp-imap.results.error.operation-not-supported";
                  }
                  catch ( Exception exception )
                  {
                      ex = exception;
                      errorCode = "cp-imap.results.error.send-email-failure";
                  }
              } );

            return Tuple.Create (sendTime, messageSize, errorCode, ex);
        }

        private Tuple<Time.TimeFrame, Time.TimeFrame, string, Exception> ExecuteSearchRequest( SearchRequest request )
        {
            string errorCode = null;
            Exception ex = null;
            Time.TimeFrame searchTime = Time.TimeFrame.Invalid;
            Time.TimeFrame fetchTime = Time.TimeFrame.Invalid;

            IList<UniqueId> searchResultList = null;
            IMailFolder personal = null;
            IMailFolder firstFolder = null;

            searchTime = Context.HostContext.TimingProvider.TimeExecution ( () =>
              {
                  try
                  {
                      // Searches only the first subfolder of the first personal namespace, opened
                      // read-only so no flags are changed.
                      personal = _imapClient.GetFolder (_imapClient.PersonalNamespaces [ 0 ]);
                      // With no subfolders, firstFolder is null; the Open call then fails and the
                      // general handler reports search-failure.
                      firstFolder = personal.GetSubfolders().FirstOrDefault();
                      firstFolder.Open (FolderAccess.ReadOnly);
                      TextSearchQuery searchQuery = SearchQuery.SubjectContains (request.GetValue());
                      searchResultList = firstFolder.Search (searchQuery);
                      // The body is searched only when the subject search found nothing, and both
                      // searches use the same term.
                      if (searchResultList.Count == 0)
                      {
                          searchQuery = SearchQuery.BodyContains (request.GetValue());
                          searchResultList = firstFolder.Search (searchQuery);
                      }
                  }
                  catch ( ServiceNotAuthenticatedException serviceNotAuthenticatedException )
                  {
                      ex = serviceNotAuthenticatedException;
                      errorCode = "cp-imap.results.error.authentication-failure";
                  }
                  catch ( FolderNotFoundException folderNotFoundException )
                  {
                      ex = folderNotFoundException;
                      errorCode = "cp-imap.results.error.mailbox-not-found";
                  }
                  catch ( NotSupportedException notSupportedException )
                  {
                      ex = notSupportedException;
                      errorCode = "cp-imap.results.error.operation-not-supported";
                  }
                  catch ( Exception exception )
                  {
                      ex = exception;
                      errorCode = "cp-imap.results.error.search-failure";
                  }
              } );

            // The fetch runs outside the search timing and only when a match was found. It
            // downloads the first returned UID only.
            if (searchResultList != null && searchResultList.Count != 0)
            {
                Tuple<Time.TimeFrame, string, Exception> fetchSingleResult = DoFetchSingle (searchResultList [ 0 ], firstFolder);

                fetchTime = fetchSingleResult.Item1;
                // The fetch outcome replaces the search's error fields; this is correct because
                // reaching here means the search itself did not fail.
                errorCode = fetchSingleResult.Item2;
                ex = fetchSingleResult.Item3;
            }

            return Tuple.Create (searchTime, fetchTime, errorCode, ex);
        }

        private void DoSend( System.Collections.Generic.IEnumerable<InternetAddress> fromAddresses, System.Collections.Generic.IEnumerable<InternetAddress> toAddresses, string subject, string body )
        {
            // Uses the first subfolder, in server order, that has a common sent-folder name.
            // Unlike ExecuteSendEmailRequest, it neither looks up nor creates the policy folder.
            IMailFolder sentFolder = _imapClient.GetFolder (_imapClient.PersonalNamespaces [ 0 ])
                .GetSubfolders ()
                .FirstOrDefault(x => CommonSentFolderNames.Contains(x.Name));

            MimeMessage message = new MimeMessage ();
            message.From.AddRange (fromAddresses);
            message.To.AddRange (toAddresses);
            message.Subject = subject;
            // The body is always sent as a single plain-text part.
            message.Body = new TextPart (TextFormat.Plain) { Text = body };
            sentFolder.Append (message);
        }

        private void DoList()
        {
            Time.TimeFrame listTime = Context.TimingProvider.TimeExecution (() =>
            {
                // Lists only the subscribed folders of the namespace chosen by ChangeNameSpace.
                // Only the time is kept; the folder list is discarded.
                _imapClient.GetFolders (_currentNamespace, true);
            } );

            CurrentMetric.ListTiming = listTime;
        }

        private void DoSelect( string folderName )
        {
            // The measured time is discarded. Only the side effect on _currentMailFolder matters,
            // and the first exact name match wins.
            Context.TimingProvider.TimeExecution ( () =>
                                                   {
                                                       foreach ( IMailFolder mailFolder in _imapClient.GetFolders ( _currentNamespace ) )
                                                       {
                                                           if ( mailFolder.Name == folderName )
                                                           {
                                                               _currentMailFolder = mailFolder;
                                                               break;
                                                           }
                                                       }
                                                   } );
        }

        private void DoFetchList( IList<UniqueId> uids, IMailFolder folder )
        {
            //getting message
            Time.TimeFrame fetchTime = Context.TimingProvider.TimeExecution ( () =>
                                                                              {
                                                                                  // Downloads each message in order and keeps none of
                                                                                  // them. The time is the total for all UIDs, so an
                                                                                  // empty list records a near-zero fetch.
                                                                                  foreach ( UniqueId uid in uids )
                                                                                  {
                                                                                      _currentMailFolder.GetMessage ( uid );
                                                                                  }
                                                                              } );

            CurrentMetric.FetchTiming = fetchTime;
        }

        private Tuple<Time.TimeFrame, string, Exception> DoFetchSingle( UniqueId uid, IMailFolder folder )
        {
            Time.TimeFrame fetchTime = Time.TimeFrame.Invalid;
            string errorCode = null;
            Exception ex = null;

            fetchTime = Context.TimingProvider.TimeExecution (() =>
              {
                  //getting message
                  try
                  {
                      // The message is downloaded only to time the fetch; its content is
                      // discarded. Any failure maps to fetch-failure.
                      folder.GetMessage (uid);
                  }
                  catch (Exception exception)
                  {
                      errorCode = "cp-imap.results.error.fetch-failure";
                      ex = exception;
                  }
              });

            return Tuple.Create (fetchTime, errorCode, ex);
        }

        private string ConvertExceptionToErrorCode( Exception ex)
        {
            string errorCode = null;

            // A null exception means success and yields a null code, which DoGet treats as "carry
            // on".
            if (ex == null)
            {
                return errorCode;
            }

            Log.Debug (string.Format ("{0}: {1}.{2} - {3}", MonitorName, nameof(MonitorTestSession), nameof(ConvertExceptionToErrorCode), ex));

            // The branches are checked in order, so the first matching type decides the code: DNS,
            // then argument problems, then transport faults, then protocol or authentication
            // failures.
            if (ex is DnsException)
            {
                errorCode = "cp-imap.results.error.dns-resolution-failure";
            }
            else if ((ex is ArgumentException) || (ex is ArgumentNullException) || (ex is ArgumentOutOfRangeException))
            {
                errorCode = "cp-imap.results.error.invalid-host-name";
            }
            else if ((ex is InvalidCastException) || (ex is SocketException) || ex is IOException)
            {
                // SocketException
                errorCode = "cp-imap.results.error.connection-failure";
            }
            else if ((ex is ImapProtocolException) || (ex is AuthenticationException))
            {
                errorCode = "cp-imap.results.error.authentication-failure";
            }
            else
            {
                // Any exception type not listed above is reported as unknown-failure.
                errorCode = "cp-imap.results.error.unknown-failure";
            }

            return errorCode;
        }
    }
}
