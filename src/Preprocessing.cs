using OpenCvSharp;
using OpenCvSharp.Extensions;
using AForge.Imaging.Filters;
using System.Linq;

namespace OCR
{
	internal static class Preprocessing
	{ 
		/// <summary>
		/// Function tries to enhance character edges and different fonts contrast
		/// It does grayscaling, denoising by Bilater filter, unsharp masking and OTSU binarisation
		/// </summary>
		/// <param name="image"> RGB image </param>
		/// <returns></returns>
		public static Mat InitialConversion(Mat image)
		{
			// The input channel order is taken to be RGB rather than OpenCV's usual BGR.
			Mat gray = image.CvtColor(ColorConversionCodes.RGB2GRAY);

			// denoise original image (bilateral makes the image a bit blurry, but faster than fastnlmeans, but bilateral preserves edges)
			Mat img = gray.EmptyClone();
			// Diameter 5 with sigmaColor 25 and sigmaSpace 75 smooths noise while keeping edges.
			Cv2.BilateralFilter(gray, img, 5, 25, 75);

			// unsharp masking
			Mat gauss = gray.EmptyClone();
			Mat sharpened = gray.EmptyClone();

			Cv2.GaussianBlur(img, gauss, new Size(0, 0), 5, 0);
			// Unsharp mask: 1.5*img - 0.5*blur; for example, 100 against a blur of 80 gives 110.
			Cv2.AddWeighted(img, 1.5, gauss, -0.5, 0, sharpened);

			// apply OTSU with unified background
			Mat otsu = img.EmptyClone();
			// Threshold 0 is ignored because Otsu picks the threshold; the binary mode flag is 0,
			// so Otsu here yields a 0/255 image.
			Cv2.Threshold(sharpened.Clone(), otsu, 0, 255, ThresholdTypes.Otsu);
			Mat unifiedOtsu = UnifyBackground(otsu);

			// The image is split into a 10x10 grid of blocks, and the same grid is used for local
			// thresholding and for combining.
			int numberOfBlocks = 10;

			// do local otsu thresholding
			Mat local = LocalOtsuThreshold(sharpened.Clone(), unifiedOtsu.Clone(), numberOfBlocks, true);

			// other method
			BradleyLocalThresholding thFilter = new BradleyLocalThresholding();
			System.Drawing.Bitmap bitmap = sharpened.Clone().ToBitmap();
			bitmap = thFilter.Apply(bitmap);

			// combine local and global methods
			Mat output = CombineBinarized(local.Clone(), bitmap.ToMat().Clone(), numberOfBlocks);

			new Window("binarization output", output);
			// WaitKey(1) lets the window draw without blocking the pipeline.
			Cv2.WaitKey(1);

			return output;
		}

		/// <summary>
		/// Function unifies background with max contour area
		/// </summary>
		/// <param name="image"></param>
		/// <returns></returns>
		private static Mat UnifyBackground(Mat image)
		{
			// background should be white not black
			var meanVal = GetBorderMeanValue(image, 3);

			// A dark border means light text on a dark background, so the image is inverted to
			// give a white background.
			if (meanVal < 120) Cv2.BitwiseNot(image, image);

			// add white padding to image
			Mat paddedImage = new Mat();
			int padding = 5;
			// White padding keeps contours touching the image edge closed, so Canny and
			// FindContours can outline them.
			Cv2.CopyMakeBorder(image, paddedImage, padding, padding, padding, padding, BorderTypes.Constant, Scalar.White);

			// apply median blur
			Mat median = paddedImage.Clone();
			int k = 7;
			Cv2.MedianBlur(median, median, k);

			//apply canny edge detector
			Mat hierarchy = new Mat();
			// Canny writes over median in place, so the contours come from the edge map and not
			// from the blurred image.
			Cv2.Canny(median, median, 50, 150, 3, true);

			// find contours
			Cv2.FindContours(median, out Mat[] contours, hierarchy, RetrievalModes.CComp, ContourApproximationModes.ApproxSimple);

			// draw filled contours
			Mat mask = median.EmptyClone().SetTo(0);
			// The mask variable is rebound further down, so this drawing is not read again.
			Cv2.DrawContours(mask, contours, -1, Scalar.White, -1, maxLevel: int.MaxValue);

			// sort contours descending by rows
			contours = contours.OrderByDescending(x => x.Rows).ToArray();

			// attempt to unify background
			for (int i = 0; i < contours.Length; i++)
			{
				Mat contour = contours[i];
				Rect rect = Cv2.BoundingRect(contour);

				// contour with dimensions smaller than those won't pass, the object is at least 30x20 pixels and its width plus height is at least 100 pixels
				if (rect.Width < 30 || rect.Height < 20 || (rect.Width + rect.Height) < 100) continue;

				// get subimage
				Mat blackFrame = paddedImage.SubMat(rect.Top, rect.Bottom, rect.Left, rect.Right);

				// check mean of subimage
				if (blackFrame.Mean().Val0 < 80)
				{
					Mat contourMask = paddedImage.Clone().SetTo(0);
					Cv2.DrawContours(contourMask, contours, i, Scalar.White, -1, maxLevel: int.MaxValue);
					// Filling the convex hull covers holes that the contour fill would leave open
					// inside the panel.
					Cv2.FillConvexPoly(contourMask, contour.ConvexHull(), Scalar.White);

					// negate monochromatic subimage
					Cv2.BitwiseNot(paddedImage, paddedImage, contourMask);
				}
			}

			// The padding is cropped off so the result has the input's size, and it is a view that
			// shares paddedImage's data.
			Mat unifiedBackground = new Mat(paddedImage, new Rect(padding, padding, image.Width, image.Height));

			return unifiedBackground;
		}

