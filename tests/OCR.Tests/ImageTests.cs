using System.Collections.Generic;
using System.Linq;
using OpenCvSharp;
using Xunit;

// The pipeline opens OpenCV windows and the tests capture the console, so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace OCR.Tests
{
	public class ImageTests
	{
		[Theory]
		[InlineData(0)]
		[InlineData(25)]
		public void InitialConversionTurnsLightTextOnDarkPanelIntoDarkTextOnWhite(int panelMargin)
		{
			// Light screen with a dark panel. Margin 0 fills the whole image with the panel.
			// Margin 25 leaves a light border.
			Mat image = new Mat(150, 320, MatType.CV_8UC3, new Scalar(225, 225, 225));
			Cv2.Rectangle(image, new Rect(panelMargin, panelMargin, 320 - 2 * panelMargin, 150 - 2 * panelMargin), new Scalar(90, 40, 30), -1);
			Cv2.PutText(image, "Menu", new Point(80, 90), HersheyFonts.HersheySimplex, 1, new Scalar(250, 250, 250), 2);
			Mat text = new Mat();
			// Only the 250-valued text passes 240..255; the 225 background does not.
			Cv2.InRange(image, new Scalar(240, 240, 240), new Scalar(255, 255, 255), text);

			Mat output = Preprocessing.InitialConversion(image);

			// (row 50, col 40) is inside the panel. (row 130, col 300) is outside it for margin
			// 25. Both cases must end up white.
			Assert.Equal(255, output.At<byte>(50, 40));
			Assert.Equal(255, output.At<byte>(130, 300));
			Mat darkText = new Mat();
			// Text pixels that came out black; at least 80% of the text must survive as dark.
			Cv2.BitwiseAnd(text, ~output, darkText);
			Assert.True(Cv2.CountNonZero(darkText) > 0.8 * Cv2.CountNonZero(text));
			Assert.True(Cv2.CountNonZero(output) > 0.9 * output.Total());
		}

		[Fact]
		public void GetRLSABoundingBoxesGivesOneBoxPerWordGroup()
		{
			Mat image = new Mat(120, 420, MatType.CV_8UC1, Scalar.White);
			Cv2.PutText(image, "Menu", new Point(20, 60), HersheyFonts.HersheySimplex, 1, Scalar.Black, 2);
			Cv2.PutText(image, "Back", new Point(280, 60), HersheyFonts.HersheySimplex, 1, Scalar.Black, 2);

			// Sorted by X because the order the boxes come back in is not asserted.
			List<Rect> boxes = RunLengthSmearing.GetRLSABoundingBoxes(image).OrderBy(x => x.X).ToList();

			Assert.Equal(2, boxes.Count);
			Assert.InRange(boxes[0].Left, 15, 30);
			Assert.InRange(boxes[0].Right, 90, 110);
			Assert.InRange(boxes[1].Left, 275, 290);
			Assert.InRange(boxes[1].Right, 345, 365);
		}

		[Fact]
		public void GetCharacterBoundingBoxesMarksTheLastCharacterOfEachWord()
		{
			Mat image = new Mat(80, 320, MatType.CV_8UC1, Scalar.White);
			Cv2.PutText(image, "Menu  Back", new Point(20, 50), HersheyFonts.HersheySimplex, 1, Scalar.Black, 2);

			// One RLSA box covers both words, so every character carries index 0.
			List<CharacterBoundingBox> characters = Segmentation.GetCharacterBoundingBoxes(image, new List<Rect> { new Rect(15, 22, 240, 34) });

			Assert.Equal(8, characters.Count);
			// "Menu" and "Back" give four characters each; the last of each is at index 3 and 7.
			Assert.Equal(new[] { 3, 7 }, Enumerable.Range(0, 8).Where(x => characters[x].IsLast));
			Assert.All(characters, x => Assert.Equal(0, x.RlsaBoundingBoxIndex));
			Assert.True(characters.Zip(characters.Skip(1), (a, b) => a.BoundingBox.Right <= b.BoundingBox.Left).All(x => x));
		}
	}
}
