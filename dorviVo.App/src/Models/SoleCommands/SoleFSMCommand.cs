using System;
using System.Threading.Tasks;

namespace dorviVo.App.Models.SoleCommands
{
    /// <summary>
    /// A command queued to the sole FSM; the FSM thread completes, rejects or fails it.
    /// </summary>
    public interface ISoleFSMCommand
    {
        CommandStatus Status { get; }

        void SetRejected();

        void SetException(Exception e);
    }

    public enum CommandStatus
    {
        /// <summary> Queued, nobody has answered it yet. </summary>
        Pending,
        /// <summary> Completed, rejected or failed. </summary>
        Handled,
    }

    /// <summary>
    /// What SoleModel.SetNewState does with the command the FSM currently holds.
    /// </summary>
    public enum NewStateCommand
    {
        KeepOld,
        DiscardOld,
        SetNew,
    }

    /// <summary>
    /// Base of all sole FSM commands: the sender awaits <see cref="CompletionTask"/>, which ends when the
    /// FSM completes (result in <see cref="ResultData"/>), rejects (canceled) or fails the command.
    /// </summary>
    public abstract class SoleFSMCommand<T> : ISoleFSMCommand
    {
        private readonly TaskCompletionSource<T> mCompletion =
            new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);

        public Task<T> CompletionTask => mCompletion.Task;

        public T ResultData { get; private set; }

        public CommandStatus Status => mCompletion.Task.IsCompleted ? CommandStatus.Handled : CommandStatus.Pending;

        public void SetCompleted(T result = default)
        {
            ResultData = result;
            mCompletion.TrySetResult(result);
        }

        public void SetRejected()
        {
            mCompletion.TrySetCanceled();
        }

        public void SetException(Exception e)
        {
            mCompletion.TrySetException(e);
        }
    }
}
