/*
 * Empty command. It has no task, and rejecting it does nothing.
 */
namespace dorviVo.SoleConnector.Commands
{
	internal class ReconnectCommand : BaseCommand
	{
	}
}
