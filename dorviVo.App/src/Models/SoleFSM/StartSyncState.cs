/*
 * Starts data collecting and then the sync, and hands the sync's outcome on to SyncState.
 */
using System;
using dorviVo.App.Models.SoleCommands;
using dorviVo.App.Utils;

namespace dorviVo.App.Models.SoleFSM
{
    /// <summary>
    /// Starts collecting the data and the sync on the soles; the soles report the end through
    /// SoleModel.SyncFinished or SyncTimeout.
    /// </summary>
    internal class StartSyncState : BaseState
    {
        public StartSyncState(ISoleFSM mSoleFSM) : base(mSoleFSM)
        {
        }

        public override void OnEntry(ISoleFSMCommand currentCommand)
        {
            StartSyncingCommand cmd = (currentCommand as StartSyncingCommand) ?? throw new Exception("Invalid command");

            try
            {
                // The two calls run in order. A failure in either one lands in the catch, so the
                // command fails and the FSM returns to ConnectedState.
                mSoleFSM.SoleConnection.StartDataCollectingAsync(RecordHelper.GetRecordConfiguration()).Wait();
                mSoleFSM.SoleConnection.StartSyncAsync(cmd.RecordId, cmd.LoadingProgressCallback, mSoleFSM.SyncFinished, mSoleFSM.SyncTimeout).Wait();
                cmd.SetCompleted();
                // SetNew passes this same command to SyncState's OnEntry, which reads its
                // SyncFinishedCallback.
                mSoleFSM.SetNewState(typeof(SyncState), NewStateCommand.SetNew, cmd);
            }
            catch (Exception e)
            {
                cmd.SetException(e);
                mSoleFSM.SetNewState(typeof(ConnectedState), NewStateCommand.DiscardOld);
            }
        }
    }
}
