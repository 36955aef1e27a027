/*
 * Data-free command. Rejecting it runs only the base no-op hook.
 */
using dorviVo.Base.SoleConnector;

namespace dorviVo.SoleConnector.Commands
{
	internal class ShutdownCommand : BaseCommand
	{
		public ShutdownCommand()
		{ }
	}
}
