/*
 * Carries a record configuration and a task the caller awaits. The handler settles the task once,
 * by completing it with no value, faulting it or cancelling it on rejection.
 */
using dorviVo.Base.SoleConnector;
using System;
using System.Threading.Tasks;

namespace dorviVo.SoleConnector.Commands
{
	internal class StartDataCollectingCommand : BaseCommand
	{
		public Task CompletionTask { get { return mCompletionSource.Task; } }

		/// <summary>
		/// Fixed at construction with no null check, and passed on to the handler unchanged.
		/// </summary>
		public IRecordConfiguration RecordConfiguration { get; }

		public StartDataCollectingCommand(IRecordConfiguration recordConfiguration)
		{
			RecordConfiguration = recordConfiguration;
		}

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

		private TaskCompletionSource<object> mCompletionSource = new TaskCompletionSource<object>();
	}
}
