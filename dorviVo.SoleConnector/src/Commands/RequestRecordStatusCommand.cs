/*
 * Carries no input and returns a record status through a typed task. The handler settles the task
 * once, with a status, an exception or a cancellation.
 */
using dorviVo.Base.SoleConnector;
using System;
using System.Threading.Tasks;

namespace dorviVo.SoleConnector.Commands
{
	internal class RequestRecordStatusCommand : BaseCommand
	{
		public Task<ISoleDeviceRecordStatus> CompletionTask { get { return mCompletionSource.Task; } }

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
		/// The given status, null included, becomes the awaited result. The call is ignored if the
		/// task has already settled.
		/// </summary>
		public void SetCompleted(ISoleDeviceRecordStatus recordingStatus)
		{
			mCompletionSource.TrySetResult(recordingStatus);
		}

		private TaskCompletionSource<ISoleDeviceRecordStatus> mCompletionSource = new TaskCompletionSource<ISoleDeviceRecordStatus>();
	}
}
