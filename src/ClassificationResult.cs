namespace OCR
{
	/// <summary>
	/// Class represents the result of one classifier: the label index, its probability and the decoded character
	/// </summary>
	public class ClassificationResult
	{
		public int Label;
		public float Probability;
		public string DecodedLabel;
	}
}
