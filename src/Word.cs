using OpenCvSharp;
using System.Collections.Generic;
using System.Linq;

namespace OCR
{
	/// <summary>
	/// Class represents word : word id, associated text box where word is located, word can contain multiple possible words, and its position on the image
	/// </summary>
	public class Word : System.ICloneable
	{
		public int TextBoxId;
		public int WordInBoxId;
		public List<PossibleWord> PossibleWords;
		public Position Position;

		/// <summary>
		/// Method returns the most likely word from possible words list
		/// </summary>
		/// <returns></returns>
		public PossibleWord GetBestWord()
		{
			// Throws when PossibleWords is empty; on equal probabilities the earliest entry wins
			// because OrderByDescending is a stable sort.
			return PossibleWords.OrderByDescending(x => x.Probability).First();
		}

		/// <summary>
		/// Deep-copy of the word
		/// </summary>
		/// <returns></returns>
		public object Clone()
		{
			// The word list and Position are cloned, so changing probabilities on the copy leaves
			// the source word untouched.
			return new Word
			{
				TextBoxId = TextBoxId,
				WordInBoxId = WordInBoxId,
				PossibleWords = PossibleWords.Select(x => (PossibleWord)x.Clone()).ToList(),
				Position = (Position)Position.Clone()
			};
		}
	}
}
