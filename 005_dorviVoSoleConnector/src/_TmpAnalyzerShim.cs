namespace dorviVo.IxlaLio
{
    public class Analyzer
    {
        public static void LoadHeatmapParamMatrices(System.Func<byte, int[], ushort, ushort, byte, bool> f, out ushort l, out ushort r) { l = 0; r = 0; }
    }
}
