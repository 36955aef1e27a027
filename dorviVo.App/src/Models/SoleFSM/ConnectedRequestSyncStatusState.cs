/*
 * Asks the sole whether it is syncing. If not, it moves to IdleState; if so, to
 * ConnectedSyncingState. Any exception sends it back to ConnectedState to poll again.
 */
using dorviVo.App.Models.SoleCommands;

namespace dorviVo.App.Models.SoleFSM
{
    internal class ConnectedRequestSyncStatusState : BaseState
    {
        public ConnectedRequestSyncStatusState(ISoleFSM mSoleFSM) : base(mSoleFSM)
        {
        }

        public override void OnEntry(ISoleFSMCommand currentCommand)
        {
            try
            {
                var task = mSoleFSM.SoleConnection.RequestSyncStatusAsync();
                task.Wait();

                if (task.Result.IsSyncing == false)
                {
                    mSoleFSM.SetNewState(typeof(IdleState), NewStateCommand.DiscardOld);
                    return;
                }
                mSoleFSM.SetNewState(typeof(ConnectedSyncingState), NewStateCommand.DiscardOld);
                return;
            }
            catch
            {
            }

            // Reached only when the request or a transition threw, because both success paths
            // return early.
            mSoleFSM.SetNewState(typeof(ConnectedState), NewStateCommand.DiscardOld);
        }
    }
}
