/*
 * Reads and writes files on another machine by turning a local-style path into a UNC path on that
 * machine and then using ordinary .NET file streams on it. Each file operation builds its result
 * in a response object, catches any exception into that response and passes it through
 * ValidateResponse. ValidateResponse stamps the NetBios connection state and records a connection
 * failure on a SecurityException. The two copy methods move bytes in chunks of at most
 * MaxChunkSize, starting at FilePositionStart. They then add the bytes copied onto
 * FilePositionStart, so a repeated call after a partial copy continues where the last one stopped.
 * ReadFromRemote returns a single chunk, and DownloadFromRemote hands back an open stream.
 */
using System;
using System.Globalization;
using System.IO;

using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Log;
using MivoRia.Common.Interfaces.Core;

namespace MivoRia.Common.FileSystem
{
	/// <summary></summary>
	public class NetBiosFileSystem : BaseFileSystem
	{
		/// <summary></summary>
		public new const string ClassName = "NetBiosFileSystem";

		/// <summary></summary>
		public override bool UseCompression
		{
			// The getter always reports false, whatever was assigned.
			get
			{
				return false;
			}
			// Only a true value reaches the base property, and it is written there as false;
			// assigning false leaves the base untouched.
			set
			{
				if (value)
				{
					base.UseCompression = false;
				}
			}
		}

		/// <summary></summary>
		/// <param name="machine"></param>
		public NetBiosFileSystem(MachineInfo machine)
			:
			this(machine, null)
		{ }
		/// <summary></summary>
		/// <param name="machine"></param>
		/// <param name="parameters"></param>
		public NetBiosFileSystem(MachineInfo machine, FileCopyParameters parameters)
			:
			base(machine, parameters)
		{
			// Sets the connection state on the given machine object as soon as this file system is
			// constructed.
			machine.ConnectionState = FileSystemConnectionState.NetBios;
		}

		/// <summary></summary>
		/// <param name="machineName"></param>
		/// <param name="filePath"></param>
		/// <returns></returns>
		public static string GetNetBiosFullPathName(string machineName, string filePath)
		{
			// Both arguments must be non-empty; an empty string throws the same
			// ArgumentNullException as null.
			if (string.IsNullOrEmpty(machineName))
			{
				throw new ArgumentNullException(nameof(machineName));
			}
			if (string.IsNullOrEmpty(filePath))
			{
				throw new ArgumentNullException(nameof(filePath));
			}
			// Paths of one character skip the drive test and take the share form below, so
			// "logs\x.txt" on machine "srv" becomes \\srv\logs\x.txt.
			if (1 < filePath.Length)
			{
				// A colon as the second character marks a drive path, which maps to that drive's
				// dollar share: machine "srv" with "C:\data\a.txt" gives \\srv\C$\data\a.txt, and
				// a bare "C:" gives \\srv\C$.
				if (filePath[1].Equals(':'))
				{
					// For a Volume: \\server\c$\something
					return string.Format(CultureInfo.InvariantCulture, @"\\{0}\{1}${2}", machineName, filePath[0], 2 < filePath.Length ? filePath.Substring(2) : string.Empty);
				}
			}
			// For a syare: \\stuff\where
			return string.Format(CultureInfo.InvariantCulture, @"\\{0}\{1}", machineName, filePath);
		}

		/// <summary></summary>
		/// <param name="request"></param>
		/// <returns></returns>
		public override FileSearchResponse GetFiles(FileSearchRequest request)
		{
			FileSearchResponse response = null;
			string searchDirectory = null;
			try
			{
				// The null check sits inside the try, so a missing request comes back as a failed
				// response rather than a thrown exception.
				if (null == request)
				{
					throw new ArgumentNullException(nameof(request));
				}
				// The search runs directly against the UNC directory built from request.Path.
				searchDirectory = GetNetBiosFullPathName(MachineName, request.Path);
				response = FileSystemUtility.SearchDirectory(searchDirectory, request);
			}
			catch (Exception ex)
			{
				// Any failure, including an empty path rejected by the path builder, becomes a
				// response that carries the exception.
				response = new FileSearchResponse(ex, FileSystemConnectionState.NetBios);
			}
			ValidateResponse(response);
			return response;
		}

