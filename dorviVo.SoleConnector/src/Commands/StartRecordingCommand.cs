/*
 * Carries a configuration and a callback, plus a typed task that yields a start result. The
 * handler settles the task once, with a result, an exception or a cancellation.
 */
using dorviVo.Base.SoleConnector;
using System;
using System.Threading.Tasks;

namespace dorviVo.SoleConnector.Commands
{
	internal class StartRecordingCommand : BaseCommand
	{
		public Task<IRecordingStartResult> CompletionTask { get { return mCompletionSource.Task; } }

		public IRecordConfiguration RecordConfiguration { get; }

		/// <summary>
		/// Stored unchecked, so null is accepted. This class never calls it; only the handler can
		/// invoke it.
		/// </summary>
		public Action RecordStartedRightCallback { get; }

		public StartRecordingCommand(IRecordConfiguration recordConfiguration, Action recordStartedRightCallback)
		{
			RecordConfiguration = recordConfiguration;
			RecordStartedRightCallback = recordStartedRightCallback;
		}

		/// <summary>
		/// Cancellation surfaces to an awaiting caller as TaskCanceledException.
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

		/// <summary>
		/// The given result, null included, becomes the awaited value. The call is ignored once the
		/// task has settled.
		/// </summary>
		public void SetCompleted(IRecordingStartResult recordingStartResult)
		{
			mCompletionSource.TrySetResult(recordingStartResult);
		}

		private TaskCompletionSource<IRecordingStartResult> mCompletionSource = new TaskCompletionSource<IRecordingStartResult>();
	}
}
