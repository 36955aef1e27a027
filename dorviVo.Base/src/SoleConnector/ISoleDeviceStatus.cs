/*
 * Battery and charging state for each side, with the left sole's status given as
 * LeftSoleStatusEnum.
 */
namespace dorviVo.Base.SoleConnector
{
    public interface ISoleDeviceStatus
    {
        double BatteryRight { get; }

        double BatteryLeft { get; }

        bool IsChargingRight { get; }

        bool IsChargingLeft { get; }

        LeftSoleStatusEnum LeftSoleStatus { get; }
    }
}
