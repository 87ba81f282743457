/*
 * Gathers the per-file results of a directory copy and derives its totals from that list,
 * alongside the status it inherits from BaseResponse. Callers Add one FileNameResponse per file,
 * then read the Count properties, which walk the list again on every read. The failure count puts
 * the response's own status first, while the byte and transfer counts read only the file entries.
 * Clear empties the list and resets the failure flag.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using MivoRia.Common.Core.Configuration;

namespace MivoRia.Common.FileSystem
{
	public class DirectoryCopyResponse : BaseResponse
	{
		private List<FileNameResponse> _listFileCopyResponses = new List<FileNameResponse>();
		private bool _hasTooManyFailures;
		private string _localPath;
		private string _remotePath;

		public DirectoryCopyResponse() : base() { }
		public DirectoryCopyResponse(Exception ex, FileSystemConnectionState state) : base(ex, state) { }

		public DirectoryCopyResponse(string localPath, string remotePath, BaseResponse response)
			: base(response)
		{
			this.LocalPath = localPath; this.RemotePath = remotePath;
		}

		public void Add(FileNameResponse response)
		{
			// Null is rejected here, so the count loops can read every entry without checking it.
			if (response == null) { throw new ArgumentNullException("response"); }
			_listFileCopyResponses.Add(response);
		}

		public int CountTotalFailures
		{
			get
			{
				// When the response itself failed, the file entries are ignored and the result is
				// exactly 1; a failed response holding three failed files still returns 1.
				int n = this.IsOk ? 0 : 1;

				if (n == 0)
				{
					int cnt = _listFileCopyResponses.Count;
					if (0 < cnt)
					{ for (int i = 0; i < cnt; ++i) { if (!_listFileCopyResponses[i].IsOk) { ++n; } } }
				}

				return n;
			}
		}

		public long CountTotalFileBytes
		{
			get
			{
				long n = 0;

				int cnt = _listFileCopyResponses.Count;
				if (0 < cnt)
				{
					for (int i = 0; i < cnt; ++i)
					{ FileNameResponse response = _listFileCopyResponses[i]; if (response.IsOk) { n += response.ByteCount; } }
				}

				return n;
			}
		}

		public int CountTotalFiles { get { return _listFileCopyResponses.Count; } }

		public int CountTotalFilesSkipped
		{
			get
			{
				int n = 0;

				int cnt = _listFileCopyResponses.Count;
				if (0 < cnt)
				{ for (int i = 0; i < cnt; ++i) { FileNameResponse response = _listFileCopyResponses[i]; if (response.Skipped) { ++n; } } }

				return n;
			}
		}

		public int CountTotalFilesTransferred
		{
			get
			{
				int n = 0;

				int cnt = _listFileCopyResponses.Count;

				if (0 < cnt)
				{ for (int i = 0; i < cnt; ++i) { FileNameResponse response = _listFileCopyResponses[i]; if ((response.IsOk) && (!response.Skipped)) { ++n; } } }

				return n;
			}
		}

		public bool HasTooManyFailures { get { return _hasTooManyFailures; } set { _hasTooManyFailures = value; } }
		public IList<FileNameResponse> ListFileCopyResponses { get { return _listFileCopyResponses; } }
		public string LocalPath { get { return _localPath; } set { ConfigParameter.SetMember(ref _localPath, value, 4096, "DirectoryCopyResponse.LocalPath"); } }
		public string RemotePath { get { return _remotePath; } set { ConfigParameter.SetMember(ref _remotePath, value, 4096, "DirectoryCopyResponse.RemotePath"); } }

		public override void Clear()
		{
			base.Clear();
			_listFileCopyResponses.Clear();
			// LocalPath and RemotePath are left as they were.
			_hasTooManyFailures = false;
		}
	}
}
