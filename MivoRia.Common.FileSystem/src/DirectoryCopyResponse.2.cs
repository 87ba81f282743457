/*
 * Aggregates per-file results of a directory copy into one response, next to the local and remote
 * paths and a flag for too many failures. Callers append each file's FileNameResponse through Add.
 * The count properties then walk that list on every read, so their values always match the list's
 * current contents. Clear resets the base state, the list and the flag, but leaves both paths as
 * they are.
 */
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.Extensions;
using System.Collections.Generic;

namespace MivoRia.Common.FileSystem
{
	public class DirectoryCopyResponse : BaseResponse
	{
		private bool _hasTooManyFailures;
		private string _localPath;
		private List<FileNameResponse> _listFileCopyResponses = new List<FileNameResponse>();
		private string _remotePath;

		#region Public Properties

		public int CountTotalFailures
		{
			get
			{
				// When the overall response is not OK, the result is 1 and the file list is
				// ignored; otherwise each failed file adds one, e.g. OK with three files, one
				// failed, gives 1.
				int result = IsOk ? 0 : 1;

				if (0 == result)
				{
					int count = _listFileCopyResponses.Count;
					if (0 < count)
					{
						for (int i = 0; i < count; i++)
						{
							if (!_listFileCopyResponses[i].IsOk)
							{
								result++;
							}
						}
					}
				}

				return result;
			}
		}

		public long CountTotalFileBytes
		{
			get
			{
				long result = 0;

				int count = _listFileCopyResponses.Count;
				if (0 < count)
				{
					for (int i = 0; i < count; i++)
					{
						FileNameResponse response = _listFileCopyResponses[i];
						if (response.IsOk)
						{
							// Only successful entries add their byte count, so failed copies never
							// inflate the total.
							result += response.ByteCount;
						}
					}
				}

				return result;
			}
		}

		public int CountTotalFiles
		{
			get
			{
				return _listFileCopyResponses.Count;
			}
		}

		public int CountTotalFilesSkipped
		{
			get
			{
				int result = 0;

				int count = _listFileCopyResponses.Count;
				if (0 < count)
				{
					for (int i = 0; i < count; i++)
					{
						FileNameResponse response = _listFileCopyResponses[i];
						// Skipped entries are counted whatever their IsOk value.
						if (response.Skipped)
						{
							result++;
						}
					}
				}

				return result;
			}
		}

		public int CountTotalFilesTransferred
		{
			get
			{
				int result = 0;

				int count = _listFileCopyResponses.Count;
				if (0 < count)
				{
					for (int i = 0; i < count; i++)
					{
						FileNameResponse response = _listFileCopyResponses[i];
						if (response.IsOk)
						{
							// Transferred means OK and not skipped, so OK skipped files count only
							// under CountTotalFilesSkipped.
							if (!response.Skipped)
							{
								result++;
							}
						}
					}
				}

				return result;
			}
		}

		public bool HasTooManyFailures
		{
			get
			{
				return _hasTooManyFailures;
			}

			set
			{
				_hasTooManyFailures = value;
			}
		}

		public IList<FileNameResponse> ListFileCopyResponses
		{
			get
			{
				// Returns the backing list itself, so changes made through it change every count.
				return _listFileCopyResponses;
			}
		}

		public string LocalPath
		{
			get
			{
				return _localPath;
			}

			set
			{
				ConfigParameter.SetMember(ref _localPath, value, 4096, "DirectoryCopyResponse.LocalPath");
			}
		}

		public string RemotePath
		{
			get
			{
				return _remotePath;
			}

			set
			{
				ConfigParameter.SetMember(ref _remotePath, value, 4096, "DirectoryCopyResponse.RemotePath");
			}
		}
	
		public DirectoryCopyResponse()
		{

		}

		public DirectoryCopyResponse(System.Exception ex, FileSystemConnectionState state) : base(ex, state)
		{

		}

		public DirectoryCopyResponse(string localPath, string remotePath, BaseResponse response) : base(response)
		{
			// Assigned through the property setters so both paths pass ConfigParameter.SetMember.
			LocalPath = localPath;
			RemotePath = remotePath;
		}

		#endregion

		public void Add(FileNameResponse response)
		{
			if (null == response)
			{
				// Rejecting null keeps the count loops from dereferencing a null entry.
				throw new System.ArgumentNullException("response");
			}

			_listFileCopyResponses.Add(response);
		}

		public override void Clear()
		{
			base.Clear();
			_listFileCopyResponses.Clear();
			_hasTooManyFailures = false;
		}
	}
}
