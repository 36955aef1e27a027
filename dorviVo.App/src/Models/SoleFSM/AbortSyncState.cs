/*
 * Sole FSM state that may be entered only with an AbortSyncingCommand. It cancels the sync on the
 * connection, blocking until done, completes the command, and then moves to FinishSyncState, which
 * stops data collection.
 */
using System;
using dorviVo.App.Models.SoleCommands;
using dorviVo.App.Properties;
using dorviVo.Base;

namespace dorviVo.App.Models.SoleFSM
{
    internal class AbortSyncState : BaseState
    {
        public AbortSyncState(ISoleFSM mSoleFSM) : base(mSoleFSM)
        {
        }

        public override void OnEntry(ISoleFSMCommand currentCommand)
        {
            if (!(currentCommand is AbortSyncingCommand))
            {
                throw new Exception("Invalid command");
            }

            // Wait blocks the FSM until the cancel finishes. A failure surfaces as an exception
            // out of OnEntry.
            mSoleFSM.SoleConnection.CancelSyncAsync().Wait();
            (currentCommand as AbortSyncingCommand).SetCompleted();

            mSoleFSM.SetNewState(typeof(FinishSyncState), NewStateCommand.KeepOld);
        }
    }
}
