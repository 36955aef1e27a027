using dorviVo.App.Models.SoleCommands;
using dorviVo.App.Utils;
using dorviVo.Base.SoleConnector;

namespace dorviVo.App.Models.SoleFSM
{
    /// <summary>
    /// The connection came back while recording: if the soles still record, the FSM goes on recording,
    /// otherwise the connected state checks the soles.
    /// </summary>
    internal class RecordingUndefinedState : BaseState
    {
        public RecordingUndefinedState(ISoleFSM mSoleFSM) : base(mSoleFSM)
        {
        }

        public override void OnEntry(ISoleFSMCommand currentCommand)
        {
            try
            {
                var task = mSoleFSM.SoleConnection.RequestRecordStatusAsync();
                task.Wait();

                if (task.Result.CheckRecordStateRecording(RecordHelper.GetRecordConfiguration()) == CheckRecordStateResult.Match)
                {
                    mSoleFSM.SetNewState(typeof(RecordingState), NewStateCommand.DiscardOld);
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
