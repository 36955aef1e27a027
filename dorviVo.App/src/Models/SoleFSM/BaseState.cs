/*
 * Base for sole FSM states. Each holds the ISoleFSM it drives. OnEntry and OnExit do nothing by
 * default, and OnRun rejects every command, so a state overrides only what it accepts.
 */
using dorviVo.App.Models.SoleCommands;

namespace dorviVo.App.Models.SoleFSM
{
    public abstract class BaseState
    {
        protected ISoleFSM mSoleFSM { get; set; }

        protected BaseState(ISoleFSM mSoleFSM)
        {
            this.mSoleFSM = mSoleFSM;
        }

        public virtual void OnEntry(ISoleFSMCommand currentCommand)
        {
        }

        public virtual void OnRun(ISoleFSMCommand newCommand)
        {
            newCommand.SetRejected();
        }

        public virtual void OnExit()
        {
        }
    }
}
