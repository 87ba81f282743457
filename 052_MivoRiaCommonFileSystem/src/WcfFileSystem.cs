namespace MivoRia.Common.FileSystem
{
	using System;
	using System.IO;
	using System.ServiceModel;

	using MivoRia.Common.Core.IO;
	using MivoRia.Common.Core.Utility;
	using Interfaces = Common.Interfaces.Core;
	using Log = Common.Core.Log;

	/// <summary>
	/// Performs advanced service-based access to file system on a remote host. 
	/// This class provides APIs to copy files back-and-forth between the current 
	/// machine and a remote machine.
	/// </summary>
	public class WcfFileSystem : BaseFileSystem
	{
		/// <summary>
		/// Defines the default application-symbol for this class.
		/// </summary>
		public const string ClassName = "WcfFileSystem";

		private const string ApplicationCheckSecureConnection     = "FileSystemServiceSecureConnection";

		private IFileSystemService _proxy;
		private IFileSystemServiceStream _proxyStream; 
		private IContextChannel _channel;
		private IContextChannel _channelStream;

		/// <summary>
		/// Initializes a new instance of this class.
		/// </summary>
		/// <param name="machine">The remote host to be associated with this instance.</param>
		public WcfFileSystem(MachineInfo machine) : this(machine, null)
		{
		}

		private object _lockObject = new object();


		/// <summary>
		/// Initializes a new instance of this class.
		/// </summary>
		/// <param name="machine">The remote host to be associated with this instance.</param>
		/// <param name="parameters">The parameters that will be copied from for this currently 
		///   instance being constructed.</param>
		public WcfFileSystem(MachineInfo machine, FileCopyParameters parameters) : base(machine, parameters)
		{
			// Only this constructor marks the machine as using WCF; the copy constructor leaves
			// its state as it is.
			machine.ConnectionState = FileSystemConnectionState.Wcf;
		}
		/// <summary>
		/// Initializes a new instance of this class.
		/// </summary>
		/// <param name="copyFrom">The specified instance from which to copy parameters.</param>
		public WcfFileSystem(WcfFileSystem copyFrom) : base(copyFrom)
		{
		}
		/// <summary>
		/// A copy is skipped only when the local file exists with the same length and the same UTC
		/// last-write time as the remote one; this relies on the timestamps being copied onto the
		/// local file after each download.
		/// </summary>
		private static bool IsFileSkipable(ReadFileChunkResponse response, string filePathLocal)
		{
			var fileInfo = new FileInfo(filePathLocal);
			var skip = fileInfo.Exists 
				&& fileInfo.Length        == response.TotalFileSize
				&& fileInfo.LastWriteTimeUtc == response.LastWriteTimeUtc;
			return skip;
		}
		private static bool IsFileSkipable(DownloadFileResponse response, string filePathLocal)
		{
			var fileInfo = new FileInfo(filePathLocal);
			var skip = fileInfo.Exists 
				&& fileInfo.Length           == response.TotalFileSize
				&& fileInfo.LastWriteTimeUtc == response.LastWriteTimeUtc;
			return skip;
		}
		/// <summary>
		/// Safely closes the specified connection (channel).
		/// </summary>
		/// <param name="channel">The channel to be closed.</param>
		private static void CloseContextChannel(IContextChannel channel)
		{
			if (channel != null)
			{
				// A faulted WCF channel cannot be closed gracefully and Close would throw, so it
				// is aborted instead.
				if (channel.State != CommunicationState.Faulted)
				{
					channel.Close();
				}
				else
				{
					channel.Abort();
				}
			}
		}
		/// <summary>
		/// Creates a new instance copied from the currently associated one.
		/// </summary>
		/// <returns>The newly created clone.</returns>
		public override object Clone()
		{
			// The copy constructor does not copy the proxy fields, so a clone starts with no open
			// channel and opens its own.
			var clone = new WcfFileSystem(this);
			return clone;
		}
		/// <summary>
		/// Attempts to open a connection (channel) from this instance to the specified remote machine.
		/// </summary>
		/// <param name="useStream">Whether or not to use streaming.</param>
		public void OpenConnection(bool useStream)
		{
			// Opening and closing are serialised per instance, so concurrent callers sharing one
			// instance do not build two channels for the same mode.
			lock (_lockObject)
			{
				// && binds tighter than ||, so this reads (non-stream and _channel set) or (stream
				// and _channelStream set); each mode reuses its own open channel and the two never
				// share one.
				if (!useStream && (_channel != null) || (useStream && (_channelStream != null)))
				{
					return;
				}
				var timeoutOpenClose = new TimeSpan(0, 0, WcfFileSystemService.TimeoutSecOpenClose);
				var timeoutChannel   = new TimeSpan(0, 0, useStream
					? WcfFileSystemService.TimeoutSecChannelStreaming
					: WcfFileSystemService.TimeoutSecChannel
					);
				var machineName = this.MachineName;
				// SetupProxyChannel stores the proxy and channel in the fields before Open runs,
				// so every failure path below must clear them again; otherwise the early return
				// above would keep handing out a channel that never opened.
				IContextChannel channel = SetupProxyChannel(useStream, machineName, false);
				try
				{
					channel.OperationTimeout = timeoutChannel;
					channel.Open(timeoutOpenClose);

					if (WcfFileSystemService.AllowSecure && WcfFileSystemService.UseSecureFailover)
					{
						WcfFileSystemService.ApplicationCheck?.Add(ApplicationCheckSecureConnection, machineName, true);
					}
				}
				catch (Exception exc)
				{
					/* Attempt re-opening connection in non-secure mode */
					if (!useStream && WcfFileSystemService.AllowSecure && WcfFileSystemService.UseSecureFailover)
					{
						Log?.Warn($"{ClassName}.{nameof(OpenConnection)} - Retry using non-secure connection to \"{machineName}\" ({exc.GetType().Name} - {exc.Message.Trim()})");

						try
						{
							channel = SetupProxyChannel(false, machineName, true);
							channel.OperationTimeout = timeoutChannel;
							channel.Open(timeoutOpenClose);
						}
						catch
						{
							// The fallback only happens for non-streaming, so the non-streaming
							// fields are the ones cleared.
							AbortChannel(channel, false);
							throw;
						}

						// The entry for this machine records whether the secure open worked (true
						// above) or the non-secure fallback was needed (false).
						WcfFileSystemService.ApplicationCheck?.Add(ApplicationCheckSecureConnection, machineName, false);
					}
					else
					{
						AbortChannel(channel, useStream);
						throw;
					}
				}
			}
		}
		private void AbortChannel(IContextChannel channel, bool useStream)
		{
			channel?.Abort();
			if (useStream)
			{
				_channelStream = null;
				_proxyStream   = null;
			}
			else
			{
				_channel = null;
				_proxy   = null;
			}
		}
		private IContextChannel SetupProxyChannel(bool useStream, string machineName, bool forceNonSecure)
		{
			if (!useStream)
			{
				_proxy   = WcfFileSystemService.CreateServiceProxy(machineName, forceNonSecure);
				_channel = (IContextChannel)_proxy;
				return _channel;
			}
			else
			{
				_proxyStream   = WcfFileSystemService.CreateServiceProxyStream(machineName);
				_channelStream = (IContextChannel)_proxyStream;
				return _channelStream;
			}
		}
		/// <summary>
		/// Closes the currently active connection.
		/// </summary>
		public override void CloseConnection()
		{
			lock (this._lockObject)
			{
				if (_proxy != null)
				{
					try
					{
						CloseContextChannel(_channel);
					}
					catch (Exception exc)
					{
						Log?.Warn("WcfFileSystem.CloseConnection - {0} - stream=n, msg=\"{1}\"", exc.GetType().Name, exc.Message);
					}
					finally
					{
						_channel = null;
						_proxy = null;
					}
				}

				if (_proxyStream != null)
				{
					try
					{
						CloseContextChannel(_channelStream);
					}
					catch (Exception exc)
					{
						Log?.Warn("WcfFileSystem.CloseConnection - {0} - stream=y, msg=\"{1}\"", exc.GetType().Name, exc.Message);
					}
					finally
					{
						_channelStream = null;
						_proxyStream = null;
					}
				}
			}
		}
		/// <summary>
		/// Retrieves a list of files from the remote machine matching the parameters given.
		/// </summary>
		/// <param name="request">The request object containing the parameters with which
		///   to base the file search from.</param>
		/// <returns>The returned response.</returns>
		public override FileSearchResponse GetFiles(FileSearchRequest request)
		{
			FileSearchResponse response = null;
			try
			{
				// A failure to open becomes an error response, and ValidateResponse may then close
				// the connection and record the failure.
				OpenConnection(false);
				response = _proxy.GetFiles(request);
			}
			catch (Exception exc)
			{
				response = new FileSearchResponse(exc, FileSystemConnectionState.Wcf);
			}
			ValidateResponse(response);
			return response;
		}
		/// <summary>
		/// Executes an application or script remotely.
		/// </summary>
		/// <param name="request">The request object containing the parameters with which
		///   to execute the application.</param>
		/// <returns>The returned response.</returns>
		public override ExecCommandResponse ExecCommand(ExecCommandRequest request)
		{
			ExecCommandResponse response = null;
			try
			{
				OpenConnection(false);
				response = _proxy.ExecCommand(request);
			}
			catch (Exception exc)
			{
				response = new ExecCommandResponse(exc, FileSystemConnectionState.Wcf);
			}
			return response;
		}
		/// <summary>
		/// Copies the specified local-file to the remote location specified.
		/// </summary>
		/// <param name="filePathLocal">The local-file path to copy to the remote location.</param>
		/// <param name="filePathRemote">The destination file on the central-task-manager machine.</param>
		/// <returns>An instance of a <seealso cref="FileResponse"/> containing the result of the call.</returns>
		public override FileResponse CopyToRemote(string filePathLocal, string filePathRemote)
		{
			var response              = new FileResponse(FileSystemConnectionState.Wcf);
			var useStream             = UseStream;
			var allowedToContinue     = true;
			FileInfo fileInfo         = null;
			FileStream fileStreamSrc  = null;
			Log.LoggerTimer logTimer  = null;
			long byteCount            = 0L;
			// A null logger turns off the timer output below, which checks for it.
			var logger                = SuppressLog ? null /* As opposed to Log.SilentLogger */ : base.Log;


			try
			{
				if (filePathLocal == null)
				{
					throw new ArgumentNullException("filePathLocal");
				}

				fileInfo = new FileInfo(filePathLocal);
				if (!fileInfo.Exists)
				{
					throw new FileNotFoundException("Local file-path not found.", filePathLocal);
				}

				if (filePathRemote == null)
				{
					filePathRemote = filePathLocal;
				}

				/* Check whether the source and destination file-paths are different, with respect --
				 *  this will also handle the actual CopyTo if the source/dest are local. 
				 */
				if (LocalCopyCheck(filePathLocal, filePathRemote, ref allowedToContinue))
				{
					if (allowedToContinue)
					{
						fileInfo = new FileInfo(filePathRemote);
						response.ByteCount = fileInfo.Length;
					}
					else
					{
						response.Skipped = true;
					}
					return response;
				}

				/* Write-chunk request object setup */
				var preventBytesInFirstChunk = this.PreventBytesInFirstChunk; /* acceptable tradeoff for few extra network roundtrips in order to prevent negotiation (server returning the total-length, etc.) */
				var useCheckSum              = this.UseCheckSum;  
				var useCompression           = this.UseCompression;   /* Compress each chunk, not the entire file */
				var useTempExtension         = this.UseTempExtension; 
				var fileBuffer               = (byte[])null;
				var fileBufferTrimmed        = (byte[])null;
				// The attempt number is one-based and is used only in the log text.
				int attemptCounter           = this.AttemptCount + 1;
				int bytesRead                = 0;
				int maxChunkSize             = this.MaxChunkSize;
				int maxChunkSizeFixed        = maxChunkSize;
				long filePosStart            = this.FilePositionStart;
				var byteCountLocal           = fileInfo.Length; /* size of the local-file being copied to the remote */
				// Bytes still to send: a 10,000-byte file resumed at position 4,096 leaves 5,904.
				var filePosLast              = byteCountLocal - filePosStart;
				var machineName              = MachineName;

				var wcfRequest               = new WriteFileChunkRequest(filePathRemote, byteCountLocal, filePosStart);
				WriteFileChunkResponse wcfResponse = null;

				logTimer = new Log.LoggerTimer(
					  logger, 
					  string.Format(System.Globalization.CultureInfo.InvariantCulture, "(machine={0}, from=\"{1}\", to=\"{2}\", file-pos-start={3}, max-chunk-size={4}, attempt={5}, gz={6}, tmp={7}, stream={8})", 
						machineName,
						filePathLocal,
						String.Equals(filePathLocal, filePathRemote, StringComparison.OrdinalIgnoreCase) ? "(same)" : filePathRemote,        
						filePosStart, 
						maxChunkSizeFixed,
						attemptCounter,
						(useCompression ? 'y' : 'n'),	
						(useTempExtension ? 'y' : 'n'), 
						(useStream ? 'y' : 'n'))
					);

				// A zero remainder with a nonzero start means earlier attempts already sent
				// everything, so nothing is sent and the response is returned without Skipped set.
				if (filePosLast == 0 && 0L < filePosStart)
				{
					return response; /* File is already complete on remote agent, so nothing needs to be copied at this point. Same as copy operation Skipped condition. */
				}
				else if (0L > filePosLast)
				{
					throw new BaseFileSystemException(string.Format(System.Globalization.CultureInfo.InvariantCulture, "The file-position {0} on the local-file '{1}' is too big.", filePosStart, filePathLocal));
				}
				else if (filePosLast < maxChunkSizeFixed)
				{
					// The chunk buffer never exceeds what is left: 1,000 bytes remaining with a
					// 65,536-byte maximum gives a 1,000-byte buffer. An empty file starting at 0
					// gives 0, so no buffer is allocated and a single request with no bytes is
					// sent.
					maxChunkSizeFixed = (int)filePosLast;
					maxChunkSize = maxChunkSizeFixed;
				}

				OpenConnection(useStream);
				wcfRequest.IsCompressed    = useCompression;
				wcfRequest.UseCheckSum     = useCheckSum;
				wcfRequest.UseTempExtension= useTempExtension;
				wcfRequest.CreationTimeUtc = fileInfo.CreationTimeUtc;
				wcfRequest.LastWriteTimeUtc= fileInfo.LastWriteTimeUtc;

				fileStreamSrc = new FileStream(filePathLocal, FileMode.Open, FileAccess.Read, FileShare.ReadWrite, FileUtility.DefaultBufferSize);
				if (0L < filePosStart)
				{
					fileStreamSrc.Seek(filePosStart, SeekOrigin.Begin);
				}

				fileBuffer        = (maxChunkSizeFixed > 0 ? new byte[maxChunkSizeFixed] : null);

				if (!useStream)
				{   
					/* Request object setup specific to no stream */

					while (true)
					{
						if (0L < filePosLast)
						{
							// While the flag is set the first request carries no bytes and is not
							// marked last; the flag is cleared once that reply arrives.
							if (!preventBytesInFirstChunk)
							{
								bytesRead = fileStreamSrc.Read(fileBuffer, 0, maxChunkSize);
								// A full read reuses the buffer as it is; only a short read needs
								// a copy trimmed to the exact length.
								if(bytesRead == fileBuffer.Length) /* This check prevents an extra copy (and thousands of iterations) since most file-parts aren't a multiple of the original array length */
								{
									fileBufferTrimmed = fileBuffer;
								}
								else
								{
									fileBufferTrimmed = new byte[bytesRead];
									Array.Copy(fileBuffer, fileBufferTrimmed, bytesRead);
								}		  
								if (useCompression)
								{
									fileBufferTrimmed = CompressionUtility.Compress(fileBufferTrimmed);
								}
							}
						}
						else
						{
							if (fileBufferTrimmed != null)
							{
								fileBufferTrimmed = null;
							}
						}
						// The chunk is the last one when the remaining bytes fit in it.
						if (!preventBytesInFirstChunk && filePosLast <= maxChunkSize)
						{
							wcfRequest.IsLastChunk = true;
						}

						wcfRequest.Bytes = fileBufferTrimmed;
						// For an empty file the buffer is null, so no checksum is computed.
						if (useCheckSum && fileBuffer != null)
						{
							wcfRequest.CheckSum = WcfFileSystemService.CalculateCheckSum(wcfRequest.Bytes);
						}
						wcfResponse = _proxy.Write(wcfRequest);

						if (!wcfResponse.IsOk)
						{
							response.SetException(wcfResponse);
							break;
						}
						if (wcfResponse.Skipped)
						{
							response.Skipped = true;
							break;
						}

						// Counts and positions are kept in uncompressed file bytes, not in the
						// length of the compressed payload sent. They advance only after the
						// service accepted the chunk, so a retry resumes after the last
						// acknowledged chunk.
						if (fileBufferTrimmed != null)
						{
							/* Subsequent chunk adjustments */
							byteCount   += (long)maxChunkSize;
							filePosLast -= (long)maxChunkSize;
							wcfRequest.FilePosition += maxChunkSize;
						}
						else if (preventBytesInFirstChunk)
						{
							preventBytesInFirstChunk = false;  /* First zero-length chunk is over - return to normal operation */
						}

						if (0L >= filePosLast)
						{
							break; /* Entire file has been transferred */
						}
						// The final chunk is shrunk to the exact remainder, so 1,000 bytes left
						// with a 4,096-byte chunk requests 1,000.
						if (filePosLast < maxChunkSize)
						{
							maxChunkSize = (int)filePosLast;
						}
					}
					
				}
				else
				{   
					/* Use one-way streaming. */
					
					var uploadFileRequest = new UploadFileRequest();
					uploadFileRequest.CreationTimeUtc   = fileInfo.CreationTimeUtc;
					uploadFileRequest.FilePosition      = filePosStart;
					uploadFileRequest.FullName          = filePathRemote;
					uploadFileRequest.LastWriteTimeUtc  = fileInfo.LastWriteTimeUtc;
					uploadFileRequest.UseTempExtension  = useTempExtension;
					uploadFileRequest.TotalFileSize     = fileInfo.Length;
					uploadFileRequest.Stream            = fileStreamSrc;
					var streamedResponse = _proxyStream.Upload(uploadFileRequest);
					if (streamedResponse.IsOk)
					{
						if (!streamedResponse.Skipped)
						{
							// For streaming, the transferred count is everything from filePosStart
							// to the end of the local file.
							byteCount = filePosLast;
						}
						else
						{
							response.Skipped = true;
						}
					}
					else
					{
						response.ExceptionMessage  = streamedResponse.ExceptionMessage;
						response.ExceptionTypeName = streamedResponse.ExceptionTypeName;
					}
					
				}  /* End of the else-condition, i.e., requiring non-streaming or
				    *  streaming implementation for copying file to remote
				    */

				fileStreamSrc.Close();
				fileStreamSrc = null;

				/* Post-success operations */
				if (response.IsOk)
				{
					if (this.DeleteSourceAfterCopyToRemote)
					{
						FileUtility.DeleteSafe(filePathLocal, logger, Interfaces.LoggerLevel.Warn);
					}
				}
			}
			catch (Exception exc)
			{
				response.SetException(exc);
			}
			finally
			{
				if (fileStreamSrc != null)
				{
					try
					{
						fileStreamSrc.Close();
					}
					catch
					{
						/* Do nothing */
					}
				}

				// Advancing FilePositionStart by the bytes actually transferred lets a following
				// call continue from there, even after a failure in the middle of the file.
				if (0L < byteCount)
				{
					response.ByteCount = byteCount;
					FilePositionStart += byteCount;  /* Different values when called from ChunkCopyToRemote rather than CopyToRemote */
				}

				if (logTimer != null && logger != null)
				{
					logTimer.Counter = byteCount;
					HandleResponseLoggerTimerSuffix(response, logTimer);
					logTimer.Stop();
				}
			}
			ValidateResponse(response);
			return response;
		}
		/// <summary>
		/// Copies the specified remote-file to the local-file specified.
		/// </summary>
		/// <param name="filePathLocal">The local-file path to copy the remote-file to.
		/// If none is specified will use the the remote-file path.</param>
		/// <param name="filePathRemote">The remote-file path to copy to the local-file from.</param>
		/// <returns>An instance of a <seealso cref="FileResponse"/> containing the result of the call.</returns>
		public override FileResponse CopyFromRemote(string filePathLocal, string filePathRemote)
		{
			var response              = new FileResponse(FileSystemConnectionState.Wcf);
			var useCheckSum           = this.UseCheckSum;
			var useStream             = this.UseStream;
			var allowedToContinue     = true;
			FileInfo fileInfoSrc      = null, fileInfoDest = null;
			FileStream fileStream     = null;
			Log.LoggerTimer logTimer  = null;
			long byteCount            = 0L;
			var logger                = SuppressLog ? null /* As opposed to Log.SilentLogger */ : base.Log;
			Stream streamDownloaded   = null;
			string filePathWrite      = null; /* Partial file download */


			try
			{
				if (filePathRemote == null)
				{
					throw new ArgumentNullException("filePathRemote");
				}

				if (filePathLocal == null)
				{
					filePathLocal = filePathRemote;
				}

				/* Check whether the source and destination file-paths are different, with respect -- 
				 * this will also handle the actual CopyTo if the source/dest are local. 
				 */
				if (LocalCopyCheck(filePathRemote, filePathLocal, ref allowedToContinue))
				{
					if (allowedToContinue)
					{
						fileInfoDest = new FileInfo(filePathLocal);
						response.ByteCount = fileInfoDest.Length;
					}
					else
					{
						response.Skipped = true;
					}
					return response;
				}

				/* Read-file-chunk request object setup */
				var preventBytesInFirstChunk = this.PreventBytesInFirstChunk; /* acceptable tradeoff for few extra network roundtrips in order to prevent negotiation (server returning the total-length, etc.) */
				var useCompression           = this.UseCompression;   /* Compress each chunk, not the entire file */
				var useTempExtension         = this.UseTempExtension; 
				var useShare                 = true;
				var isFirstRequest           = true;
				var fileBuffer               = (byte[])null;
				// The temp file is opened exclusively; when writing straight to the target, other
				// readers may open the partial file.
				var fileShare                = useTempExtension ? FileShare.None : FileShare.Read;
				int attemptCounter           = this.AttemptCount + 1;  /* Due to the fact that failures are checked after-the-fact */
				int bytesRead                = 0;
				int readLength               = this.MaxChunkSize;
				long filePosStart            = this.FilePositionStart;
				long fileSeekSizeOriginal    = 0L;
				ReadFileChunkRequest  wcfRequest  = null;
				ReadFileChunkResponse wcfResponse = null;
				DownloadFileRequest  wcfStreamedRequest  = null;
				DownloadFileResponse wcfStreamedResponse = null;
				var machineName              = MachineName;

				// For example "a.bin" is downloaded as "a.bin.tmp" and copied over "a.bin" only
				// after success.
				var filePathTemp = filePathLocal + ".tmp";
				filePathWrite = useTempExtension
					? filePathTemp
					: filePathLocal;

				fileInfoDest = new FileInfo(filePathWrite);
				logTimer = new Log.LoggerTimer(
					  logger, 
					  string.Format(System.Globalization.CultureInfo.InvariantCulture, "(machine={0}, from=\"{1}\", to=\"{2}\", file-pos-start={3}, max-chunk-size={4}, attempt={5}, gz={6}, tmp={7}, stream={8})", 
						machineName,
						filePathRemote,
						string.Equals(filePathRemote, filePathLocal, StringComparison.OrdinalIgnoreCase) ? "(same)" : filePathLocal,
						filePosStart,
						readLength, 
						attemptCounter,
						(useCompression ? 'y' : 'n'),	
						(useTempExtension ? 'y' : 'n'), 
						(useStream ? 'y' : 'n'))
					);

				// Resuming at a nonzero position needs the partial file from the earlier attempt;
				// it is opened and positioned below rather than recreated.
				if (0L < filePosStart && !fileInfoDest.Exists)
				{
					throw new FileNotFoundException("The local-file was not found.", filePathWrite);
				}

				if (this.NeedsCheckIfFilePresentWithTimestampWithinRange)
				{
					this.CheckIfFilePresentWithTimestampWithinRange(logger);
				}

				OpenConnection(useStream);

				// Without a temp extension the local file is not created here, because
				// FileMode.Create would truncate the very file that IsFileSkipable compares
				// against; it is created only after the first response shows the copy cannot be
				// skipped.
				if (filePosStart == 0)
				{
					if (!Directory.Exists(fileInfoDest.DirectoryName))
					{
						Directory.CreateDirectory(fileInfoDest.DirectoryName);
					}

					if (useTempExtension)
					{
						fileStream = new FileStream(filePathWrite, FileMode.Create, FileAccess.Write, fileShare, FileUtility.DefaultBufferSize);
					}
				}
				else
				{
					fileStream = new FileStream(filePathWrite, FileMode.Open, FileAccess.Write, fileShare, FileUtility.DefaultBufferSize);
					fileStream.Seek(filePosStart, SeekOrigin.Begin);
				}

				if (!useStream) 
				{  
					/* Setup for read chunk without streaming */
					wcfRequest = new ReadFileChunkRequest(filePathRemote, filePosStart, readLength, useCompression, useShare, useCheckSum);
					if (preventBytesInFirstChunk)
					{
						// A zero read length makes the first round trip return only metadata such
						// as TotalFileSize and timestamps; the configured length is restored after
						// that reply.
						wcfRequest.ReadLength = 0;
					}

				
					do
					{
						wcfResponse = _proxy.Read(wcfRequest);
						if (!wcfResponse.IsOk) 
						{
							response.SetException(wcfResponse);
							break;
						}

						if (useCheckSum)
						{
							wcfResponse.ValidateCheckSum();
						}

						/* Skip if identical
						 *  - only for the first chunk in the request-response sequence
						 */
						if (isFirstRequest)
						{
							// The comparison uses the final local path, not the temp path being
							// written.
							if (IsFileSkipable(wcfResponse, filePathLocal)) 
							{
								response.Skipped = true;
								break;
							}

							/* Grow file size if it is smaller (intermediate steps) */
							if (!useTempExtension && fileStream == null)
							{
								fileStream = new FileStream(filePathWrite, FileMode.Create, FileAccess.Write, fileShare, FileUtility.DefaultBufferSize);
							}
							if (!useTempExtension || fileInfoDest.Length < wcfResponse.TotalFileSize)
							{
								fileSeekSizeOriginal = fileStream.Position;
								fileStream.Seek(wcfResponse.TotalFileSize, SeekOrigin.Begin);
								fileStream.Seek(fileSeekSizeOriginal, SeekOrigin.Begin);
							}

							isFirstRequest = false;
						}

						if (0 < wcfResponse.BytesRead)
						{
							// The write position advances by the decompressed length, which is
							// what the remote file offset counts.
							fileBuffer = wcfResponse.GetBytesDecompressed();
							bytesRead  = fileBuffer.Length;
							fileStream.Write(fileBuffer, 0, bytesRead);
							byteCount  += bytesRead;

							/* Read next chunk.  */
							wcfRequest.FilePosition += bytesRead;
						}
						else if (preventBytesInFirstChunk)
						{
							/* First zero-length chunk is over - return to normal operation. */
							preventBytesInFirstChunk = false;
							wcfRequest.ReadLength = readLength;
						}
						
					} while (!wcfResponse.IsLastChunk);
				}
				else
				{   /* Get file using one-way streaming. When attempting to write to file using a write-chunk loop, we ran into problems with writing compressed files containing duplicate
				      * chunks (with the same compressed sequence for instance 0,512,512,1024...) and had to change to a Downloader->Uploader stream approach.
				      */

					/* Setup for read streaming */

					wcfStreamedRequest = new DownloadFileRequest();
					wcfStreamedRequest.FilePositionStart = filePosStart;
					wcfStreamedRequest.FullName = filePathRemote;
					
					wcfStreamedResponse = _proxyStream.Download(wcfStreamedRequest);
					if (wcfStreamedResponse.IsOk) 
					{
						/* Skip if identical */
						if (!IsFileSkipable(wcfStreamedResponse, filePathLocal)) 
						{
							/* Grow file size if it is smaller (intermediate steps) */
							if (!useTempExtension && fileStream == null)
							{
								fileStream = new FileStream(filePathWrite, FileMode.Create, FileAccess.Write, fileShare, FileUtility.DefaultBufferSize);
							}
							if (!useTempExtension || fileInfoDest.Length < wcfStreamedResponse.TotalFileSize)
							{
								fileSeekSizeOriginal = fileStream.Position;
								fileStream.Seek(wcfStreamedResponse.TotalFileSize, SeekOrigin.Begin);
								fileStream.Seek(fileSeekSizeOriginal, SeekOrigin.Begin);
							}

							streamDownloaded = wcfStreamedResponse.Stream;
							// Each read into the buffer is at most one configured chunk, whatever
							// the size of the remote file.
							fileBuffer = new byte[readLength];  /* Note: Does not account for preventBytesInFirstChunk. */

							while(true)
							{
								bytesRead = streamDownloaded.Read(fileBuffer, 0, readLength); /* Copy into file */
								if (0 >= bytesRead)
								{
									break;
								}
								fileStream.Write(fileBuffer, 0, bytesRead);
								byteCount += bytesRead;
							}
							streamDownloaded.Close();
							streamDownloaded = null;
						}
						else
						{
							// The stream is kept so that the finally block closes it even though
							// nothing is read from it.
							streamDownloaded = wcfStreamedResponse.Stream;
							response.Skipped = true;
						}
					}
					else
					{
						response.SetException(wcfStreamedResponse); 
					}
				}  /* End of else-condition - requiring non-streaming or streaming implementation for copying file from remote*/

				if (response.IsOk)
				{
					if (fileStream != null)
					{
						fileStream.Close();
						fileStream = null;
					}

					if (!response.Skipped)
					{
						if (useTempExtension)
						{
							// The copy overwrites the final file and throws on failure, which the
							// catch turns into an error response.
							FileUtility.Copy(filePathTemp, filePathLocal, useOverwrite: true, useThrow: true);
						}

						fileInfoSrc = new FileInfo(filePathLocal);
						if (fileInfoSrc.Exists) {
							if (wcfResponse != null)
							{
								// Copying the remote timestamps onto the local file lets
								// IsFileSkipable recognise it as identical on the next download.
								UpdateFileInfoTimestamps(fileInfoSrc, wcfResponse.CreationTimeUtc, wcfResponse.LastWriteTimeUtc);
							}
							else if (wcfStreamedResponse != null)
							{
								UpdateFileInfoTimestamps(fileInfoSrc, wcfStreamedResponse.CreationTimeUtc, wcfStreamedResponse.LastWriteTimeUtc);
							}
						}
					}
					else if (useTempExtension)
					{
						// A skipped download leaves an empty temp file behind, so it is removed.
						FileUtility.DeleteSafe(filePathWrite, null, Interfaces.LoggerLevel.Warn);
					}
				}
			}
			catch (Exception exc)
			{
				response.SetException(exc);
			}
			finally
			{
				if (streamDownloaded != null)
				{
					try
					{
						streamDownloaded.Close();
					}
					catch
					{
						/* Do nothing */
					}
				}
				// The stream is still open here only when the copy failed or threw, since the
				// success path closes it and sets it to null.
				if (fileStream != null)
				{
					try
					{
						fileStream.Close();
					}
					catch
					{
						/* Do nothing */
					}
					// Without a temp extension filePathWrite is the target file itself, so the
					// partly written target is deleted too.
					if (filePathWrite != null)
					{
						FileUtility.DeleteSafe(filePathWrite, null, Interfaces.LoggerLevel.Warn);
						/* The local file is gone, so a retry starts from the beginning. */
						byteCount = 0L;
						FilePositionStart = 0L;
					}
				}

				// After the reset above, byteCount is zero and FilePositionStart stays at the
				// beginning.
				if (0L < byteCount)
				{
					response.ByteCount = byteCount;
					FilePositionStart += byteCount;
				}

				if (logTimer != null && logger != null)
				{
					logTimer.Counter = byteCount;
					HandleResponseLoggerTimerSuffix(response, logTimer);
					logTimer.Stop();
				}
			}
			ValidateResponse(response);
			return response;
		}
		/// <summary>
		/// Copies a chunk of bytes from the remote-file path to the remote buffer.
		/// </summary>
		/// <returns>An instance of a <seealso cref="ReadFileChunkResponse"/> containing the result of the call.</returns>
		public override ReadFileChunkResponse ReadFromRemote()
		{
			var response          = new ReadFileChunkResponse(FileSystemConnectionState.Wcf);
			var useCompression    = this.UseCompression;
			var attemptCounter    = AttemptCount + 1;
			var maxChunkSize      = this.MaxChunkSize;
			var logger            = SuppressLog ? null /* As opposed to Log.SilentLogger */ : base.Log;
			var filePosStart      = this.FilePositionStart;
			var filePathRemote    = FilePathRemote;
			var machineName       = this.MachineName;

			var wcfRequest        = new ReadFileChunkRequest(filePathRemote, filePosStart, maxChunkSize, useCompression: useCompression, useCheckSum: false);

			Log.LoggerTimer logTimer = null;


			try
			{
				if (filePathRemote == null)
				{
					throw new ArgumentException("No 'FilePathRemote' was specified.");
				}

				if (this.IsLocalRequest)
				{
					// Requests for the local machine go through NetBiosFileSystem instead of the
					// service.
					return new NetBiosFileSystem(this.Machine, this.Parameters).ReadFromRemote();
				}

				logTimer = new Log.LoggerTimer(
					  logger, 
					  string.Format(System.Globalization.CultureInfo.InvariantCulture, "(machine={0}, from=\"{1}\", file-pos-start={2}, max-chunk-size={3}, attempt={4}, gz={5})", 
						machineName,
						filePathRemote,
						filePosStart, 
						maxChunkSize, 
						attemptCounter, 
						(useCompression ? 'y':'n')),
					  Interfaces.LoggerLevel.Info);

				if (this.NeedsCheckIfFilePresentWithTimestampWithinRange)
				{
					this.CheckIfFilePresentWithTimestampWithinRange(logger);
				}

				OpenConnection(false);
				response = _proxy.Read(wcfRequest);
				if (wcfRequest.UseCheckSum)
				{
					response.ValidateCheckSum();
				}
			}
			catch (Exception exc)
			{
				response.SetException(exc);
			}
			finally
			{
				if (logTimer != null && logger != null)
				{
					logTimer.Counter = (long)response.BytesRead;
					HandleResponseLoggerTimerSuffix(response, logTimer);
					logTimer.Stop();
				}
			}
			ValidateResponse(response);
			return response;
		}
		/// <summary>
		/// Copies the whole file using Microsoft ONE WAY streaming.
		/// </summary>
		/// <returns>An instance of a <seealso cref="DownloadFileResponse"/> containing the result of the call.</returns>
		public override DownloadFileResponse DownloadFromRemote()
		{
			var response              = new DownloadFileResponse(FileSystemConnectionState.Wcf);
			var attemptCounter        = AttemptCount + 1;
			var logger                = SuppressLog ? null /* As opposed to Log.SilentLogger */ : base.Log;
			var filePosStart          = this.FilePositionStart;
			var filePathRemote        = this.FilePathRemote;
			var machineName           = this.MachineName;
			Log.LoggerTimer logTimer  = null;

			/* Prepare request object */
			var wcfRequest            = new DownloadFileRequest(filePathRemote, filePosStart);

			try
			{
				if (filePathRemote == null) throw new ArgumentException("No 'FilePathRemote' was specified.");

				if (this.IsLocalRequest)
				{
					// Requests for the local machine go through NetBiosFileSystem instead of the
					// service.
					return new NetBiosFileSystem(this.Machine, this.Parameters).DownloadFromRemote();
				}

				logTimer = new MivoRia.Common.Core.Log.LoggerTimer(  
					logger,       
					string.Format(System.Globalization.CultureInfo.InvariantCulture, "(machine={0}, from=\"{1}\", file-pos-start={2}, attempt={3})", 
						machineName,
						filePathRemote, 
						filePosStart, 
						attemptCounter),
					  Interfaces.LoggerLevel.Info);

				if (this.NeedsCheckIfFilePresentWithTimestampWithinRange)
				{
					this.CheckIfFilePresentWithTimestampWithinRange(logger);
				}

				OpenConnection(true);
				response = _proxyStream.Download(wcfRequest);
			}
			catch (Exception exc)
			{
				response.SetException(exc);
			}
			finally
			{
				if (logTimer != null && logger != null)
				{
					HandleResponseLoggerTimerSuffix(response, logTimer);
					logTimer.Stop();
				}
			}
			ValidateResponse(response);
			return response;
		}
		/// <summary>
		/// Validates the response containing information about the last call.
		/// </summary>
		/// <param name="response">The response object from the last call.</param>
		protected override void ValidateResponse(BaseResponse response)
		{
			/* The call fail if there is a problem with the connection or the methods on the
			 * service.  But only check for connection issues, because the service will take care
			 * of checking application specific issues. 
			 */
			response.ConnectionState = FileSystemConnectionState.Wcf;
			// ConnectionState is set before this return, so successful responses are also marked
			// as WCF.
			if (response.IsOk) return;

			var exceptionTypeName = response.ExceptionTypeName;
			// Only these short type names mark a broken connection; any other failure leaves the
			// connection open for the next call.
			if (exceptionTypeName == "CommunicationException"
			 || exceptionTypeName == "EndpointNotFoundException"
			 || exceptionTypeName == "InvalidDataException"
			 || exceptionTypeName == "TimeoutException"
			)
			{
				/* Close the connection and sub-successive calls will attempt to re-open 
				 * the connection.
				 */
				CloseConnection();
				/* Record the fail-time, switch to NetBios and/or check again later on, depending on 
				 * caching parameters.
				 */
				Machine.UpdateConnectionFailureWcf();
			}
		}
	}
}
