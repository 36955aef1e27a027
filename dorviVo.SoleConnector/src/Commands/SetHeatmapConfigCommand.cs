/*
 * Carries two adaptive limit settings, one flag each for max and min, plus a task the caller
 * awaits. The handler reads the settings and then settles the task once, by completing, faulting
 * or cancelling it.
 */
using dorviVo.Base.SoleConnector;
using System;
using System.Threading.Tasks;

namespace dorviVo.SoleConnector.Commands
{
	internal class SetHeatmapConfigCommand : BaseCommand
	{
		public Task CompletionTask { get { return mCompletionSource.Task; } }

		public bool AdaptiveMaxActive { get; }
		public int AdaptiveMaxInitValue { get; }
		public bool AdaptiveMinActive { get; }
		/// <summary>
		/// The array is stored by reference and not checked. Changes the creator makes to it later
		/// are therefore visible to the handler, and null or empty arrays are accepted.
		/// </summary>
		public int[] AdaptiveMinInitValues { get; }

		private TaskCompletionSource<object> mCompletionSource = new TaskCompletionSource<object>();

		/// <summary>
		/// Every argument is stored as given, with no range or null checks.
		/// </summary>
		public SetHeatmapConfigCommand(bool adaptiveMaxActive, int adaptiveMaxInitValue, bool adaptiveMinActive, int[] adaptiveMinInitValues)
		{
			AdaptiveMaxActive = adaptiveMaxActive;
			AdaptiveMaxInitValue = adaptiveMaxInitValue;
			AdaptiveMinActive = adaptiveMinActive;
			AdaptiveMinInitValues = adaptiveMinInitValues;
		}

		public override void SetRejected()
		{
			base.SetRejected();
			// Rejection cancels the task, so an awaiting caller sees TaskCanceledException.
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
