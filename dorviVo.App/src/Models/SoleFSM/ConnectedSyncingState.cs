/*
 * Entered when the sole reports a sync still running on connect. It logs and moves straight to
 * IdleState, and falls back to ConnectedState if that transition throws.
 */
using dorviVo.App.Models.SoleCommands;
using dorviVo.Base;
using GalaSoft.MvvmLight.Ioc;

namespace dorviVo.App.Models.SoleFSM
{
    internal class ConnectedSyncingState : BaseState
    {
        public ConnectedSyncingState(ISoleFSM mSoleFSM) : base(mSoleFSM)
        {
        }

        public override void OnEntry(ISoleFSMCommand currentCommand)
        {
            SimpleIoc.Default.GetInstance<ILogger>().Log("Connect: Sole is still syncing", LogTag.Soles);

            try
            {
                mSoleFSM.SetNewState(typeof(IdleState), NewStateCommand.DiscardOld);
            }
            catch
            {
                mSoleFSM.SetNewState(typeof(ConnectedState), NewStateCommand.DiscardOld);
            }
        }
    }
}
