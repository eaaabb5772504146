/*
 * Runs the program's entry point on small PNGs written to a temporary folder, then checks pixel by
 * pixel which of three tiles fills each 4x4 block of the mosaic and how the settings shift that
 * choice. It also checks the graph drawn from those settings, and Dispose deletes the folder.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Reflection;
using TELVIMEX;
using Xunit;

namespace Tests
{
    public class ProgramTests : IDisposable
    {
        // Three 4x4 tiles of brightness 0, 100 ((255 + 45 + 0) / 3) and 200.
        static readonly Color[] Tiles = { Color.Black, Color.FromArgb(255, 45, 0), Color.FromArgb(200, 200, 200) };

        /// <summary>
        /// xUnit builds a new instance for each test case, so each case writes into its own folder.
        /// </summary>
        readonly string dir = Directory.CreateTempSubdirectory().FullName;

        public void Dispose() => Directory.Delete(dir, true);

        string Save(string name, int width, int height, Func<int, int, Color> pixel, float dpi = 96)
        {
            string path = Path.Combine(dir, name);
            using (Bitmap bmp = new Bitmap(width, height))
            {
                for (int y = 0; y < height; y++)
                    for (int x = 0; x < width; x++)
                        bmp.SetPixel(x, y, pixel(x, y));
                bmp.SetResolution(dpi, dpi);
                bmp.Save(path, ImageFormat.Png);
            }
            return path;
        }

        /// <summary>
        /// Loads the assembly by name and invokes its Main with the array as the single args
        /// argument, as a command line would.
        /// </summary>
        static void Run(string assembly, params string[] args) =>
            Assembly.Load(assembly).EntryPoint.Invoke(null, new object[] { args });

        // The pattern file carries 300 dpi: each tile must still land in its block pixel for pixel.
        string Pattern() => Save("pattern.png", 12, 4, (x, y) => Tiles[x / 4], 300);

        // 10x6: blocks of level 140, 50 (a tie between 0 and 100) and a partial block of 190; the last two rows are left out.
        string Picture() => Save("picture.png", 10, 6, (x, y) =>
        {
            int level = y >= 4 ? 255 : x < 4 ? 140 : x < 8 ? 50 : 190;
            return Color.FromArgb(level, level, level);
        });

        static void AssertMosaic(Bitmap mosaic, params int[] tiles)
        {
            // The 10x6 picture is expected to yield 3 blocks across, the partial one included, and
            // 1 down, hence 12 by 4.
            Assert.Equal(new Size(12, 4), mosaic.Size);
            for (int y = 0; y < 4; y++)
                for (int x = 0; x < 12; x++)
                    Assert.Equal(Tiles[tiles[x / 4]].ToArgb(), mosaic.GetPixel(x, y).ToArgb());
        }

        [Fact]
        public void BrightnessIsTheMeanChannelValue()
        {
            // Two white columns out of five: 6 of 15 pixels at 255, so the mean is 6 * 255 / 15 =
            // 102.
            string picture = Save("white-black.png", 5, 3, (x, y) => x < 2 ? Color.White : Color.Black);
            StringWriter output = new StringWriter();
            TextWriter stdout = Console.Out;
            Console.SetOut(output);
            try
            {
                Run("ConsoleApplication1", picture);
            }
            finally
            {
                Console.SetOut(stdout);
            }
            Assert.Equal("Overall brightness: 102", output.ToString().Trim());
        }

        /// <summary>
        /// Default settings map 140, 50 and 190 to tiles 1, 0 and 2; brightness 100 pushes every
        /// block to the 200 tile, contrast -100 pulls all to 100.
        /// </summary>
        [Theory]
        [InlineData(new string[0], new[] { 1, 0, 2 })]
        [InlineData(new[] { "0", "0", "1", "true" }, new[] { 1, 2, 1 })]
        [InlineData(new[] { "100" }, new[] { 2, 2, 2 })]
        [InlineData(new[] { "0", "-100" }, new[] { 1, 1, 1 })]
        [InlineData(new[] { "0", "0", "2" }, new[] { 2, 1, 2 })]
        public void MosaicHoldsTheNearestTileAfterThePalette(string[] settings, int[] tiles)
        {
            string mosaic = Path.Combine(dir, "mosaic.png");
            string[] args = { Pattern(), Picture(), mosaic };
            // Settings follow the three paths, so their position picks brightness, contrast, gamma
            // or invert.
            Run("TELVIMEX", [.. args, .. settings]);
            using (Bitmap result = new Bitmap(mosaic))
                AssertMosaic(result, tiles);
        }

        [Theory]
        [InlineData("false")]
        [InlineData("true")]
        public void GraphDrawsThePalette(string invert)
        {
            string graph = Path.Combine(dir, "graph.png");
            Run("TELVIMEX", Pattern(), Picture(), Path.Combine(dir, "mosaic.png"), "0", "0", "1", invert, graph);
            using (Bitmap result = new Bitmap(graph))
            {
                Assert.Equal(new Size(128, 128), result.Size);
                for (int x = 0; x < 128; x++)
                    Assert.Equal(Color.Red.ToArgb(), result.GetPixel(x, invert == "true" ? x : 127 - x).ToArgb());
            }
        }

        [Fact]
        public void NewPatternMakesTheNextMosaic()
        {
            using (MosaicGenerator generator = new MosaicGenerator(Save("white.png", 2, 2, (x, y) => Color.White)))
            using (Bitmap picture = new Bitmap(Picture()))
            {
                // Setting Pattern after construction replaces the white 2x2 tile, and the mosaic
                // must use the new 4x4 tiles.
                generator.Pattern = Pattern();
                using (Bitmap mosaic = generator.GenerateMosaic(picture))
                    AssertMosaic(mosaic, 1, 0, 2);
            }
        }
    }
}
