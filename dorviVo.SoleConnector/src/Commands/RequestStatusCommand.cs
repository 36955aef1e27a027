/*
 * Input-free request whose typed task yields a device status. The handler resolves it once, with a
 * status, an exception or a cancellation on rejection.
 */
using dorviVo.Base.SoleConnector;
using System;
using System.Threading.Tasks;

namespace dorviVo.SoleConnector.Commands
{
	internal class RequestStatusCommand : BaseCommand
	{
		public Task<ISoleDeviceStatus> CompletionTask { get { return mCompletionSource.Task; } }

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
		/// Whatever status object is passed, including null, is what the awaiting caller receives.
		/// A call after the task has settled has no effect.
		/// </summary>
		public void SetCompleted(ISoleDeviceStatus soleStatus)
		{
			mCompletionSource.TrySetResult(soleStatus);
		}

		private TaskCompletionSource<ISoleDeviceStatus> mCompletionSource = new TaskCompletionSource<ISoleDeviceStatus>();
	}
}
