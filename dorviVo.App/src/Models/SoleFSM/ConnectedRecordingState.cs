/*
 * Entered when a connected sole turns out to be still recording. It logs, cancels the recording
 * synchronously and asks for sync status. If the cancel throws, it falls back to ConnectedState,
 * which polls the record status again.
 */
using dorviVo.App.Models.SoleCommands;
using dorviVo.Base;
using GalaSoft.MvvmLight.Ioc;

namespace dorviVo.App.Models.SoleFSM
{
    internal class ConnectedRecordingState : BaseState
    {
        public ConnectedRecordingState(ISoleFSM mSoleFSM) : base(mSoleFSM)
        {
        }

        public override void OnEntry(ISoleFSMCommand currentCommand)
        {
            SimpleIoc.Default.GetInstance<ILogger>().Log("Connect: Sole is still recording", LogTag.Soles);

            try
            {
                // Wait wraps a failure of the cancel task in an exception, and the bare catch
                // below catches it.
                mSoleFSM.SoleConnection.CancelRecordingAsync().Wait();
                mSoleFSM.SetNewState(typeof(ConnectedRequestSyncStatusState), NewStateCommand.DiscardOld);
            }
            catch
            {
                mSoleFSM.SetNewState(typeof(ConnectedState), NewStateCommand.DiscardOld);
            }
        }
    }
}
