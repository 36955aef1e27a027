/*
 * State with no sole connection. The sole may be scanning for devices here. On entry it accepts
 * null or a DisconnectCommand. If a connection is active, it optionally clears the saved device,
 * resets the setup flag and connection state, disconnects, and drops the connection and device. It
 * then optionally starts scanning, retrying through the timer. In OnRun a ConnectCommand moves to
 * ConnectingState, and a further DisconnectCommand only resets the flags. A TimerCommand retries
 * scanning every 500 ms until StartScanningAsync returns true. Other commands are rejected.
 */
using System;
using dorviVo.App.Models.SoleCommands;
using dorviVo.Base.SoleConnector;

namespace dorviVo.App.Models.SoleFSM
{
    internal class DisconnectedState : BaseState
    {
        /// <summary>
        /// Delay in ms between attempts to start scanning after a failed one.
        /// </summary>
        private const int START_SCANNING_RETRY_MS = 500;

        public DisconnectedState(ISoleFSM mSoleFSM) : base(mSoleFSM)
        {
        }

        public override void OnEntry(ISoleFSMCommand currentCommand)
        {
            if (currentCommand != null && !(currentCommand is DisconnectCommand))
            {
                System.Diagnostics.Debugger.Break();
                throw new Exception("Invalid command");
            }

            // With no entry command, a local DisconnectCommand built with two false arguments
            // stands in, so the code below can complete it the same way. It is not handed to
            // anyone.
            DisconnectCommand cmd = (currentCommand as DisconnectCommand) ?? new DisconnectCommand(false, false);

            try
            {
                // When no connection is active, the command completes at once. No device is
                // cleared and scanning is not started, even if requested.
                if (!mSoleFSM.IsConnectionActive)
                {
                    cmd.SetCompleted();
                    return;
                }

                if (cmd.DoClearSavedDevice)
                {
                    mSoleFSM.StoreSoleDeviceToSettings(null);
                }

                mSoleFSM.IsSetupActive = false;
                mSoleFSM.InternalConnectionState = SoleConnectionState.Disconnected;

                // The null-conditional call skips the disconnect when there is no connection
                // object. The fields are cleared either way.
                mSoleFSM.SoleConnection?.DisconnectAsync().Wait();
                mSoleFSM.SoleConnection = null;
                mSoleFSM.SoleDevice = null;

                if (cmd.DoStartScanning)
                {
                    var task = mSoleFSM.StartScanningAsync();
                    task.Wait();
                    if (!task.Result)
                    {
                        // The retry comes back as a TimerCommand in OnRun below.
                        mSoleFSM.SetTimer(this, START_SCANNING_RETRY_MS);
                    }
                }

                cmd.SetCompleted();
            }
            catch (Exception e)
            {
                // Errors go to the command instead of propagating, and the FSM stays in this
                // state.
                cmd.SetException(e);
            }
        }

        public override void OnRun(ISoleFSMCommand newCommand)
        {
            if (newCommand is ConnectCommand)
            {
                mSoleFSM.SetNewState(typeof(ConnectingState), NewStateCommand.SetNew, newCommand);
                return;
            }
            else if (newCommand is DisconnectCommand)
            {
                (newCommand as DisconnectCommand).SetCompleted();
                // A repeated disconnect only resets the flags. It does not touch the connection or
                // scanning.
                mSoleFSM.IsSetupActive = false;
                mSoleFSM.InternalConnectionState = SoleConnectionState.Disconnected;
            }
            else if (newCommand is TimerCommand)
            {
                (newCommand as TimerCommand).SetCompleted();

                // Each timer tick tries again, and the timer is armed again until scanning starts.
                var task = mSoleFSM.StartScanningAsync();
                task.Wait();
                if (!task.Result)
                {
                    mSoleFSM.SetTimer(this, START_SCANNING_RETRY_MS);
                    return;
                }
            }
            else
            {
                newCommand.SetRejected();
            }
        }
    }
}
