using System.Collections.Generic;
using System.Linq;
using OpenCvSharp;
using Xunit;

namespace OCR.Tests
{
	public class PostprocessingTests
	{
		private readonly Postprocessing postprocessing = new Postprocessing();

		private static ClassificationCombinedResult Character(int x, bool isLast, string labels, params float[] probabilities)
		{
			return new ClassificationCombinedResult
			{
				CharacterBox = new CharacterBoundingBox { RlsaBoundingBoxIndex = 7, BoundingBox = new Rect(x, 20, 10, 16), IsLast = isLast },
				DecodedLabels = labels.Select(c => c.ToString()).ToList(),
				Probabilities = probabilities.ToList()
			};
		}

		private static Word WordOf(params PossibleWord[] possibleWords)
		{
			return new Word { PossibleWords = possibleWords.ToList(), Position = new Position() };
		}

		[Fact]
		public void FilterClassificationResultsDropsResultsUnderThirtyPercent()
		{
			var weak = postprocessing.FilterClassificationResults(new ClassificationResult { Label = 4, Probability = 0.29f, DecodedLabel = "e" });
			var strong = postprocessing.FilterClassificationResults(new ClassificationResult { Label = 4, Probability = 0.3f, DecodedLabel = "e" });

			Assert.Equal(new object[] { -1, 0f, "-" }, new object[] { weak.Label, weak.Probability, weak.DecodedLabel });
			// 0.3 itself is kept, so the cutoff is inclusive.
			Assert.Equal(new object[] { 4, 0.3f, "e" }, new object[] { strong.Label, strong.Probability, strong.DecodedLabel });
		}

		[Fact]
		public void GetPossibleWordsGivesFourCandidatesForAWordAndOneForASingleCharacter()
		{
			var results = new List<ClassificationCombinedResult>
			{
				Character(10, false, "5sS", 0.2f, 0.6f, 0.9f),
				Character(20, false, "0aA", 0.4f, 0.9f, 0.5f),
				Character(30, true, "7tT", 0.6f, 0.9f, 0.4f),
				Character(50, true, "1iI", 0.3f, 0.4f, 0.8f)
			};

			List<Word> words = postprocessing.GetPossibleWords(results);

			Assert.Equal(2, words.Count);
			// Candidates are all-first, all-second and all-third labels, then the third label for
			// the first character with second labels after it.
			Assert.Equal(new[] { "507", "sat", "SAT", "Sat" }, words[0].PossibleWords.Select(x => x.Word));
			// Each is the mean of its characters: (0.2+0.4+0.6)/3 = 0.4, (0.6+0.9+0.9)/3 = 0.8,
			// (0.9+0.5+0.4)/3 = 0.6, (0.9+0.9+0.9)/3 = 0.9.
			Assert.Equal(new[] { 0.4f, 0.8f, 0.6f, 0.9f }, words[0].PossibleWords.Select(x => x.Probability), new FloatComparer());
			// The union of x 10..40 with y 20..36, so the center is (10+15, 20+8).
			Assert.Equal(new Rect(10, 20, 30, 16), words[0].Position.BoundingRect);
			Assert.Equal(new Point(25, 28), words[0].Position.Center);
			Assert.Equal(new[] { 0, 1 }, words.Select(x => x.WordInBoxId));
			Assert.Equal(new[] { 0, 0 }, words.Select(x => x.TextBoxId));
			// A lone character keeps only its most probable label, 0.8 for "I".
			Assert.Equal("I", words[1].PossibleWords.Single().Word);
			Assert.Equal(0.8f, words[1].PossibleWords.Single().Probability);
			Assert.Equal(new Point(55, 28), words[1].Position.Center);
		}

		[Fact]
		public void DecideWithDictionaryRanksCandidatesByDatabaseAndEnglishDictionary()
		{
			Word word = WordOf(
				new PossibleWord { Word = "1234", Probability = 0.5f },
				new PossibleWord { Word = "house", Probability = 0.6f },
				new PossibleWord { Word = "Volune", Probability = 0.5f },
				new PossibleWord { Word = "Menu", Probability = 0.7f });
			Word single = WordOf(new PossibleWord { Word = "Menux", Probability = 0.5f });

			List<Word> decided = postprocessing.DecideWithDictionary(new List<Word> { word, single });

			Assert.Equal(new[] { "1234", "house", "Volume", "Menu" }, decided[0].PossibleWords.Select(x => x.Word));
			// "1234" is left at 0.5. "house" rises by 0.2. "Volune" becomes "Volume", with one of
			// six letters differing, at 5.5/6 ≈ 0.917. "Menu" rises by 1.0.
			Assert.Equal(new[] { 0.5f, 0.8f, 5.5f / 6, 1.7f }, decided[0].PossibleWords.Select(x => x.Probability), new FloatComparer());
			// A word with a single candidate is returned untouched.
			Assert.Equal("Menux", decided[1].PossibleWords.Single().Word);
			// The input word must keep its original candidates and probabilities.
			Assert.Equal(new[] { "1234", "house", "Volune", "Menu" }, word.PossibleWords.Select(x => x.Word));
			Assert.Equal(0.7f, word.PossibleWords[3].Probability);
		}

		private class FloatComparer : IEqualityComparer<float>
		{
			/// <summary>
			/// Tolerance absorbs float rounding in the averaged probabilities.
			/// </summary>
			public bool Equals(float x, float y) => System.Math.Abs(x - y) < 1e-5;
			/// <summary>
			/// A constant hash keeps values that are equal within tolerance from hashing apart.
			/// </summary>
			public int GetHashCode(float obj) => 0;
		}
	}
}
