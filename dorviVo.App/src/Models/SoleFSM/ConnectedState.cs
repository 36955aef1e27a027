/*
 * State for a fresh connection that does not yet know what the sole is doing. It polls the record
 * status on a timer. Entry accepts null, a ConnectCommand or a ConnectionEstablishedCommand,
 * completes a ConnectCommand, and arms a timer with zero delay. Each TimerCommand runs
 * CheckSoleState. If that call has not moved the FSM elsewhere, the timer is armed again for one
 * second, so polling goes on until the sole reports Recording or DataAvailable. A
 * ConnectionEstablishedCommand re-enters this state and restarts polling. A DisconnectCommand is
 * passed on to DisconnectedState, and any other command is rejected.
 */
using System;
using dorviVo.App.Models.SoleCommands;

namespace dorviVo.App.Models.SoleFSM
{
    internal class ConnectedState : BaseState
    {
        /// <summary>
        /// 1 * 1000 gives 1000 ms between record-status checks after the first one.
        /// </summary>
        public const int STATE_CHECK_DELAY_MS = 1 * 1000;

        public ConnectedState(ISoleFSM mSoleFSM) : base(mSoleFSM)
        {
        }

        public override void OnEntry(ISoleFSMCommand currentCommand)
        {
            // Any other command type breaks into an attached debugger and then throws.
            if (currentCommand != null && !(currentCommand is ConnectCommand) && !(currentCommand is ConnectionEstablishedCommand))
            {
                 System.Diagnostics.Debugger.Break();
                throw new Exception("Invalid command");
            }

            (currentCommand as ConnectCommand)?.SetCompleted();

            // A zero delay makes the first status check run right away instead of after a second.
            mSoleFSM.SetTimer(this, 0);
        }

        public override void OnRun(ISoleFSMCommand newCommand)
        {
            if (newCommand is ConnectionEstablishedCommand)
            {
                // Re-entering this state with the command runs OnEntry again, which accepts it and
                // restarts polling at zero delay.
                mSoleFSM.SetNewState(typeof(ConnectedState), NewStateCommand.SetNew, newCommand);
                (newCommand as ConnectionEstablishedCommand).SetCompleted();
                return;
            }
            else if (newCommand is DisconnectCommand)
            {
                mSoleFSM.SetNewState(typeof(DisconnectedState), NewStateCommand.SetNew, newCommand);
                return;
            }
            else if (newCommand is TimerCommand)
            {
                (newCommand as TimerCommand).SetCompleted();
                // The timer command is completed before the check, so a long blocking status
                // request does not hold it open.
                if (!CheckSoleState())
                {
                    mSoleFSM.SetTimer(this, STATE_CHECK_DELAY_MS);
                }
            }
            else
            {
                newCommand.SetRejected();
            }
        }

        /// <summary>
        /// Returns true only after it has switched the FSM to another state. False means the caller
        /// should poll again. Undefined status, a task that did not run to completion, and any
        /// exception all give false.
        /// </summary>
        private bool CheckSoleState()
        {
            try
            {
                var task = mSoleFSM.SoleConnection.RequestRecordStatusAsync();
                task.Wait();
                if (task.Status != System.Threading.Tasks.TaskStatus.RanToCompletion)
                    return false;

                switch (task.Result.CheckRecordStateStopped())
                {
                    case Base.SoleConnector.CheckRecordStateResult.Undefined:
                        return false;
                    case Base.SoleConnector.CheckRecordStateResult.Recording:
                        mSoleFSM.SetNewState(typeof(ConnectedRecordingState), NewStateCommand.DiscardOld);
                        break;
                    case Base.SoleConnector.CheckRecordStateResult.DataAvailable:
                        mSoleFSM.SetNewState(typeof(ConnectedRequestSyncStatusState), NewStateCommand.DiscardOld);
                        break;
                    default:
                         System.Diagnostics.Debugger.Break();
                    // This exception is caught by the catch below, so an unknown result also
                    // yields false and another poll.
                    throw new ArgumentOutOfRangeException();
                }

                return true;
            }
            catch
            {
            }
            
            return false;
        }
    }
}
