/*
 * Immutable snapshot of both soles' battery levels, their charging flags and the left sole's
 * status, all set once in the constructor.
 */
using dorviVo.Base.SoleConnector;

namespace dorviVo.SoleConnector
{
    public class SoleDeviceStatus : ISoleDeviceStatus
    {
        public double BatteryRight { get; }
        public double BatteryLeft { get; }

        public bool IsChargingRight { get; }
        public bool IsChargingLeft { get; }

        public LeftSoleStatusEnum LeftSoleStatus { get; }

        /// <summary>
        /// Parameters come right before left, so swapping the arguments silently swaps the sides.
        /// </summary>
        public SoleDeviceStatus(double battery_right, double battery_left, bool isCharging_right, bool isCharging_left, LeftSoleStatusEnum leftSoleStatus)
        {
            BatteryRight = battery_right;
            BatteryLeft = battery_left;

            IsChargingRight = isCharging_right;
            IsChargingLeft = isCharging_left;

            LeftSoleStatus = leftSoleStatus;
        }
    }
}
