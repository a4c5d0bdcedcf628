using TorleTec.Rqa.Db.Context;
using TorleTec.Rqa.Db.Model.EmbeddedDevice.Regions;
using System.Collections.Generic;
using System.Linq;
using OpenCvSharp;
using MinimumEditDistance;
using NHunspell;

namespace OCR
{
	internal class Postprocessing
	{
		// rqa context
		private static readonly RqaContext RqaContext = new RqaContext();

		// dictionary from database
		private static readonly List<string> TorleTecDictionary = RqaContext.FeatureRegions.OfType<TextRegion>().Select(x => x.Text).ToList().SelectMany(x => x.Split(' ')).ToList();

		// hunspell dictionary
		private static readonly Hunspell EnglishDictionary = new Hunspell("en_us.aff", "en_us.dic");

		/// <summary>
		/// Constructor for postprocessing class
		/// </summary>
		public Postprocessing()
		{

		}

		/// <summary>
		/// Postprocess classification results (eg. take only results with probabilities over 30%)
		/// </summary>
		/// <param name="classificationResult"></param>
		/// <returns></returns>
		public ClassificationResult FilterClassificationResults(ClassificationResult classificationResult)
		{
			// Any label below 0.3 becomes -1 with probability 0 and decoded text "-".
			var decision = classificationResult.Probability < 0.3 ? -1 : classificationResult.Label;

			var res = new ClassificationResult
			{
				Label = decision,
				Probability = decision == -1 ? 0 : classificationResult.Probability,
				DecodedLabel = decision == -1 ? "-" : classificationResult.DecodedLabel
			};

			return res;
		}

		/// <summary>
		/// Method takes possible words generated in OCR (words with probabilities) and ranks them according their level of occurence in different dictionaries
		/// </summary>
		/// <param name="words"></param>
		/// <returns>Copy of the words with adjusted probabilities and dictionary corrections</returns>
		public List<Word> DecideWithDictionary(List<Word> words)
		{
			// clone words so we don't change probabilities for other dictionaries
			var dictWords = words.Select(x => (Word)x.Clone()).ToList();

			foreach (var word in dictWords)
			{
				// Index 0 is never scored against the dictionaries, so a word with only one
				// candidate is skipped entirely.
				if (word.PossibleWords.Count == 1) continue;
				for (int i = 1; i < word.PossibleWords.Count; i++)
				{
					PossibleWord pw = word.PossibleWords[i];
					int wordLength = pw.Word.Length;

					// do we find the word in the dictionary?
					var foundWord = EnglishDictionary.Spell(pw.Word);

					// Levenshtein distances from dictionary
					var distances = CalculateLevenshteinDistances(pw.Word, TorleTecDictionary, 1);
					// Min throws when the database gives no texts, because the distance list is
					// then empty.
					int minDistance = distances.Min();

					// An exact match with an interface text raises the probability above 1, so it
					// always beats candidates that only pass the spell check.
					if (minDistance == 0)
					{
						pw.Probability += 1;
					}
					else if (foundWord)
					{
						// A spelling hit moves the probability halfway toward 1; for example, 0.6
						// becomes 0.8.
						pw.Probability = (pw.Probability + 1) / 2;
					}
					else
					{
						// get indices of min distances
						var indices = Enumerable.Range(0, distances.Count)
						 .Where(k => distances[k] == minDistance)
						 .ToList();

						// Indices line up with TorleTecDictionary because the distances were
						// computed in that same order.
						List<string> similarWords = new List<string>();
						foreach (var index in indices) similarWords.Add(TorleTecDictionary[index]);
						// remove duplicates
						var similarDistinctWords = similarWords.GroupBy(x => x).Select(g => g.Key).ToList();

						// proportion of characters that are correct
						float correctCharactersProportion = 1 - (float)minDistance / similarDistinctWords.First().Length;

						// we have decide that even when we find at least 75% correct characters than we replace the word with word from the dictionary
						if (correctCharactersProportion >= 0.75)
						{
							// Among the closest texts, the first one in database order is taken.
							pw.Word = similarDistinctWords.First();
							// With probability 0.5, length 5 and distance 1 this gives (0.5+4)/5 =
							// 0.9, so longer matches get pushed closer to 1.
							pw.Probability = (pw.Probability + wordLength - minDistance) / (wordLength - minDistance + 1);
						}
					}
				}
			}

			return dictWords;
		}

