/*
 * Stores a module's active flag as given; null is kept, so callers must handle it as well as true
 * and false.
 */
namespace dorviVo.SoleConnector
{
    using dorviVo.Base.SoleConnector;

    /// <summary>
    /// Holds SoleDevices module's status
    /// </summary>
    public class SoleDeviceModuleStatus : ISoleDeviceModuleStatus
    {
        public SoleDeviceModuleStatus(bool? isActive)
        {
            IsActive = isActive;
        }

        public bool? IsActive { get; }
    }
}
