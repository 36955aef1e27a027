using dorviVo.App.Models.SoleCommands;
using dorviVo.Base.SoleConnector;

namespace dorviVo.App.Models.SoleFSM
{
    /// <summary>
    /// A stop of the recording failed: if the soles have stopped, the FSM is idle, otherwise the
    /// connected state checks the soles again.
    /// </summary>
    internal class StopRecordingUndefinedState : BaseState
    {
        public StopRecordingUndefinedState(ISoleFSM mSoleFSM) : base(mSoleFSM)
        {
        }

        public override void OnEntry(ISoleFSMCommand currentCommand)
        {
            try
            {
                var task = mSoleFSM.SoleConnection.RequestRecordStatusAsync();
                task.Wait();

                if (task.Result.CheckRecordStateStopped() == CheckRecordStateResult.Match)
                {
                    mSoleFSM.SetNewState(typeof(IdleState), NewStateCommand.DiscardOld);
                    return;
                }
            }
            catch
            {
            }

            mSoleFSM.SetNewState(typeof(ConnectedState), NewStateCommand.DiscardOld);
        }
    }
}
