using System;
using dorviVo.App.Models.SoleCommands;

namespace dorviVo.App.Models.SoleFSM
{
    /// <summary>
    /// Stops the recording on the soles; on success the FSM is idle (which starts the sync), otherwise
    /// the soles' state is undefined.
    /// </summary>
    internal class StopRecordingState : BaseState
    {
        public StopRecordingState(ISoleFSM mSoleFSM) : base(mSoleFSM)
        {
        }

        public override void OnEntry(ISoleFSMCommand currentCommand)
        {
            StopRecordingCommand cmd = (currentCommand as StopRecordingCommand) ?? throw new Exception("Invalid command");

            try
            {
                mSoleFSM.SoleConnection.StopRecordingAsync(cmd.RecordConfiguration).Wait();
                cmd.SetCompleted();
                mSoleFSM.SetNewState(typeof(IdleState), NewStateCommand.DiscardOld);
            }
            catch (Exception e)
            {
                cmd.SetException(e);
                mSoleFSM.SetNewState(typeof(StopRecordingUndefinedState), NewStateCommand.DiscardOld);
            }
        }
    }
}
