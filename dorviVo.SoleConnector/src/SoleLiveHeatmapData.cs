/*
 * Carries one live heatmap frame for a sole: raw pressure values, RGBA image bytes, dimensions and
 * a timestamp, all fixed at construction.
 */
using dorviVo.Base.SoleConnector;

#nullable enable

namespace dorviVo.SoleConnector
{
    internal class SoleLiveHeatmapData : ISoleLiveHeatmapData
    {
        public bool IsPrimarySole { get; }
        public int[]? PressureData { get; }
        public byte[]? ImageBytes { get; }
        public uint Length { get; }
        public uint Width { get; }
        public uint Height { get; }
        public long Timestamp { get; }

        /// <summary>
        /// The arrays are stored by reference, so changes the caller makes to them later show
        /// through the properties.
        /// </summary>
        public SoleLiveHeatmapData(bool isPrimarySole, int[] pressureData, byte[] rgba, uint length, uint width, uint height, long timestamp)
        {
            IsPrimarySole = isPrimarySole;
            PressureData = pressureData;
            ImageBytes = rgba;
            Length = length;
            Width = width;
            Height = height;
            Timestamp = timestamp;
        }

        /// <summary>
        /// Produces an empty frame: null arrays, with Length, Width, Height and Timestamp left at
        /// zero, so readers must null-check the arrays.
        /// </summary>
        public SoleLiveHeatmapData()
        {
            IsPrimarySole = false;
            PressureData = null;
            ImageBytes = null;
        }
    }
}
