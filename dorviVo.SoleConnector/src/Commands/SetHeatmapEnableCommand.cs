/*
 * Carries a per-item heatmap callback and a configuration, plus a task the caller awaits. The
 * handler settles the task once, through completion, an exception or rejection.
 */
using dorviVo.Base.SoleConnector;
using System;
using System.Threading.Tasks;

namespace dorviVo.SoleConnector.Commands
{
	internal class SetHeatmapEnableCommand : BaseCommand
	{
		public Task CompletionTask { get { return mCompletionSource.Task; } }

		/// <summary>
		/// Stored without a null check. The command itself never invokes it, so any calls come from
		/// the code that handles the command.
		/// </summary>
		public Action<ISoleLiveHeatmapData> HeatMapDelegate { get; }
		public IRecordConfiguration LiveHeatmapConfig { get; }

		public SetHeatmapEnableCommand(Action<ISoleLiveHeatmapData> heatMapDelegate, IRecordConfiguration liveHeatmapConfig)
		{
			HeatMapDelegate = heatMapDelegate;
			LiveHeatmapConfig = liveHeatmapConfig;
		}

		/// <summary>
		/// Rejecting cancels only the completion task and leaves the stored callback untouched.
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

		private TaskCompletionSource<object> mCompletionSource = new TaskCompletionSource<object>();
	}
}
