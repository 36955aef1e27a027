namespace dorviVo.IxlaLio.Properties
{
    using System.Globalization;
    using System.Resources;

    /// <summary>
    /// Strongly typed access to Resources.resx: the twelve heatmap parameter images p0 to p11
    /// (placeholders of one size, 100 x 200, all pixels blank).
    /// </summary>
    internal class Resources
    {
        private static ResourceManager resourceMan;

        internal static ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                {
                    resourceMan = new ResourceManager("dorviVo.IxlaLio.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }

        internal static CultureInfo Culture { get; set; }

        internal static System.Drawing.Bitmap p0 => (System.Drawing.Bitmap)ResourceManager.GetObject("p0", Culture);
        internal static System.Drawing.Bitmap p1 => (System.Drawing.Bitmap)ResourceManager.GetObject("p1", Culture);
        internal static System.Drawing.Bitmap p2 => (System.Drawing.Bitmap)ResourceManager.GetObject("p2", Culture);
        internal static System.Drawing.Bitmap p3 => (System.Drawing.Bitmap)ResourceManager.GetObject("p3", Culture);
        internal static System.Drawing.Bitmap p4 => (System.Drawing.Bitmap)ResourceManager.GetObject("p4", Culture);
        internal static System.Drawing.Bitmap p5 => (System.Drawing.Bitmap)ResourceManager.GetObject("p5", Culture);
        internal static System.Drawing.Bitmap p6 => (System.Drawing.Bitmap)ResourceManager.GetObject("p6", Culture);
        internal static System.Drawing.Bitmap p7 => (System.Drawing.Bitmap)ResourceManager.GetObject("p7", Culture);
        internal static System.Drawing.Bitmap p8 => (System.Drawing.Bitmap)ResourceManager.GetObject("p8", Culture);
        internal static System.Drawing.Bitmap p9 => (System.Drawing.Bitmap)ResourceManager.GetObject("p9", Culture);
        internal static System.Drawing.Bitmap p10 => (System.Drawing.Bitmap)ResourceManager.GetObject("p10", Culture);
        internal static System.Drawing.Bitmap p11 => (System.Drawing.Bitmap)ResourceManager.GetObject("p11", Culture);
    }
}
