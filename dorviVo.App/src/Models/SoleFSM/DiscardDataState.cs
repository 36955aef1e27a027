/*
 * Runs a DiscardDataCommand. It asks the connection to discard the stored data, then completes the
 * command or sets the error on it, and returns to IdleState.
 */
using System;
using dorviVo.App.Models.SoleCommands;

namespace dorviVo.App.Models.SoleFSM
{
    internal class DiscardDataState : BaseState
    {
        public DiscardDataState(ISoleFSM mSoleFSM) : base(mSoleFSM)
        {
        }

        public override void OnEntry(ISoleFSMCommand currentCommand)
        {
            if (currentCommand != null && !(currentCommand is DiscardDataCommand))
            {
                System.Diagnostics.Debugger.Break();
                throw new Exception("Invalid command");
            }

            // A null command passes the type check above but is rejected here.
            DiscardDataCommand cmd = (currentCommand as DiscardDataCommand) ?? throw new Exception("Invalid command");

            try
            {
                mSoleFSM.SoleConnection.DiscardDataAsync().Wait();
                cmd.SetCompleted();
            }
            catch (Exception e)
            {
                cmd.SetException(e);
            }
            finally
            {
                // Done in finally so that the FSM returns to IdleState even when the discard
                // fails.
                mSoleFSM.SetNewState(typeof(IdleState), NewStateCommand.DiscardOld);
            }
        }
    }
}
