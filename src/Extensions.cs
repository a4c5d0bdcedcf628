using System;
using System.Collections.Generic;
using System.Linq;

namespace OCR
{
	public static class Extensions
	{
		/// <summary>
		/// Method removes words whose centers lie inside the bounding rectangle of another word, the widest of such words is kept
		/// </summary>
		/// <param name="words"></param>
		/// <returns></returns>
		public static List<Word> RemoveDuplicateWords(this List<Word> words)
		{
			// Removals are collected first because removing from the list while enumerating it
			// would throw.
			List<Word> duplicates = new List<Word>();

			// A word whose box contains another word's center is compared with it, but not the
			// other way round, so the containment test is not symmetric.
			foreach (var word in words)
			{
				// words with center inside the bounding rectangle of the current word (including the word itself)
				var overlappingWords = words.Where(x => word.Position.BoundingRect.Contains(x.Position.Center)).ToList();

				// keep only the widest one
				if (overlappingWords.Count > 1) duplicates.AddRange(overlappingWords.OrderByDescending(x => x.Position.Width).Skip(1));
			}

			// A word can be gathered more than once; a repeated Remove finds nothing and returns
			// false without throwing.
			foreach (var duplicate in duplicates)
			{
				Console.WriteLine(string.Format("Removing duplicate word: {0}", duplicate.PossibleWords.First().Word));
				words.Remove(duplicate);
			}

			// The input list is changed in place, and the same instance is returned.
			return words;
		}

		/// <summary>
		/// Method keeps only the best possible word of each word and returns words whose best probability is over threshold
		/// </summary>
		/// <param name="words"></param>
		/// <param name="threshold"></param>
		/// <returns></returns>
		public static List<Word> FilterWords(this List<Word> words, float threshold = 0.9f)
		{
			foreach (var word in words)
			{
				// PossibleWords is replaced on every word, including the ones the filter drops, so
				// the caller's words lose their other candidates.
				word.PossibleWords = new List<PossibleWord> { word.GetBestWord() };
			}

			// The comparison is strict, so a probability equal to the threshold is dropped.
			var filteredWords = words.Where(x => x.PossibleWords.First().Probability > threshold).ToList();

			return filteredWords;
		}

		/// <summary>
		/// Method prints recognized words as a table to the console
		/// </summary>
		/// <param name="evaluationResults"></param>
		public static void PrintOutput(this List<Word> evaluationResults)
		{
			Console.WriteLine(string.Concat(Enumerable.Repeat("=", 25)) + "  RECOGNITION  OUTPUT  " + string.Concat(Enumerable.Repeat("=", 25)));

			List<string> header = new List<string> { "TextBoxId", "WordInBoxId", "PossibleWord", "WordPosition" };
			// Widths 9, 11, 20 and 20 match the padding of each data row, and the 73-dash rule
			// spans the full row width.
			Console.WriteLine("| {0} | {1} | {2} | {3} |", header[0], header[1], header[2].PadLeft(20), header[3].PadLeft(20));
			Console.WriteLine(string.Concat(Enumerable.Repeat("-", 73)));

			foreach (var word in evaluationResults)
			{
				string position = "X: " + word.Position.Center.X + " Y: " + word.Position.Center.Y;
				Console.WriteLine("| {0} | {1} | {2} | {3} |", word.TextBoxId.ToString().PadLeft(9), word.WordInBoxId.ToString().PadLeft(11), word.PossibleWords.First().Word.PadLeft(20), position.PadLeft(20));
			}

			Console.WriteLine(string.Concat(Enumerable.Repeat("-", 73)));
		}
	}
}
