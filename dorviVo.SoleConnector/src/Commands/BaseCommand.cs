/*
 * Root of all commands. Its rejection hook does nothing unless a subclass overrides it.
 */
namespace dorviVo.SoleConnector.Commands
{
	internal abstract class BaseCommand
	{
		public virtual void SetRejected()
		{ }
	}
}
