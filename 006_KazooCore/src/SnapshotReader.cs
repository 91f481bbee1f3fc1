/*
 * Builds a new pager and virtual snapshot over each snapshot that the session model holds, and
 * reports them through the callback together with the snapshot's Alpha indexes. A null snapshot is
 * reported as (null, null). The previous pair is disposed only after the callback has received the
 * new one. New snapshots come in through UpdateSnapshot.
 */
using System;
using System.Collections.Generic;
using meldaTo;
using CyreTro.Os.App;

namespace Kazoo.Core
{
	public class SnapshotReader<T> : ISnapshotReader<T>
	{
        /// <summary>
        /// Passed unchanged to every pager this reader creates.
        /// </summary>
        private readonly int kCacheSize = 20;
        private readonly Action<VirtualSnapshot<T>, IEnumerable<uint>> iAction;
        private readonly SessionModel<T> iSessionModel;

		private SnapshotPager<T> iPager;
		private VirtualSnapshot<T> iSnapshot;
		private readonly IDisposable iSnapshotWatcher;

		public SnapshotReader(IWatchableThread aThread, ILog aLog, uint aPageSize, Action<VirtualSnapshot<T>, IEnumerable<uint>> aAction,
		    Func<T> aCreateMissingItem, Action<Exception> errorCallback)
			: this(aThread, aLog, aPageSize, aAction, aCreateMissingItem, b => { }, errorCallback) { }
		
		public SnapshotReader(IWatchableThread aThread, ILog aLog, uint aPageSize, Action<VirtualSnapshot<T>, IEnumerable<uint>> aAction,
		    Func<T> aCreateMissingItem, Action<T> aActionCleanup, Action<Exception> errorCallback)
		{
			iAction = aAction;
			iSessionModel = new SessionModel<T>(aThread);
			iSnapshotWatcher = iSessionModel.Snapshot.CreateWatcher((s, initial) =>
			{
				// The old pair is captured so it can be disposed after the consumer has moved to
				// the new snapshot.
				var snapshot = iSnapshot;
				var pager = iPager;

				if (s.Value != null)
				{
					iPager = new SnapshotPager<T>(aThread, s.Value, aPageSize, kCacheSize, aCreateMissingItem, aActionCleanup);
					iSnapshot = new VirtualSnapshot<T>(aThread, iPager, aLog, errorCallback);
					iAction(iSnapshot, s.Value.Alpha);
				}
				else
				{
					iPager = null;
					iSnapshot = null;
					iAction(null, null);
				}

				if (snapshot != null)
				{
					snapshot.Dispose();
				}

				if (pager != null)
				{
					pager.Dispose();
				}
			});
		}

		public void Dispose()
		{
			// The consumer is told there is no snapshot before the pager and snapshot it holds are
			// disposed.
			iAction(null, null);

			if (iPager != null)
			{
				iPager.Dispose();
				iPager = null;
			}

			if (iSnapshot != null)
			{
				iSnapshot.Dispose();
				iSnapshot = null;
			}

			iSnapshotWatcher.Dispose();
			iSessionModel.Dispose();
		}

		public IWatchable<INeverNull<IWatchableSnapshot<T>>> Snapshot
		{
			get
			{
				return iSessionModel.Snapshot;
			}
		}

		public void UpdateSnapshot(IWatchableSnapshot<T> aSnapshot)
		{
			iSessionModel.UpdateSnapshot(aSnapshot);
		}
	}
}