		/// <summary>
		/// Method maps combined classification results to possible words
		/// </summary>
		/// <param name="classificationResults"></param>
		/// <returns></returns>
		public List<Word> GetPossibleWords(List<ClassificationCombinedResult> classificationResults)
		{
			// Text boxes are numbered in order of first appearance, and that index becomes
			// TextBoxId, not the RLSA index.
			List<int> textBoxIndices = classificationResults.Select(x => x.CharacterBox.RlsaBoundingBoxIndex).Distinct().ToList();

			List<Word> wordsList = new List<Word>();

			for (int i = 0; i < textBoxIndices.Count; i++)
			{
				// choose all character boxes that belong to text box with index textBoxIndex
				var textBoxIndex = textBoxIndices[i];
				// Words are split at IsLast flags; any characters after the last flagged one in a
				// box produce no word.
				var textBoxChars = classificationResults.FindAll(x => x.CharacterBox.RlsaBoundingBoxIndex == textBoxIndex);

				// indices of last characters in words
				var indicesOfLastChars = Enumerable.Range(0, textBoxChars.Count)
											 .Where(k => textBoxChars[k].CharacterBox.IsLast)
											 .ToList();

				// index of the first character of the current word
				int lastIndex = 0;

				for (int j = 0; j < indicesOfLastChars.Count; j++)
				{
					// lastIndex is the first character of the current word, so the span runs from
					// lastIndex to lastCharIndex inclusive.
					int lastCharIndex = indicesOfLastChars[j];

					// one character words
					if (lastCharIndex == lastIndex)
					{
						// choose index with max probability in one character word
						var maxProbabilityIndices = FindMaxProbability(new List<ClassificationCombinedResult> { textBoxChars[lastIndex] });
						var width = textBoxChars[lastIndex].CharacterBox.BoundingBox.Width;
						var height = textBoxChars[lastIndex].CharacterBox.BoundingBox.Height;

						wordsList.Add(new Word
						{
							TextBoxId = i,
							PossibleWords = new List<PossibleWord>
							{
								new PossibleWord
								{
									// A one-character word keeps only its single most probable
									// label, so it gets a single candidate and is never scored
									// against the dictionaries.
									Word =  textBoxChars[lastIndex].DecodedLabels[maxProbabilityIndices.First()],
									Probability = textBoxChars[lastIndex].Probabilities[maxProbabilityIndices.First()]
								},
							},
							WordInBoxId = j,
							Position = new Position
							{
								Center = new Point(textBoxChars[lastIndex].CharacterBox.BoundingBox.Left + width / 2, textBoxChars[lastIndex].CharacterBox.BoundingBox.Top + height / 2),
								Height = height,
								Width = width,
								TopLeft = textBoxChars[lastIndex].CharacterBox.BoundingBox.TopLeft,
								BoundingRect = new Rect(textBoxChars[lastIndex].CharacterBox.BoundingBox.TopLeft, new Size(width, height))
							}
						});

						// move index to next word in text box
						lastIndex = lastCharIndex + 1;
					}
					else
					{
						// Each candidate needs at least three decoded labels per character, since
						// indices 0, 1 and 2 are read below.
						List<ClassificationCombinedResult> subset = textBoxChars.GetRange(lastIndex, lastCharIndex - lastIndex + 1);

						// added possiblewords are categorized as uppercase, lowercase with space in the end, lowercase, and combination of previous uppercase and lowercase
						List<PossibleWord> possibleWords = new List<PossibleWord> {
							new PossibleWord
							{
								// The probability is the mean over the characters; for example,
								// 0.9, 0.7 and 0.8 give 0.8.
								Word = string.Join("", subset.Select(x => x.DecodedLabels[0])),
								Probability = subset.Select(x => x.Probabilities[0]).Sum() / subset.Count
							},
							new PossibleWord
							{
								Word =  string.Join("", subset.Select(x => x.DecodedLabels[1])),
								Probability = subset.Select(x => x.Probabilities[1]).Sum() / subset.Count
							},
							new PossibleWord
							{
								Word = string.Join("", subset.Select(x => x.DecodedLabels[2])),
								Probability = subset.Select(x => x.Probabilities[2]).Sum() / subset.Count
							},
							new PossibleWord
							{
								Word =  textBoxChars[lastIndex].DecodedLabels[2] + string.Join("", textBoxChars.GetRange(lastIndex+1, lastCharIndex - lastIndex).Select(x => x.DecodedLabels[1])),
								Probability = (textBoxChars.GetRange(lastIndex+1, lastCharIndex - lastIndex).Select(x => x.Probabilities[1]).Sum() + textBoxChars[lastIndex].Probabilities[2]) / subset.Count
							}};

						// The width runs from the first box's left edge to the last box's right
						// edge, while the height comes from the first box alone.
						var width = subset.Last().CharacterBox.BoundingBox.Right - subset.First().CharacterBox.BoundingBox.Left;
						var height = subset.First().CharacterBox.BoundingBox.Height;
						var center = new Point(subset.First().CharacterBox.BoundingBox.Left + width / 2, subset.First().CharacterBox.BoundingBox.Top + height / 2);

						Position position = new Position
						{
							TopLeft = subset.First().CharacterBox.BoundingBox.TopLeft,
							Center = center,
							Width = width,
							Height = height,
							BoundingRect = new Rect(subset.First().CharacterBox.BoundingBox.TopLeft, new Size(width, height))
						};

						wordsList.Add(new Word()
						{
							TextBoxId = i,
							PossibleWords = possibleWords,
							WordInBoxId = j,
							Position = position
						});

						// move index to next word in text box
						lastIndex = lastCharIndex + 1;
					}
				}
			}

			return wordsList;
		}

		/// <summary>
		/// Method calculate Levenshtein distances with selected words and selected dictionary
		/// </summary>
		/// <param name="word"></param>
		/// <param name="dictionary"></param>
		/// <param name="cost"></param>
		/// <returns></returns>
		private List<int> CalculateLevenshteinDistances(string word, List<string> dictionary, int cost)
		{
			var distanceList = new List<int>();
			foreach (var w in dictionary) distanceList.Add(Levenshtein.CalculateDistance(word, w, cost));
			return distanceList;
		}

		/// <summary>
		/// Method finds the maximum probability of classification result and return its index
		/// </summary>
		/// <param name="results"></param>
		/// <returns></returns>
		private List<int> FindMaxProbability(List<ClassificationCombinedResult> results)
		{
			List<int> indices = new List<int>() { };
			// Probabilities must be non-empty; on a tie the first maximum wins.
			foreach (var result in results) indices.Add(result.Probabilities.IndexOf(result.Probabilities.Max()));
			return indices;
		}
	}
}
