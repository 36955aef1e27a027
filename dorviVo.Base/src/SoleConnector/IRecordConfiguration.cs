/*
 * Holds per-sensor switches, sample periods and sample callbacks for a recording or a live
 * heatmap. The pressure, accel, gyro and magn callbacks share the shape (bool, long, int[]), while
 * the grf callback takes an int and three floats instead.
 */
namespace dorviVo.Base.SoleConnector
{
    using System;

    public interface IRecordConfiguration
    {
        Action<bool, long, int[]> pressureDelegate { get; set; }

        Action<bool, long, int[]> accelDelegate { get; set; }

        Action<bool, long, int[]> gyroDelegate { get; set; }

        Action<bool, long, int[]> magnDelegate { get; set; }

        Action<bool, long, int, float, float, float> grfDelegate { get; set; }

        bool IsPressureActivated { get; }

        bool IsAccelerationActivated { get; }

        bool IsGyroActivated { get; }

        bool IsMagnActivated { get; }

        bool IsGRFActivated { get; }

        ushort PressureSamplePeriod { get; }

        ushort AccelerationSamplePeriod { get; }

        ushort GyroSamplePeriod { get; }

        ushort MagnSamplePeriod { get; }
    }
}
