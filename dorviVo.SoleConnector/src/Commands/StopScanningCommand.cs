/*
 * Empty command. Rejecting it triggers only the base no-op.
 */
namespace dorviVo.SoleConnector.Commands
{
	internal class StopScanningCommand : BaseCommand
	{
	}
}
