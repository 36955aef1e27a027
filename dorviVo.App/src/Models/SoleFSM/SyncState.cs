using System;
using dorviVo.App.Models.SoleCommands;

namespace dorviVo.App.Models.SoleFSM
{
    /// <summary>
    /// The soles sync; the callback of the StartSyncingCommand goes on to FinishSyncState with the
    /// SyncFinishedCommand. An abort or a timeout ends the sync without keeping its data.
    /// </summary>
    internal class SyncState : BaseState
    {
        private Action mSyncFinishedCallback;

        public SyncState(ISoleFSM mSoleFSM) : base(mSoleFSM)
        {
        }

        public override void OnEntry(ISoleFSMCommand currentCommand)
        {
            mSyncFinishedCallback = (currentCommand as StartSyncingCommand)?.SyncFinishedCallback;
        }

        public override void OnRun(ISoleFSMCommand newCommand)
        {
            if (newCommand is SyncFinishedCommand)
            {
                (newCommand as SyncFinishedCommand).SyncFinishedCallback = mSyncFinishedCallback;
                mSoleFSM.SetNewState(typeof(FinishSyncState), NewStateCommand.SetNew, newCommand);
            }
            else if (newCommand is AbortSyncingCommand)
            {
                mSoleFSM.SetNewState(typeof(AbortSyncState), NewStateCommand.SetNew, newCommand);
            }
            else if (newCommand is SyncTimeoutCommand)
            {
                (newCommand as SyncTimeoutCommand).SetCompleted();
                mSoleFSM.SetNewState(typeof(AbortSyncState), NewStateCommand.SetNew, new AbortSyncingCommand());
            }
            else
            {
                newCommand.SetRejected();
            }
        }
    }
}
