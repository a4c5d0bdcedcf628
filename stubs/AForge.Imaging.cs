// Stand-in for AForge.Imaging, which no registry here serves: Bradley's local thresholding that
// Preprocessing calls. A pixel turns black when it is darker than the mean of the 41x41 window
// around it (clipped at the image's edges) by more than 15 %, else white; the means come from an
// integral image.
using System;
using System.Drawing;
using OpenCvSharp;
using OpenCvSharp.Extensions;

namespace AForge.Imaging.Filters
{
	public class BradleyLocalThresholding
	{
		private const int WindowSize = 41;
		private const double PixelBrightnessDifferenceLimit = 0.15;

		public Bitmap Apply(Bitmap image)
		{
			Mat source = image.ToMat();
			Mat integral = new Mat();
			Cv2.Integral(source, integral, MatType.CV_64F);
			var pixels = new Mat<byte>(source).GetIndexer();
			var sums = new Mat<double>(integral).GetIndexer();

			Mat output = source.EmptyClone();
			var result = new Mat<byte>(output).GetIndexer();
			int radius = WindowSize / 2, rows = source.Rows, cols = source.Cols;
			for (int y = 0; y < rows; y++)
			{
				int top = Math.Max(y - radius, 0), bottom = Math.Min(y + radius + 1, rows);
				for (int x = 0; x < cols; x++)
				{
					int left = Math.Max(x - radius, 0), right = Math.Min(x + radius + 1, cols);
					double sum = sums[bottom, right] - sums[top, right] - sums[bottom, left] + sums[top, left];
					double mean = sum / ((bottom - top) * (right - left));
					result[y, x] = pixels[y, x] < mean * (1 - PixelBrightnessDifferenceLimit) ? (byte)0 : (byte)255;
				}
			}

			return output.ToBitmap();
		}
	}
}
