/*
 * Starts a recording on the FSM thread and maps the outcome to the next state.
 */
using System;
using dorviVo.App.Models.SoleCommands;

namespace dorviVo.App.Models.SoleFSM
{
    /// <summary>
    /// Starts the recording on the soles; on success the FSM records, otherwise the soles' state is undefined.
    /// </summary>
    internal class StartRecordingState : BaseState
    {
        public StartRecordingState(ISoleFSM mSoleFSM) : base(mSoleFSM)
        {
        }

        public override void OnEntry(ISoleFSMCommand currentCommand)
        {
            // Any other command type throws out of OnEntry before the soles are touched.
            StartRecordingCommand cmd = (currentCommand as StartRecordingCommand) ?? throw new Exception("Invalid command");

            try
            {
                var task = mSoleFSM.SoleConnection.StartRecordingAsync(cmd.RecordConfiguration, cmd.RecordStartedRightCallback);
                // Blocks the FSM thread until the soles answer. A failure arrives as an
                // AggregateException, and that wrapper is what SetException receives.
                task.Wait();
                // Completed before the state change; because of RunContinuationsAsynchronously,
                // awaiting senders resume on another thread and do not run inline here.
                cmd.SetCompleted(task.Result);
                mSoleFSM.SetNewState(typeof(RecordingState), NewStateCommand.DiscardOld);
            }
            catch (Exception e)
            {
                cmd.SetException(e);
                mSoleFSM.SetNewState(typeof(StartRecordingUndefinedState), NewStateCommand.DiscardOld);
            }
        }
    }
}
