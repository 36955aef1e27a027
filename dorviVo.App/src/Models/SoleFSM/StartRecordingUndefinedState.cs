using dorviVo.App.Models.SoleCommands;

namespace dorviVo.App.Models.SoleFSM
{
    /// <summary>
    /// A start of the recording failed, so some sole may record: the recording is cancelled and the
    /// connected state checks the soles again.
    /// </summary>
    internal class StartRecordingUndefinedState : BaseState
    {
        public StartRecordingUndefinedState(ISoleFSM mSoleFSM) : base(mSoleFSM)
        {
        }

        public override void OnEntry(ISoleFSMCommand currentCommand)
        {
            try
            {
                mSoleFSM.SoleConnection.CancelRecordingAsync().Wait();
            }
            catch
            {
            }

            mSoleFSM.SetNewState(typeof(ConnectedState), NewStateCommand.DiscardOld);
        }
    }
}
