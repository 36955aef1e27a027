/*
 * Holds which of the four sensors (pressure, acceleration, gyro, magnetometer) are switched on and
 * their sample periods, plus delegates that receive live samples. The flags and periods are set
 * once in the constructor and are read-only after that. Only the delegates can be replaced after
 * construction. Ground reaction force is always reported as off.
 */
using System;
using dorviVo.Base.SoleConnector;

namespace dorviVo.App.Utils
{
    /// <summary>
    /// Which sensors record or stream, at which sample periods, and the live data delegates.
    /// </summary>
    public class RecordConfiguration : IRecordConfiguration
    {
        /// <summary>
        /// The four flags and then the four periods follow the same sensor order. Swapping two
        /// arguments of the same type still compiles, so the order has to be kept by hand.
        /// </summary>
        public RecordConfiguration(
            bool isPressureActivated, bool isAccelerationActivated, bool isGyroActivated, bool isMagnActivated,
            ushort pressureSamplePeriod, ushort accelerationSamplePeriod, ushort gyroSamplePeriod, ushort magnSamplePeriod)
        {
            IsPressureActivated = isPressureActivated;
            IsAccelerationActivated = isAccelerationActivated;
            IsGyroActivated = isGyroActivated;
            IsMagnActivated = isMagnActivated;
            PressureSamplePeriod = pressureSamplePeriod;
            AccelerationSamplePeriod = accelerationSamplePeriod;
            GyroSamplePeriod = gyroSamplePeriod;
            MagnSamplePeriod = magnSamplePeriod;
        }

        /// <summary>
        /// None of the delegates is set by the constructor, so each stays null until a caller
        /// assigns it.
        /// </summary>
        public Action<bool, long, int[]> pressureDelegate { get; set; }

        public Action<bool, long, int[]> accelDelegate { get; set; }

        public Action<bool, long, int[]> gyroDelegate { get; set; }

        public Action<bool, long, int[]> magnDelegate { get; set; }

        public Action<bool, long, int, float, float, float> grfDelegate { get; set; }

        public bool IsPressureActivated { get; }

        public bool IsAccelerationActivated { get; }

        public bool IsGyroActivated { get; }

        public bool IsMagnActivated { get; }

        /// <summary>
        /// No setting switches the ground reaction force on (the OSC GRF output is disabled as well).
        /// </summary>
        public bool IsGRFActivated => false;

        /// <summary>
        /// The periods are ushort, so each lies in 0 to 65535, whatever the unit.
        /// </summary>
        public ushort PressureSamplePeriod { get; }

        public ushort AccelerationSamplePeriod { get; }

        public ushort GyroSamplePeriod { get; }

        public ushort MagnSamplePeriod { get; }
    }
}
