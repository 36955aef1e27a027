using dorviVo.App.Models.SoleCommands;

namespace dorviVo.App.Models.SoleFSM
{
    /// <summary>
    /// Last state: shuts the sole connector down so its threads end; every later command is rejected.
    /// </summary>
    internal class ShutdownState : BaseState
    {
        public ShutdownState(ISoleFSM mSoleFSM) : base(mSoleFSM)
        {
        }

        public override void OnEntry(ISoleFSMCommand currentCommand)
        {
            mSoleFSM.SoleConnector?.ShutdownAsync().Wait();
            (currentCommand as ShutdownCommand)?.SetCompleted();
        }
    }
}
