// Stand-in for the scanner's TWAIN driver image transfer (the device is not on this machine):
// it yields plain white pages of the set size, orientation, resolution and colour as raw
// pixels, with a black square in the top-left corner so that rotation and flips show.
using System;
using System.Collections.Generic;

namespace TwainDriver
{
    public class ScanPage
    {
        public int Width { get; set; }
        public int Height { get; set; }
        public int Resolution { get; set; }
        /// <summary>24 for colour (blue, green, red), 8 for grey, 1 for black and white (1 is white).</summary>
        public int BitsPerPixel { get; set; }
        public int Stride { get; set; }
        public byte[] Pixels { get; set; }
    }

    public partial class TwainScanner
    {
        /// <summary>
        /// The resolution of a preview page, in dpi.
        /// </summary>
        public const int PreviewResolution = 75;

        /// <summary>
        /// One page from the flatbed or for a preview; three sheets from the feeder, both sides of
        /// each in duplex.
        /// </summary>
        public IEnumerable<ScanPage> AcquirePages(bool preview)
        {
            var feed = Get(Capability.FeedMethod);
            int count = preview || feed == "Flatbed" ? 1 : feed == "ADF_Duplex" ? 6 : 3;
            int resolution = preview ? PreviewResolution : int.Parse(Get(Capability.Resolution));
            for (int i = 0; i < count; i++)
            {
                yield return PlainPage(resolution);
            }
        }

        private ScanPage PlainPage(int resolution)
        {
            var mm = SizesMm[Get(Capability.OriginalSize)];
            bool landscape = Get(Capability.Orientation).StartsWith("Landscape");
            int width = (int)(mm[landscape ? 1 : 0] / 25.4 * resolution);
            int height = (int)(mm[landscape ? 0 : 1] / 25.4 * resolution);
            var pixelType = Get(Capability.PixelType);
            int bits = pixelType == "Color" ? 24 : pixelType == "GrayScale" ? 8 : 1;
            int stride = (width * bits + 31) / 32 * 4;
            var pixels = new byte[stride * height];
            for (int i = 0; i < pixels.Length; i++)
            {
                pixels[i] = 0xFF;
            }
            int side = Math.Min(width, height) / 10;
            for (int y = 0; y < side; y++)
            {
                Array.Clear(pixels, y * stride, side * bits / 8);
            }
            return new ScanPage { Width = width, Height = height, Resolution = resolution, BitsPerPixel = bits, Stride = stride, Pixels = pixels };
        }
    }
}
