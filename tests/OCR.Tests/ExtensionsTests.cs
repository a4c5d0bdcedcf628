using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using OpenCvSharp;
using Xunit;

namespace OCR.Tests
{
	public class ExtensionsTests
	{
		/// <summary>
		/// Every candidate's text gets its index appended ("Menu" becomes "Menu0"), so assertions
		/// can tell which candidate survived. Center is the rect midpoint in integer division.
		/// </summary>
		private static Word WordAt(string text, Rect rect, params float[] probabilities)
		{
			return new Word
			{
				TextBoxId = 2,
				WordInBoxId = 1,
				PossibleWords = probabilities.Select((x, i) => new PossibleWord { Word = text + i, Probability = x }).ToList(),
				Position = new Position { Center = new Point(rect.X + rect.Width / 2, rect.Y + rect.Height / 2), Width = rect.Width, Height = rect.Height, TopLeft = rect.TopLeft, BoundingRect = rect }
			};
		}

		[Fact]
		public void RemoveDuplicateWordsKeepsTheWidestOfOverlappingWords()
		{
			// Narrow spans x 12..32 inside wide's 10..70; apart at 100 touches neither.
			Word narrow = WordAt("narrow", new Rect(12, 10, 20, 20), 0.9f);
			Word wide = WordAt("wide", new Rect(10, 10, 60, 20), 0.9f);
			Word apart = WordAt("apart", new Rect(100, 10, 30, 20), 0.9f);

			List<Word> words = new List<Word> { narrow, wide, apart }.RemoveDuplicateWords();

			Assert.Equal(new[] { wide, apart }, words);
		}

		[Fact]
		public void FilterWordsKeepsOnlyTheBestCandidateOverTheThreshold()
		{
			// The 0.95 tie between indexes 1 and 2 goes to the first, hence "kept1".
			Word kept = WordAt("kept", new Rect(0, 0, 10, 10), 0.5f, 0.95f, 0.95f);
			// A best probability of exactly 0.9 is dropped, so the threshold comparison is strict.
			Word atThreshold = WordAt("equal", new Rect(0, 0, 10, 10), 0.9f, 0.2f);

			List<Word> words = new List<Word> { kept, atThreshold }.FilterWords();

			Assert.Equal(new[] { kept }, words);
			// FilterWords trims the word object itself, not a copy.
			Assert.Equal("kept1", kept.PossibleWords.Single().Word);
		}

		[Fact]
		public void PrintOutputPrintsAWordARow()
		{
			TextWriter console = Console.Out;
			StringWriter output = new StringWriter();
			Console.SetOut(output);
			try
			{
				new List<Word> { WordAt("Menu", new Rect(10, 20, 60, 30), 1.5f) }.PrintOutput();
			}
			finally
			{
				// Restored in finally so a throwing call cannot leave later tests writing into
				// this StringWriter.
				Console.SetOut(console);
			}

			string[] lines = output.ToString().Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
			Assert.Equal(5, lines.Length);
			Assert.Contains("RECOGNITION  OUTPUT", lines[0]);
			// Rect (10, 20, 60, 30) gives center 10 + 30 = 40, 20 + 15 = 35.
			Assert.Equal("|         2 |           1 |                Menu0 |          X: 40 Y: 35 |", lines[3]);
			// The separator row must line up with the data rows.
			Assert.Equal(lines[3].Length, lines[2].Length);
		}
	}
}
