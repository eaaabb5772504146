/*
 * Cuts a horizontal strip image into square tiles as tall as the strip, records each tile's mean
 * brightness, and returns the tile nearest a requested level.
 */
using System;
using System.Drawing;

namespace TELVIMEX
{
	class PatternMatcher : IDisposable
	{
		Bitmap[] patterns;
		int[] levels;
		Size patternSize;

		public Size PatternSize {
			get {
				return patternSize;
			}
		}

		public PatternMatcher(string pattern)
		{
			using (Bitmap image = new Bitmap(pattern)) {
				patternSize = new Size(image.Height, image.Height);
				// Tiles are image.Height wide, so a 12x4 strip yields 3, and leftover columns are
				// dropped.
				patterns = new Bitmap[image.Width / image.Height];
				levels = new int[patterns.Length];

				for (int i = 0; i < patterns.Length; i++) {
					// A new Bitmap has the mosaic's resolution, so DrawImage places the tile pixel for pixel.
					patterns[i] = new Bitmap(patternSize.Width, patternSize.Height);
					using (Graphics g = Graphics.FromImage(patterns[i]))
						g.DrawImage(image, new Rectangle(Point.Empty, patternSize), new Rectangle(i * patternSize.Width, 0, patternSize.Width, patternSize.Height), GraphicsUnit.Pixel);

					uint sum = 0;

					for (int y = 0; y < patternSize.Height; y++) {
						for (int x = 0; x < patternSize.Width; x++) {
							Color c = patterns[i].GetPixel(x, y);
							sum += (uint)(c.R + c.G + c.B);
						}
					}

					// Mean of all channels, 0 to 255: a 4x4 tile of (255, 45, 0) sums 16 * 300 =
					// 4800, and 4800 / 48 = 100.
					levels[i] = (int)(sum / (patternSize.Width * patternSize.Height * 3));
				}
			}
		}

		public Bitmap GetMatchingPattern(int level)
		{
			int best = 0;

			for (int i = 1; i < levels.Length; i++)
				if (Math.Abs(levels[i] - level) < Math.Abs(levels[best] - level))
					best = i;

			return patterns[best];
		}

		public void Dispose()
		{
			foreach (Bitmap b in patterns)
				b.Dispose();
		}
	}
}
