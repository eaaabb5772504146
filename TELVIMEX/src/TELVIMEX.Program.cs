/*
 * Reads pattern, picture and output paths, then optional brightness, contrast, gamma (invariant
 * culture) and invert, set before the mosaic is generated, and a path for the filter graph.
 */
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;

namespace TELVIMEX
{
	class Program
	{
		static void Main(string[] args)
		{
			MosaicGenerator mg = new MosaicGenerator(args[0]);

			if (args.Length > 3)
				mg.Brightness = int.Parse(args[3]);
			if (args.Length > 4)
				mg.Contrast = int.Parse(args[4]);
			if (args.Length > 5)
				mg.Gamma = double.Parse(args[5], CultureInfo.InvariantCulture);
			if (args.Length > 6)
				mg.Invert = bool.Parse(args[6]);

			using (Bitmap picture = new Bitmap(args[1]))
				mg.GenerateMosaic(picture).Save(args[2], ImageFormat.Png);

			if (args.Length > 7)
				mg.MakePreprocessingFiltersGraph().Save(args[7], ImageFormat.Png);

			mg.Dispose();
		}
	}
}
