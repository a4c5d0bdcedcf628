// Stand-in for the three trained character models (one a ModelType), which can't be had here and
// which no served package replaces. It draws each glyph of its ModelType's alphabet once with
// Cv2.PutText, and scores a character against every glyph by template matching: both are cropped
// to the bounding box of their ink, padded to a square and brought to one small size.
using System;
using System.Collections.Generic;
using System.Linq;
using OpenCvSharp;

namespace OCR
{
	public class Classifier
	{
		private const int GlyphSize = 24;
		private readonly string alphabet;
		private readonly List<Mat> glyphs;

		public Classifier(ModelType modelType)
		{
			alphabet = modelType == ModelType.Numbers ? "0123456789" : modelType == ModelType.Lower ? "abcdefghijklmnopqrstuvwxyz" : "ABCDEFGHIJKLMNOPQRSTUVWXYZ";
			glyphs = alphabet.Select(x =>
			{
				Mat canvas = new Mat(60, 60, MatType.CV_8UC1, Scalar.White);
				Cv2.PutText(canvas, x.ToString(), new Point(10, 45), HersheyFonts.HersheySimplex, 1, Scalar.Black, 2);
				return Normalize(canvas);
			}).ToList();
		}

		public ClassificationResult Classify(Mat character)
		{
			Mat sample = Normalize(character);
			List<float> scores = glyphs.Select(x =>
			{
				Mat score = new Mat();
				Cv2.MatchTemplate(sample, x, score, TemplateMatchModes.CCoeffNormed);
				return score.At<float>(0, 0);
			}).ToList();

			int best = scores.IndexOf(scores.Max());
			return new ClassificationResult
			{
				Label = best,
				DecodedLabel = alphabet[best].ToString(),
				Probability = Math.Max(scores[best], 0)
			};
		}

		/// <summary>
		/// Crops dark ink on a light background to its bounding box, pads it to a square and resizes it to GlyphSize
		/// </summary>
		private static Mat Normalize(Mat character)
		{
			Mat ink = new Mat();
			Cv2.Threshold(character, ink, 127, 255, ThresholdTypes.BinaryInv);
			Rect box = Cv2.BoundingRect(ink);
			Mat cropped = character.SubMat(box);
			int side = Math.Max(box.Width, box.Height);
			Mat square = new Mat();
			Cv2.CopyMakeBorder(cropped, square, (side - box.Height) / 2, side - box.Height - (side - box.Height) / 2,
				(side - box.Width) / 2, side - box.Width - (side - box.Width) / 2, BorderTypes.Constant, Scalar.White);
			return square.Resize(new Size(GlyphSize, GlyphSize), 0, 0, InterpolationFlags.Area);
		}
	}
}