		/// <summary>
		/// Function returns mean value of pixels in border area
		/// </summary>
		/// <param name="image"></param>
		/// <param name="borderWidth"></param>
		/// <returns></returns>
		private static double GetBorderMeanValue(Mat image, int borderWidth)
		{
			Size topBorder = new Size(image.Width, borderWidth);
			// The side strips leave out the corners already covered by the top and bottom strips.
			Size leftBorder = new Size(borderWidth, image.Height - 2 * borderWidth);

			// The integer division places the strip centers on whole pixels; for example, width 3
			// gives a center at 1.
			var sum = image.GetRectSubPix(topBorder, new Point2f(image.Width / 2, borderWidth / 2)).Mean().Val0 +
				image.GetRectSubPix(topBorder, new Point2f(image.Width / 2, image.Rows - borderWidth / 2)).Mean().Val0 +
				image.GetRectSubPix(leftBorder, new Point2f(borderWidth / 2, image.Height / 2)).Mean().Val0 +
				image.GetRectSubPix(leftBorder, new Point2f(image.Cols - borderWidth / 2, image.Height / 2)).Mean().Val0;

			return sum / 4;
		}

		/// <summary>
		/// Function performs local otsu thresholding by splitting image into numberOfBlocks^2 disjunctive blocks
		/// and applying goodfeaturestotrack method, the blocks are evaluated on the basis of the number of good features
		/// if the block with global thresholding receives more good features the binarization is negated
		/// </summary>
		/// <param name="image"></param>
		/// <param name="globalOtsu"></param>
		/// <param name="numberOfBlocks"></param>
		/// <param name="combineLocalGlobal"></param>
		/// <returns></returns>
		private static Mat LocalOtsuThreshold(Mat image, Mat globalOtsu, int numberOfBlocks, bool combineLocalGlobal)
		{
			// When the size is not divisible by the block count, the remainder pixels on the right
			// and bottom are never visited.
			int dx = image.Width / numberOfBlocks;
			int dy = image.Height / numberOfBlocks;

			for (int i = 0; i < numberOfBlocks; i++)
			{
				for (int j = 0; j < numberOfBlocks; j++)
				{
					// do local otsu thresholding
					Mat subImage = image.SubMat(i * dy, (i + 1) * dy, j * dx, (j + 1) * dx);
					// SubMat shares memory, so each block is thresholded in place within image.
					Cv2.Threshold(subImage, subImage, 0, 255, ThresholdTypes.Otsu);

					Point2f[] goodFeaturesLocal = Cv2.GoodFeaturesToTrack(subImage, 500, 0.01, 5, new Mat(), 3, false, 0.04);

					// do global otsu thresholding on same area
					Mat globalSubImage = globalOtsu.SubMat(i * dy, (i + 1) * dy, j * dx, (j + 1) * dx);
					Point2f[] goodFeaturesGlobal = Cv2.GoodFeaturesToTrack(globalSubImage, 500, 0.01, 5, new Mat(), 3, false, 0.04);

					// choose binarization which gets more good features
					if (goodFeaturesLocal.Length < goodFeaturesGlobal.Length && subImage.Mean().Val0 > globalSubImage.Mean().Val0) Cv2.Threshold(subImage, globalSubImage, 0, 255, ThresholdTypes.Otsu);
				}
			}

			if (combineLocalGlobal) return globalOtsu;
			return image;
		}

		/// <summary>
		/// Function divides images into numberOfBlocks^2 disjunctive blocks and choose better block (by counting of good features) for each block and combine them into one result
		/// it expects two images, the first and second one should not differ too much
		/// </summary>
		/// <param name="firstImage"></param>
		/// <param name="secondImage"></param>
		/// <param name="numberOfBlocks"></param>
		/// <returns></returns>
		private static Mat CombineBinarized(Mat firstImage, Mat secondImage, int numberOfBlocks)
		{
			int dx = firstImage.Width / numberOfBlocks;
			int dy = firstImage.Height / numberOfBlocks;

			// The blocks start as the first image and are replaced only by blocks copied from the
			// second image.
			Mat combinedImage = firstImage.Clone();

			for (int i = 0; i < numberOfBlocks; i++)
			{
				for (int j = 0; j < numberOfBlocks; j++)
				{
					// do local otsu thresholding
					Mat firstSubImage = firstImage.SubMat(i * dy, (i + 1) * dy, j * dx, (j + 1) * dx);
					Point2f[] goodFeaturesFirst = Cv2.GoodFeaturesToTrack(firstSubImage, 500, 0.01, 5, new Mat(), 3, false, 0.04);

					// do local white threshold (bradley technique and so on) on same area
					Mat secondSubImage = secondImage.SubMat(i * dy, (i + 1) * dy, j * dx, (j + 1) * dx);
					Point2f[] goodFeaturesSecond = Cv2.GoodFeaturesToTrack(secondSubImage, 500, 0.01, 5, new Mat(), 3, false, 0.04);

					Mat subCombined = combinedImage.SubMat(i * dy, (i + 1) * dy, j * dx, (j + 1) * dx);

					// choose binarization which gets more good features
					if (goodFeaturesFirst.Length > goodFeaturesSecond.Length || secondSubImage.Mean().Val0 > firstSubImage.Mean().Val0) secondSubImage.CopyTo(subCombined);
				}
			}

			return combinedImage;
		}
	}
}
