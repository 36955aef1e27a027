/*
 * Gives the FSM states access to the connector, the current connection and device, shared status
 * flags, and the operations that switch state, schedule timers and scan.
 */
using System;
using System.Threading.Tasks;
using dorviVo.App.Models.SoleCommands;
using dorviVo.Base.SoleConnector;

namespace dorviVo.App.Models.SoleFSM
{
    /// <summary>
    /// What the FSM states may use of the sole model that runs them.
    /// </summary>
    public interface ISoleFSM
    {
        ISoleConnector SoleConnector { get; }

        ISoleConnection SoleConnection { get; set; }

        ISoleDevice SoleDevice { get; set; }

        ISoleDeviceStatus SoleDeviceStatus { get; set; }

        SoleConnectionState InternalConnectionState { get; set; }

        bool IsSetupActive { get; set; }

        bool IsConnectionActive { get; }

        void SetNewState(Type newState, NewStateCommand stateCommand);

        /// <summary>
        /// The command passed here is what the new state's OnEntry receives; StartSyncState uses
        /// this with SetNew to hand its StartSyncingCommand to SyncState.
        /// </summary>
        void SetNewState(Type newState, NewStateCommand stateCommand, ISoleFSMCommand command);

        void SetTimer(BaseState requestingState, int milliseconds);

        Task<bool> StartScanningAsync();

        Task StopScanningAsync();

        void ConnectionLost();

        void ConnectionEstablished();

        void OnDeviceStatusChanged(ISoleDeviceStatus deviceStatus);

        void ThrowIfNotBothSolesConnected();

        void StoreSoleDeviceToSettings(ISoleDevice soleDevice);

        void OnIdleStateEntered();

        /// <summary>
        /// StartSyncState passes this method and SyncTimeout as the callbacks of StartSyncAsync.
        /// </summary>
        void SyncFinished();

        void SyncTimeout();
    }
}
