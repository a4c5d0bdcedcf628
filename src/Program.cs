using System;
using System.Collections.Generic;
using System.Linq;
using OpenCvSharp;

namespace OCR
{
	internal static class Program
	{
		/// <summary>
		/// Recognizes the words of the screen image given as the first argument and prints them as a table
		/// </summary>
		/// <param name="args"></param>
		/// <returns></returns>
		public static int Main(string[] args)
		{
			Mat image = args.Length > 0 ? Cv2.ImRead(args[0]) : new Mat();
			if (image.Empty())
			{
				Console.WriteLine("Usage: mono OCR.exe <screen image>");
				return 1;
			}

			Mat binarized = Preprocessing.InitialConversion(image.CvtColor(ColorConversionCodes.BGR2RGB));
			List<Rect> textAreas = RunLengthSmearing.GetRLSABoundingBoxes(binarized);
			List<CharacterBoundingBox> characterBoxes = Segmentation.GetCharacterBoundingBoxes(binarized, textAreas);

			// one classifier per model, at the index of its ModelType
			List<Classifier> classifiers = new[] { ModelType.Numbers, ModelType.Lower, ModelType.Upper }.Select(x => new Classifier(x)).ToList();
			Postprocessing postprocessing = new Postprocessing();

			List<ClassificationCombinedResult> classificationResults = characterBoxes.Select(box =>
			{
				var results = classifiers.Select(x => postprocessing.FilterClassificationResults(x.Classify(binarized.SubMat(box.BoundingBox)))).ToList();
				return new ClassificationCombinedResult
				{
					CharacterBox = box,
					DecodedLabels = results.Select(x => x.DecodedLabel).ToList(),
					Probabilities = results.Select(x => x.Probability).ToList()
				};
			}).ToList();

			postprocessing.DecideWithDictionary(postprocessing.GetPossibleWords(classificationResults)).FilterWords().RemoveDuplicateWords().PrintOutput();
			return 0;
		}
	}
}
