/*
 * One live heatmap frame: raw pressure values, image bytes with width and height, a timestamp, and
 * which sole sent it.
 */
namespace dorviVo.Base.SoleConnector
{
    public interface ISoleLiveHeatmapData
    {
        bool IsPrimarySole { get; }

        int[] PressureData { get; }

        byte[] ImageBytes { get; }

        uint Width { get; }

        uint Height { get; }

        long Timestamp { get; }
    }
}
