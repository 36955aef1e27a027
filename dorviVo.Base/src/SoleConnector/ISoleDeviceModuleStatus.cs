/*
 * A module's active flag, nullable so it can be left unset.
 */
namespace dorviVo.Base.SoleConnector
{
    public interface ISoleDeviceModuleStatus
    {
        bool? IsActive { get; }
    }
}
