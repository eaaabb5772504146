/*
 * Prints the average brightness (0 to 255) of the image named by the first argument, averaging all
 * three channels per row and then the row averages.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;

namespace ConsoleApplication1
{
    class Program
    {
        static unsafe void Main(string[] args)
        {
            Bitmap image = (Bitmap)Bitmap.FromFile(args[0]);

            BitmapData data = image.LockBits(new Rectangle(0, 0, image.Width, image.Height),
                ImageLockMode.ReadOnly, PixelFormat.Format24bppRgb);

            uint br=0;

            byte* pPixel = (byte*)data.Scan0;
            for (int y = 0; y < image.Height; y++)
            {
                uint rowBrightness = 0;
                for (int x = 0; x < image.Width; x++)
                {
                    // The three bytes of a 24bpp pixel are summed with equal weight, so channel
                    // order does not matter.
                    rowBrightness += *pPixel++;
                    rowBrightness += *pPixel++;
                    rowBrightness += *pPixel++;
                }
                // Integer division truncates, e.g. a two-pixel white row sums to 1530, giving 510
                // and then 255.
                rowBrightness /= 3;
                rowBrightness /= (uint)image.Width;
                br += rowBrightness;

                // Advances the pointer until its address is divisible by 4, skipping the row's
                // padding bytes.
                for (; ((int)pPixel) % 4 != 0; pPixel++) ;
            }

            br /= (uint)image.Height;

            image.UnlockBits(data);
            Console.WriteLine("Overall brightness: {0}", br);
        }
    }
}
