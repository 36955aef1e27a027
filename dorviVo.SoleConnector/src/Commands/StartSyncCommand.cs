/*
 * Carries a record ID and three callbacks, plus a task the caller awaits. The handler settles that
 * task once, through completion, an exception or rejection.
 */
using dorviVo.Base.SoleConnector;
using System;
using System.Threading.Tasks;

namespace dorviVo.SoleConnector.Commands
{
	internal class StartSyncCommand : BaseCommand
	{
		public Guid RecordID { get; }
		/// <summary>
		/// The three callbacks are stored without null checks. The command never invokes them; only
		/// its handler can.
		/// </summary>
		public Action<string> LoadingProgressCallback { get; }
		public Action Finished { get; }
		public Action Timeout { get; }
		public Task CompletionTask { get { return mCompletionSource.Task; } }

		private TaskCompletionSource<object> mCompletionSource = new TaskCompletionSource<object>();

		public StartSyncCommand(Guid recordID, Action<string> loadingProgressCallback, Action finished, Action timeout)
		{
			RecordID = recordID;
			LoadingProgressCallback = loadingProgressCallback;
			Finished = finished;
			Timeout = timeout;
		}

		/// <summary>
		/// Rejection cancels the awaited task, while the callbacks stay stored and untouched.
		/// </summary>
		public override void SetRejected()
		{
			base.SetRejected();
			mCompletionSource.TrySetCanceled();
		}

		public void SetException(Exception ex)
		{
			mCompletionSource.TrySetException(ex);
		}

		public void SetCompleted()
		{
			mCompletionSource.TrySetResult(null);
		}
	}
}
