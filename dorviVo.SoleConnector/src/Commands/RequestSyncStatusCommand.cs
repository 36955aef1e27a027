/*
 * Carries no input and yields a sync status through a typed task. The first of completion, failure
 * or rejection decides the outcome, and later calls are ignored.
 */
using dorviVo.Base.SoleConnector;
using System;
using System.Threading.Tasks;

namespace dorviVo.SoleConnector.Commands
{
	internal class RequestSyncStatusCommand : BaseCommand
	{
		public Task<ISoleDeviceSyncStatus> CompletionTask { get { return mCompletionSource.Task; } }

		public override void SetRejected()
		{
			base.SetRejected();
			mCompletionSource.TrySetCanceled();
		}

		public void SetException(Exception ex)
		{
			mCompletionSource.TrySetException(ex);
		}

		/// <summary>
		/// The status given here, null included, becomes the awaited result unless the task has
		/// already settled.
		/// </summary>
		public void SetCompleted(ISoleDeviceSyncStatus syncingStatus)
		{
			mCompletionSource.TrySetResult(syncingStatus);
		}

		private TaskCompletionSource<ISoleDeviceSyncStatus> mCompletionSource = new TaskCompletionSource<ISoleDeviceSyncStatus>();
	}
}
