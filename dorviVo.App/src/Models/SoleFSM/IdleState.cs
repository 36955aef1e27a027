/*
 * Connected state with nothing running. On entry it clears IsSetupActive and notifies the FSM. A
 * ConnectionEstablishedCommand is completed here and returns to ConnectedState to poll status
 * again. Discard, disconnect, start-recording and start-syncing commands are passed with the
 * command to their states, which complete them. Anything else is rejected.
 */
using dorviVo.App.Models.SoleCommands;

namespace dorviVo.App.Models.SoleFSM
{
    internal class IdleState : BaseState
    {
        public IdleState(ISoleFSM mSoleFSM) : base(mSoleFSM)
        {
        }

        public override void OnEntry(ISoleFSMCommand currentCommand)
        {
            mSoleFSM.IsSetupActive = false;
            mSoleFSM.OnIdleStateEntered();
        }

        public override void OnRun(ISoleFSMCommand newCommand)
        {
            if (newCommand is ConnectionEstablishedCommand)
            {
                (newCommand as ConnectionEstablishedCommand).SetCompleted();
                // DiscardOld is passed, so ConnectedState enters without a command and only
                // restarts polling.
                mSoleFSM.SetNewState(typeof(ConnectedState), NewStateCommand.DiscardOld);
            }
            else if (newCommand is DiscardDataCommand)
            {
                mSoleFSM.SetNewState(typeof(DiscardDataState), NewStateCommand.SetNew, newCommand);
                return;
            }
            else if (newCommand is DisconnectCommand)
            {
                mSoleFSM.SetNewState(typeof(DisconnectedState), NewStateCommand.SetNew, newCommand);
            }
            else if (newCommand is StartRecordingCommand)
            {
                mSoleFSM.SetNewState(typeof(StartRecordingState), NewStateCommand.SetNew, newCommand);
                return;
            }
            else if (newCommand is StartSyncingCommand)
            {
                mSoleFSM.SetNewState(typeof(StartSyncState), NewStateCommand.SetNew, newCommand);
                return;
            }
            else
            {
                newCommand.SetRejected();
            }
        }
    }
}
