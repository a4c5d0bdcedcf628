using OpenCvSharp;

namespace OCR
{
	/// <summary>
	/// Class represents position of a word on the image: its center, top left corner, size and bounding rectangle
	/// </summary>
	public class Position : System.ICloneable
	{
		public Point Center;
		public Point TopLeft;
		public int Width;
		public int Height;
		public Rect BoundingRect;

		/// <summary>
		/// Copy of the position (all its members are values)
		/// </summary>
		/// <returns></returns>
		public object Clone()
		{
			return MemberwiseClone();
		}
	}
}
