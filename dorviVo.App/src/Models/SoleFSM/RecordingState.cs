using dorviVo.App.Models.SoleCommands;

namespace dorviVo.App.Models.SoleFSM
{
    /// <summary>
    /// Handles commands while the sole is recording. Entering does nothing by itself.
    /// AbortRecording completes and returns to ConnectedState. A ConnectionEstablishedCommand
    /// completes and moves to RecordingUndefinedState. StopRecording is passed to
    /// StopRecordingState. Other commands are rejected.
    /// </summary>
    internal class RecordingState : BaseState
    {
        public RecordingState(ISoleFSM mSoleFSM) : base(mSoleFSM)
        {
        }

        public override void OnRun(ISoleFSMCommand newCommand)
        {
            if (newCommand is AbortRecordingCommand)
            {
                (newCommand as AbortRecordingCommand).SetCompleted();
                mSoleFSM.SetNewState(typeof(ConnectedState), NewStateCommand.DiscardOld);
            }
            else if (newCommand is ConnectionEstablishedCommand)
            {
                (newCommand as ConnectionEstablishedCommand).SetCompleted();
                mSoleFSM.SetNewState(typeof(RecordingUndefinedState), NewStateCommand.DiscardOld);
            }
            else if (newCommand is StopRecordingCommand)
            {
                // The command is handed on, so StopRecordingState is responsible for completing
                // it.
                mSoleFSM.SetNewState(typeof(StopRecordingState), NewStateCommand.SetNew, newCommand);
            }
            else
            {
                newCommand.SetRejected();
            }
        }
    }
}
