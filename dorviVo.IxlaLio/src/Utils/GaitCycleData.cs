using System;

namespace dorviVo.IxlaLio.Utils
{
    /// <summary>
    /// Gait statistics of a time window as the analyzer reports them to the test view and the
    /// PDF report. Symmetries run from -1 (all left) to 1 (all right), back-front from -1 (all
    /// back) to 1 (all front) and inside-outside from -1 (all inside) to 1 (all outside);
    /// percentages are fractions of 1. The MeanSD values are standard deviations over the
    /// window's strides.
    /// </summary>
    public class GaitCycleData
    {
        public TimeSpan GaitCycleDuration { get; set; }
        public double Cadence { get; set; }
        public TimeSpan DoubleSupportDuration { get; set; }
        public double DoubleSupportPercentage { get; set; }
        public double Symmetry { get; set; }

        public double GroundContactPercentageLeft { get; set; }
        public TimeSpan GroundContactDurationLeft { get; set; }
        public double GroundContactPercentageRight { get; set; }
        public TimeSpan GroundContactDurationRight { get; set; }

        public double AirPercentageLeft { get; set; }
        public TimeSpan AirDurationLeft { get; set; }
        public double AirPercentageRight { get; set; }
        public TimeSpan AirDurationRight { get; set; }

        public double GroundPressureSymmetry { get; set; }
        public double GroundPressureSymmetryInsideOutsideLeft { get; set; }
        public double GroundPressureSymmetryInsideOutsideRight { get; set; }
        public double GroundPressureSymmetryBackFrontLeft { get; set; }
        public double GroundPressureSymmetryBackFrontRight { get; set; }

        public uint StrideCount { get; set; }
        public double StrideLength { get; set; }
        public double StrideSpeed { get; set; }
        /// <summary>
        /// Length of the window in milliseconds.
        /// </summary>
        public ulong TestDuration { get; set; }

        public double MeanSDDoubleSupportDuration { get; set; }
        public double MeanSDDoubleSupportRatio { get; set; }
        public double MeanSDGroundPressureSymmetryBoth { get; set; }
        public double MeanSDGaitCycleDurationBoth { get; set; }
        public double MeanSDGroundContactDurationBoth { get; set; }
        public double MeanSDStrideAirDurationBoth { get; set; }
        public double MeanSDGroundAirRatioBoth { get; set; }
        public double MeanSDGroundPressureSymmetryAnteroposteriorBoth { get; set; }
        public double MeanSDGroundPressureSymmetryMediolateralBoth { get; set; }

        public double MeanSDGaitCycleDurationLeft { get; set; }
        public double MeanSDGroundContactDurationLeft { get; set; }
        public double MeanSDStrideAirDurationLeft { get; set; }
        public double MeanSDGroundAirRatioLeft { get; set; }
        public double MeanSDGroundPressureSymmetryAnteroposteriorLeft { get; set; }
        public double MeanSDGroundPressureSymmetryMediolateralLeft { get; set; }

        public double MeanSDGaitCycleDurationRight { get; set; }
        public double MeanSDGroundContactDurationRight { get; set; }
        public double MeanSDStrideAirDurationRight { get; set; }
        public double MeanSDGroundAirRatioRight { get; set; }
        public double MeanSDGroundPressureSymmetryAnteroposteriorRight { get; set; }
        public double MeanSDGroundPressureSymmetryMediolateralRight { get; set; }
    }
}
