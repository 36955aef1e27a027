/*
 * Holds the output of a data collection as eight read-only byte arrays, a raw form and a CSV form
 * for each of pressure, acceleration, gyro and magn data, exposed through IRecordData.
 */
namespace dorviVo.SoleConnector
{
    using dorviVo.Base.SoleConnector;

    /// <inheritdoc />
    internal class RecordData : IRecordData
    {
        /// <summary>
        /// Arguments come in raw/CSV pairs per sensor; each array reference is stored as passed,
        /// with no copy or null check, so later changes to a passed array show through these
        /// properties.
        /// </summary>
        public RecordData(
            byte[] pressureData,
            byte[] pressureCsvData,

            byte[] accelerationData,
            byte[] accelerationCsvData,

            byte[] gyroData,
            byte[] gyroCsvData,

            byte[] magnData,
            byte[] magnCsvData)
        {
            PressureData = pressureData;
            PressureCsvData = pressureCsvData;
            AccelerationData = accelerationData;
            AccelerationCsvData = accelerationCsvData;
            GyroData = gyroData;
            GyroCsvData = gyroCsvData;
            MagnData = magnData;
            MagnCsvData = magnCsvData;
        }

        /// <inheritdoc/>
        public byte[] PressureData { get; }

        /// <inheritdoc/>
        public byte[] PressureCsvData { get; }

        /// <inheritdoc/>
        public byte[] AccelerationData { get; }

        /// <inheritdoc/>
        public byte[] AccelerationCsvData { get; }

        /// <inheritdoc/>
        public byte[] GyroData { get; }

        /// <inheritdoc/>
        public byte[] GyroCsvData { get; }

        /// <inheritdoc/>
        public byte[] MagnData { get; }

        /// <inheritdoc/>
        public byte[] MagnCsvData { get; }
    }
}
