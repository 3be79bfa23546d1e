namespace BrameVio._3P.Tools.Media
{
    using System.Collections.Generic;
    using System.Drawing;
    using System.Drawing.Imaging;

    public static class ImageUtilities
    {
        /// <summary>
        /// Returns a 24-bit RGB copy of the frame with each barcode region filled in the colour.
        /// </summary>
        public static Bitmap FillBarcodeRegion(Color color, Bitmap image, IEnumerable<Point[]> regions)
        {
            Bitmap result = new Bitmap(image.Width, image.Height, PixelFormat.Format24bppRgb);
            using (Graphics g = Graphics.FromImage(result))
            using (Brush brush = new SolidBrush(color))
            {
                g.DrawImage(image, 0, 0, image.Width, image.Height);
                foreach (Point[] region in regions)
                {
                    g.FillPolygon(brush, region);
                }
            }
            return result;
        }
    }
}
