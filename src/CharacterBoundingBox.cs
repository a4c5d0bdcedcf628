using OpenCvSharp;

namespace OCR
{
	/// <summary>
	/// Class represents one character found by segmentation: the index of its RLSA text box, its bounding box on the image and whether it ends a word
	/// </summary>
	public class CharacterBoundingBox
	{
		public int RlsaBoundingBoxIndex;
		public Rect BoundingBox;
		public bool IsLast;
	}
}
