/*
 * Recorded bytes for each sensor, each given both as raw data and in a CSV byte form.
 */
namespace dorviVo.Base.SoleConnector
{
    public interface IRecordData
    {
        byte[] PressureData { get; }

        byte[] PressureCsvData { get; }

        byte[] AccelerationData { get; }

        byte[] AccelerationCsvData { get; }

        byte[] GyroData { get; }

        byte[] GyroCsvData { get; }

        byte[] MagnData { get; }

        byte[] MagnCsvData { get; }
    }
}
