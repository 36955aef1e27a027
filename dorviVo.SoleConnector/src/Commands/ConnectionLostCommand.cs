/*
 * Carries no data. Rejecting it runs only the base no-op hook.
 */
namespace dorviVo.SoleConnector.Commands
{
	internal class ConnectionLostCommand : BaseCommand
	{
		public ConnectionLostCommand()
		{ }
	}
}