		/// <summary>
		/// Copies a local-file to the remote filesystem.
		/// </summary>
		/// <param name="filePathLocal"></param>
		/// <param name="filePathRemote"></param>
		/// <returns></returns>
		public override FileResponse CopyToRemote(string filePathLocal, string filePathRemote)
		{
			// The response is filled in by the steps below; exceptions are recorded on it instead
			// of escaping, and the finally block adds the byte count.
			FileResponse response = new FileResponse(FileSystemConnectionState.NetBios);
			bool copyRemote = true;
			bool useTempExtension = UseTempExtension;
			byte[] buffer = null;
			// While writing a .tmp file, the write stream denies all sharing, so other opens fail
			// until it is closed; writing straight to the final name still lets others read.
			FileShare fileShareModeRemote = useTempExtension ? FileShare.None : FileShare.Read;
			FileInfo fileInfoLocal = null, fileInfoRemote = null;
			FileStream fileStreamLocal = null, fileStreamRemote = null;
			int bytesRead = 0;
			// One-based attempt number, used only in the log text.
			int attempt = AttemptCount + 1;
			int chunkSizeOrig = MaxChunkSize;
			int chunkSize = chunkSizeOrig;
			long positionStart = FilePositionStart;
			long bytesRemaining = 0;
			string machineName = MachineName;
			string filePathRemoteWithDrive = null;
			string filePathRemoteWithDriveTemp = null;
			string filePathRemoteWithDriveWrite = null;
			// A null logger also switches off the timer bookkeeping in the finally block.
			ILogger log = SuppressLog ? null : Log;
			LoggerTimer timer = null;
			long bytesTotal = 0;
			try
			{
				if (null == filePathLocal)
				{
					throw new ArgumentNullException(nameof(filePathLocal));
				}

				// Local
				fileInfoLocal = new FileInfo(filePathLocal);
				if (!fileInfoLocal.Exists)
				{
					throw new FileNotFoundException("Local file-path not found.", filePathLocal);
				}
				// Remote
				if (null == filePathRemote)
				{
					// Without a remote path, the same path is used on both sides.
					filePathRemote = filePathLocal;
				}

				#region Check timestamps & compression: for the local-to-local case.
				// When LocalCopyCheck handles the pair itself, it returns true. copyRemote then
				// says whether the destination's length becomes the byte count or the copy counts
				// as skipped; either way nothing is streamed here.
				if (LocalCopyCheck(filePathLocal, filePathRemote, ref copyRemote))
				{
					if (copyRemote)
					{
						// Remote.
						fileInfoRemote = new FileInfo(filePathRemote);
						response.ByteCount = fileInfoRemote.Length;
					}
					else
					{
						response.Skipped = true;
					}
					return response;
				}
				#endregion Check timestamps & compression: for the local-to-local case.

				timer = new LoggerTimer(log, string.Format(CultureInfo.InvariantCulture, "(machine={0}, from=\"{1}\", to=\"{2}\", file-pos-start={3}, max-chunk-size={4}, attempt={5})", machineName, filePathLocal, string.Equals(filePathLocal, filePathRemote, StringComparison.Ordinal) ? "(same)" : filePathRemote, positionStart, chunkSize, attempt));
				// Bytes still to send from the resume point: a 1000-byte file with
				// FilePositionStart 400 leaves 600.
				bytesRemaining = fileInfoLocal.Length - positionStart;

				#region Check timestamps & compression
				filePathRemoteWithDrive = GetNetBiosFullPathName(machineName, filePathRemote);
				filePathRemoteWithDriveTemp = filePathRemoteWithDrive + ".tmp";
				// With UseTempExtension the bytes go to the path with .tmp appended, and the final
				// name is only written at the end.
				filePathRemoteWithDriveWrite = useTempExtension ? filePathRemoteWithDriveTemp : filePathRemoteWithDrive;
				fileInfoRemote = new FileInfo(filePathRemoteWithDriveWrite);
				// A resume with nothing left to send ends here, provided the write target exists
				// and no temp-to-final copy is pending.
				if (0 == bytesRemaining && fileInfoRemote.Exists && !useTempExtension)
				{
					// Nothing to do: we have all the bytes already.
					return response;
				}
				// A start past the end of the local file is an error, e.g. position 1200 on a
				// 1000-byte file gives -200.
				if (0 > bytesRemaining)
				{
					throw new BaseFileSystemException(string.Format(CultureInfo.InvariantCulture, "The file-position {0} on local-file '{1}' is too big.", positionStart, filePathLocal));
				}
				// Resuming writes into the existing target, so it must already be there.
				if (0 < positionStart && false == fileInfoRemote.Exists)
				{
					throw new FileNotFoundException("The remote-file was not found.", filePathRemoteWithDriveWrite);
				}
				// On a fresh copy the final remote file, not the .tmp file, is compared; equal
				// length and equal last-write time mark the copy as skipped.
				if (0 == positionStart)
				{
					FileInfo remoteFile = new FileInfo(filePathRemoteWithDrive);
					if (remoteFile.Exists &&
						fileInfoLocal.Length == remoteFile.Length &&
						fileInfoLocal.LastWriteTimeUtc == remoteFile.LastWriteTimeUtc)
					{
						response.Skipped = true;
						return response;
					}
				}
				#endregion Check timestamps & compression

				// The buffer is never larger than what is left. For example, 600 bytes remaining
				// with a 65536 MaxChunkSize gives a 600-byte chunk. Lowering chunkSizeOrig too
				// keeps the loop threshold in step.
				if (bytesRemaining < chunkSize)
				{
					chunkSize = (int)bytesRemaining;
					chunkSizeOrig = chunkSize;
				}
				#region Open the file-streams
				// The source is opened read-only with ReadWrite sharing, so other processes may
				// keep it open for writing.
				fileStreamLocal = new FileStream(
					filePathLocal,
					FileMode.Open,
					FileAccess.Read,
					FileShare.ReadWrite,
					FileUtility.DefaultBufferSize);
				// Only a resume seeks the source to the start position; only a fresh copy creates
				// the remote directory when it is missing.
				if (0 < positionStart)
				{
					fileStreamLocal.Seek(positionStart, SeekOrigin.Begin);
				}
				else if (false == Directory.Exists(fileInfoRemote.DirectoryName))
				{
					Directory.CreateDirectory(fileInfoRemote.DirectoryName);
				}
				// A fresh copy creates or truncates the write target, while a resume opens the
				// existing one.
				fileStreamRemote = new FileStream(
					filePathRemoteWithDriveWrite,
					0 == positionStart ? FileMode.Create : FileMode.Open,
					FileAccess.Write,
					fileShareModeRemote,
					FileUtility.DefaultBufferSize);
				if (fileInfoRemote.Length < fileInfoLocal.Length)
				{
					fileStreamRemote.Seek(fileInfoLocal.Length, SeekOrigin.Begin);
				}
				// The write position always ends at positionStart, so source and target offsets
				// match before the loop.
				fileStreamRemote.Seek(positionStart, SeekOrigin.Begin);
				#endregion Open the file-streams

				// chunkSize is zero only when nothing is left to send; then no buffer is allocated
				// and the target stays as opened.
				if (0 < chunkSize)
				{
					buffer = new byte[chunkSize];
					// Each read asks for up to chunkSize bytes and writes exactly what came back.
					// For 150000 bytes with chunk 65536, the reads are 65536, 65536 and then 18928
					// once the chunk is cut to the remainder.
					while (0 < (bytesRead = fileStreamLocal.Read(buffer, 0, chunkSize)))
					{
						fileStreamRemote.Write(buffer, 0, bytesRead);

						bytesTotal += bytesRead;
						bytesRemaining -= bytesRead;

						if (0 >= bytesRemaining)
						{
							break;
						}
						if (bytesRemaining < chunkSizeOrig)
						{
							chunkSize = (int)bytesRemaining;
						}
					}
				}

				// Both streams are closed before the temp copy, since the .tmp stream was opened
				// without sharing; nulling them stops the finally block from closing them again.
				fileStreamLocal.Close();
				fileStreamLocal = null;
				fileStreamRemote.Close();
				fileStreamRemote = null;
				if (useTempExtension)
				{
					// Existing remote-file will be overwritten.
					FileUtility.Copy(
						filePathRemoteWithDriveTemp,
						filePathRemoteWithDrive,
						true, true,
						null);
				}

				// The final remote path, not the .tmp file, is paired with the local file's info
				// for the timestamp update.
				fileInfoRemote = new FileInfo(filePathRemoteWithDrive);
				UpdateFileInfoTimestamps(fileInfoRemote, fileInfoLocal);

				// The source is removed only when every earlier step succeeded, because any
				// exception jumps straight to the catch.
				if (DeleteSourceAfterCopyToRemote)
				{
					FileUtility.DeleteSafe(filePathLocal, log);
				}
			}
			catch (Exception ex)
			{
				// Errors are stored on the response; bytes written before the failure are still
				// counted in finally.
				response.SetException(ex);
			}
			finally
			{
				if (null != fileStreamLocal)
				{
					try
					{
						fileStreamLocal.Close();
					}
					catch (Exception) { }
				}
				if (null != fileStreamRemote)
				{
					try
					{
						fileStreamRemote.Close();
					}
					catch (Exception) { }
				}
				// Early returns and failures pass through here too. After 131072 of 150000 bytes,
				// a retry starts at 131072 and opens the target with FileMode.Open.
				if (0 < bytesTotal)
				{
					response.ByteCount = bytesTotal;
					// Make sure any future actions are appended to the file rather than overwrite it.
					FilePositionStart += bytesTotal;
				}
				// The timer exists only once the early checks have passed, and it is stopped only
				// when logging is on.
				if (null != timer && null != log)
				{
					timer.Counter = bytesTotal;
					HandleResponseLoggerTimerSuffix(response, timer);
					timer.Stop();
				}
			}

			ValidateResponse(response);
			return response;
		}

