/*
 * Turns a bitmap into a mosaic. The source is cut into blocks the size of the pattern, and each
 * block's mean byte value goes through a 256-entry table built from brightness, inversion,
 * contrast and gamma. The result selects a tile from the PatternMatcher, which is drawn at the
 * block's position. The same table also drives a 128×128 preview curve. The matcher is owned here:
 * the Pattern setter disposes the old one before replacing it, and Dispose releases the current
 * one.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;

namespace TELVIMEX
{
	class MosaicGenerator : IDisposable
	{
		PatternMatcher pm;
		int	brightness;
		int contrast;
		double gamma = 1.0;
		bool invert;

		public string Pattern {
			set {
				pm.Dispose();
				pm = new PatternMatcher(value);
			}
		}

		public int Brightness {
			get {
				return brightness;
			}
			set {
				// Clamps to -100..100, so 150 becomes 100.
				brightness = (value >= -100) ? ((value <= 100) ? value : 100) : -100;
			}
		}

		public int Contrast {
			get {
				return contrast;
			}
			set {
				contrast = (value >= -100) ? ((value <= 100) ? value : 100) : -100;
			}
		}

		public double Gamma {
			get {
				return gamma;
			}
			set {
				// Zero is replaced with 1.0 because BuildGammaRamp divides by gamma.
				gamma = (value == 0) ? 1.0 : value;
			}
		}

		public bool Invert {
			get {
				return invert;
			}
			set {
				invert = value;
			}
		}


		public MosaicGenerator(string pattern)
		{
			pm = new PatternMatcher(pattern);
		}

		public Image MakePreprocessingFiltersGraph()
		{
			Bitmap bmp = new Bitmap(128, 128);
			using Graphics g = Graphics.FromImage(bmp);
			g.FillRectangle(Brushes.LightGray, 0, 0, 127, 127);
			int[] pal = BuildPalette();
			Point[] p = new Point[128];

			for (int i = 0; i < 16; i++) {
				g.DrawLine(Pens.Gray, i * 16, 0, i * 16, 127);
				g.DrawLine(Pens.Gray, 0, i * 16, 127, i * 16);
			}

			// Each x pixel averages two adjacent table entries, whose sum of 0..510 divided by 4
			// gives 0..127. The y value is flipped so that brighter output plots higher.
			for (int i = 0; i < 128; i++)
				p[i] = new Point(i, 127 - (pal[i * 2] + pal[i * 2 + 1]) / 4);

			g.DrawLines(Pens.Red, p);
			return bmp;
		}

		int[] BuildGammaRamp()
		{
			int[] p = new int[0x100];

			for (int i = 0; i < p.Length; i++)
				p[i] = Math.Min(0xFF, (int)(0xFF * Math.Pow(i / (double)0xFF, 1 / gamma) + 0.5));

			return p;
		}

		int[] BuildPalette()
		{
			int[] p = new int[0x100];
			// Brightness 50 adds an offset of 128 to every entry, clamped to 0..255.
			int bri = (int)((brightness / 100.0) * 0x100);

			for (int i = 0; i < p.Length; i++)
				p[i] = (i + bri > 0xFF) ? 0xFF : ((i + bri < 0x00) ? 0x00 : i + bri);

			if (invert) {
				// Reversing the array makes entry i take the brightened value of entry 255-i.
				for (int i = 0; i < p.Length / 2; i++) {
					int t = p[i];
					p[i] = p[p.Length - i - 1];
					p[p.Length - i - 1] = t;
				}
			}

			if (contrast != 0) {
				// The factor is squared, so contrast 50 gives 2.25 and -50 gives 0.25. Values are
				// scaled around mid-gray.
				double x = (100.0 + contrast) / 100.0;
				x *= x;

				for (int i = 0; i < p.Length; i++) {
					double d = p[i] / 255.0;
					d -= 0.5;
					d *= x;
					d += 0.5;
					d *= 255;
					p[i] = d < 0 ? 0 : (d > 255 ? 255 : (int)d);
				}
			}

			int[] gr = BuildGammaRamp();

			for (int i = 0; i < p.Length; i++)
				p[i] = gr[p[i]];

			return p;
		}

		public unsafe Bitmap GenerateMosaic(Bitmap source)
		{
			int wid = source.Width, hei = source.Height;
			while (wid % pm.PatternSize.Width != 0) wid++;
			while (hei % pm.PatternSize.Height != 0) hei--;
			Bitmap outbmp = new Bitmap(wid, hei);
			BitmapData data = source.LockBits(new Rectangle(0, 0, source.Width, source.Height), ImageLockMode.ReadOnly, PixelFormat.Format24bppRgb);
			// Holds one running sum per tile column across the patHei scanlines of a tile row,
			// reset after each tile is drawn.
			uint[] col = new uint[wid / pm.PatternSize.Width];
			using Graphics gr = Graphics.FromImage(outbmp);
			int patWid = pm.PatternSize.Width, patHei = pm.PatternSize.Height;
			int matCols = source.Width / patWid, matRows = source.Height / patHei;
			int lastCol = source.Width % patWid;
			int blockSize = patWid * patHei * 3;
			int lastBlockSize = lastCol > 0 ? (lastCol * patHei * 3) : blockSize;
			int[] pal = BuildPalette();
			byte* pPixel = (byte*)data.Scan0;

			for (int row = 0; row < matRows; row++) {
				for (int h = 0; h < patHei; h++) {
					for (int c = 0; c < matCols; c++) {
						uint sum = 0;

						// All three bytes of each pixel are summed, so dividing by blockSize,
						// which is pixels times 3, gives a mean of 0..255.
						for (int w = 0; w < patWid; w++) {
							sum += *pPixel;
							pPixel++;
							sum += *pPixel;
							pPixel++;
							sum += *pPixel;
							pPixel++;
						}

						col[c] += sum;
					}

					uint final = 0;

					for (int l = 0; l < lastCol; l++) {
						final += *pPixel;
						pPixel++;
						final += *pPixel;
						pPixel++;
						final += *pPixel;
						pPixel++;
					}

					if (lastCol > 0)
						col[matCols] += final;
					while ((long)pPixel % 4 != 0) pPixel++;
				}

				for (int c = 0; c < col.Length; c++) {
					// The last column divides by lastBlockSize, which counts only the partial
					// width when lastCol is above zero.
					int val = (int)(col[c] / ((c == col.Length - 1) ? lastBlockSize : blockSize));
					Bitmap tile = pm.GetMatchingPattern(pal[val]);
					gr.DrawImage(tile, new Point(c * patWid, row * patHei));
					col[c] = 0;
				}
			}

			source.UnlockBits(data);
			return outbmp;
		}

		public void Dispose()
		{
			pm.Dispose();
		}
	}
}
