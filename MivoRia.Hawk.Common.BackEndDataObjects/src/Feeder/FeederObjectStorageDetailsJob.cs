/*
 * Keeps an in-memory view of object storage records loaded by the generic feeder base. After each
 * pass that did not write, it rebuilds a by-name index and a session-replay list from the base
 * dictionary under the base lock, swaps both in, and then notifies registered listeners.
 */
using System;
using System.Collections.Generic;
using MivoRia.Common.Core.Threading;
using MivoRia.Hawk.Common.DataObjectsEF;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder
{
	/// <summary>
	/// For feeding <see cref="ObjectStorageDetails"/> instances.
	/// </summary>
	public class FeederObjectStorageDetailsJob : FeederGenericJob<int, FeederObjectStorageDetails, ObjectStorageDetails>
	{
		public const string DefaultCaptureObjectStorage = "DefaultCaptureObjectStorage";
		public static FeederObjectStorageDetailsJob Instance { get; private set; }

		/// <summary>
		/// Raised after every rebuild, outside the lock; handlers added through AddListener are
		/// never removed.
		/// </summary>
		private event EventHandler _onRead;

		private Dictionary<string, FeederObjectStorageDetails> _dictionaryByName = new Dictionary<string, FeederObjectStorageDetails>();

		public IReadOnlyList<FeederObjectStorageDetails> ListObjectStorageForSessionReplay { get; private set; }

		public override FeederMachineJob.SendToMachineFlags ApplicationToReceiveFeed { get { return (FeederMachineJob.SendToMachineFlags.CaptureServersBgp | FeederMachineJob.SendToMachineFlags.CaptureServersSynthetic | FeederMachineJob.SendToMachineFlags.LogServersRealUser | FeederMachineJob.SendToMachineFlags.PartitionUpdaterServicesRealUser); } }

		public FeederObjectStorageDetailsJob()
			: base(false)
		{
			AllowDeletedItemFeeds = false;
		}

		public void AddListener(Action action)
		{
			// Each call adds another handler, so adding the same action twice runs it twice per
			// rebuild.
			_onRead += new EventHandler((sender, e) => { action(); });
		}
		
		public FeederObjectStorageDetails this[string name]
		{
			get
			{
				FeederObjectStorageDetails ret;
				// An unknown name leaves ret at its default, so the indexer returns null.
				_dictionaryByName.TryGetValue(name, out ret);
				return ret;
			}
		}

		protected override void DoPostWork(bool didWriting)
		{
			if (didWriting)
				return;

			lock (_lockDictionary)
			{
				var countDictionary = _dictionary?.Count ?? 0;
				var dictionaryByName = new Dictionary<string, FeederObjectStorageDetails>(countDictionary);
				var listForSessionReplay = new List<FeederObjectStorageDetails>(countDictionary);
				
				// Items with an empty BucketName go into neither the index nor the session-replay
				// list.
				foreach (var item in _dictionary.Values)
				{
					// also, the BucketName must not be empty, otherwise it's not a working name.
					if (!string.IsNullOrEmpty(item.BucketName))
					{
						// When two items share a Name, the one enumerated last wins.
						dictionaryByName[item.Name] = item;

						if (item.IsUsedForSessionReplay)
						{
							listForSessionReplay.Add(item);
						}
					}
				}
				// Assigning new references instead of changing the old collections means a reader
				// sees either the whole old map or the whole new one.
				_dictionaryByName = dictionaryByName;
				ListObjectStorageForSessionReplay = listForSessionReplay.AsReadOnly();
			}

			_onRead?.Invoke(this, EventArgs.Empty);
		}

	}
}
