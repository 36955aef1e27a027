/*
 * Payload-free command. It inherits the no-op rejection hook, so rejecting it signals nobody.
 */
namespace dorviVo.SoleConnector.Commands
{
	internal class ConnectFailedCommand : BaseCommand
	{
		public ConnectFailedCommand()
		{ }
	}
}