		/// <summary>
		/// Copies a remote-file to the local filesystem.
		/// </summary>
		/// <param name="filePathLocal"></param>
		/// <param name="filePathRemote"></param>
		/// <returns></returns>
		public override FileResponse CopyFromRemote(string filePathLocal, string filePathRemote)
		{
			// Mirrors CopyToRemote with the roles swapped: the remote UNC file is the source, and
			// the local path or its .tmp twin is the target.
			FileResponse response = new FileResponse(FileSystemConnectionState.NetBios);
			bool copyRemote = true;
			bool useTempExtension = UseTempExtension;
			byte[] buffer = null;
			FileInfo fileInfoLocal = null, fileInfoRemote = null;
			FileShare fileShareModeRemote = useTempExtension ? FileShare.None : FileShare.Read;
			FileStream fileStreamLocal = null, fileStreamRemote = null;
			int attempt = AttemptCount + 1;
			int chunkSizeOrig = MaxChunkSize;
			int bytesRead = 0;
			int chunkSize = chunkSizeOrig;
			ILogger log = SuppressLog ? null : Log;
			LoggerTimer timer = null;
			long bytesRemaining = 0, bytesTotal = 0;
			long positionStart = FilePositionStart;
			string filePathRemoteWithDrive = null;
			string filePathLocalWrite = null, filePathLocalWriteTemp = null;
			string machineName = MachineName;

			try
			{
				// Here the remote path is required and the local path falls back to it.
				if (null == filePathRemote)
				{
					throw new ArgumentNullException(nameof(filePathRemote));
				}
				if (null == filePathLocal)
				{
					filePathLocal = filePathRemote;
				}

				#region Check timestamps & compression: for the local-to-local case.
				// The remote path is passed first, as the source, to the same local-copy check.
				if (LocalCopyCheck(filePathRemote, filePathLocal, ref copyRemote))
				{
					if (copyRemote)
					{
						// Local.
						fileInfoLocal = new FileInfo(filePathLocal);
						response.ByteCount = fileInfoLocal.Length;
					}
					else
					{
						response.Skipped = true;
					}
					return response;
				}
				#endregion Check timestamps & compression: for the local-to-local case.

				timer = new LoggerTimer(log, string.Format(CultureInfo.InvariantCulture, "(machine={0}, from=\"{1}\", to=\"{2}\", file-pos-start={3}, max-chunk-size={4}, attempt={5})", machineName, filePathRemote, string.Equals(filePathLocal, filePathRemote, StringComparison.Ordinal) ? "(same)" : filePathLocal, positionStart, chunkSize, attempt));

				filePathRemoteWithDrive = GetNetBiosFullPathName(machineName, filePathRemote);
				fileInfoRemote = new FileInfo(filePathRemoteWithDrive);
				// The remote source must exist before any range or size checks run.
				if (false == fileInfoRemote.Exists)
				{
					throw new FileNotFoundException("Remote file-path not found.", filePathRemoteWithDrive);
				}
				if (NeedsCheckIfFilePresentWithTimestampWithinRange)
				{
					CheckIfFilePresentWithTimestampWithinRange(log);
				}
				// Remaining bytes count from the remote file's length: 5000 bytes from position
				// 2000 leaves 3000.
				bytesRemaining = fileInfoRemote.Length - positionStart;

				#region Check timestamps & compression
				filePathLocalWriteTemp = filePathLocal + ".tmp";
				filePathLocalWrite = useTempExtension ? filePathLocalWriteTemp : filePathLocal;
				fileInfoLocal = new FileInfo(filePathLocalWrite);
				// Nothing left to read, an existing target and no pending temp copy end the call
				// without opening streams.
				if (0 == bytesRemaining && fileInfoLocal.Exists && !useTempExtension)
				{
					// Nothing to do: we have all the bytes already.
					return response;
				}
				if (0 > bytesRemaining)
				{
					throw new BaseFileSystemException(string.Format(CultureInfo.InvariantCulture, "The file-position {0} on the remote-file '{1}' is too big.", positionStart, filePathRemoteWithDrive));
				}
				// A resume appends into the existing local target, or its .tmp twin, so it must be
				// present.
				if (0 < positionStart && false == fileInfoLocal.Exists)
				{
					throw new FileNotFoundException("The local-file was not found.", filePathLocalWrite);
				}
				// A fresh download is skipped when the final local file already matches the remote
				// file's length and last-write time.
				if (0 == positionStart)
				{
					FileInfo localFile = new FileInfo(filePathLocal);
					if (localFile.Exists &&
						fileInfoRemote.Length == localFile.Length &&
						fileInfoRemote.LastWriteTimeUtc == localFile.LastWriteTimeUtc)
					{
						response.Skipped = true;
						return response;
					}
				}
				#endregion Check timestamps & compression

				// Same clamp as in CopyToRemote, fixing both the buffer size and the loop
				// threshold at the remaining count.
				if (bytesRemaining < chunkSize)
				{
					chunkSize = (int)bytesRemaining;
					chunkSizeOrig = chunkSize;
				}
				#region Open the file-streams
				fileStreamRemote = new FileStream(
					filePathRemoteWithDrive,
					FileMode.Open,
					FileAccess.Read,
					FileShare.ReadWrite,
					FileUtility.DefaultBufferSize);
				// Only a resume seeks the remote source; only a fresh download creates the local
				// directory.
				if (0 < positionStart)
				{
					fileStreamRemote.Seek(positionStart, SeekOrigin.Begin);
				}
				else if (false == Directory.Exists(fileInfoLocal.DirectoryName))
				{
					Directory.CreateDirectory(fileInfoLocal.DirectoryName);
				}
				// The local target gets the share mode chosen above: none while writing a .tmp
				// file, read otherwise.
				fileStreamLocal = new FileStream(
					filePathLocalWrite,
					0 == positionStart ? FileMode.Create : FileMode.Open,
					FileAccess.Write,
					fileShareModeRemote,
					FileUtility.DefaultBufferSize);
				if (fileInfoLocal.Length < fileInfoRemote.Length)
				{
					fileStreamLocal.Seek(fileInfoRemote.Length, SeekOrigin.Begin);
				}
				fileStreamLocal.Seek(positionStart, SeekOrigin.Begin);
				#endregion Open the file-streams

				if (0 < chunkSize)
				{
					buffer = new byte[chunkSize];
					// Same chunk loop as the upload, reading from the remote stream and writing to
					// the local one.
					while (0 < (bytesRead = fileStreamRemote.Read(buffer, 0, chunkSize)))
					{
						fileStreamLocal.Write(buffer, 0, bytesRead);

						bytesTotal += bytesRead;
						bytesRemaining -= bytesRead;

						if (0 >= bytesRemaining)
						{
							break;
						}
						if (bytesRemaining < chunkSizeOrig)
						{
							chunkSize = (int)bytesRemaining;
						}
					}
				}

				// Closing first releases the unshared .tmp file for the copy below; nulling stops
				// a second close in finally.
				fileStreamRemote.Close();
				fileStreamRemote = null;
				fileStreamLocal.Close();
				fileStreamLocal = null;
				if (useTempExtension)
				{
					// Existing local-file will be overwritten.
					FileUtility.Copy(
						filePathLocalWriteTemp,
						filePathLocal,
						true, true,
						null);
				}

				// The final local path, not the .tmp file, is paired with the remote file's info
				// for the timestamp update.
				fileInfoLocal = new FileInfo(filePathLocal);
				UpdateFileInfoTimestamps(fileInfoLocal, fileInfoRemote);
			}
			catch (Exception ex)
			{
				response.SetException(ex);
			}
			finally
			{
				if (null != fileStreamRemote)
				{
					try
					{
						fileStreamRemote.Close();
					}
					catch (Exception) { }
				}
				if (null != fileStreamLocal)
				{
					try
					{
						fileStreamLocal.Close();
					}
					catch (Exception) { }
				}
				// Bytes received before a failure still move FilePositionStart forward for the
				// next attempt.
				if (0 < bytesTotal)
				{
					response.ByteCount = bytesTotal;
					// Allow future actions to act appened on local-file rather than overwritting it.
					FilePositionStart += bytesTotal;
				}
				if (null != timer && null != log)
				{
					timer.Counter = bytesTotal;
					HandleResponseLoggerTimerSuffix(response, timer);
					timer.Stop();
				}
			}

			ValidateResponse(response);
			return response;
		}

