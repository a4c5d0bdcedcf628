using System.Collections.Generic;

namespace OCR
{
	/// <summary>
	/// Class represents the results of all models for one character box, each at the index of its ModelType
	/// </summary>
	public class ClassificationCombinedResult
	{
		public CharacterBoundingBox CharacterBox;
		public List<string> DecodedLabels;
		public List<float> Probabilities;
	}
}
