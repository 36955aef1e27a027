/*
 * Stores nullable recording flags for the pressure, acceleration, gyro and magnetometer channels
 * on each side. CheckRecordStateRecording compares these flags against a record configuration, and
 * CheckRecordStateStopped compares them against every channel being off. Both methods return
 * Unknown as soon as any of the eight flags is null. OK or NotOK is reached only when all eight
 * are known.
 */
using dorviVo.Base.SoleConnector;

namespace dorviVo.SoleConnector
{
    public class SoleDeviceRecordStatus : ISoleDeviceRecordStatus
    {
        /// <summary>
        /// A null in this or any other flag makes both check methods return Unknown.
        /// </summary>
        public bool? IsRecordingPressureLeft { get; }
        public bool? IsRecordingPressureRight { get; }
        public bool? IsRecordingAccelerationLeft { get; }
        public bool? IsRecordingAccelerationRight { get; }
        public bool? IsRecordingGyroLeft { get; }
        public bool? IsRecordingGyroRight { get; }
        public bool? IsRecordingMagnLeft { get; }
        public bool? IsRecordingMagnRight { get; }

        public SoleDeviceRecordStatus(bool? isRecordingPressureLeft, bool? isRecordingPressureRight,
                                      bool? isRecordingAccelerationLeft, bool? isRecordingAccelerationRight,
                                      bool? isRecordingGyroLeft, bool? isRecordingGyroRight, bool? isRecordingMagnLeft,
                                      bool? isRecordingMagnRight)
        {
            IsRecordingPressureLeft = isRecordingPressureLeft;
            IsRecordingPressureRight = isRecordingPressureRight;
            IsRecordingAccelerationLeft = isRecordingAccelerationLeft;
            IsRecordingAccelerationRight = isRecordingAccelerationRight;
            IsRecordingGyroLeft = isRecordingGyroLeft;
            IsRecordingGyroRight = isRecordingGyroRight;
            IsRecordingMagnLeft = isRecordingMagnLeft;
            IsRecordingMagnRight = isRecordingMagnRight;
        }

        public CheckRecordStateResult CheckRecordStateRecording(IRecordConfiguration recordConfiguration)
        {
            // The array exists only for the null scan; one null, e.g. IsRecordingGyroRight,
            // returns Unknown even if every other flag contradicts the configuration.
            foreach (var v in new bool?[]
                     {
                         IsRecordingPressureLeft,
                         IsRecordingPressureRight,
                         IsRecordingAccelerationLeft,
                         IsRecordingAccelerationRight,
                         IsRecordingGyroLeft,
                         IsRecordingGyroRight,
                         IsRecordingMagnLeft,
                         IsRecordingMagnRight
                     })
            {
                if (v == null)
                {
                    return CheckRecordStateResult.Unknown;
                }
            }

            // Each configuration flag must match both sides, so with pressure activated, left true
            // and right false gives NotOK. The nulls are already excluded, so these lifted
            // comparisons act as plain boolean equality.
            if (IsRecordingPressureLeft == recordConfiguration.IsPressureActivated
                && IsRecordingPressureRight == recordConfiguration.IsPressureActivated
                && IsRecordingAccelerationLeft == recordConfiguration.IsAccelerationActivated
                && IsRecordingAccelerationRight == recordConfiguration.IsAccelerationActivated
                && IsRecordingGyroLeft == recordConfiguration.IsGyroActivated
                && IsRecordingGyroRight == recordConfiguration.IsGyroActivated
                && IsRecordingMagnLeft == recordConfiguration.IsMagnActivated
                && IsRecordingMagnRight == recordConfiguration.IsMagnActivated)
            {
                return CheckRecordStateResult.OK;
            }
            return CheckRecordStateResult.NotOK;
        }

        /// <summary>
        /// Needs no configuration: stopped means every channel on both sides reports false.
        /// </summary>
        public CheckRecordStateResult CheckRecordStateStopped()
        {
            foreach (var v in new bool?[]
                     {
                         IsRecordingPressureLeft,
                         IsRecordingPressureRight,
                         IsRecordingAccelerationLeft,
                         IsRecordingAccelerationRight,
                         IsRecordingGyroLeft,
                         IsRecordingGyroRight,
                         IsRecordingMagnLeft,
                         IsRecordingMagnRight
                     })
            {
                if (v == null)
                {
                    return CheckRecordStateResult.Unknown;
                }
            }

            // Comparing with false is required because the properties are nullable; after the null
            // scan, a single true flag yields NotOK.
            if (IsRecordingPressureLeft == false
                && IsRecordingPressureRight == false
                && IsRecordingAccelerationLeft == false
                && IsRecordingAccelerationRight == false
                && IsRecordingGyroLeft == false
                && IsRecordingGyroRight == false
                && IsRecordingMagnLeft == false
                && IsRecordingMagnRight == false)
            {
                return CheckRecordStateResult.OK;
            }
            return CheckRecordStateResult.NotOK;
        }
    }
}