		/// <summary>
		/// Reads a chunk from a remote file.
		/// </summary>
		/// <returns></returns>
		public override ReadFileChunkResponse ReadFromRemote()
		{
			// Reads one chunk of FilePathRemote at FilePositionStart. The position is not moved
			// here, so repeated calls return the same chunk unless FilePositionStart changes.
			ReadFileChunkResponse response = new ReadFileChunkResponse(FileSystemConnectionState.NetBios);
			int attempt = AttemptCount + 1;
			int chunkSizeOrig = MaxChunkSize;
			int bytesRead = 0;
			int chunkSize = chunkSizeOrig;
			ILogger log = SuppressLog ? null : Log;
			long positionStart = FilePositionStart;
			string filePath = FilePathRemote;
			string filePathRemoteWithDrive = null;
			string machineName = MachineName;
			LoggerTimer timer = null;
			FileInfo fileInfo = null;
			FileStream fileStream = null;
			byte[] buffer = null;
			long bytesRemaining = 0;

			try
			{
				// A missing path is reported as an ArgumentException on the response, not thrown.
				if (null == filePath)
				{
					throw new ArgumentException("No 'FilePathRemote' was specified.");
				}
				timer = new LoggerTimer(log, string.Format(CultureInfo.InvariantCulture, "(machine={0}, from=\"{1}\", file-pos-start={2}, chunk-size={3}, attempt={4})", machineName, filePath, positionStart, chunkSizeOrig, attempt), MivoRia.Common.Interfaces.Core.LoggerLevel.Verbose);
				filePathRemoteWithDrive = GetNetBiosFullPathName(machineName, filePath);
				fileInfo = new FileInfo(filePathRemoteWithDrive);
				if (false == fileInfo.Exists)
				{
					throw new FileNotFoundException("Remote file-path not found.", filePathRemoteWithDrive);
				}
				if (NeedsCheckIfFilePresentWithTimestampWithinRange)
				{
					CheckIfFilePresentWithTimestampWithinRange(log);
				}

				bytesRemaining = fileInfo.Length - positionStart;
				// A start exactly at the end returns a last-chunk response with no bytes.
				if (0 == bytesRemaining)
				{
					// Nothing to do: we have all the bytes already.
					response.IsLastChunk = true;
					return response;
				}
				if (0 > bytesRemaining)
				{
					throw new BaseFileSystemException(string.Format(CultureInfo.InvariantCulture, "The file-position {0} on the remote-file '{1}' is too big.", positionStart, filePathRemoteWithDrive));
				}
				// IsLastChunk is set only when fewer bytes remain than a full chunk. With exactly
				// 65536 of a 65536 chunk left it stays false, and the next call returns the empty
				// last chunk.
				if (bytesRemaining < chunkSize)
				{
					response.IsLastChunk = true;
					chunkSize = (int)bytesRemaining;
				}

				fileStream = new FileStream(
					filePathRemoteWithDrive,
					FileMode.Open,
					FileAccess.Read,
					FileShare.ReadWrite,
					FileUtility.DefaultBufferSize);
				if (0 < positionStart)
				{
					fileStream.Seek(positionStart, SeekOrigin.Begin);
				}
				// The buffer is sized to chunkSize and handed over whole after a single Read; the
				// count Read returns only feeds the timer counter.
				buffer = new byte[chunkSize];
				bytesRead = fileStream.Read(buffer, 0, chunkSize);
				response.Bytes = buffer;

				fileStream.Close();
				fileStream = null;
			}
			catch (Exception ex)
			{
				response.SetException(ex);
			}
			finally
			{
				if (null != fileStream)
				{
					try
					{
						fileStream.Close();
					}
					catch (Exception) { }
				}
				if (null != timer && null != log)
				{
					timer.Counter = bytesRead;
					HandleResponseLoggerTimerSuffix(response, timer);
					timer.Stop();
				}
			}

			ValidateResponse(response);
			return response;
		}

