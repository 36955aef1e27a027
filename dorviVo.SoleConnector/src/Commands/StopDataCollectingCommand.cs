/*
 * Carries a configuration and a typed task that yields the collected record data. The handler
 * settles the task once, with data, an exception or a cancellation on rejection.
 */
using dorviVo.Base.SoleConnector;
using System;
using System.Threading.Tasks;

namespace dorviVo.SoleConnector.Commands
{
	internal class StopDataCollectingCommand : BaseCommand
	{
		public Task<IRecordData> CompletionTask { get { return mCompletionSource.Task; } }

		public IRecordConfiguration RecordConfiguration { get; }

		public StopDataCollectingCommand(IRecordConfiguration recordConfiguration)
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

		/// <summary>
		/// The data object passed in, including null, is what the awaiting caller receives, unless
		/// the task is already settled.
		/// </summary>
		public void SetCompleted(IRecordData recordData)
		{
			mCompletionSource.TrySetResult(recordData);
		}

		private TaskCompletionSource<IRecordData> mCompletionSource = new TaskCompletionSource<IRecordData>();
	}
}
