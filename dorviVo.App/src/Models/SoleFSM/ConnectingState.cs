/*
 * Handles a ConnectCommand. It stops scanning, connects to the command's device through
 * SoleConnector with the FSM's callbacks, requests the device status, and requires both soles to
 * be connected. It then stores the device in the settings and passes the command to
 * ConnectedState, whose entry completes it. A failure at each step sets an exception on the
 * command and moves to DisconnectedState, so the caller waiting on the command gets an error.
 */
using System;
using dorviVo.App.Models.SoleCommands;
using dorviVo.App.Properties;
using dorviVo.Base.SoleConnector;

namespace dorviVo.App.Models.SoleFSM
{
    internal class ConnectingState : BaseState
    {
        public ConnectingState(ISoleFSM mSoleFSM) : base(mSoleFSM)
        {
        }

        public override void OnEntry(ISoleFSMCommand currentCommand)
        {
            if (currentCommand != null && !(currentCommand is ConnectCommand))
            {
                System.Diagnostics.Debugger.Break();
                throw new Exception("Invalid command");
            }
            // Null is rejected here as well, although the check above lets it through. This state
            // cannot work without a device to connect to.
            ConnectCommand cmd = (currentCommand as ConnectCommand) ?? throw new Exception("Invalid command");

            try
            {
                // Scanning is stopped before the connection attempt begins.
                mSoleFSM.StopScanningAsync().Wait();

                // Connecting is published before Connect is called, and Connected only after
                // Connect returns.
                mSoleFSM.InternalConnectionState = SoleConnectionState.Connecting;
                mSoleFSM.SoleDevice = cmd.SoleDevice;

                try
                {
                    mSoleFSM.SoleConnection = mSoleFSM.SoleConnector.Connect(cmd.SoleDevice, mSoleFSM.ConnectionLost, mSoleFSM.ConnectionEstablished, mSoleFSM.OnDeviceStatusChanged);
                    mSoleFSM.IsSetupActive = true;
                    mSoleFSM.InternalConnectionState = SoleConnectionState.Connected;
                }
                catch
                {
                    // The caller sees only the localized could-not-connect message. The original
                    // exception is not attached.
                    cmd.SetException(new Exception(Resources.Error_CouldNotConnect));
                    mSoleFSM.SetNewState(typeof(DisconnectedState), NewStateCommand.DiscardOld);
                    return;
                }

                try
                {
                    var task = mSoleFSM.SoleConnection.RequestStatusAsync();
                    task.Wait();

                    mSoleFSM.SoleDeviceStatus = task.Result;
                    // A failed status request and a missing second sole are both reported as the
                    // secondary sole being disconnected.
                    mSoleFSM.ThrowIfNotBothSolesConnected();
                }
                catch
                {
                    cmd.SetException(new Exception(Resources.Error_Sole_SecondaryDisconnected));
                    mSoleFSM.SetNewState(typeof(DisconnectedState), NewStateCommand.DiscardOld);
                    return;
                }

                // The device is saved only after both soles are confirmed, so a failed attempt
                // does not replace the stored device.
                mSoleFSM.StoreSoleDeviceToSettings(mSoleFSM.SoleDevice);

                mSoleFSM.SetNewState(typeof(ConnectedState), NewStateCommand.SetNew, cmd);
            }
            catch (Exception e)
            {
                cmd.SetException(e);
                // The outer catch covers failures outside the inner blocks, such as stopping the
                // scan, and resets the published state to Disconnected.
                mSoleFSM.InternalConnectionState = SoleConnectionState.Disconnected;
                mSoleFSM.SetNewState(typeof(DisconnectedState), NewStateCommand.DiscardOld);
            }
        }
    }
}
