using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using OpenCvSharp;
using Xunit;

namespace OCR.Tests
{
	public class ProgramTests
	{
		private static string Run(int expectedExitCode, params string[] args)
		{
			TextWriter console = Console.Out;
			StringWriter output = new StringWriter();
			Console.SetOut(output);
			try
			{
				// The exit code is checked inside try so the console is restored even when it
				// fails.
				Assert.Equal(expectedExitCode, Program.Main(args));
			}
			finally
			{
				Console.SetOut(console);
			}
			return output.ToString();
		}

		[Fact]
		public void MainPrintsTheWordsOfTheScreenWithTheirPositions()
		{
			string[] words = { "Network", "Volume", "Cancel", "2024" };
			Point[] origins = { new Point(20, 50), new Point(240, 50), new Point(20, 120), new Point(240, 120) };
			Mat screen = new Mat(150, 400, MatType.CV_8UC3, new Scalar(230, 235, 235));
			for (int i = 0; i < words.Length; i++)
				Cv2.PutText(screen, words[i], origins[i], HersheyFonts.HersheySimplex, 1, new Scalar(50, 30, 30), 2);
			string path = Path.Combine(Path.GetTempPath(), "ocr-screen-test.png");
			Cv2.ImWrite(path, screen);

			string output = Run(0, path);

			// ToDictionary throws if a word is printed twice, so each word must appear exactly
			// once.
			var rows = Regex.Matches(output, @"\|\s+(\S+) \|\s+X: (\d+) Y: (\d+) \|").Cast<Match>().ToDictionary(x => x.Groups[1].Value, x => new Point(int.Parse(x.Groups[2].Value), int.Parse(x.Groups[3].Value)));
			Assert.Equal(words.OrderBy(x => x), rows.Keys.OrderBy(x => x));
			for (int i = 0; i < words.Length; i++)
			{
				Size size = Cv2.GetTextSize(words[i], HersheyFonts.HersheySimplex, 1, 2, out int baseLine);
				// PutText's origin is the baseline's left end, so the expected center is origin X
				// + width/2.
				Assert.InRange(rows[words[i]].X, origins[i].X + size.Width / 2 - 5, origins[i].X + size.Width / 2 + 5);
				// The text rises above the baseline, so the center Y is origin Y − height/2,
				// within ±8 pixels.
				Assert.InRange(rows[words[i]].Y, origins[i].Y - size.Height / 2 - 8, origins[i].Y - size.Height / 2 + 8);
			}
		}

		[Fact]
		public void MainPrintsTheUsageWithoutAnImage()
		{
			string output = Run(1);

			Assert.StartsWith("Usage:", output);
			// Without an image argument, Main exits with 1 after printing a single usage line.
			Assert.Single(output.Trim().Split('\n'));
		}
	}
}