		/// <summary>
		/// Downloads a remote file.
		/// </summary>
		/// <returns></returns>
		public override DownloadFileResponse DownloadFromRemote()
		{
			// Opens FilePathRemote for reading at FilePositionStart and returns the open stream;
			// no bytes are copied here.
			DownloadFileResponse response = new DownloadFileResponse(FileSystemConnectionState.NetBios);
			int attempt = AttemptCount + 1;
			int chunkSizeOrig = MaxChunkSize;
			ILogger log = SuppressLog ? null : Log;
			long positionStart = FilePositionStart;
			string filePath = FilePathRemote;
			string filePathRemoteWithDrive = null;
			string machineName = MachineName;
			LoggerTimer timer = null;
			FileInfo fileInfo = null;
			FileStream stream = null;
			long bytesRemaining = 0;

			try
			{
				if (null == filePath)
				{
					throw new ArgumentException("No 'FilePathRemote' was specified.");
				}
				timer = new LoggerTimer(log, string.Format(CultureInfo.InvariantCulture, "(machine={0}, from=\"{1}\", file-pos-start={2}, attempt={3})", machineName, filePath, positionStart, attempt), MivoRia.Common.Interfaces.Core.LoggerLevel.Verbose);
				filePathRemoteWithDrive = GetNetBiosFullPathName(machineName, filePath);
				fileInfo = new FileInfo(filePathRemoteWithDrive);
				if (false == fileInfo.Exists)
				{
					throw new FileNotFoundException("Remote file-path not found.", filePathRemoteWithDrive);
				}
				if (NeedsCheckIfFilePresentWithTimestampWithinRange)
				{
					CheckIfFilePresentWithTimestampWithinRange(log);
				}
				// A position past the end fails, while a position exactly at the end still returns
				// a stream with nothing left to read.
				bytesRemaining = fileInfo.Length - positionStart;
				if (0 > bytesRemaining)
				{
					throw new BaseFileSystemException(string.Format(CultureInfo.InvariantCulture, "The file-position {0} on the remote-file '{1}' is too big.", positionStart, filePathRemoteWithDrive));
				}

				stream = new FileStream(
					filePathRemoteWithDrive,
					FileMode.Open,
					FileAccess.Read,
					FileShare.ReadWrite,
					FileUtility.DefaultBufferSize);
				if (0 < positionStart)
				{
					stream.Seek(positionStart, SeekOrigin.Begin);
				}
				// On success the stream stays open in the response; it is closed here only when an
				// exception follows its creation.
				response.Stream = stream;
			}
			catch (Exception ex)
			{
				response.SetException(ex);
				if (null != stream)
				{
					try
					{
						stream.Close();
					}
					catch (Exception) { }
				}
			}
			finally
			{
				// No byte counter is set on this timer because no bytes are moved here.
				if (null != timer && null != log)
				{
					HandleResponseLoggerTimerSuffix(response, timer);
					timer.Stop();
				}
			}

			ValidateResponse(response);
			return response;
		}

		/// <summary></summary>
		/// <param name="response"></param>
		protected override void ValidateResponse(BaseResponse response)
		{
			// The connection state is stamped on every response, successful or not, before the
			// result is checked.
			response.ConnectionState = FileSystemConnectionState.NetBios;
			if (response.IsOk)
			{
				return;
			}
			string exceptionTypeName = response.ExceptionTypeName;
			// Only an exception type name of exactly "SecurityException" marks the machine's
			// NetBios connection as failed; other failures stay on the response alone.
			if ("SecurityException" == exceptionTypeName)
			{
				Machine.UpdateConnectionFailureNetBios();
			}
		}
	}
}
